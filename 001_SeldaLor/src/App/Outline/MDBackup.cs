using System.Collections.Generic;
using System.Xml;
using App.Diagnostics;
using App.Engine.Codec;
using EcEniEngine;
using EcResources;
using Localization;
using Topology;
using Logger = EcResources.Logger;

namespace App.Outline
{
    internal class SyncMgrConfig
    {
        public const int NotSet = -1;
        public const byte FlagOne = 1;
        public const byte FlagTwo = 2;
        public const byte FlagThree = 3;
        public const byte FlagFour = 4;
        public const byte FlagEight = 8;
        public const byte FlagSixteen = 16;

        public List<BlockKind> Categories { get; set; }
        public bool? Enabled { get; set; }
        public string Name { get; set; }
        public LoadMode Direction { get; set; }
        public CommandMode Mode { get; set; }
        public uint? StartAddress { get; set; }
        public uint? ExplicitLength { get; set; }
        public uint Length { get; set; }
        public byte[] Data { get; set; }
        public uint DataLength { get; set; }
        public uint? WriteOffset { get; set; }
        public uint? ReadOffset { get; set; }
        public ValidationRecord Extra { get; set; }
        public uint? Deadline { get; set; }

        /// <summary>
        /// Builds the standard start-up command list written for each device. readOffset is applied
        /// to every entry except the first two, which use 0. The order of the array is the order
        /// the commands are written.
        /// </summary>
        public static SyncMgrConfig[] CreateDefaults(uint readOffset)
        {
            return new SyncMgrConfig[]
            {
                new SyncMgrConfig { Categories = new List<BlockKind> { BlockKind.Block1 }, Enabled = true, Name = Messages.ME(), Direction = LoadMode.Full, Mode = CommandMode.Read, StartAddress = 0, ExplicitLength = 304, Data = new byte[2], ReadOffset = 0 },
                new SyncMgrConfig { Categories = new List<BlockKind> { BlockKind.Block1 }, Enabled = true, Name = Messages.ME(), Direction = LoadMode.Full, Mode = CommandMode.Read, StartAddress = 0, ExplicitLength = 304, Data = new byte[2], ReadOffset = 0 },
                new SyncMgrConfig { Categories = new List<BlockKind> { BlockKind.Block1 }, Enabled = true, Name = Messages.Me(), Direction = LoadMode.Full, Mode = CommandMode.Write, StartAddress = 0, ExplicitLength = 512, Data = new byte[] { 4, 0 }, ReadOffset = readOffset },
                new SyncMgrConfig { Categories = new List<BlockKind> { BlockKind.Block1 }, Enabled = true, Name = Messages.MF(), Direction = LoadMode.Full, Mode = CommandMode.Write, StartAddress = 0, ExplicitLength = 16, Data = new byte[2], ReadOffset = readOffset },
                new SyncMgrConfig { Categories = new List<BlockKind> { BlockKind.Block1 }, Enabled = true, Name = Messages.Mf(), Direction = LoadMode.Full, Mode = CommandMode.Write, StartAddress = 0, ExplicitLength = 768, Data = new byte[8], ReadOffset = readOffset },
                new SyncMgrConfig { Categories = new List<BlockKind> { BlockKind.Block1, BlockKind.Block3, BlockKind.Block11, BlockKind.Block6, BlockKind.Block9 }, Enabled = true, Name = Messages.MG(), Direction = LoadMode.Full, Mode = CommandMode.Write, StartAddress = 0, ExplicitLength = 1536, DataLength = 256, ReadOffset = readOffset },
                new SyncMgrConfig { Categories = new List<BlockKind> { BlockKind.Block1 }, Enabled = true, Name = Messages.Mg(), Direction = LoadMode.Full, Mode = CommandMode.Write, StartAddress = 0, ExplicitLength = 2048, DataLength = 256, ReadOffset = readOffset },
                new SyncMgrConfig { Categories = new List<BlockKind> { BlockKind.Block1 }, Enabled = true, Name = Messages.MH(), Direction = LoadMode.Full, Mode = CommandMode.Write, StartAddress = 0, ExplicitLength = 2320, DataLength = 32, ReadOffset = readOffset },
                new SyncMgrConfig { Categories = new List<BlockKind> { BlockKind.Block1 }, Enabled = true, Name = Messages.Mh(), Direction = LoadMode.Full, Mode = CommandMode.Write, StartAddress = 0, ExplicitLength = 2433, Data = new byte[1], ReadOffset = readOffset },
                new SyncMgrConfig { Categories = new List<BlockKind> { BlockKind.Block1 }, Enabled = true, Name = Messages.MI(), Direction = LoadMode.Full, Mode = CommandMode.Write, StartAddress = 0, ExplicitLength = 2352, Data = new byte[] { 0, 16 }, ReadOffset = readOffset },
                new SyncMgrConfig { Categories = new List<BlockKind> { BlockKind.Block1 }, Enabled = true, Name = Messages.Mi(), Direction = LoadMode.Full, Mode = CommandMode.Write, StartAddress = 0, ExplicitLength = 2356, Data = new byte[] { 0, 12 }, ReadOffset = readOffset },
                new SyncMgrConfig { Categories = new List<BlockKind> { BlockKind.Block1 }, Enabled = true, Name = Messages.MJ(), Direction = LoadMode.Full, Mode = CommandMode.Write, StartAddress = 0, ExplicitLength = 259, Data = new byte[1], ReadOffset = readOffset }
            };
        }

