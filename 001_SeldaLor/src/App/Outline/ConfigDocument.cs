using System;
using System.Collections.Generic;
using App.Diagnostics;
using Topology;

namespace App.Outline {
    internal class ConfigDocument {
        Project _config;
        public Project Config {
            get { return _config; }
            set { _config = value; }
        }
        Version _layout;
        public Version Layout {
            get { return _layout; }
            set { _layout = value; }
        }
        Limits _footer;
        public Limits Footer {
            get { return _footer; }
            set { _footer = value; }
        }
        List<SyncMgrConfig> _items;
        public List<SyncMgrConfig> Items {
            get { return _items; }
            protected set { _items = value; }
        }
        public ConfigDocument(Project config) {
            Config = config;
            Items = new List<SyncMgrConfig>();
            // Defaults use platform id 3 when there is no config or platform.
            uint id = 3;
            if (config != null) {
                if (config.Platform != null)
                    id = config.Platform.Id;
            }
            foreach (SyncMgrConfig type in SyncMgrConfig.CreateDefaults(id))
            {
                Items.Add(type);
            }
        }
        public void Reload()
        {
            // Without a config or platform the current items are kept unchanged.
            if (Config == null) return;
            if (Config.Platform == null) return;
            this.Items.Clear();
            foreach (SyncMgrConfig type in SyncMgrConfig.CreateDefaults(Config.Platform.Id)) {
                this.Items.Add(type);
            }
        }
        void WritePrivateData(System.Xml.XmlWriter writer) {
            writer.WriteStartElement(Localization.Messages.PrivateDataTag());
            {
                writer.WriteStartElement(Localization.Messages.ChallengeTag());
                writer.WriteCData(Config.Challenge);
                writer.WriteEndElement();

                writer.WriteElementString(Localization.Messages.AssemblyBomIdTag(), Localization.Messages.BomValue());
                // With no address, the reference falls back to the same value as the BOM id.
                writer.WriteElementString(Localization.Messages.ReferenceTag(), Config.Address != null ? EniFileWriter.Format(Config.Address) : Localization.Messages.BomValue());
                // The compare method follows the platform's IsExtended setting.
                writer.WriteElementString(Localization.Messages.CompareMethodTag(), Config.Platform.IsExtended ? Localization.Messages.CompareMethodExtended() : Localization.Messages.CompareMethodDefault());
            }
            writer.WriteEndElement();
        }
        void WriteItems(System.Xml.XmlWriter writer) {
            writer.WriteStartElement(Localization.Messages.FileItemsTag());
            foreach (SyncMgrConfig item in Items)
                item.WriteXml(Config, writer, Localization.Messages.ItemTag());
            writer.WriteEndElement();
        }
        /// <summary>
        /// Needs Config and Config.Platform set: private data and variables read them. Child order
        /// is private data, optional layout and footer, items, then variables.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer) {
            writer.WriteStartElement(Localization.Messages.StaticDataTag());

            WritePrivateData(writer);
            if (Layout != null)
                Layout.WriteXml(writer);
            if (Footer != null)
                Footer.WriteXml(writer);
            WriteItems(writer);
            WriteVariables(writer);
            writer.WriteEndElement();
        }
        void WriteVariables(System.Xml.XmlWriter writer) {
            var variables = Config.Platform.Variables;
            // The variables section is left out entirely when there are none.
            if (variables == null || variables.Items.Count == 0) return;

            writer.WriteStartElement(Localization.Messages.VariablesTag());
            foreach (var variable in variables.Items) {
                writer.WriteStartElement(Localization.Messages.VariableTag());
                // Each variable's key goes in a Challenge element, followed by its value.
                writer.WriteStartElement(Localization.Messages.ChallengeTag());
                writer.WriteValue(variable.Key);
                writer.WriteEndElement();
                writer.WriteStartElement(Localization.Messages.VariableValueTag());
                writer.WriteValue(variable.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
