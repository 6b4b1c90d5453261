/*
 * Builds a list of targets with no more than a fixed number of cmd processes running at once.
 * Start creates one process per target and starts the first batch. Each process exit calls
 * ProgressStep, which drops finished processes and starts the next waiting one. Start returns only
 * after the list empties and the complete callback has run.
 */
using System;
using System.Collections.Generic;

namespace Flare_Target_Spreadsheets.Model.Targets
{
    internal class TargetBuilder
    {
        private string _flareFolderPath;
        private int _maxConcurrentProcesses;
        private List<Target> _targetsToBuild = new List<Target>();

        private List<TargetBuildProcess> _targetBuildProcesses;
        private readonly object _processLock = new object();
        System.Diagnostics.Stopwatch _stopwatch = new System.Diagnostics.Stopwatch();
        private Action<Target, TimeSpan> _stepFunction;
        private Action<TargetBuilder> _completeFunction;

        public TimeSpan TimeElapsed { get => _stopwatch.Elapsed; }

        public TargetBuilder(string flareFolderPath, int maxConcurrentProcesses)
        {
            _flareFolderPath = flareFolderPath;
            _maxConcurrentProcesses = maxConcurrentProcesses;

            // A zero or negative limit falls back to one process at a time.
            if (_maxConcurrentProcesses <= 0)
                _maxConcurrentProcesses = 1;
        }

        public void AddTargets(IEnumerable<Target> targets)
        {
            _targetsToBuild.AddRange(targets);
        }

        public void Start()
        {
            // SetStepCall and SetCompleteCall belong before Start: the step callback is attached
            // to each process here, and the complete callback is called unchecked at the end.
            _targetBuildProcesses = _targetsToBuild.ConvertAll<TargetBuildProcess>(t => GenerateBuildProcessForTarget(t));

            _stopwatch = new System.Diagnostics.Stopwatch();
            _stopwatch.Start();

            // With five targets and a limit of 2, two processes start; each exit starts one more
            // until none are waiting, and the last exit removes the last completed process. With
            // no targets, the wait loop below ends at once.
            for (int i = 0; i < _maxConcurrentProcesses; i++)
            {
                ProgressStep();
            }

            while (_targetBuildProcesses.Count != 0)
            {
            }

            _completeFunction(this);
        }

        public void SetStepCall(Action<Target, TimeSpan> stepFunction)
        {
            _stepFunction = stepFunction;
        }

        public void SetCompleteCall(Action<TargetBuilder> completeFunction)
        {
            _completeFunction = completeFunction;
        }

        private void ProgressStep()
        {
            lock (_processLock)
            {
                _targetBuildProcesses.RemoveAll(bp => bp.IsCompleted);

                var nextProcess = _targetBuildProcesses.Find(bp => !bp.IsRunning && !bp.IsCompleted);
                if (nextProcess != null)
                    nextProcess.Run();
            }
        }

        private TargetBuildProcess GenerateBuildProcessForTarget(Target target)
        {
            TargetBuildProcess targetBuildProcess = new TargetBuildProcess(target, _flareFolderPath);
            targetBuildProcess.AddCompleteCall(() => ProgressStep());
            if (_stepFunction != null)
                targetBuildProcess.AddCompleteCall(_stepFunction);

            return targetBuildProcess;
        }
    }
}
