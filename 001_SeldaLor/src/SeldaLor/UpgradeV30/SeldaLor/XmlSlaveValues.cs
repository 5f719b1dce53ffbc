using System.Collections.Generic;
using System.Linq;
using App.Engine;

namespace SeldaLor.UpgradeV30.SeldaLor
{
    /// <summary>
    /// The values of a slave described by an XML slave file: the settings and process data of the
    /// XML slave configuration of its ENI slave.
    /// </summary>
    internal class XmlSlaveValues
    {
        private readonly EcSlave slave;

        private XmlSlaveValues(EcSlave slave)
        {
            this.slave = slave;
        }

        private SlaveConfiguration2 Source
        {
            get { return slave.GetEniSlave() == null ? null : slave.GetEniSlave().GetXmlSlaveSource(); }
        }

        public static XmlSlaveValues Create(EcSlave slave)
        {
            return new XmlSlaveValues(slave);
        }

        /// <summary>
        /// True when the slave is configured by an XML slave file.
        /// </summary>
        public bool IsConfigured()
        {
            return Source != null && Source.IsConfigured;
        }

        public bool HasFlag(SlaveConfiguration2.ConfigFlag flag)
        {
            return Source.HasFlag(flag);
        }

        /// <summary>
        /// The name of the XML slave file.
        /// </summary>
        public string GetSourceName()
        {
            return Source.SourceName;
        }

        public Dictionary<string, string> GetSettings()
        {
            return Source.Settings;
        }

        public List<SlaveConfiguration2.PdoConfig> GetPdoConfigs()
        {
            return Source.PdoConfigs;
        }

        public bool SetEntryValue(SlaveConfiguration2.PdoEntryConfig entry, string value, bool deferReload)
        {
            return Source.SetEntryValue(entry, value, deferReload);
        }

        /// <summary>
        /// Reads the values again from the XML slave file.
        /// </summary>
        public void Reload()
        {
            Source.Reload();
        }

        /// <summary>
        /// Takes over stored settings; without deferReload the values are read again at once.
        /// </summary>
        public void ApplySettings(Dictionary<string, string> values, bool deferReload)
        {
            foreach (KeyValuePair<string, string> value in values)
            {
                Source.Settings[value.Key] = value.Value;
            }

            if (!deferReload)
            {
                Source.Reload();
            }
        }

        /// <summary>
        /// The settings in their stored form.
        /// </summary>
        public static List<EcConfiguration.KeyValue<string, string>> ToStoredSettings(Dictionary<string, string> values)
        {
            return values.Select(value => new EcConfiguration.KeyValue<string, string> { Key = value.Key, Value = value.Value }).ToList();
        }

        public static Dictionary<string, string> FromStoredSettings(List<EcConfiguration.KeyValue<string, string>> values)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (values != null)
            {
                foreach (EcConfiguration.KeyValue<string, string> value in values)
                {
                    result[value.Key] = value.Value;
                }
            }

            return result;
        }
    }
}
