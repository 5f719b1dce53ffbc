namespace App.Engine
{
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.XPath;
    using Topology;

    /// <summary>
    /// One reading or editing session of an engine root, with the ESI record it looks devices up
    /// in.
    /// </summary>
    internal class Session
    {
        public Session(CoreRoot root)
        {
            this.Root = root;
            this.EsiCache = CoreRecord.Create(root);
        }

        public CoreRoot Root { get; private set; }

        public CoreRecord EsiCache { get; private set; }
    }

    /// <summary>
    /// The state of an engine root: the header of the ENI it reads and writes.
    /// </summary>
    internal class EngineState
    {
        public EngineState()
        {
            this.Header = new EniHeader();
        }

        public EniHeader Header { get; private set; }
    }

    /// <summary>
    /// The header part of an ENI, kept as the XML it was read from and written back unchanged.
    /// </summary>
    internal class EniHeader
    {
        public XmlDocument Document { get; private set; }

        public void Parse(EsiContext context, XPathNavigator nav)
        {
            if (nav == null)
            {
                return;
            }

            this.Document = new XmlDocument();
            using (XmlWriter writer = this.Document.CreateNavigator().AppendChild())
            {
                nav.WriteSubtree(writer);
            }
        }

        public void Write(XmlWriter writer)
        {
            if (this.Document != null)
            {
                this.Document.CreateNavigator().WriteSubtree(writer);
            }
        }
    }

    /// <summary>
    /// A run of mapping slots of one group kind that one cyclic command carries: its data length
    /// and working counter, where it starts in the frame and in the logical process image.
    /// </summary>
    internal class Chunk
    {
        public Chunk(GroupKind kind, uint workingCounter)
        {
            this.Kind = kind;
            this.WorkingCounter = workingCounter;
            this.Members = new List<App.Outline.MappingSlot>();
        }

        public GroupKind Kind { get; private set; }

        public uint WorkingCounter { get; set; }

        /// <summary>
        /// The length of the data in bits.
        /// </summary>
        public uint DataLength { get; set; }

        /// <summary>
        /// The bit offset of the data in the frame.
        /// </summary>
        public uint BitOffset { get; set; }

        /// <summary>
        /// The bit offset of the data in the logical process image.
        /// </summary>
        public uint LogicalBitOffset { get; set; }

        public List<App.Outline.MappingSlot> Members { get; private set; }
    }

    /// <summary>
    /// A named setting of a slot and the module binding chosen for it.
    /// </summary>
    internal class Setting
    {
        private string name_;
        private Binding binding_;

        public string GetName() { return name_; }
        public void SetName(string value) { name_ = value; }
        public Binding GetBinding() { return binding_; }
        public void SetBinding(Binding value) { binding_ = value; }
    }

    /// <summary>
    /// Three values of one kind, as read from three child nodes.
    /// </summary>
    internal class ValueTriple
    {
        public uint First { get; set; }

        public uint Second { get; set; }

        public uint Third { get; set; }
    }

    /// <summary>
    /// Holder of the trace variable record.
    /// </summary>
    internal static class Tracing
    {
        /// <summary>
        /// One traced variable: name, bit offset, bit size and data type.
        /// </summary>
        internal class VariableRecord
        {
            public string Name { get; set; }

            public uint BitOffset { get; set; }

            public uint BitSize { get; set; }

            public string DataType { get; set; }
        }
    }
}
