/*
 * Reads a device description from an XML node into a mode, an optional code, a dictionary body and
 * an index-to-text table, and writes it back as one element. Resolve and WriteTo share the static
 * mCache, keyed by a string hash, so equal content is read once and written as the same stored XML
 * text. The DisableMergeMdpProfileOnRequest default bypasses that cache on both sides. Read fills
 * the fields, following reference nodes into the file's entries, and hands the text table to
 * ReadEntries. Clone gives a copy with an empty body that Merge then fills.
 */
#pragma warning disable 1591
namespace App.Engine.Codec
{
    using App.Diagnostics;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.XPath;
    using Topology;

    internal class CoeDeviceInfo
    {
        /// <summary>
        /// Process-wide list shared by every instance; this class only adds to it and never
        /// removes, so it grows for the life of the process, and each lookup is a linear scan by
        /// mHash.
        /// </summary>
        private static readonly List<CoeDeviceInfo> mCache = new List<CoeDeviceInfo>();

        /// <summary>
        /// Hash of the source node's inner XML when set by Resolve, or of the serialized element
        /// when set by WriteTo; zero together with a null mXml means the item has not been
        /// registered in mCache.
        /// </summary>
        private int mHash;
        /// <summary>
        /// Serialized element text that WriteTo emits raw for every item sharing this hash.
        /// </summary>
        private string mXml;
        private DictionaryDefinition mBody;
        private Direction mMode;
        private uint? mCode;
        private Dictionary<uint, string> mEntries;

        public CoeDeviceInfo() : 
                base()
        {
            // Entries is never null after construction, so ReadEntries and WriteEntries use it
            // without checks.
            this.Entries = new Dictionary<uint, string>();
        }

        public DictionaryDefinition Body
        {
            get
            {
                return this.mBody;
            }
            set
            {
                this.mBody = value;
            }
        }

        public Direction Mode
        {
            get
            {
                return this.mMode;
            }
            set
            {
                this.mMode = value;
            }
        }

        public uint? Code
        {
            get
            {
                return this.mCode;
            }
            set
            {
                this.mCode = value;
            }
        }

        public Dictionary<uint, string> Entries
        {
            get
            {
                return this.mEntries;
            }
            private set
            {
                this.mEntries = value;
            }
        }

        public static List<CoeDeviceInfo> LoadAll(EsiContext context, XPathNodeIterator itr)
        {
            List<CoeDeviceInfo> list = new List<CoeDeviceInfo>();
            while (itr.MoveNext())
            {
                CoeDeviceInfo item = Resolve(context, itr.Current);
                list.Add(item);
                break;
            }
            return list;
        }

        public static CoeDeviceInfo Resolve(EsiContext context, XPathNavigator nav)
        {
            if (EcEniEngine.EcEniEngineDefaults.DisableMergeMdpProfileOnRequest)
            {
                return Read(context, nav);
            }
            // The key is string.GetHashCode of the node's inner XML, so nodes with identical
            // markup map to one cached instance and callers share that object instead of getting a
            // new one.
            int hash = nav.InnerXml.GetHashCode();
            CoeDeviceInfo item = mCache.FirstOrDefault(delegate(CoeDeviceInfo cached)
            {
                return cached.mHash == hash;
            });
            if ((item != null))
            {
                return item;
            }
            // On a miss the item is read once, stamped with its source hash and serialized form,
            // then registered so later calls and WriteTo find it.
            item = Read(context, nav);
            item.mHash = hash;
            item.mXml = item.ToXmlString();
            mCache.Add(item);
            return item;
        }