        /// <summary>
        /// Writes one command element. Optional fields are written only when set, so a reader must
        /// accept missing elements. context must not be null; only writer and elementName are
        /// checked.
        /// </summary>
        public void WriteXml(Project context, XmlWriter writer, string elementName = "InitCmd")
        {
            // AssertArgument returns true when the check fails, so a true result means nothing is
            // written.
            if (Logger.InternalError.AssertArgument(writer != null, Messages.Mb()))
            {
                return;
            }
            if (Logger.InternalError.AssertArgument(!string.IsNullOrEmpty(elementName), Messages.Mj()))
            {
                return;
            }
            writer.WriteStartElement(elementName);
            foreach (var category in this.Categories)
            {
                writer.WriteElementString(Messages.MK(), KindExtensions.ToLabel(category));
            }
            if (this.Enabled.HasValue)
            {
                writer.WriteElementString(Messages.Mk(), this.Enabled.Value ? Messages.T() : Messages.S());
            }
            if (!string.IsNullOrEmpty(this.Name))
            {
                writer.WriteStartElement(Messages.CI());
                writer.WriteCData(this.Name);
                writer.WriteEndElement();
            }
            // The enum value 0 means no direction, and the element is left out.
            if (this.Direction != 0)
            {
                writer.WriteElementString(Messages.ML(), DirectionExtensions.ToLabel(this.Direction));
            }
            writer.WriteElementString(Messages.lB(), ((uint)this.Mode).ToString());
            if (this.StartAddress.HasValue)
            {
                writer.WriteElementString(Messages.lC(), this.StartAddress.ToString());
            }
            // ExplicitLength, when set, replaces Length, and only one of the two elements is
            // written.
            if (!this.ExplicitLength.HasValue)
            {
                writer.WriteElementString(Messages.lc(), this.Length.ToString());
            }
            else
            {
                writer.WriteElementString(Messages.lD(), this.ExplicitLength.ToString());
            }
            // Raw bytes take precedence. DataLength is written only when Data is null or empty, so
            // an entry gives either a byte count or the bytes themselves.
            if (this.Data == null || this.Data.Length == 0)
            {
                writer.WriteElementString(Messages.ld(), this.DataLength.ToString());
            }
            else
            {
                writer.WriteElementString(Messages.cM(), EniFileWriter.ToHex(this.Data));
            }
            if (this.WriteOffset.HasValue)
            {
                writer.WriteElementString(Messages.lE(), this.WriteOffset.ToString());
            }
            if (this.ReadOffset.HasValue)
            {
                writer.WriteElementString(Messages.Ml(), this.ReadOffset.ToString());
            }
            if (this.Extra != null)
            {
                this.Extra.WriteXml(writer);
            }
            // The deadline is written only for targets without Level2 capability; for those
            // targets it is dropped even when it is set.
            if (!context.Target.Supports(TargetInfo.Capability.Level2))
            {
                if (this.Deadline.HasValue)
                {
                    writer.WriteElementString(Messages.Md(), this.Deadline.ToString());
                }
            }
            writer.WriteEndElement();
        }
    }

