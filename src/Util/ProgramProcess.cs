using System;
using System.Collections.Generic;
using System.Linq;

namespace Flare_Target_Spreadsheets.Util
{
    /// <summary>
    /// The progress of the task the program is working on, printed to the console: the task with
    /// its step count, each step, status lines, and when the task is finished, what it counted.
    /// </summary>
    public static class ProgramProcess
    {
        /// <summary>
        /// What IncrementStatus counts.
        /// </summary>
        public enum Step { Targets = 0, Tags = 1, Variables = 2, Settings = 3 }

        private static readonly object _lock = new object();
        private static string _task;
        private static int _totalSteps;
        private static int _step;
        private static Dictionary<Step, int> _tallies = new Dictionary<Step, int>();

        /// <summary>
        /// Starts a task of the given number of steps; the tallies start again from zero.
        /// </summary>
        public static void SetTask(string name, int totalSteps)
        {
            lock (_lock)
            {
                _task = name;
                _totalSteps = totalSteps;
                _step = 0;
                _tallies.Clear();
                Console.WriteLine(name + " (" + totalSteps + " steps)");
            }
        }

        public static void SetTotalSteps(int totalSteps)
        {
            lock (_lock)
            {
                _totalSteps = totalSteps;
            }
        }

        public static void PerformStep(string stepName)
        {
            lock (_lock)
            {
                _step++;
                Console.WriteLine("  [" + _step + "/" + _totalSteps + "] " + stepName);
            }
        }

        /// <summary>
        /// Ends the task and prints what was counted during it, e.g. "2 targets, 5 tags".
        /// </summary>
        public static void SetFinished()
        {
            lock (_lock)
            {
                string tallies = string.Join(", ", _tallies.OrderBy(t => t.Key).Select(t => t.Value + " " + t.Key.ToString().ToLower()));
                Console.WriteLine("Finished " + _task + (tallies.Length > 0 ? ": " + tallies : "."));
            }
        }

        public static void PrintStatus(string text)
        {
            lock (_lock)
            {
                Console.WriteLine(text);
            }
        }

        public static void IncrementStatus(Step step, int amount)
        {
            lock (_lock)
            {
                _tallies.TryGetValue(step, out int count);
                _tallies[step] = count + amount;
            }
        }
    }
}
