namespace App.Diagnostics
{
    using System.Collections.Generic;
    using System.Xml;
    using App.Engine.Codec;
    using App.Outline;
    using Messages = global::Localization.Messages;

    /// <summary>
    /// The command code of a cyclic command, written as its number.
    /// </summary>
    internal enum Code
    {
        Value0,
        Value1,
        Value2,
        Value3,
        Value4,
        Value5,
        Value6,
        Value7,
        Value8,
        Value9,
        Value10,
        Value11,
        Value12,
        Value13
    }

    /// <summary>
    /// What a cyclic command is used for, written as its number.
    /// </summary>
    internal enum Mode
    {
        Value0,
        Value1,
        Value2,
        Value3,
        Value4,
        Value5,
        Value6,
        Value7,
        Value8,
        Value9
    }

    /// <summary>
    /// One row of a frame report.
    /// </summary>
    internal abstract class ReportRow
    {
        public abstract void Write(XmlWriter writer);
    }

    /// <summary>
    /// The rows of one frame report.
    /// </summary>
    internal class ReportRowList : List<ReportRow>
    {
        public ReportRowList(ReportWriter owner)
        {
            this.Owner = owner;
        }

        public ReportWriter Owner { get; private set; }
    }

    /// <summary>
    /// A bit range copied from one place of the process image to another.
    /// </summary>
    internal class CopyInfo
    {
        public uint SourceBit { get; set; }

        public uint DestinationBit { get; set; }

        public uint BitSize { get; set; }

        /// <summary>
        /// Set once the destination has been moved by the offset of its segment.
        /// </summary>
        public bool IsApplied { get; set; }
    }

    /// <summary>
    /// One cyclic command of a frame: its code, address, length, offsets in the process image,
    /// the states it is sent in and the copy ranges it carries.
    /// </summary>
    internal class Command : ReportRow
    {
        public Command()
        {
            this.States = new List<LevelKind>();
            this.CopyInfos = new List<CopyInfo>();
            this.Segments = new List<MappingSlot>();
        }

        public List<LevelKind> States { get; set; }

        public string Comment { get; set; }

        public Code CommandType { get; set; }

        public uint SlaveAddress { get; set; }

        public uint Offset { get; set; }

        public uint LogicalAddress { get; set; }

        public uint DataLength { get; set; }

        public int Count { get; set; }

        public uint InputOffset { get; set; }

        public uint OutputOffset { get; set; }

        public Mode Mode { get; set; }

        public List<MappingSlot> Segments { get; set; }

        public List<CopyInfo> CopyInfos { get; set; }

        /// <summary>
        /// The mapping slots whose data the command carries (the same list as Segments).
        /// </summary>
        public List<MappingSlot> Slots
        {
            get { return this.Segments; }
            set { this.Segments = value; }
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.CommandElement());
            foreach (LevelKind state in this.States)
            {
                writer.WriteElementString(Messages.CommandStateElement(), ((int)state).ToString());
            }

            if (this.Comment != null)
            {
                writer.WriteElementString(Messages.CI(), this.Comment);
            }

            writer.WriteElementString(Messages.CommandCodeElement(), ((int)this.CommandType).ToString());
            writer.WriteElementString(Messages.CommandAddressElement(), this.SlaveAddress.ToString());
            writer.WriteElementString(Messages.CommandOffsetElement(), this.Offset.ToString());
            writer.WriteElementString(Messages.CommandLogicalAddressElement(), this.LogicalAddress.ToString());
            writer.WriteElementString(Messages.CommandDataLengthElement(), this.DataLength.ToString());
            writer.WriteElementString(Messages.CommandCountElement(), this.Count.ToString());
            writer.WriteElementString(Messages.CommandInputOffsetElement(), this.InputOffset.ToString());
            writer.WriteElementString(Messages.CommandOutputOffsetElement(), this.OutputOffset.ToString());
            foreach (CopyInfo info in this.CopyInfos)
            {
                writer.WriteStartElement(Messages.CommandCopyInfoElement());
                writer.WriteElementString(Messages.CommandSourceBitElement(), info.SourceBit.ToString());
                writer.WriteElementString(Messages.CommandDestinationBitElement(), info.DestinationBit.ToString());
                writer.WriteElementString(Messages.CommandBitSizeElement(), info.BitSize.ToString());
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// The text the comment of a generated command names its code with.
    /// </summary>
    internal static class CommandNames
    {
        public static string Describe(Code code)
        {
            return ((int)code).ToString();
        }
    }

    /// <summary>
    /// A cyclic block: the frames sent in one cycle.
    /// </summary>
    internal class CyclicBlock
    {
        public CyclicBlock()
        {
            this.Frames = new List<ReportWriter>();
        }

        /// <summary>
        /// A block of the project for one cyclic task (null: the default task).
        /// </summary>
        public CyclicBlock(Project project, SlaveRecord task)
            : this()
        {
            this.Project = project;
            this.Task = task;
        }

        public Project Project { get; private set; }

        /// <summary>
        /// The cyclic task the frames are sent in; its cycle time is written with the block.
        /// </summary>
        public SlaveRecord Task { get; private set; }

        public List<ReportWriter> Frames { get; private set; }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.CyclicElement());
            if (this.Task != null && this.Task.CycleTime.HasValue)
            {
                writer.WriteElementString(Messages.CycleTimeElement(), this.Task.CycleTime.Value.ToString());
            }
            foreach (ReportWriter frame in this.Frames)
            {
                frame.WriteTo(writer);
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// The rows of the frame report that belong to one slave.
    /// </summary>
    internal class Assignment
    {
        public Assignment(Context slave)
        {
            this.Slave = slave;
            this.Links = new List<AssignmentLink>();
        }

        public Context Slave { get; private set; }

        public List<AssignmentLink> Links { get; private set; }
    }

    internal class AssignmentLink
    {
        public ReportRow Row { get; set; }
    }
}