        private static CoeDeviceInfo Read(EsiContext context, XPathNavigator nav)
        {
            Context session = context.Context;
            CoeDeviceInfo item = new CoeDeviceInfo();
            // Mode comes from a direct child first; when no code node exists but a profile node
            // does, the profile's own mode node overrides it below.
            XPathNavigator modeNode = nav.SelectSingleNode(global::Localization.Messages.sp());
            if ((modeNode != null))
            {
                item.Mode = item.Mode.ParseValueKind(modeNode.Value);
            }
            XPathNavigator profileNode = nav.SelectSingleNode(global::Localization.Messages.sQ());
            XPathNavigator codeNode = nav.SelectSingleNode(global::Localization.Messages.rz());
            if ((codeNode != null))
            {
                // Code stays null when its node is absent, and WriteElement then omits it.
                item.Code = EniFileWriter.ParseUInt32(codeNode.Value, null, null);
            }
            else if ((profileNode != null))
            {
                modeNode = profileNode.SelectSingleNode(global::Localization.Messages.sp());
                if ((modeNode != null))
                {
                    item.Mode = item.Mode.ParseValueKind(modeNode.Value);
                }
            }
            XPathNavigator bodyNode = nav.SelectSingleNode(global::Localization.Messages.FA());
            XPathNavigator bodyRef = nav.SelectSingleNode(global::Localization.Messages.Qx());
            // A reference node takes precedence over the inline body: when its value names an
            // entry in the file, that entry's navigator replaces bodyNode, while an unknown name
            // leaves the inline node in place.
            if ((bodyRef != null))
            {
                EsiEntry entry = session.File.Kind.GetEntries().Find(bodyRef.Value);
                if ((entry != null))
                {
                    bodyNode = entry.Navigator;
                }
            }
            item.Body = DictionaryDefinition.Read(context, bodyNode);
            XPathNavigator entriesNode = nav.SelectSingleNode(global::Localization.Messages.ql());
            XPathNavigator entriesRef = nav.SelectSingleNode(global::Localization.Messages.QY());
            if ((entriesRef != null))
            {
                EsiEntry entry = session.File.Kind.GetEntries().Find(entriesRef.Value);
                if ((entry != null))
                {
                    entriesNode = entry.Navigator;
                }
            }
            // ReadEntries returns at once for a null node, so an item without a table keeps an
            // empty Entries.
            ReadEntries(context, entriesNode, item);
            return item;
        }

        private static void ReadEntries(EsiContext context, XPathNavigator nav, CoeDeviceInfo target)
        {
            if ((nav == null))
            {
                return;
            }
            // Each selected node is one table row; index and text are reset per row so nothing
            // carries over between rows.
            XPathNodeIterator itr = nav.Select(global::Localization.Messages.sq());
            while (itr.MoveNext())
            {
                uint index = 0;
                string text = null;
                XPathNavigator child = itr.Current;
                if ((child.MoveToFirstChild() == false))
                {
                    continue;
                }
                do
                {
                    string name = itr.Current.Name;
                    if (name.Equals(global::Localization.Messages.sR()))
                    {
                        index = EniFileWriter.ParseIndex(itr.Current.Value, null, null);
                    }
                    if (name.Equals(global::Localization.Messages.sr()))
                    {
                        string language = itr.Current.GetAttribute(global::Localization.Messages.Qq(), global::Localization.Messages.N());
                        string value = itr.Current.Value;
                        // The first text seen is the fallback; a later text whose language
                        // attribute equals context.Language replaces it, and a later match
                        // replaces an earlier one. Example: text A with no language and text B
                        // with language de give B when context.Language is de, and A when it is
                        // fr.
                        if ((text == null))
                        {
                            text = value;
                        }
                        if ((string.IsNullOrEmpty(language) == false) 
                                    && language.Equals(context.Language))
                        {
                            text = value;
                        }
                    }
                }
                while (child.MoveToNext());
                // Rows with index 0 or no text are dropped, and when two rows share an index the
                // first one read is kept.
                if (((index > 0) 
                            && (text != null) 
                            && (target.Entries.ContainsKey(index) == false)))
                {
                    target.Entries.Add(index, text);
                }
            }
        }