    internal static class DirectionExtensions
    {
        public static string ToLabel(this LoadMode mode)
        {
            switch (mode)
            {
                case LoadMode.Fast:
                    return Messages.MM();
                case LoadMode.Full:
                    return Messages.Mm();
                default:
                    return Messages.MN();
            }
        }

        /// <summary>
        /// The mode argument is ignored and only value decides the result. Any unknown or null text
        /// gives LoadMode.None. This is not a round trip with ToLabel for None, because ToLabel
        /// writes the default label for it.
        /// </summary>
        public static LoadMode Parse(this LoadMode mode, string value)
        {
            if (value == Messages.MM())
            {
                return LoadMode.Fast;
            }
            else if (value == Messages.Mm())
            {
                return LoadMode.Full;
            }
            return LoadMode.None;
        }
    }

    /// <summary>
    /// Holds the per-device mailbox, timing and section settings. Apply must run before WriteXml so
    /// that the offsets and sections come from the current source.
    /// </summary>
    internal class SlaveSettings2
    {
        public SlaveContext Source { get; set; }
        public FixedTiming Header { get; set; }
        public CycleTiming Inputs { get; set; }
        public FixedTiming Outputs { get; set; }
        public CycleTiming Timing { get; set; }
        public OdIndexHelper Mailbox { get; set; }
        public RecordSet MailboxOut { get; set; }
        public ProcessSection Process { get; set; }
        public StatusSection Status { get; set; }
        public ConfigSection Config { get; set; }
        public Header Diagnosis { get; set; }

        /// <summary>
        /// Outputs, Timing and the optional sections stay null until Apply fills them.
        /// </summary>
        public SlaveSettings2(SlaveContext source)
        {
            this.Source = source;
            this.Inputs = new CycleTiming();
            this.Header = new FixedTiming();
        }

