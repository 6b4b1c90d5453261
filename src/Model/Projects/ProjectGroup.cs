/*
 * Keeps a group of sibling language folders, one of them the anchor, each holding project folders
 * whose targets, condition tag sets and variable sets are tracked per folder. LocateFiles scans
 * the anchor first. It then copies the anchor's condition tag and variable set files into every
 * other enabled folder before scanning that folder, so each chained folder finds the anchor's
 * sets. Load loads the chained folders' targets and the anchor's last, giving each anchor target
 * the targets at the same relative path in the chained folders as data sources. Targets are keyed
 * by their path relative to the group folder, which starts with the language folder's name.
 */
using Flare_Target_Spreadsheets.Model.Targets;
using Flare_Target_Spreadsheets.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Flare_Target_Spreadsheets.Model.Projects
{
    public class ProjectGroup
    {
        /// <summary>
        /// Path of the group folder relative to the working folder; the anchor and origin paths are
        /// built on it.
        /// </summary>
        public string   FolderPath { get; private set; }
        public string   AnchorFolderPath { get; private set; }
        public string   AnchorLanguage { get; private set; }
        /// <summary>
        /// Folder names that LocateFiles skips and for which GetTargetMatching creates no origin,
        /// except when the name is the anchor's own.
        /// </summary>
        public List<string> DisabledProjects { get; private set; } = new List<string>();

        public IEnumerable<string> ProjectOrigins { get { return _origins.Keys(); } }
        /// <summary>
        /// Null until an origin whose folder name equals AnchorLanguage has been created by
        /// LocateFiles or GetTargetMatching.
        /// </summary>
        ProjectGroupOrigin          AnchorOrigin { get { return _origins.FirstOrDefault(o => o.IsAnchor); } }
        /// <summary>
        /// Every non-anchor origin, including ones made by GetTargetMatching whose folder was never
        /// scanned.
        /// </summary>
        IEnumerable<ProjectGroupOrigin> ChainedOrigins { get { return _origins.Where(o => !o.IsAnchor); } }

        StorageMap<string, ProjectGroupOrigin> _origins = new StorageMap<string, ProjectGroupOrigin>();

        public ProjectGroup(string folderPath, string anchorFolderName)
        {
            FolderPath = Utilities.GetPathInRelationToRoot(Path.GetFullPath(folderPath));
            // The working folder itself is kept as ".", as its listing gives ".\en", so that the
            // anchor's path matches its folder there and the saved path can be read back.
            if (FolderPath == "") FolderPath = ".";
            AnchorFolderPath = Path.Combine(FolderPath, anchorFolderName);
            AnchorLanguage = anchorFolderName;
        }

        public void LocateFiles (bool cleanup)
        {
            // The listed folders carry FolderPath as their prefix, so each entry can be compared
            // directly with AnchorFolderPath.
            string[] originFolderPaths = Directory.GetDirectories(string.IsNullOrWhiteSpace(FolderPath) ? "." : FolderPath);
            ProgramProcess.SetTask($"Locating files within \"{FolderPath}\"", originFolderPaths.Length);

            // The anchor is prepared before the loop, so its sets are known when they are copied
            // into the other folders; this also creates AnchorOrigin, which the loop calls.
            PrepareOriginFolder(AnchorFolderPath, cleanup);
            ProgramProcess.PerformStep($"\"{AnchorFolderPath}\"");

            foreach (string originFolderPath in originFolderPaths)
            {
                // The anchor was handled above; this string comparison relies on both paths having
                // the same prefix form.
                if (originFolderPath == AnchorFolderPath) continue;

                string folderName = Path.GetFileName(originFolderPath);

                if (DisabledProjects.Contains(folderName)) continue;

                // Copying comes before the scan, so this folder's own LocateFiles finds the copied
                // set files just after.
                AnchorOrigin.CopySetsToChainedOrigin(originFolderPath);

                PrepareOriginFolder(originFolderPath, cleanup);

                ProgramProcess.PerformStep($"\"{originFolderPath}\"");
            }
            ProgramProcess.SetFinished();
        }
        public void Load (bool sourceLoad, bool sourceForce)
        {
            List<ProjectGroupOrigin> loadingOrder = new List<ProjectGroupOrigin>();

            // With sourceLoad only the anchor loads. Otherwise chained origins whose folder
            // existed go first, so their targets are loaded before the anchor's targets receive
            // them as data sources.
            if (!sourceLoad) loadingOrder.AddRange(_origins.Where(o => !o.IsAnchor && o.HasBeenLocated));

            // An anchor origin must exist by now, from LocateFiles or GetTargetMatching.
            loadingOrder.Add(AnchorOrigin);

            foreach (ProjectGroupOrigin origin in loadingOrder)
            {
                Target.Connection targetConnection = Target.Connection.None;
                IEnumerable<ProjectGroupOrigin> chainedOrigins = Enumerable.Empty<ProjectGroupOrigin>();
                // Only the anchor gets chained origins and a connection mode. sourceForce wins
                // over sourceLoad, so both set gives Override and neither gives None.
                if (origin.IsAnchor)
                {
                    chainedOrigins = ChainedOrigins;
                    if (sourceLoad) targetConnection = Target.Connection.Mark;
                    if (sourceForce) targetConnection = Target.Connection.Override;
                }
                origin.Load(chainedOrigins, targetConnection);
            }
        }
        public void Clear()
        {
            _origins.Clear();
        }
        public Target GetTargetMatching (string targetPath, string originFolderName)
        {
            // Origins are reused whether LocateFiles or an earlier call here created them.
            ProjectGroupOrigin origin = _origins.Get(originFolderName);
            if (origin == null)
            {
                // A disabled folder yields null, but the anchor's name is served even if it is
                // listed as disabled.
                if (DisabledProjects.Contains(originFolderName) && originFolderName != AnchorLanguage) return null;

                string originFolderPath = Path.Combine(FolderPath, originFolderName);
                bool isAnchor = originFolderName.Equals(AnchorLanguage);
                // The origin is created without scanning its folder, so its HasBeenLocated stays
                // false and Load with sourceLoad false skips it; it still serves as a chained
                // origin for the anchor.
                origin = new ProjectGroupOrigin(FolderPath, originFolderPath, isAnchor);
                _origins.Put(originFolderName, origin);
            }

            // Creates the target when missing; targetPath is relative to the group folder, e.g.
            // "de\P\T" gives a target at that path below the group's full path.
            return origin.GetTarget(targetPath, true);
        }
        public IEnumerable<Target> GetAllTargets ()
        {
            // Lazy: each origin's targets are read only as the caller enumerates.
            foreach (ProjectGroupOrigin origin in _origins)
            {
                foreach (Target target in origin.Targets) yield return target;
            }
        }

        void PrepareOriginFolder(string originFolderPath, bool cleanup)
        {
            // The key is the folder name alone, as in GetTargetMatching, so both methods share one
            // origin per folder.
            string folderName = Path.GetFileName(originFolderPath);
            ProjectGroupOrigin origin = _origins.Get(folderName);
            if (origin == null)
            {
                bool isAnchor = folderName.Equals(AnchorLanguage);
                origin = new ProjectGroupOrigin(FolderPath, originFolderPath, isAnchor);
                _origins.Put(folderName, origin);
            }
            origin.LocateFiles(cleanup);
            // After a cleanup scan, targets held from before but not found on disk are dropped.
            if (cleanup) origin.RemoveMissingTargets();
        }
    }

    /// <summary>
    /// One language folder of the group: its targets keyed by group-relative path, and its
    /// condition tag and variable sets keyed by project folder path relative to this folder.
    /// </summary>
    class ProjectGroupOrigin
    {
        string _projectGroupFolderPath;

        public string       FolderPath { get; private set; }
        public string       FolderName { get; private set; }
        public bool         IsAnchor { get; private set; }
        public bool         HasBeenLocated { get; private set; }
        public IEnumerable<Target> Targets { get { return _targets; } }

        StorageMap<string, Target>                      _targets = new StorageMap<string, Target>();
        StorageMap<string, List<Model.Conditions.ConditionTagSet>>  _conditionTagSets = new StorageMap<string, List<Model.Conditions.ConditionTagSet>>();
        StorageMap<string, List<Model.Variables.VariableSet>>       _variableSets = new StorageMap<string, List<Model.Variables.VariableSet>>();

        public ProjectGroupOrigin (string projectGroupFolderPath, string folderPath, bool isAnchor)
        {
            // Both are kept in full, as the project folders found below them are, so that paths
            // relate to them however the group folder was given.
            _projectGroupFolderPath = Path.GetFullPath(projectGroupFolderPath);
            FolderPath = Path.GetFullPath(folderPath);
            FolderName = Path.GetFileName(FolderPath);
            IsAnchor = isAnchor;
        }

        public void LocateFiles (bool cleanup)
        {
            // A missing folder leaves HasBeenLocated false and adds nothing.
            if (!Directory.Exists(FolderPath)) return;

            HasBeenLocated = true;

            // find all project files
            string[] projectFilePaths = Utilities.GetContainedFilesByFilter(FolderPath, ProgramVariables.PROJECT_FILE_PATTERN, false).ToArray();
            foreach (string path in projectFilePaths)
            {
                // The folder holding the project file is the project's folder; its set and target
                // folders are looked up below it.
                string projectFlareFolderPath = Directory.GetParent(path).FullName;
                string projectFlareFolderPathInRelation = Utilities.GetPathInRelationToRoot(FolderPath, projectFlareFolderPath);

                // find condition tag files
                string conditionTagFolderPath = Path.Combine(projectFlareFolderPath, ProgramVariables.PATH_CONDITIONTAGFOLDER);
                string[] conditionTagFilePaths = Utilities.GetContainedFilesByFilter(conditionTagFolderPath, ProgramVariables.CONDITION_TAG_SET_PATTERN, true).ToArray();
                List<Model.Conditions.ConditionTagSet> conditionTags = new List<Model.Conditions.ConditionTagSet>();
                foreach (string filePath in conditionTagFilePaths)
                {
                    conditionTags.Add(new Model.Conditions.ConditionTagSet(filePath));
                }
                // A later project with the same relative path replaces the earlier lists under
                // this key.
                _conditionTagSets.Put(projectFlareFolderPathInRelation, conditionTags);

                // find variable files
                string variableFolderPath = Path.Combine(projectFlareFolderPath, ProgramVariables.PATH_VARIABLEFOLDER);
                string[] variableFilePaths = Utilities.GetContainedFilesByFilter(variableFolderPath, ProgramVariables.VARIABLE_SET_PATTERN, true).ToArray();
                List<Model.Variables.VariableSet> variables = new List<Model.Variables.VariableSet>();
                foreach (string filePath in variableFilePaths)
                {
                    variables.Add(new Model.Variables.VariableSet(filePath));
                }
                _variableSets.Put(projectFlareFolderPathInRelation, variables);

                // find target files
                string targetFolderPath = Path.Combine(projectFlareFolderPath, ProgramVariables.PATH_TARGETFOLDER);
                string[] targetFilePaths = Utilities.GetContainedFilesByFilter(targetFolderPath, ProgramVariables.TARGET_PATTERN, true).ToArray();
                foreach (string filePath in targetFilePaths)
                {
                    // Group-relative, so the key starts with this folder's name, e.g. "en\P\T";
                    // Load strips that first part to match targets in chained origins.
                    string projectGroupRelativePath = Utilities.GetPathInRelationToRoot(_projectGroupFolderPath, filePath);

                    // An existing target, from an earlier scan or from GetTarget, is updated in
                    // place rather than replaced.
                    Target target = _targets.Get(projectGroupRelativePath);
                    if (target == null)
                    {
                        target = new Target(FolderName, filePath, projectGroupRelativePath);
                        _targets.Put(projectGroupRelativePath, target);
                    }

                    target.IsAnchor = IsAnchor;
                    if (cleanup) target.SetMissingDataAction(Target.MissingDataAction.Remove);
                    if (conditionTags != null) target.SetConditionTagSets(conditionTags);
                    if (variables != null) target.SetVariableSets(variables);
                    // Marks the target as found, which RemoveMissingTargets checks.
                    target.HasBeenLocated = true;
                }
            }
        }
        /// <summary>
        /// Each set file keeps its path relative to this folder, placed under the chained folder:
        /// "&lt;anchor&gt;\P\Sets\a" becomes "&lt;chained&gt;\P\Sets\a". Only sets found by an
        /// earlier LocateFiles are copied, and variable sets go through their own copy helper.
        /// </summary>
        public void CopySetsToChainedOrigin(string chainedOriginFolderPath)
        {
            foreach (List<Model.Conditions.ConditionTagSet> conditionTagSetList in _conditionTagSets)
            {
                foreach (Model.Conditions.ConditionTagSet set in conditionTagSetList)
                {
                    string pathInRelation = Utilities.GetPathInRelationToRoot(FolderPath, set.FilePath);

                    string copyPath = Path.Combine(chainedOriginFolderPath, pathInRelation);

                    Utilities.CopyFileToNewLocation(set.FilePath, copyPath);
                }
            }

            foreach (List<Model.Variables.VariableSet> variableSetList in _variableSets)
            {
                foreach (Model.Variables.VariableSet set in variableSetList)
                {
                    string pathInRelation = Utilities.GetPathInRelationToRoot(FolderPath, set.FilePath);

                    string copyPath = Path.Combine(chainedOriginFolderPath, pathInRelation);

                    Utilities.CopyVariableSetFile(set.FilePath, copyPath);
                }
            }
        }
        public void Load (IEnumerable<ProjectGroupOrigin> chainedOrigins, Target.Connection targetConnection)
        {
            // One step per target, matching the PerformStep calls in the loop.
            ProgramProcess.SetTask($"Loading targets in {FolderName}", _targets.Count);
            foreach (Target target in _targets)
            {
                // FilePath must start with the folder name and a separator: "en\P\T" becomes
                // "P\T", and for chained origin "de" the lookup is "de\P\T". Chained origins
                // without that target are left out of the sources.
                List<Target> dataSource = new List<Target>();

                // remove the folder name from the path
                string originRelativePath = target.FilePath.Substring(FolderName.Length + 1);

                foreach (ProjectGroupOrigin dataSourceOrigin in chainedOrigins)
                {
                    // take the path from group relation and add the chained origin's folder name
                    string targetDataSourcePath = Path.Combine(dataSourceOrigin.FolderName, originRelativePath);

                    // Looks up without creating, so no empty targets are added to chained origins.
                    Target dataSourceTarget = dataSourceOrigin.GetTarget(targetDataSourcePath);
                    if (dataSourceTarget != null) dataSource.Add(dataSourceTarget);
                }

                // A failure in one target is logged and the loop goes on; progress advances either
                // way.
                try
                {
                    target.Load(dataSource, targetConnection);
                }
                catch (Exception e)
                {
                    Log.LogError($"An exception occured when loading \"{target}\": {e.Message}");
                }
                ProgramProcess.IncrementStatus(ProgramProcess.Step.Targets, 1);
                ProgramProcess.PerformStep(target.FilePath);
            }
            ProgramProcess.SetFinished();
        }
        public void RemoveMissingTargets ()
        {
            // Keys are gathered first and removed afterwards, so the map isn't changed while it is
            // enumerated; removal uses target.FilePath, which must be the key the target was
            // stored under.
            List<string> removeList = new List<string>();
            foreach (Target target in _targets.Where(t => !t.HasBeenLocated))
            {
                Log.LogEvent($"Removed target \"{target}\" because the file couldn't be located.");
                removeList.Add(target.FilePath);
            }

            foreach (string target in removeList) _targets.Remove(target);
        }
        /// <summary>
        /// Only sets each target's missing-data action to Remove; this method removes nothing
        /// itself.
        /// </summary>
        public void RemoveMissingSets()
        {
            foreach (Target target in _targets)
            {
                target.SetMissingDataAction(Target.MissingDataAction.Remove);
            }
        }

        public Target   GetTarget (string targetPath, bool createNewDoesntExist)
        {
            Target target = _targets.Get(targetPath);
            // With createNewDoesntExist false a missing target gives null. Otherwise a target is
            // made at the group's full path plus targetPath, takes this origin's anchor flag and
            // has FirstTimeLoaded set to false.
            if (target == null & createNewDoesntExist)
            {
                string fullPath = Path.Combine(_projectGroupFolderPath, targetPath);
                target = new Target(FolderName, fullPath, targetPath);
                target.IsAnchor = IsAnchor;
                target.FirstTimeLoaded = false;
                _targets.Put(targetPath, target);
            }
            return target;
        }
        /// <summary>
        /// Lookup-only form, used by Load to find chained targets.
        /// </summary>
        protected Target    GetTarget(string targetPath) => GetTarget(targetPath, false);
    }
}