        public static void WriteAll(XmlWriter writer, List<CoeDeviceInfo> list)
        {
            foreach (CoeDeviceInfo item in list)
            {
                item.WriteTo(writer);
            }
        }

        public void WriteTo(XmlWriter writer)
        {
            if (EcEniEngine.EcEniEngineDefaults.DisableMergeMdpProfileOnRequest)
            {
                this.WriteElement(writer);
                return;
            }
            // An item built in code rather than through Resolve is serialized and registered here
            // on its first write, keyed by the hash of its own output.
            if (((this.mHash == 0) 
                        && (this.mXml == null)))
            {
                this.mXml = this.ToXmlString();
                this.mHash = this.mXml.GetHashCode();
                mCache.Add(this);
            }
            // The first cached item with the same hash supplies the text, so equal items write
            // identical markup and the stored text is reused rather than rebuilt.
            CoeDeviceInfo cached = mCache.FirstOrDefault(delegate(CoeDeviceInfo other)
            {
                return other.mHash == this.mHash;
            });
            if ((cached == null))
            {
                return;
            }
            writer.WriteRaw(cached.mXml);
        }

        private string ToXmlString()
        {
            XmlDocument doc = new XmlDocument();
            // Disposing the writer completes the appended content in doc before InnerXml is read.
            using (XmlWriter writer = doc.CreateNavigator().AppendChild())
            {
                this.WriteElement(writer);
            }
            return doc.InnerXml;
        }

        private void WriteElement(XmlWriter writer)
        {
            writer.WriteStartElement(global::Localization.Messages.jT());
            // Direction.First is left out, matching ParseValueKind, which yields First for any
            // value it does not recognise.
            if ((this.Mode != Direction.First))
            {
                writer.WriteElementString(global::Localization.Messages.sp(), this.Mode.ToXmlValue());
            }
            if (this.Code.HasValue)
            {
                writer.WriteElementString(global::Localization.Messages.rz(), this.Code.Value.ToString());
            }
            if ((this.Body != null))
            {
                this.Body.WriteTo(writer);
            }
            this.WriteEntries(writer);
            writer.WriteEndElement();
        }

        private void WriteEntries(XmlWriter writer)
        {
            // No container element is written for an empty table.
            if ((this.Entries.Count > 0))
            {
                writer.WriteStartElement(global::Localization.Messages.ql());
                foreach (KeyValuePair<uint, string> entry in this.Entries)
                {
                    writer.WriteStartElement(global::Localization.Messages.sq());
                    writer.WriteElementString(global::Localization.Messages.sR(), entry.Key.ToString());
                    writer.WriteElementString(global::Localization.Messages.sr(), entry.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        public CoeDeviceInfo Merge()
        {
            // Clone supplies a new empty body; the loops fill it with cloned object definitions
            // and the original layout values, so object edits on the copy do not reach this item.
            CoeDeviceInfo copy = this.Clone();
            if ((copy.Body != null))
            {
                foreach (KeyValuePair<uint, ObjectDefinition> entry in this.Body.Objects)
                {
                    copy.Body.Objects.Add(entry.Key, entry.Value.Clone());
                }
                foreach (KeyValuePair<string, LayoutItem> entry in this.Body.Layouts)
                {
                    copy.Body.Layouts.Add(entry.Key, entry.Value);
                }
            }
            return copy;
        }

        public CoeDeviceInfo Clone()
        {
            // MemberwiseClone shares the Entries dictionary and copies mHash and mXml, so WriteTo
            // on the copy finds the same cached XML; only Body is replaced, and only when this
            // item has one.
            CoeDeviceInfo copy = ((CoeDeviceInfo)(this.MemberwiseClone()));
            if ((this.Body != null))
            {
                DictionaryDefinition body = new DictionaryDefinition();
                body.Layouts = new LayoutHelper();
                body.Objects = new ConnectorCollection();
                copy.Body = body;
            }
            return copy;
        }
    }
}
