/*
 * Runs one target's build in a hidden cmd.exe window, starting in the Flare folder and titling the
 * window with the escaped target path. Run marks the process as running, starts the stopwatch and
 * starts cmd. When cmd exits, the constructor's handler sets IsCompleted; handlers added through
 * AddCompleteCall then run in the order they were added, so they already see the process as
 * completed.
 */
using System;
using System.Linq;
using System.Text;

namespace Flare_Target_Spreadsheets.Model.Targets
{
    internal class TargetBuildProcess : System.Diagnostics.Process
    {
        private Target _target;

        public bool IsRunning { get; private set; } = false;
        public bool IsCompleted { get; private set; } = false;

        private System.Diagnostics.Stopwatch _stopwatch;

        public TargetBuildProcess(Target target, string flareFolderPath)
        {
            _target = target;

            System.Text.StringBuilder argumentsChain = new System.Text.StringBuilder();
            // For a folder C:\Flare the argument reads /C "cd /d "C:\Flare" & TITLE <path> &
            // <build command>", so cmd runs the three commands in turn.
            argumentsChain.Append("/C \"");
            argumentsChain.Append("cd /d \"" + flareFolderPath + "\"");
            argumentsChain.Append(" & TITLE " + EscapeForCmd(target.FullPath));
            argumentsChain.Append(" & " + target.GetBuildCommand());
            argumentsChain.Append("\"");

            var processStartInfo = new System.Diagnostics.ProcessStartInfo();
            processStartInfo.FileName = "cmd.exe";
            processStartInfo.RedirectStandardInput = false;
            processStartInfo.RedirectStandardOutput = false;
            processStartInfo.UseShellExecute = true;
            processStartInfo.CreateNoWindow = false;
            processStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            
            processStartInfo.Arguments = argumentsChain.ToString();

            StartInfo = processStartInfo;

            // Without this, Exited is never raised and neither IsCompleted nor the complete calls
            // would fire. IsCompleted is set first, so a finished process is never taken as one
            // still to run.
            EnableRaisingEvents = true;
            Exited += (object sender, EventArgs e) =>
            {
                IsCompleted = true;
                IsRunning = false;
            };
        }

        public void Run()
        {
            IsRunning = true;
            _stopwatch = new System.Diagnostics.Stopwatch();
            _stopwatch.Start();
            Start();
        }

        public void AddCompleteCall(Action stepFunction)
        {
            Exited += (object sender, EventArgs e) =>
            {
                stepFunction();
            };
        }

        /// <summary>
        /// The elapsed time is read when the handler runs, from the stopwatch that Run creates, so
        /// Run must have been called before the process exits.
        /// </summary>
        public void AddCompleteCall(Action<Target, TimeSpan> function)
        {
            AddCompleteCall(() =>
            {
                function(_target, _stopwatch.Elapsed);
            });
        }

        private static string EscapeForCmd(string value)
        {
            if (value == null)
                return value;

            System.Text.StringBuilder escaped = new System.Text.StringBuilder();
            foreach (char ch in value)
            {
                // Each cmd special character is prefixed with a caret: a path A&B(1) becomes
                // A^&B^(1), so TITLE does not split at the ampersand.
                if ("^&|<>()%".IndexOf(ch) >= 0)
                    escaped.Append('^');
                escaped.Append(ch);
            }
            return escaped.ToString();
        }
    }
}
