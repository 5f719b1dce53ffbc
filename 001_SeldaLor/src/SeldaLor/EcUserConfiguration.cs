/*
 * Holds user settings as string key-value pairs, with typed getters and setters that convert
 * through strings. They are saved as an XML file whose path comes from the global IO manager. Keys
 * are created only by Add and AddAsDouble, while the Set methods and Load only update existing
 * keys, so defaults must be added before Load reads stored values. Save rewrites the whole file
 * with every current pair under a Version attribute, and Load ignores a file whose Version
 * differs.
 */
using System.Collections.Generic;
using System.Xml;
using EcResources;
using System.IO;
using EcEniEngine;
using EcResources.Logger;


namespace SeldaLor
{
    public class EcUserConfiguration
    {
        /// <summary>
        /// Keys are unique; Add throws on a duplicate key, as Dictionary.Add does.
        /// </summary>
        private readonly Dictionary<string, string> m_userConfiguration = new Dictionary<string, string>();
        private const string UserConfigurationVersion = "1";


        public void Add(string key, string value)
        {
            if (InternalError.AssertArgument(key != null, "key != null"))
                return;
            if (InternalError.AssertArgument(value != null, "value != null"))
                return;

            m_userConfiguration.Add(key, value);
        }

        public void AddAsDouble(string key, double value)
        {
            if (InternalError.AssertArgument(key != null, "key != null"))
                return;

            // Formats with the current culture, the same culture that GetAsDouble parses with.
            m_userConfiguration.Add(key, value.ToString());
        }

        /// <summary>
        /// Returns an empty string when the key is null or missing, after the assertion helper
        /// reports it.
        /// </summary>
        public string GetAsString(string key)
        {
            if (InternalError.AssertArgument(key != null, "key != null"))
                return "";
            if (InternalError.AssertArgument(m_userConfiguration.ContainsKey(key), "m_userConfiguration.ContainsKey(key)"))
                return "";

            return m_userConfiguration[key];
        }

        /// <summary>
        /// A missing key and text that is not an integer both give 0; for example "12" gives 12 and
        /// "abc" gives 0.
        /// </summary>
        public int GetAsInt(string key)
        {
            int returnValue;
            if (!int.TryParse(GetAsString(key), out returnValue))
                return 0;
            return returnValue;
        }

        public uint GetAsUint(string key)
        {
            uint returnValue;
            if (!uint.TryParse(GetAsString(key), out returnValue))
                return 0;
            return returnValue;
        }

        public double GetAsDouble(string key)
        {
            double returnValue;
            if (!double.TryParse(GetAsString(key), out returnValue))
                return 0;
            return returnValue;
        }

        /// <summary>
        /// Only text that bool.TryParse reads as true, such as "True" or "true", gives true; any
        /// other text or a missing key gives false.
        /// </summary>
        public bool GetAsBool(string key)
        {
            if (InternalError.AssertArgument(key != null, "key != null"))
                return false;
            if (InternalError.AssertArgument(m_userConfiguration.ContainsKey(key), "m_userConfiguration.ContainsKey(key)"))
                return false;

            bool actual;
            return (bool.TryParse(GetAsString(key), out actual) && actual);
        }

        /// <summary>
        /// Changes only keys that already exist; a missing key is reported and nothing is stored.
        /// val may be null.
        /// </summary>
        public void SetAsString(string key, string val)
        {
            if (InternalError.AssertArgument(key != null, "key != null"))
                return;
            if (InternalError.AssertArgument(m_userConfiguration.ContainsKey(key), "m_userConfiguration.ContainsKey(key)"))
                return;

            m_userConfiguration[key] = val;
        }

        public void SetAsInt(string key, int val)
        {
            SetAsString(key, val.ToString());
        }

        public void SetAsUint(string key, uint val)
        {
            SetAsString(key, val.ToString());
        }

        public void SetAsDouble(string key, double val)
        {
            SetAsString(key, val.ToString());
        }

        public void SetAsBool(string key, bool val)
        {
            SetAsString(key, val.ToString());
        }

        public void Load()
        {
            LoadFromFile(EcAppInstance.GlobalIoManager.GetUserConfigFileName());
        }

        void LoadFromFile(string path)
        {
            // A missing file leaves all current values in place.
            if (!File.Exists(path))
                return;

            Stream stream = null;
            // Any read or parse error is swallowed, keeping the values already applied; the stream
            // is closed in every case.
            try
            {
                stream = File.OpenRead(path);
                LoadFromStream(stream);
            }
            catch (System.Exception)
            {                
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        private void LoadFromStream(Stream stream)
        {

            XmlReader reader = XmlReader.Create(stream);

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "UserConfiguration")
                    {
                        string version = reader.GetAttribute("Version");
                        // A root without a Version attribute, or with a different one, stops
                        // reading, so the file's values are ignored.
                        if (string.IsNullOrEmpty(version) || !version.Equals(UserConfigurationVersion))
                            return;
                    }

                    if (reader.Name == "Parameter")
                    {
                        string key = reader.GetAttribute("Key");
                        string val = reader.GetAttribute("Value");

                        // Parameters with an empty key, or with a key not added beforehand, are
                        // skipped; a missing Value attribute stores null.
                        if (!string.IsNullOrEmpty(key) && m_userConfiguration.ContainsKey(key))
                            m_userConfiguration[key] = val;
                    }

                }
            }

            reader.Close();            
        }

        public void Save()
        {
            SaveToFile(EcAppInstance.GlobalIoManager.GetUserConfigFileName());
        }

        void SaveToFile(string path)
        {

            Stream stream = null;
            try
            {

                // The old file is deleted before writing. Errors are swallowed, so a failed save
                // can leave no file behind.
                if (File.Exists(path))
                    File.Delete(path);

                stream = File.Open(path, FileMode.Create, FileAccess.Write);
                SaveToStream(stream);
            }
            catch (System.Exception)
            {                
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        void SaveToStream(Stream stream)
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.IndentChars = EcEniEngineDefaults.IndentCharsForXmlFiles;
            // Disposing the writer closes the still-open UserConfiguration element, which
            // completes the document.
            using (XmlWriter writer = XmlWriter.Create(stream, xmlWriterSettings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("UserConfiguration");
                writer.WriteAttributeString("Version", UserConfigurationVersion);

                // Entries are written in dictionary enumeration order.
                foreach (KeyValuePair<string, string> entry in m_userConfiguration)
                {
                    writer.WriteStartElement("Parameter");
                    writer.WriteAttributeString("Key", entry.Key);
                    writer.WriteAttributeString("Value", entry.Value);
                    writer.WriteEndElement();
                }


                return;
            }
        }

        /// <summary>
        /// Compares the key counts, then each value of this object against the same key in the
        /// other. A null or empty value matches only an identical value: null matches null and ""
        /// matches "", but null does not match "".
        /// </summary>
        public bool Equals(EcUserConfiguration userConfig)
        {          
            if (InternalError.AssertArgument(userConfig != null, "userConfig != null"))
                return false;

            if (m_userConfiguration.Keys.Count != userConfig.m_userConfiguration.Keys.Count)
                return false;

            foreach (string key in m_userConfiguration.Keys)
            {
                string val = m_userConfiguration[key];
                string userConfigVal = userConfig.m_userConfiguration[key];

                if (string.IsNullOrEmpty(val) || string.IsNullOrEmpty(userConfigVal))
                {
                    if (val != userConfigVal)
                        return false;
                    continue;
                }

                if (!val.Equals(userConfigVal))
                    return false;
            }

            return true;
        }
    }
}
