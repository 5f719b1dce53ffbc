namespace App.Engine.Codec
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.XPath;
    using App.Engine.Models;
    using Topology;
    using Messages = global::Localization.Messages;

    /// <summary>
    /// One module that can be placed into a slot: its identity, group key, default data, process
    /// variables, init commands and object dictionary.
    /// </summary>
    internal class SlotDefinition
    {
        /// <summary>
        /// The element holding the safety parameter mapping of the module.
        /// </summary>
        private const string SafetyParaMappingElement = "SafetyParaMapping";

        /// <summary>
        /// All four lists start empty, so Read and WriteXml can add to them and enumerate them
        /// without null checks.
        /// </summary>
        public SlotDefinition()
        {
            this.PrimaryVariables = new List<ProcessVariable>();
            this.SecondaryVariables = new List<ProcessVariable>();
            this.Commands = new List<CoeCommand>();
            this.SafetyParaMapping = new List<ProcessVariable>();
        }

        public uint Id { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string GroupKey { get; set; }

        public byte[] DefaultData { get; set; }

        public uint PatternIndex { get; set; }

        public List<ProcessVariable> PrimaryVariables { get; private set; }

        public List<ProcessVariable> SecondaryVariables { get; private set; }

        public List<CoeCommand> Commands { get; private set; }

        /// <summary>
        /// The process variables of the module's safety parameter mapping.
        /// </summary>
        public List<ProcessVariable> SafetyParaMapping { get; private set; }

        public CoeDeviceInfo Device { get; set; }

        public uint GetId()
        {
            return this.Id;
        }

        public string GetName()
        {
            return this.Name;
        }

        public string GetDescription()
        {
            return this.Description;
        }

        public string GetGroupKey()
        {
            return this.GroupKey;
        }

        public byte[] GetDefaultData()
        {
            return this.DefaultData;
        }

        /// <summary>
        /// Reads one module element. Absent attributes leave Id and PatternIndex at 0 and GroupKey
        /// null. Absent child elements leave Name, Title, Description, DefaultData and Device null.
        /// </summary>
        internal static SlotDefinition Read(EsiContext context, XPathNavigator nav)
        {
            SlotDefinition slot = new SlotDefinition();
            string text = nav.GetAttribute(Messages.SlotIdAttribute(), string.Empty);
            if (text != string.Empty)
            {
                slot.Id = EniFileWriter.ParseUInt32(text, context, nav);
            }

            text = nav.GetAttribute(Messages.SlotGroupAttribute(), string.Empty);
            if (text != string.Empty)
            {
                slot.GroupKey = text;
            }

            text = nav.GetAttribute(Messages.SlotPatternAttribute(), string.Empty);
            if (text != string.Empty)
            {
                slot.PatternIndex = EniFileWriter.ParseUInt32(text, context, nav);
            }

            // An empty element still gives an empty string; only a missing element gives null.
            XPathNavigator node = nav.SelectSingleNode(Messages.Cb());
            slot.Name = node != null ? node.Value : null;
            node = nav.SelectSingleNode(Messages.SlotTitleElement());
            slot.Title = node != null ? node.Value : null;
            node = nav.SelectSingleNode(Messages.CI());
            slot.Description = node != null ? node.Value : null;
            node = nav.SelectSingleNode(Messages.SlotDataElement());
            if (node != null)
            {
                slot.DefaultData = EniFileWriter.DecodeBytes(node.Value);
            }

            // Messages.LI() entries are read as Region.Second and Messages.Li() entries as
            // Region.First. WriteXml also writes the secondary list first, so the element order is
            // kept.
            slot.SecondaryVariables.AddRange(ProcessVariable.ReadAll(context, Region.Second, nav.Select(Messages.LI())));
            slot.PrimaryVariables.AddRange(ProcessVariable.ReadAll(context, Region.First, nav.Select(Messages.Li())));
            // Commands are appended to the existing list rather than returned.
            CoeCommand.LoadAll(context, slot.Commands, nav.Select(Messages.ElemCommand()));
            // Only a direct child named SafetyParaMapping is looked at. Its variables are read
            // with the same two selectors and regions as the module's own, secondary first.
            node = nav.SelectSingleNode(SafetyParaMappingElement);
            if (node != null)
            {
                slot.SafetyParaMapping.AddRange(ProcessVariable.ReadAll(context, Region.Second, node.Select(Messages.LI())));
                slot.SafetyParaMapping.AddRange(ProcessVariable.ReadAll(context, Region.First, node.Select(Messages.Li())));
            }

            node = nav.SelectSingleNode(Messages.jT());
            if (node != null)
            {
                slot.Device = CoeDeviceInfo.Resolve(context, node);
            }

            return slot;
        }

        /// <summary>
        /// Attributes go out before any child element, as XmlWriter requires. Id and PatternIndex
        /// are always written, so an absent attribute comes back as "0" on the next read.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.SlotElement());
            writer.WriteAttributeString(Messages.SlotIdAttribute(), this.Id.ToString());
            if (this.GroupKey != null)
            {
                writer.WriteAttributeString(Messages.SlotGroupAttribute(), this.GroupKey);
            }

            writer.WriteAttributeString(Messages.SlotPatternAttribute(), this.PatternIndex.ToString());
            // Name is written even when null, as an empty element, and the next Read returns it as
            // an empty string.
            writer.WriteElementString(Messages.Cb(), this.Name);
            if (this.Title != null)
            {
                writer.WriteElementString(Messages.SlotTitleElement(), this.Title);
            }

            if (this.Description != null)
            {
                writer.WriteElementString(Messages.CI(), this.Description);
            }

            if (this.DefaultData != null)
            {
                writer.WriteElementString(Messages.SlotDataElement(), EniFileWriter.EncodeBytes(this.DefaultData));
            }

            ProcessVariable.WriteAll(writer, this.SecondaryVariables);
            ProcessVariable.WriteAll(writer, this.PrimaryVariables);
            foreach (CoeCommand command in this.Commands)
            {
                command.Save(writer);
            }

            // An empty SafetyParaMapping element from the input is not written back.
            if (this.SafetyParaMapping.Count > 0)
            {
                writer.WriteStartElement(SafetyParaMappingElement);
                ProcessVariable.WriteAll(writer, this.SafetyParaMapping);
                writer.WriteEndElement();
            }

            if (this.Device != null)
            {
                this.Device.WriteTo(writer);
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// A named list of module definitions, as read from one module file.
    /// </summary>
    internal class SlotDefinitionList : List<SlotDefinition>
    {
        public SlotDefinitionList(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Appends without clearing, so loading the same navigator twice adds each module twice. A
        /// null navigator leaves the list unchanged.
        /// </summary>
        internal void Load(EsiContext context, XPathNavigator nav)
        {
            if (nav == null)
            {
                return;
            }

            XPathNodeIterator slots = nav.Select(Messages.SlotElement());
            while (slots.MoveNext())
            {
                this.Add(SlotDefinition.Read(context, slots.Current));
            }
        }

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.SlotListElement());
            writer.WriteAttributeString(Messages.Cb(), this.Name);
            foreach (SlotDefinition slot in this)
            {
                slot.WriteXml(writer);
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// The module lists already read, keyed by their file name (plus limit suffix).
    /// </summary>
    internal class SlotListCache
    {
        public SlotListCache()
        {
            this.Lists = new Dictionary<string, SlotDefinitionList>();
        }

        public Dictionary<string, SlotDefinitionList> Lists { get; private set; }

        /// <summary>
        /// Lists are written in the dictionary's enumeration order, which Dictionary does not
        /// define as insertion order.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            foreach (SlotDefinitionList list in this.Lists.Values)
            {
                list.WriteXml(writer);
            }
        }
    }

    internal class SlotListCollection : List<SlotDefinitionList>
    {
    }

    /// <summary>
    /// One slot: how many instances it has, which module groups it accepts (its cells) and the
    /// index increments of the objects placed into it.
    /// </summary>
    internal class Grid
    {
        public Grid(Section section)
        {
            this.Section = section;
            this.Cells = new List<GridCell>();
        }

        public Section Section { get; private set; }

        public string Name { get; set; }

        public string Key { get; set; }

        public uint Quantity { get; set; }

        public uint Level { get; set; }

        public uint Column { get; set; }

        public uint EntryRowStride { get; set; }

        public uint EntryColumnStride { get; set; }

        public uint VariableRowStride { get; set; }

        public uint VariableColumnStride { get; set; }

        public byte[] DefaultPayload { get; set; }

        public List<GridCell> Cells { get; private set; }

        public List<GridCell> GetCells()
        {
            return this.Cells;
        }

        public string GetName()
        {
            return this.Name;
        }

        public string GetKey()
        {
            return this.Key;
        }

        public Section GetSection()
        {
            return this.Section;
        }

        public byte[] GetDefaultPayload()
        {
            return this.DefaultPayload;
        }

        /// <summary>
        /// A slot without cells accepts every module; otherwise the module's group key must be
        /// one of the cell keys.
        /// </summary>
        public bool Matches(SlotDefinition item)
        {
            return this.Cells.Count == 0 || this.Cells.Any(cell => cell.GetKey() == item.GetGroupKey());
        }

        /// <summary>
        /// Unlike Matches, a slot without cells contains no module. A cell read by Import has at
        /// least an empty-string key, so a module whose group key is null never equals it.
        /// </summary>
        public bool Contains(SlotDefinition item)
        {
            return this.Cells.Any(cell => cell.GetKey() == item.GetGroupKey());
        }

        internal static Grid Import(EsiContext context, XPathNavigator nav, Section section)
        {
            Grid grid = new Grid(section);
            XPathNavigator node = nav.SelectSingleNode(Messages.Cb());
            grid.Name = node != null ? node.Value : null;
            // An absent key attribute becomes null for the slot. For a cell below it, the key
            // stays the empty string.
            string text = nav.GetAttribute(Messages.GridKeyAttribute(), string.Empty);
            grid.Key = text != string.Empty ? text : null;
            // Each numeric attribute that is absent reads as 0. Export always writes all seven, so
            // absent and 0 cannot be told apart afterwards.
            grid.Quantity = ReadAttribute(context, nav, Messages.GridQuantityAttribute());
            grid.Level = ReadAttribute(context, nav, Messages.GridLevelAttribute());
            grid.Column = ReadAttribute(context, nav, Messages.GridColumnAttribute());
            grid.EntryRowStride = ReadAttribute(context, nav, Messages.GridEntryRowStrideAttribute());
            grid.EntryColumnStride = ReadAttribute(context, nav, Messages.GridEntryColumnStrideAttribute());
            grid.VariableRowStride = ReadAttribute(context, nav, Messages.GridVariableRowStrideAttribute());
            grid.VariableColumnStride = ReadAttribute(context, nav, Messages.GridVariableColumnStrideAttribute());
            node = nav.SelectSingleNode(Messages.SlotDataElement());
            if (node != null)
            {
                grid.DefaultPayload = EniFileWriter.DecodeBytes(node.Value);
            }

            // Cells are added in document order, and Export writes them in that order.
            XPathNodeIterator cells = nav.Select(Messages.GridCellElement());
            while (cells.MoveNext())
            {
                GridCell cell = new GridCell();
                cell.Key = cells.Current.GetAttribute(Messages.GridKeyAttribute(), string.Empty);
                // The label is the cell node's full string value, the text of all its descendants
                // joined.
                cell.Label = cells.Current.Value;
                // Cell data comes from an attribute, unlike the slot's own default data, which is
                // a child element. Export writes the same attribute name.
                string data = cells.Current.GetAttribute(Messages.SlotDataElement(), string.Empty);
                if (data != string.Empty)
                {
                    cell.Data = EniFileWriter.DecodeBytes(data);
                }

                grid.Cells.Add(cell);
            }

            return grid;
        }

        private static uint ReadAttribute(EsiContext context, XPathNavigator nav, string name)
        {
            string text = nav.GetAttribute(name, string.Empty);
            return text != string.Empty ? EniFileWriter.ParseUInt32(text, context, nav) : 0u;
        }

        /// <summary>
        /// Attributes come before the name and data elements, and in each cell before the label
        /// text, since XmlWriter accepts no attribute once content has started.
        /// </summary>
        internal void Export(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.GridPath());
            if (this.Key != null)
            {
                writer.WriteAttributeString(Messages.GridKeyAttribute(), this.Key);
            }

            writer.WriteAttributeString(Messages.GridQuantityAttribute(), this.Quantity.ToString());
            writer.WriteAttributeString(Messages.GridLevelAttribute(), this.Level.ToString());
            writer.WriteAttributeString(Messages.GridColumnAttribute(), this.Column.ToString());
            writer.WriteAttributeString(Messages.GridEntryRowStrideAttribute(), this.EntryRowStride.ToString());
            writer.WriteAttributeString(Messages.GridEntryColumnStrideAttribute(), this.EntryColumnStride.ToString());
            writer.WriteAttributeString(Messages.GridVariableRowStrideAttribute(), this.VariableRowStride.ToString());
            writer.WriteAttributeString(Messages.GridVariableColumnStrideAttribute(), this.VariableColumnStride.ToString());
            writer.WriteElementString(Messages.Cb(), this.Name);
            if (this.DefaultPayload != null)
            {
                writer.WriteElementString(Messages.SlotDataElement(), EniFileWriter.EncodeBytes(this.DefaultPayload));
            }

            foreach (GridCell cell in this.Cells)
            {
                writer.WriteStartElement(Messages.GridCellElement());
                writer.WriteAttributeString(Messages.GridKeyAttribute(), cell.Key);
                if (cell.Data != null)
                {
                    writer.WriteAttributeString(Messages.SlotDataElement(), EniFileWriter.EncodeBytes(cell.Data));
                }

                writer.WriteString(cell.Label);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// One module group a slot accepts, with its label and default data.
    /// </summary>
    internal class GridCell
    {
        public string Key { get; set; }

        public string Label { get; set; }

        public byte[] Data { get; set; }

        public string GetKey()
        {
            return this.Key;
        }

        public string GetLabel()
        {
            return this.Label;
        }

        public byte[] GetData()
        {
            return this.Data;
        }
    }

    /// <summary>
    /// A named tag of the slot section for one key and level, with optional payload.
    /// </summary>
    internal class GridEntry
    {
        public string Name { get; set; }

        public string Key { get; set; }

        public uint Level { get; set; }

        public byte[] Payload { get; set; }

        public string GetName()
        {
            return this.Name;
        }

        public string GetKey()
        {
            return this.Key;
        }

        public byte[] GetPayload()
        {
            return this.Payload;
        }

        /// <summary>
        /// Same defaults as Grid.Import: an absent key gives null, an absent level gives 0, and
        /// absent name and data give null.
        /// </summary>
        internal static GridEntry Import(EsiContext context, XPathNavigator nav)
        {
            GridEntry entry = new GridEntry();
            XPathNavigator node = nav.SelectSingleNode(Messages.Cb());
            entry.Name = node != null ? node.Value : null;
            string text = nav.GetAttribute(Messages.GridKeyAttribute(), string.Empty);
            entry.Key = text != string.Empty ? text : null;
            text = nav.GetAttribute(Messages.GridLevelAttribute(), string.Empty);
            if (text != string.Empty)
            {
                entry.Level = EniFileWriter.ParseUInt32(text, context, nav);
            }

            node = nav.SelectSingleNode(Messages.SlotDataElement());
            if (node != null)
            {
                entry.Payload = EniFileWriter.DecodeBytes(node.Value);
            }

            return entry;
        }

        internal void Export(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.GridEntryPath());
            if (this.Key != null)
            {
                writer.WriteAttributeString(Messages.GridKeyAttribute(), this.Key);
            }

            // Level is always written, so an entry read without a level attribute comes back with
            // "0".
            writer.WriteAttributeString(Messages.GridLevelAttribute(), this.Level.ToString());
            writer.WriteElementString(Messages.Cb(), this.Name);
            if (this.Payload != null)
            {
                writer.WriteElementString(Messages.SlotDataElement(), EniFileWriter.EncodeBytes(this.Payload));
            }

            writer.WriteEndElement();
        }
    }
}