        public void Apply()
        {
            var root = this.Source.Slave.Project.Core;
            var queue = this.Source.Slave.Queue;
            var info = this.Source.Slave.Esi;
            var syncManagers = info.SyncManagers;
            var outIndex = IndexAllocator.FindIndex(syncManagers, SourceKind.Source1);
            if (outIndex == -1)
            {
                root.Report(EcEniEngine.EcEniEngineCode.EErrNoMailboxOutSyncMgrConfigured, new object[] { this.Source.Slave.Queue.Name });
                return;
            }
            var inIndex = IndexAllocator.FindIndex(syncManagers, SourceKind.Source2);
            if (inIndex == -1)
            {
                root.Report(EcEniEngine.EcEniEngineCode.EErrNoMailboxInSyncMgrConfigured, new object[] { this.Source.Slave.Queue.Name });
                return;
            }
            // Mailbox areas start from the device description's sync managers; a missing Size
            // counts as 0. Both sync managers must exist, or Apply reports the error and returns
            // before any field is set, leaving the Header and Inputs from the constructor or from
            // an earlier Apply.
            this.Header.ReadTime = syncManagers[outIndex].Start;
            this.Header.WriteTime = syncManagers[outIndex].Size ?? 0;
            this.Inputs.InputTime = syncManagers[inIndex].Start;
            this.Inputs.OutputTime = syncManagers[inIndex].Size ?? 0;
            // A configured queue size overrides the size taken from the sync manager. The input
            // area is then pushed past the end of the output area so the two cannot overlap: with
            // ReadTime 4096 and an override of 512, an InputTime below 4608 becomes 4608.
            if (queue.OutSize != null)
            {
                this.Header.WriteTime = queue.OutSize ?? 0;
                // Only an input area that starts inside the output area is moved; one that already
                // starts later stays where it is. The sum is uint and wraps on overflow.
                if (this.Inputs.InputTime < this.Header.ReadTime + this.Header.WriteTime)
                {
                    this.Inputs.InputTime = this.Header.ReadTime + this.Header.WriteTime;
                }
            }
            // The input size override does not move any start address, because nothing shown is
            // placed after the input area.
            if (queue.InSize != null)
            {
                this.Inputs.OutputTime = queue.InSize ?? 0;
            }
            // InputDelay is cleared on every call so that a poll time from an earlier Apply does
            // not survive a change of queue kind.
            this.Inputs.InputDelay = null;
            if (queue.Kind == FlagKind.Flag1)
            {
                this.Inputs.InputDelay = queue.PollTime;
            }
            var timing = info.Timing;
            if (timing != null && timing.Bytes != null)
            {
                if (this.Outputs == null)
                {
                    this.Outputs = new FixedTiming();
                }
                // The timing bytes are read as little-endian 16-bit pairs: for example bytes
                // 0x00,0x10 at [0],[1] give 0x1000 = 4096. At least 8 bytes are needed, or this
                // throws IndexOutOfRange.
                this.Outputs.ReadTime = (uint)timing.Bytes[1] << 8 | timing.Bytes[0];
                this.Outputs.WriteTime = (uint)timing.Bytes[3] << 8 | timing.Bytes[2];
                if (this.Timing == null)
                {
                    this.Timing = new CycleTiming();
                }
                this.Timing.InputTime = (uint)timing.Bytes[5] << 8 | timing.Bytes[4];
                this.Timing.OutputTime = (uint)timing.Bytes[7] << 8 | timing.Bytes[6];
            }
            else
            {
                // Outputs and Timing are set or cleared together. WriteXml checks only Outputs
                // before it writes Timing, so a non-null Outputs with a null Timing would throw.
                this.Outputs = null;
                this.Timing = null;
            }
            // Each optional section follows the same rule. An existing section object is kept and
            // rebuilt, and it is dropped when its source is null, so calling Apply again reflects
            // the current source.
            if (this.Source.MailboxSource != null)
            {
                if (this.Mailbox == null)
                {
                    this.Mailbox = new OdIndexHelper(this.Source.MailboxSource);
                }
                this.Mailbox.Build();
            }
            else
            {
                this.Mailbox = null;
            }
            if (this.Source.MailboxOutSource != null)
            {
                if (this.MailboxOut == null)
                {
                    this.MailboxOut = new RecordSet(this.Source.MailboxOutSource);
                }
                this.MailboxOut.Build();
            }
            else
            {
                this.MailboxOut = null;
            }
            if (this.Source.ProcessSource != null)
            {
                if (this.Process == null)
                {
                    this.Process = new ProcessSection(this.Source.ProcessSource);
                }
                this.Process.Build();
            }
            else
            {
                this.Process = null;
            }
            if (this.Source.StatusSource != null)
            {
                if (this.Status == null)
                {
                    this.Status = new StatusSection(this.Source.StatusSource);
                }
                this.Status.Build();
            }
            else
            {
                this.Status = null;
            }
            if (this.Source.ConfigSource != null)
            {
                if (this.Config == null)
                {
                    this.Config = new ConfigSection(this.Source.ConfigSource);
                }
                this.Config.Build();
            }
            else
            {
                this.Config = null;
            }
            if (this.Source.DiagnosisSource != null)
            {
                if (this.Diagnosis == null)
                {
                    this.Diagnosis = new Header(this.Source.DiagnosisSource);
                }
                // Diagnosis is refreshed through Reset, not Build.
                this.Diagnosis.Reset();
            }
            else
            {
                this.Diagnosis = null;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Presence flags for all sections are written first, in a fixed order, and the section
            // bodies follow in a different fixed order. Changing either order changes the output
            // document.
            writer.WriteStartElement(Messages.Lj());
            if (this.Source.Enabled.HasValue)
            {
                writer.WriteAttributeString(Messages.Mq(), this.Source.Enabled.Value ? Messages.kG() : Messages.kf());
            }
            // Header and Inputs are created in the constructor and never set to null, so they are
            // always written.
            this.Header.WriteXml(writer);
            this.Inputs.WriteXml(writer);
            if (this.Outputs != null)
            {
                writer.WriteStartElement(Messages.MR());
                this.Outputs.WriteXml(writer);
                this.Timing.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (this.Process != null)
            {
                writer.WriteElementString(Messages.gP(), Messages.FL());
            }
            if (this.Status != null)
            {
                writer.WriteElementString(Messages.gP(), Messages.cW());
            }
            if (this.Mailbox != null)
            {
                writer.WriteElementString(Messages.gP(), Messages.LK());
            }
            if (this.MailboxOut != null)
            {
                writer.WriteElementString(Messages.gP(), Messages.FM());
            }
            if (this.Config != null)
            {
                writer.WriteElementString(Messages.gP(), Messages.Fl());
            }
            if (this.Diagnosis != null)
            {
                writer.WriteElementString(Messages.gP(), Messages.Fm());
            }
            if (this.Mailbox != null)
            {
                this.Mailbox.WriteXml(writer);
            }
            if (this.MailboxOut != null)
            {
                this.MailboxOut.WriteXml(writer);
            }
            if (this.Process != null)
            {
                this.Process.WriteXml(writer);
            }
            if (this.Status != null)
            {
                this.Status.WriteXml(writer);
            }
            if (this.Config != null)
            {
                this.Config.WriteXml(writer);
            }
            if (this.Diagnosis != null)
            {
                this.Diagnosis.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
    }

    internal class FixedTiming
    {
        public uint ReadTime { get; set; }
        public uint WriteTime { get; set; }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.Mr());
            writer.WriteElementString(Messages.MS(), this.ReadTime.ToString());
            writer.WriteElementString(Messages.Ms(), this.WriteTime.ToString());
            writer.WriteEndElement();
        }
    }

    internal class CycleTiming
    {
        public uint InputTime { get; set; }
        public uint OutputTime { get; set; }
        public uint? InputDelay { get; set; }
        public uint? OutputDelay { get; set; }

        /// <summary>
        /// The delays are written only when set. Apply always clears InputDelay and sets it only
        /// for Flag1 queues.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.MT());
            writer.WriteElementString(Messages.MS(), this.InputTime.ToString());
            writer.WriteElementString(Messages.Ms(), this.OutputTime.ToString());
            if (this.InputDelay.HasValue)
            {
                writer.WriteElementString(Messages.Mt(), this.InputDelay.ToString());
            }
            if (this.OutputDelay.HasValue)
            {
                writer.WriteElementString(Messages.MU(), this.OutputDelay.ToString());
            }
            writer.WriteEndElement();
        }
    }
}

namespace EcEniEngine
{
    public static class EcValidateTypeHelper
    {
        public static string GetName(this EcValidateType input)
        {
            switch (input)
            {
                case EcValidateType.EEqual:
                    return Messages.Mn();
                case EcValidateType.ENotEqual:
                    return Messages.MO();
                case EcValidateType.EEqualOrGreater:
                    return Messages.Mo();
                case EcValidateType.EEqualOrLower:
                    return Messages.MP();
                case EcValidateType.EGreater:
                    return Messages.Mp();
                case EcValidateType.ELower:
                    return Messages.MQ();
                case EcValidateType.ENotCompared:
                    return Messages.fS();
                default:
                    return Messages.MN();
            }
        }

        /// <summary>
        /// The input argument is ignored. Comparison is ordinal and case-sensitive, and unmatched
        /// or null text gives EUndefined. GetName maps EUndefined and any unknown value to the
        /// default label, so that value does not round-trip.
        /// </summary>
        public static EcValidateType Parse(this EcValidateType input, string value)
        {
            if (value == Messages.Mn())
            {
                return EcValidateType.EEqual;
            }
            if (value == Messages.MO())
            {
                return EcValidateType.ENotEqual;
            }
            if (value == Messages.Mo())
            {
                return EcValidateType.EEqualOrGreater;
            }
            if (value == Messages.MP())
            {
                return EcValidateType.EEqualOrLower;
            }
            if (value == Messages.Mp())
            {
                return EcValidateType.EGreater;
            }
            if (value == Messages.MQ())
            {
                return EcValidateType.ELower;
            }
            if (value == Messages.fS())
            {
                return EcValidateType.ENotCompared;
            }
            return EcValidateType.EUndefined;
        }
    }
}
