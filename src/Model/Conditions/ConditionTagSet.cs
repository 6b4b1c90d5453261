/*
 * Reads a Flare condition tag set XML file and hands out its tags as TagEntry objects for a given
 * target. The file is parsed lazily and only once, and the name/comment pairs are kept in a set
 * that later calls reuse.
 */
using Flare_Target_Spreadsheets.Model.Targets;
using System;
using System.Collections.Generic;
using System.Xml;
using Flare_Target_Spreadsheets.Util;
using System.IO;

namespace Flare_Target_Spreadsheets.Model.Conditions
{
    public class ConditionTagSet
    {
        public string FilePath { get; private set; }

        HashSet<(string name, string comment)> _tags = new HashSet<(string name, string comment)>();

        private bool _isLoaded = false;

        public ConditionTagSet(string filePath)
        {
            FilePath = filePath;
        }

        public IEnumerable<TagEntry> GetTagsForTarget(Target target)
        {
            // Because this is an iterator, loading runs when the result is first enumerated, not
            // when the method is called. A load error is logged, and any tags read before it are
            // still returned.
            if (!_isLoaded)
            {
                try { Load(); }
                catch (Exception e) { Log.LogError($"An exception occured when loading \"{this}\": {e.Message}"); }
            }

            foreach ((string name, string comment) tupleData in _tags)
            {
                yield return new TagEntry(target, tupleData.name, tupleData.comment);
            }
        }

        public override string ToString()
        {
            return "[CONDITIONTAGSET " + FilePath + "]";
        }

        private void Load()
        {
            // Set before parsing, so a file that fails to load is not retried on later calls.
            _isLoaded = true;

            XmlDocument doc = new XmlDocument();
            doc.Load(FilePath);

            string prefix = Path.GetFileNameWithoutExtension(FilePath);
            foreach (XmlNode node in doc.SelectSingleNode("CatapultConditionTagSet").ChildNodes)
            {
                // Child nodes without a Name attribute, and those without attributes such as
                // comments, are skipped.
                if (node.Attributes?["Name"] != null)
                {
                    // Names are qualified by the file name: a file Default.flcts with a tag named
                    // Print yields "Default.Print".
                    string name = prefix + "." + node.Attributes["Name"].Value;

                    string comment = null;
                    if (node.Attributes["Comment"] != null)
                        comment = node.Attributes["Comment"].Value;

                    _tags.Add((name, comment));
                }
            }
        }
    }
}
