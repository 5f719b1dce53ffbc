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
}
