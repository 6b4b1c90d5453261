using System.Collections.Generic;
using System.Xml;
using Flare_Target_Spreadsheets.Model.Projects;
using System.IO;

namespace Flare_Target_Spreadsheets.Util
{
    /// <summary>
    /// Saved information about a specific running setting of this application
    /// This is essentially the application state and is saved within the cachesettings.xml file.
    /// </summary>
    class RunConfiguration
    {

        /// <summary>
        /// The document to which the cache file saves
        /// </summary>
        XmlDocument _doc;

        /// <summary>
        /// The node within the docuement of the file
        /// </summary>
        XmlElement _configurationNode;

        /// <summary>
        /// The node within the file storing project group information.
        /// </summary>
        XmlElement _projectGroupNode;

        /// <summary>
        /// File path to where the configuration is stored <c>null</c>if the configuration is not
        /// stored anywhere.
        /// </summary>
        public string Path;

        /// <summary>
        /// Target path of where the Flare application is installed.
        /// </summary>
        public string FlarePath;

        /// <summary>
        /// Target path to persist generated spreadhseets.
        /// </summary>
        public string SheetPath;

        /// <summary>
        /// Project path information.
        /// </summary>
        public ProjectGroup ProjectGroup;

        /// <summary>
        /// The root folder path of the configuration instance which is
        /// determined by the path of the configuration instance.
        /// 
        /// 
        /// If <c>Path == null</c>, then this function returns <c>Directory.GetCurrentDirectory()</c>
        /// </summary>
        public string RootFolder
        {
            get
            {
                if (Path == null) { return Directory.GetCurrentDirectory(); }

                return Directory.GetParent(Path).FullName;
            }
        }

        /// <summary>
        /// Set of project origin folder names.
        /// </summary>
        HashSet<string> _projectOrigins;

        public HashSet<string> ProjectOrigins
        {
            get
            {
                if (_projectOrigins == null) { _projectOrigins = new HashSet<string>(); }
                return _projectOrigins;
            }
        }

        /// <summary>
        /// Loads the persisted configuration from file path if it exists.
        /// </summary>
        /// <param name="filePath"></param>
        public void Load(string filePath)
        {
            // Every field is reset before the existence check, so loading a missing file leaves a
            // blank configuration that still remembers the path for a later save.
            this.Path = filePath;
            SheetPath = null;
            ProjectGroup = null;
            FlarePath = null;
            _projectOrigins = null;

            // A missing file is not an error; the instance stays empty and Save will create the
            // file at this path.
            if (!File.Exists(Path)) { return; }

            // The document must be initialized before the loaders run, because they read the
            // configuration and project group nodes it sets up.
            InitializeXmlFile();
            LoadSettings();
            LoadProjectGroups();
            LoadProjectOrigins();
        }

        /// <summary>
        /// Saves the data stored within this instance tothe path with which this instance was loaded.
        /// This overwrites whatever is currently stored at the specified directory.
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            // don't save unless there is a project group
            if (ProjectGroup == null)  { return false; }

            // The document is re-read from disk so the element references used below belong to the
            // document that is being saved.
            InitializeXmlFile();

            string definition = "version='1.0' encoding='utf-8'";
            XmlProcessingInstruction xmlDeclaration = _doc.CreateProcessingInstruction("xml", definition);


            SaveSettings();
            SaveProjectGroups();

            // RemoveAll drops every node, including any declaration already loaded, so the file is
            // rebuilt with exactly one declaration followed by the configuration element.
            _doc.RemoveAll();

            // The declaration has to be appended before the root element, because a processing
            // instruction named xml is only accepted as the first node.
            _doc.AppendChild(xmlDeclaration);
            _doc.AppendChild(_configurationNode);

            _doc.Save(Path);

            return true;
        }

        /// <summary>
        /// Sets the origin directory names.
        /// </summary>
        /// <param name="origins"></param>
        public void SetProjectOrigins(IEnumerable<string> origins)
        {
            ProjectOrigins.Clear();
            foreach (string s in origins)
            {
                ProjectOrigins.Add(s);
            }
        }

