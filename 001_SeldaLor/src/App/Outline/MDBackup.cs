/*
 * Describes initialization commands as settings records, offers a fixed default list of them, and
 * writes each one as an XML element. The XML writer emits a child element only for fields that are
 * set and, for two pairs of fields, writes one field or the other. It also writes any attached
 * validation record, and writes the deadline only when the project's master lacks a given
 * capability. Small helpers turn load modes and validation types into text labels and back. Two
 * timing classes each write their values as one element with child elements.
 */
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
    /// Settings for one initialization command. Most fields are nullable so that the writer can
    /// leave out any element whose value was never set.
    /// </summary>
    internal class SyncMgrConfig
    {
        public const int NotSet = -1;
        public const byte FlagOne = 1;
        public const byte FlagTwo = 2;
        public const byte FlagThree = 3;
        public const byte FlagFour = 4;
        public const byte FlagEight = 8;
        public const byte FlagSixteen = 16;

        /// <summary>
        /// Must not be null, because the writer loops over it with no check. Each category becomes
        /// its own child element, in list order, so duplicates are written twice.
        /// </summary>
        public List<BlockKind> Categories { get; set; }
        public bool? Enabled { get; set; }
        public string Name { get; set; }
        public LoadMode Direction { get; set; }
        public CommandMode Mode { get; set; }
        public uint? StartAddress { get; set; }
        /// <summary>
        /// When set, this wins over the length below, and the writer emits it under a different
        /// element name than the one used for the length.
        /// </summary>
        public uint? ExplicitLength { get; set; }
        public uint Length { get; set; }
        /// <summary>
        /// When this holds at least one byte, it is written as hex and the data length below is
        /// ignored. A null or empty array falls back to writing the data length.
        /// </summary>
        public byte[] Data { get; set; }
        public uint DataLength { get; set; }
        public uint? WriteOffset { get; set; }
        public uint? ReadOffset { get; set; }
        public ValidationRecord Extra { get; set; }
        public uint? Deadline { get; set; }

        /// <summary>
        /// Builds twelve enabled commands, all with the full load mode and start address 0. The
        /// first two are read commands with read offset 0. The other ten are write commands that
        /// all take the given read offset. Some entries give raw bytes and others give only a data
        /// length of 256 or 32.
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
        /// Writes one element named by the given element name. Its children appear in a fixed
        /// order: categories, enabled flag, name as CDATA, direction, mode, address, length, data,
        /// offsets, validation record and deadline. The context must not be null, since its master
        /// is queried near the end.
        /// </summary>
        public void WriteXml(Project context, XmlWriter writer, string elementName = "InitCmd")
        {
            // The method returns before writing anything when the assertion call yields true. This
            // happens for a null writer here and for a null or empty element name below, so no
            // half-open element is left behind.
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
                // The flag is written as one of two fixed labels rather than as the bool's own
                // text, and the element is left out when the flag is unset.
                writer.WriteElementString(Messages.Mk(), this.Enabled.Value ? Messages.T() : Messages.S());
            }
            if (!string.IsNullOrEmpty(this.Name))
            {
                writer.WriteStartElement(Messages.CI());
                writer.WriteCData(this.Name);
                writer.WriteEndElement();
            }
            // A direction whose underlying value is zero is treated as unset and produces no
            // element.
            if (this.Direction != 0)
            {
                writer.WriteElementString(Messages.ML(), DirectionExtensions.ToLabel(this.Direction));
            }
            // The mode is always written as its numeric value, cast to an unsigned integer, and
            // never as a label.
            writer.WriteElementString(Messages.lB(), ((uint)this.Mode).ToString());
            if (this.StartAddress.HasValue)
            {
                writer.WriteElementString(Messages.lC(), this.StartAddress.ToString());
            }
            // If only the length is set, for example 2048 with no explicit length, 2048 goes out
            // under the length element. If the explicit length is set, the plain length is not
            // written at all.
            if (!this.ExplicitLength.HasValue)
            {
                writer.WriteElementString(Messages.lc(), this.Length.ToString());
            }
            else
            {
                writer.WriteElementString(Messages.lD(), this.ExplicitLength.ToString());
            }
            // For example, the default entry with bytes {4, 0} writes a hex element, while an
            // entry with no bytes and a data length of 256 writes the number 256.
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
            // The deadline is written only when the master does not support the second capability,
            // and then only if a deadline is set.
            if (!context.Master.Supports(SoeElements.Capability.Second))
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
        /// <summary>
        /// Maps the fast and full modes to their labels. Any other value, None included, gets a
        /// fallback label, which the parser turns back into None.
        /// </summary>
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
        /// The mode that receives this extension call is ignored, so the result depends only on the
        /// string. Matching is exact and case-sensitive, and a null or unknown string gives None.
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
    /// Writes its two values under the same child element names that the cycle timing uses for its
    /// first two values, inside a different outer element.
    /// </summary>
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
        /// <summary>
        /// The two delays are optional. Each one is written only when it has a value, and always
        /// after the input and output times.
        /// </summary>
        public uint? InputDelay { get; set; }
        public uint? OutputDelay { get; set; }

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
        /// <summary>
        /// Gives each of the seven known validation types its own label, and any other value the
        /// fallback label.
        /// </summary>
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
        /// Tests the seven labels in the same order as the naming switch, using exact string
        /// equality. A string that matches none of them, null included, returns EUndefined, and the
        /// value this extension is called on is not used.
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
