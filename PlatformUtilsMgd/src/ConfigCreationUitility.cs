/*
 * Keeps per-document export settings in an XML file inside a configuration directory. RevitConfig
 * writes its six public fields as attributes of one RevitConfig element, and
 * ConfigCreationUitility builds the file name from the open document and either loads the file or
 * lets the user edit it. A load creates the file with defaults when it is missing, so a successful
 * load always leaves a file on disk. Every method turns exceptions into a false result instead of
 * throwing them.
 */
using Autodesk.Revit.DB;
using System;
using System.IO;
using SybeTra;

namespace PlatformUtilsMgd
{
    [System.Xml.Serialization.XmlRoot("RevitConfig", Namespace = "http://www.vendor.example", IsNullable = false)]
    public class RevitConfig
    {
        [System.Xml.Serialization.XmlAttribute()]
        public long phaseId;
        [System.Xml.Serialization.XmlAttribute()]
        public bool buildinglevelsOnly;
        [System.Xml.Serialization.XmlAttribute()]
        public bool applyViewPhaseFilter;
        [System.Xml.Serialization.XmlAttribute()]
        public string rvtFilename;
        [System.Xml.Serialization.XmlAttribute()]
        public bool ignoreDeleted;
        [System.Xml.Serialization.XmlAttribute()]
        public bool ignoreUnplacedRooms;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to build instances while
        /// deserializing; the field values then come from the attributes.
        /// </summary>
        public RevitConfig() { }

        public RevitConfig(long phaseId, bool buildinglevelsOnly, bool applyViewPhaseFilter, string rvtFilename, bool ignoreDeleted, bool ignoreUnplacedRooms)
        {
            this.phaseId = phaseId;
            this.buildinglevelsOnly = buildinglevelsOnly;
            this.applyViewPhaseFilter = applyViewPhaseFilter;
            this.rvtFilename = rvtFilename;
            this.ignoreDeleted = ignoreDeleted;
            this.ignoreUnplacedRooms = ignoreUnplacedRooms;
        }

        /// <summary>
        /// Overwrites any existing file at path; any exception, such as a missing directory or a
        /// denied write, gives false.
        /// </summary>
        public bool SaveXml(string path)
        {
            try
            {
                System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(RevitConfig));
                TextWriter filestream = new StreamWriter(path);
                writer.Serialize(filestream, this);
                filestream.Close();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing file is first written with defaults (invalid phase, building levels only,
        /// unplaced rooms ignored) and then read back, so later loads go the same way. When it
        /// cannot be written, false is returned with the defaults in conf.
        /// </summary>
        static public bool LoadXml(out RevitConfig conf, string path, string rvtFilename = "")
        {
            conf = null;
            try
            {
                if (File.Exists(path))
                {
                    System.Xml.Serialization.XmlSerializer sr = new System.Xml.Serialization.XmlSerializer(typeof(RevitConfig));
                    using (TextReader filestream = new StreamReader(path))
                    {
                        // A file that is not valid XML for this type throws here, so the catch
                        // below returns false while conf is still null.
                        conf = (RevitConfig)sr.Deserialize(filestream);
                    }
                    return true;
                }
                else
                {
                    conf = new RevitConfig(ElementId.InvalidElementId.Value, true, false, rvtFilename, false, true);
                    // The recursive call finds the file now present and takes the branch above, so
                    // the object returned in conf is the one read back from disk.
                    return conf.SaveXml(path) && LoadXml(out conf, path, rvtFilename);
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }

    public class ConfigCreationUitility
    {
        public static bool GetOrCreateRevitConfig(string configDirectory, Autodesk.Revit.UI.UIDocument uiDoc, out RevitConfig conf)
        {
            try
            {
                // A document saved as Tower.rvt maps to Tower_RevitConfig.xml inside
                // configDirectory; documents with the same file name in different folders share
                // one file.
                string configPath = configDirectory + "\\" + Path.GetFileNameWithoutExtension(uiDoc.Document.PathName) + "_RevitConfig.xml";
                return RevitConfig.LoadXml(out conf, configPath, uiDoc.Document.PathName);
            }
            catch (System.Exception)
            {
                conf = null;
                return false;
            }
        }

        public static bool ShowConfigDialog(string configDirectory, Autodesk.Revit.UI.UIDocument uiDoc, out RevitConfig conf)
        {
            try
            {
                string configPath = configDirectory + "\\" + Path.GetFileNameWithoutExtension(uiDoc.Document.PathName) + "_RevitConfig.xml";
                if (RevitConfig.LoadXml(out conf, configPath, uiDoc.Document.PathName))
                {
                    // The dialog starts from the loaded values, and its values are read afterwards
                    // without checking how the dialog was closed.
                    RevitConfigDialog dialog = new RevitConfigDialog(uiDoc.Application, conf.phaseId, conf.buildinglevelsOnly, conf.applyViewPhaseFilter, conf.ignoreDeleted, conf.ignoreUnplacedRooms);
                    dialog.ShowDialog();
                    conf = new RevitConfig(dialog.PhaseId, dialog.BuildinglevelsOnly, dialog.ApplyViewPhaseFilter, uiDoc.Document.PathName, dialog.IgnoreDeleted, dialog.IgnoreUnplacedRooms);
                }
                // When LoadXml failed, the dialog is skipped and conf, as LoadXml left it, is
                // written back; a null conf throws here and ends in the catch with false.
                return conf.SaveXml(configPath);
            }
            catch (System.Exception)
            {
                conf = null;
                return false;
            }
        }
    }
}