        /// <summary>
        /// Assigns instance data entries from the stored xml file.
        /// </summary>
        private void InitializeXmlFile()
        {
            _doc = new XmlDocument();
            if (File.Exists(Path))
            {
                _doc.Load(Path);
            }

            // Missing Configuration or ProjectGroup elements are created here, so callers can
            // always assume both nodes exist after this method.
            _configurationNode = (XmlElement)_doc.SelectSingleNode("Configuration");
            if (_configurationNode == null)
            {
                _configurationNode = _doc.CreateElement("Configuration");
                _doc.AppendChild(_configurationNode);
            }

            _projectGroupNode = (XmlElement)_configurationNode.SelectSingleNode("ProjectGroup");
            if (_projectGroupNode == null)
            {
                _projectGroupNode = _doc.CreateElement("ProjectGroup");
                _configurationNode.AppendChild(_projectGroupNode);
            }
        }

        /// <summary>
        /// Loads generic settings for this instance from the xml node of this configuration.
        /// </summary>
        private void LoadSettings()
        {
            FlarePath = _configurationNode.GetAttribute("FlareFolder");
            // GetAttribute returns an empty string for a missing attribute, so empty is mapped to
            // null so that unset paths look the same in memory as after a fresh Load.
            if (FlarePath == "") { FlarePath = null; }

            SheetPath = _configurationNode.GetAttribute("SheetPath");
            if (SheetPath == "") { SheetPath = null; }

        }

        /// <summary>
        /// Loads project groups from the xml node of this configuration.
        /// </summary>
        private void LoadProjectGroups()
        {
            ProjectGroup = LoadProjectGroupNode(_projectGroupNode);
        }

        /// <summary>
        /// Given an XmlElement obtains a <c>ProjectGroup</c> instance based on the values
        /// of the resulting element.<br />
        /// If the indicated node does not contain a value for either project folder path
        /// or project anchor then this method returns <c>null</c>.
        /// </summary>
        /// <param name="groupNode"></param>
        /// <returns></returns>
        private ProjectGroup LoadProjectGroupNode(XmlElement groupNode)
        {
            string projectFolderPath = Utilities.AppropriatePath(groupNode.GetAttribute("Path"));
            string anchorProjectName = groupNode.GetAttribute("AnchorProject");

            // GetAttribute gives an empty string for a missing attribute.
            if (string.IsNullOrEmpty(projectFolderPath) || string.IsNullOrEmpty(anchorProjectName)) { return null; }

            return new ProjectGroup(projectFolderPath, anchorProjectName);
        }

        /// <summary>
        /// Loads project origins from from the xml node of this configuration.
        /// </summary>
        private void LoadProjectOrigins()
        {
            // Origins are read from Origin child elements of ProjectGroup; entries without a
            // FolderName attribute are skipped, and duplicates collapse in the set.
            ProjectOrigins.Clear();
            XmlNodeList originNodes = _projectGroupNode.SelectNodes("Origin");
            foreach (XmlNode node in originNodes)
            {
                if (node.Attributes["FolderName"] != null)
                {
                    string origin = node.Attributes["FolderName"].Value;
                    ProjectOrigins.Add(origin);
                }
            }
        }

        /// <summary>
        /// Saves the settings for this instance to the stored xml node.
        /// </summary>
        private void SaveSettings()
        {
            _configurationNode.SetAttribute("FlareFolder", this.FlarePath);
            _configurationNode.SetAttribute("SheetPath", this.SheetPath);
        }

        /// <summary>
        /// Saves project groups for this instance to the instance xml node.
        /// </summary>
        private void SaveProjectGroups()
        {
            // RemoveAll removes the old attributes and child elements together, so values from a
            // previous save cannot carry over.
            _projectGroupNode.RemoveAll();
            if (ProjectGroup != null)
            {
                _projectGroupNode.SetAttribute("Path", ProjectGroup.FolderPath);
                _projectGroupNode.SetAttribute("AnchorProject", ProjectGroup.AnchorLanguage);
            }       
            // Origins are written after the attributes are set, as Origin children of the same
            // ProjectGroup element.
            SaveProjectOrigins();
        }

        /// <summary>
        ///  Saves project origins for this instance to the instance xml node.
        /// </summary>
        private void SaveProjectOrigins()
        {
            foreach (XmlNode n in _projectGroupNode.ChildNodes) { _projectGroupNode.RemoveChild(n); }
            foreach (string origin in ProjectOrigins)
            {
                XmlElement node = _doc.CreateElement("Origin");
                node.SetAttribute("FolderName", origin);
                _projectGroupNode.AppendChild(node);
            }
        }
    }
}
