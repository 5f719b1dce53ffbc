using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using App.Engine.Codec;
using App.Engine.Models;
using Slaves.Core;
using Topology;

namespace App.Outline
{
    internal class ManifestBuilder
    {
        readonly uint VERSION = 2;
        [Flags()] public enum ManifestFlags : int
        {
            Base = 1, Address1 = 2, Address2 = 4, Address3 = 8, Address4 = 16, Address5 = 32,
            Flagged = 65536
        }

        AdapterConfig _settings;
        public AdapterConfig Settings {
            get { return _settings; }
            set { _settings = value; }
        }
        List<EoeCommandWrapper> _entries;
        public List<EoeCommandWrapper> Entries {
            get { return _entries; }
            set { _entries = value; }
        }
        public ManifestBuilder(AdapterConfig settings) {
            Settings = settings;
            Entries = new List<EoeCommandWrapper>();
        }
        private void Write(BinaryWriter writer, IPAddress ip) {
            if (ip == null) {
                // A missing address still takes its 4 bytes, as zeros, so every later field keeps
                // its offset.
                writer.Write(new byte[4]);
                return;
            }
            byte[] bytes = ip.GetAddressBytes();
            Array.Reverse(bytes);
            writer.Write(bytes);
        }
        private void BuildNetwork() {

            var app = new EoeCommand();
            app.Flagged = true;
            app.SetLabel(Localization.Messages.ApplicationLabel());
            app.SetPages(new List<BlockKind>() { BlockKind.Block1 });
            
            {
                using (BinaryWriter writer = new BinaryWriter(new MemoryStream())) {
                    ManifestFlags flags = ManifestFlags.Base;
                    if (Settings.AutoGateway)
                        flags |= ManifestFlags.Flagged;
                    // Address bits are set only under static addressing, yet all four addresses
                    // are written either way.
                    if (Settings.StaticAddressing) {
                        if (Settings.IpAddress != null)
                            flags |= ManifestFlags.Address1;
                        if (Settings.SubnetMask != null)
                            flags |= ManifestFlags.Address2;
                        if (Settings.Gateway != null)
                            flags |= ManifestFlags.Address3;
                        if (Settings.DnsServer != null)
                            flags |= ManifestFlags.Address4;
                        if (Settings.Hostname != null)
                            flags |= ManifestFlags.Address5;
                    }
                    // Block layout, in this order: version and flags (uint each), MAC, IP, mask,
                    // gateway, DNS, then a 32-byte hostname.
                    writer.Write(VERSION);
                    writer.Write((uint)flags);
                    writer.Write(Settings.MacAddress);
                    Write(writer, Settings.IpAddress);
                    Write(writer, Settings.SubnetMask);
                    Write(writer, Settings.Gateway);
                    Write(writer, Settings.DnsServer);
                    if (Settings.Hostname != null) {
                        // The hostname is ASCII, cut to 32 bytes and zero-padded; a 32-character
                        // name leaves no terminating zero.
                        byte[] mac = new byte[32];
                        byte[] value = new ASCIIEncoding().GetBytes(Settings.Hostname);
                        Array.Copy(value, mac, Math.Min(32, value.Length));
                        
                        writer.Write(mac);
                    } else
                        writer.Write(new byte[32]);
                    app.SetPayload(((MemoryStream)writer.BaseStream).ToArray());
                }
            }

            var data = new EoeCommandWrapper(app);
            Entries.Add(data);            
        }
        public void Rebuild() {
            // Clearing first keeps repeated rebuilds from duplicating entries.
            Entries.Clear();
            // The network entry is added only when enabled and some automatic setting is on, and
            // always ahead of the configured entries.
            if (Settings.Enabled) {
                if(Settings.AutoAddress || Settings.AutoGateway)
                    BuildNetwork();
            }
            foreach (EoeCommand config in Settings.Entries) {
                EoeCommandWrapper file = new EoeCommandWrapper(config);
                Entries.Add(file);
            }
        }
        public void WriteXml(System.Xml.XmlWriter writer) {
            // Nothing is written when there are no entries or the owner has the Disabled option.
            if (Entries == null || Entries.Count == 0) return;
            if (Settings.Node().Owner.Options.Has(ConfigHandle.OptionFlags.Disabled))
                return;
            writer.WriteStartElement(Localization.Messages.RemoteEntryTag());
            {
                if (Entries != null) {
                    if (Entries.Count != 0)     writer.WriteStartElement(Localization.Messages.FileItemsTag());
                    foreach (EoeCommandWrapper item in Entries)
                        item.WriteXml(writer);
                    if (Entries.Count != 0)     writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }
    }
}
