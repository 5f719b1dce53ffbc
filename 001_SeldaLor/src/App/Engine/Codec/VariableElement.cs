namespace App.Engine.Codec
{
    using System.Xml;
    using System.Xml.XPath;
    using Topology;
    using Messages = global::Localization.Messages;

    /// <summary>
    /// One entry of a process variable (PDO entry): object index, sub-index, bit length, name,
    /// comment and data type. Read and written in the same element layout as App.Outline.Record.
    /// </summary>
    internal class VariableElement
    {
        /// <summary>
        /// Names of the attributes that carry the flags below: DependOnSlot and DependOnSlotGroup
        /// on the index element, the others on the entry element.
        /// </summary>
        private const string DependOnSlotAttribute = "DependOnSlot";
        private const string DependOnSlotGroupAttribute = "DependOnSlotGroup";
        private const string FixedAttribute = "Fixed";
        private const string EnabledForExportAttribute = "EnabledForExport";
        private const string IsInWatchlistAttribute = "IsInWatchlist";

        public uint Index { get; set; }

        public uint? SubIndex { get; set; }

        public uint BitLength { get; set; }

        public string Name { get; set; }

        public string DataType { get; set; }

        public string Comment { get; set; }

        public string DScale { get; set; }

        public Alignment SwapData { get; set; }

        public string CustomProcessVariableName { get; set; }

        public string RootVarName { get; set; }

        public uint SortingOrder { get; set; }

        public uint BitOffset { get; set; }

        /// <summary>
        /// Whether the entry index moves with the slot (DependOnSlot) or with the slot group
        /// (DependOnSlotGroup) when its module is placed into a slot.
        /// </summary>
        public bool DependOnSlot { get; set; }

        public bool DependOnSlotGroup { get; set; }

        /// <summary>
        /// The entry is fixed (cannot be changed).
        /// </summary>
        public bool Fixed { get; set; }

        /// <summary>
        /// Whether the variable of the entry is exported; null when never set.
        /// </summary>
        public bool? EnabledForExport { get; set; }

        /// <summary>
        /// Whether the variable of the entry is shown in the watch list.
        /// </summary>
        public bool IsInWatchlist { get; set; }

        /// <summary>
        /// The output record built for this element when its section is exported.
        /// </summary>
        internal App.Outline.Record Record { get; set; }

        public uint GetIndex()
        {
            return this.Index;
        }

        public VariableElement Clone()
        {
            return (VariableElement)this.MemberwiseClone();
        }

        internal static VariableElement Parse(EsiContext context, XPathNavigator nav)
        {
            VariableElement element = new VariableElement();
            XPathNavigator index = nav.SelectSingleNode(Messages.Cp());
            element.Index = EniFileWriter.ReadIndex(context, index);
            if (index != null)
            {
                element.DependOnSlot = ReadFlag(context, index, DependOnSlotAttribute);
                element.DependOnSlotGroup = ReadFlag(context, index, DependOnSlotGroupAttribute);
            }

            element.Fixed = ReadFlag(context, nav, FixedAttribute);
            string enabledForExport = nav.GetAttribute(EnabledForExportAttribute, string.Empty);
            if (enabledForExport != string.Empty)
            {
                element.EnabledForExport = EniFileWriter.ParseBool(context, enabledForExport);
            }

            element.IsInWatchlist = ReadFlag(context, nav, IsInWatchlistAttribute);
            XPathNavigator subIndex = nav.SelectSingleNode(Messages.CW());
            if (subIndex != null)
            {
                element.SubIndex = EniFileWriter.ReadUInt32(context, subIndex);
            }

            XPathNavigator bitLength = nav.SelectSingleNode(Messages.mT());
            if (bitLength != null)
            {
                element.BitLength = EniFileWriter.ReadUInt32(context, bitLength);
            }

            XPathNavigator name = nav.SelectSingleNode(Messages.Cb());
            if (name != null)
            {
                element.Name = name.Value;
            }

            XPathNavigator comment = nav.SelectSingleNode(Messages.CI());
            if (comment != null)
            {
                element.Comment = comment.Value;
            }

            XPathNavigator dataType = nav.SelectSingleNode(Messages.CM());
            if (dataType != null)
            {
                element.DataType = dataType.Value;
                string scale = dataType.GetAttribute(Messages.mt(), string.Empty);
                if (scale != string.Empty)
                {
                    element.DScale = scale;
                }

                string swap = dataType.GetAttribute(Messages.mU(), string.Empty);
                if (swap != string.Empty)
                {
                    element.SwapData = (Alignment)EniFileWriter.ParseUInt32(swap, context, dataType);
                }
            }

            return element;
        }

        /// <summary>
        /// False when the attribute is absent.
        /// </summary>
        private static bool ReadFlag(EsiContext context, XPathNavigator nav, string name)
        {
            string text = nav.GetAttribute(name, string.Empty);
            return text != string.Empty && EniFileWriter.ParseBool(context, text);
        }

        /// <summary>
        /// Writes the same elements that Parse reads; the optional ones only when they hold a value.
        /// </summary>
        internal void WriteTo(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.iD());
            if (this.Fixed)
            {
                EniFileWriter.WriteBool(writer, FixedAttribute, true);
            }

            EniFileWriter.WriteAttribute(writer, EnabledForExportAttribute, this.EnabledForExport);
            if (this.IsInWatchlist)
            {
                EniFileWriter.WriteBool(writer, IsInWatchlistAttribute, true);
            }

            writer.WriteStartElement(Messages.Cp());
            if (this.DependOnSlot)
            {
                EniFileWriter.WriteBool(writer, DependOnSlotAttribute, true);
            }

            if (this.DependOnSlotGroup)
            {
                EniFileWriter.WriteBool(writer, DependOnSlotGroupAttribute, true);
            }

            writer.WriteString(EniFileWriter.FormatIndex(this.Index));
            writer.WriteEndElement();
            if (this.SubIndex.HasValue)
            {
                writer.WriteElementString(Messages.CW(), this.SubIndex.Value.ToString());
            }

            writer.WriteElementString(Messages.mT(), this.BitLength.ToString());
            if (this.Name != null)
            {
                writer.WriteElementString(Messages.Cb(), this.Name);
            }

            if (this.Comment != null)
            {
                writer.WriteElementString(Messages.CI(), this.Comment);
            }

            if (this.DataType != null)
            {
                writer.WriteStartElement(Messages.CM());
                if (this.DScale != null)
                {
                    writer.WriteAttributeString(Messages.mt(), this.DScale);
                }

                if (this.SwapData != Alignment.First)
                {
                    writer.WriteAttributeString(Messages.mU(), ((uint)this.SwapData).ToString());
                }

                writer.WriteString(this.DataType);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// An excluded process variable (by its index) of a process variable.
    /// </summary>
    internal class Point
    {
        /// <summary>
        /// The index of the excluded process variable.
        /// </summary>
        public uint Value { get; set; }

        public bool IsNegated { get; set; }

        public bool IsExact { get; set; }

        public Point Clone()
        {
            return (Point)this.MemberwiseClone();
        }
    }
}
