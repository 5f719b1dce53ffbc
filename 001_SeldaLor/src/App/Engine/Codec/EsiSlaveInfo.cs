/*
 * Holds the description of one device, read from a slave XML element and written back as one.
 * LoadFromDocument reads the element's attributes and base children (identity, texts,
 * presentation, range) and the further attributes. It then hands each sub-list to the reader of
 * its own type, resolves the dependency slot lists through the project's shared SlotListCache,
 * copies the document subtree and finally derives Status from Filters and Dependencies. WriteTo
 * writes the same parts in nearly the same order. The shared state is the Source context, whose
 * options the IsEnabled setter and the header step change, and the cache keyed by list name plus
 * Limit. The parts that rely on the incremental-id handling need IsCompact to be read before the
 * identity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using EcResources;
using Logger = EcResources.Logger;
using App.Diagnostics;
using Localization;
using Topology;

namespace App.Engine.Codec
{
    /// <summary>
    /// One device description: plain settings filled by the readers below, lists loaded from child
    /// elements, and a few derived flags computed from them.
    /// </summary>
    internal class EsiSlaveInfo
    {
        /// <summary>
        /// Backing value of IsEnabled; the property setter keeps Source.Options.IsSuppressed equal
        /// to its negation.
        /// </summary>
        private bool isEnabled;

        #region getters and setters

        /// <summary>
        /// The context given to the constructor; IsEnabled, LoadFromFile, the slot cache lookup and
        /// the signature written by WriteTo all go through it.
        /// </summary>
        public Context Source { get; protected set; }

        /// <summary>
        /// Parsed by ReadIdentity from the index attribute, or built from an incremental value for
        /// compact devices; a parse result of uint.MaxValue is reported as a missing index.
        /// </summary>
        public uint Index { get; set; }

        /// <summary>
        /// Null until ReadIdentity parses it. When set, it is appended to slot-list cache keys
        /// after Messages.LimitSeparator, so name "M" with Limit 5 looks up "M", the separator and
        /// "5".
        /// </summary>
        public uint? Limit { get; set; }

        /// <summary>
        /// Ignores StatusCode while UsesFallbackCode is set: StatusCode 18 with the flag set still
        /// yields 308.
        /// </summary>
        public ushort EffectiveStatusCode
        {
            get
            {
                if (!UsesFallbackCode)
                    return StatusCode;
                return 308;
            }
        }

        public object Tag { get; set; }

        public bool IsLocked { get; set; }

        public uint Depth { get; set; }

        public bool IsRequired { get; set; }

        public StepKind Format { get; set; }

        public bool IsPrimary { get; set; }

        /// <summary>
        /// Setting this also writes Source.Options.IsSuppressed, so Source must already be
        /// assigned; the constructor sets Source before it assigns false here.
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                // False here sets IsSuppressed to true on the shared options of the context.
                Source.Options.IsSuppressed = !value;
            }
        }

        public uint Timeout { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Label { get; set; }

        public List<Range> Entries { get; set; }

        public string Alias { get; set; }

        public bool IsCompact { get; set; }

        public int? Position { get; set; }

        public bool IsExpanded { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public string Caption { get; set; }

        public double Scale { get; set; }

        public bool IsItalic { get; set; }

        public double Offset { get; set; }

        public double Margin { get; set; }

        public Alignment2 Alignment { get; set; }

        public double Spacing { get; set; }

        public bool IsWrapped { get; set; }

        public double Padding { get; set; }

        public double LineHeight { get; set; }

        public Alignment2 SecondaryAlignment { get; set; }

        public double Opacity { get; set; }

        public double Rotation { get; set; }

        public double Skew { get; set; }

        public bool IsOverlay { get; set; }

        public bool IsClipped { get; set; }

        public uint MinWidth { get; set; }

        public uint MaxWidth { get; set; }

        public uint MinHeight { get; set; }

        public uint MaxHeight { get; set; }

        public ushort StatusCode { get; set; }

        public bool UsesFallbackCode { get; set; }

        /// <summary>
        /// Created empty by the constructor and only appended to by ReadPresentation, so it is
        /// never null; a second read adds to the labels already present.
        /// </summary>
        public List<EsiPortLabel> LayoutItems { get; private set; }

        public uint? Start { get; set; }

        public uint? Middle { get; set; }

        public uint? Finish { get; set; }

        /// <summary>
        /// Null when Children was never loaded or holds no entries, otherwise the first loaded
        /// child.
        /// </summary>
        public CoeDeviceInfo FirstNode
        {
            get
            {
                if (Children == null || Children.Count <= 0)
                    return null;
                return Children[0];
            }
        }

        /// <summary>
        /// Null until LoadFromDocument runs; WriteTo skips it while null.
        /// </summary>
        internal List<CoeDeviceInfo> Children { get; set; }

        /// <summary>
        /// Read with this instance as owner; Bindings and FindRuleLimit both scan it.
        /// </summary>
        public List<SectionRule> Sections { get; protected set; }

        /// <summary>
        /// Indexed by a rule's TargetId in Bindings, so its order must match the ids the rules use.
        /// </summary>
        public List<IndexAllocator> Groups { get; protected set; }

        public List<PdoEntry2> Templates { get; protected set; }

        public List<ProcessVariable> Shapes { get; protected set; }

        public List<ProcessVariable> Markers { get; protected set; }

        public HeaderInfo Header { get; set; }

        public ChannelGroup Script { get; set; }

        public Section Filters { get; set; }

        public DeviceMetadata Metadata { get; set; }

        public XmlDocument Document { get; set; }

        public SlotDefinitionList Dependencies { get; set; }

        public SlotListCollection Output { get; set; }

        /// <summary>
        /// True as soon as either list holds an entry with both MinCount and MaxCount; Markers are
        /// checked first and a match in one list is enough.
        /// </summary>
        public bool HasVisibleShapes
        {
            get
            {
                if (Markers != null && Markers.Any(x => x.MinCount.HasValue && x.MaxCount.HasValue))
                    return true;
                if (Shapes != null)
                    return Shapes.Any(x => x.MinCount.HasValue && x.MaxCount.HasValue);
                return false;
            }
        }

        /// <summary>
        /// Same test that IsModular returns.
        /// </summary>
        public bool IsStatusSet
        {
            get { return Status != EsiMdpMode.None; }
        }

        /// <summary>
        /// Set once at the end of LoadFromDocument by ComputeStatus; the constructor starts it at
        /// None.
        /// </summary>
        public EsiMdpMode Status { get; set; }

        public bool HasScriptEntries
        {
            get { return Script != null && Script.Channels != null && Script.Channels.Count > 0; }
        }

        public bool HasHeader
        {
            get { return Header != null; }
        }

        /// <summary>
        /// False for None without looking at Dependencies; otherwise true when any slot definition
        /// has at least one primary or secondary variable.
        /// </summary>
        public bool HasDependencyEntries
        {
            get
            {
                if (Status == EsiMdpMode.None)
                    return false;
                return Dependencies.Any(x => x.PrimaryVariables.Count > 0 || x.SecondaryVariables.Count > 0);
            }
        }

        /// <summary>
        /// Only a null check: an empty but loaded list still counts.
        /// </summary>
        public bool HasMarkers()
        {
            return Markers != null;
        }

        public uint SerialNo { get; set; }

        /// <summary>
        /// The identification value the device reports (register 0x0134 or an ADO).
        /// </summary>
        public ushort IdentificationValue { get; set; }

        /// <summary>
        /// The vendor specific part of the description, null when it has none.
        /// </summary>
        public XmlDocument VendorSpecific { get; set; }

        /// <summary>
        /// WriteFurtherData reads this field, not the property, so both null and empty skip the
        /// attribute.
        /// </summary>
        private string physics;

        /// <summary>
        /// The port physics text of the description ("YY", "KK" ...); empty when unknown.
        /// </summary>
        public string Physics
        {
            // Never returns null, so callers can compare against string.Empty.
            get { return physics ?? string.Empty; }
            set { physics = value; }
        }

        public string Group { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// The EtherCAT slave device id of the description as hex text (the AoE net id of a
        /// device whose net id is not user defined); null when it has none.
        /// </summary>
        public string SlaveDeviceId { get; set; }

        /// <summary>
        /// A modular device: one whose modules can be placed in slots.
        /// </summary>
        public bool IsModular
        {
            // Follows Status: any value other than None, including Partial, counts as modular.
            get { return IsStatusSet; }
        }

        public bool HasSafetyParaMapping { get; set; }

        /// <summary>
        /// Whether the profile dictionary replaces the device's own object dictionary.
        /// </summary>
        public bool OverrideProfileUsed { get; set; }

        /// <summary>
        /// Returns the same value as the OverrideProfileUsed property.
        /// </summary>
        public bool IsOverrideProfileUsed()
        {
            return OverrideProfileUsed;
        }

        public MailboxProtocolSet MailboxProtocols { get; set; }

        public MailboxFeatures Mailbox { get; set; }

        /// <summary>
        /// The context of the main device of a sub device; null for a main device.
        /// </summary>
        public Context ParentContext { get; set; }

        /// <summary>
        /// The context of the main device for a sub device, else the device's own context.
        /// </summary>
        public Context GetParentContext()
        {
            // Sub devices carry ParentContext; when it is null the device's own Source is
            // returned.
            return ParentContext ?? Source;
        }

        /// <summary>
        /// Set for a device that takes no regular station address: the chain rebuild gives it a
        /// synthetic one, and removing it does not give an address back to the document's offset.
        /// </summary>
        public bool IsAddressReserved { get; set; }

        /// <summary>
        /// Set for a device whose process data must not be combined into shared (LRW) slots when
        /// the image is laid out in Grouped mode.
        /// </summary>
        public bool IsRestricted { get; set; }

        /// <summary>
        /// The sync-unit bindings of the sync managers: one per rule of Sections whose target sync
        /// manager is an output (Source3, Kind1) or input (Source4, Kind2) sync manager; Index is
        /// the sync unit the rule assigns.
        /// </summary>
        public List<Binding> Bindings
        {
            // Builds a new list on every get, so changes to the returned list are not kept.
            get
            {
                List<Binding> bindings = new List<Binding>();
                // Without both lists there is nothing to pair and an empty list is returned rather
                // than null.
                if (Sections == null || Groups == null)
                    return bindings;
                foreach (SectionRule rule in Sections)
                {
                    // Rules without a target, or with a target past the end of Groups, are
                    // skipped: with four groups a TargetId of 4 is ignored.
                    if (!rule.TargetId.HasValue || rule.TargetId.Value >= (uint)Groups.Count)
                        continue;
                    IndexAllocator manager = Groups[(int)rule.TargetId.Value];
                    // Only output (Source3) and input (Source4) sync managers produce a binding;
                    // other usages are skipped.
                    if (manager.Usage != SourceKind.Source3 && manager.Usage != SourceKind.Source4)
                        continue;
                    // Index copies the rule's Limit and can be null; Source4 maps to Kind2 and
                    // Source3 to Kind1.
                    bindings.Add(new Binding
                    {
                        Index = rule.Limit,
                        Kind = manager.Usage == SourceKind.Source4 ? TypeKind.Kind2 : TypeKind.Kind1
                    });
                }
                return bindings;
            }
        }

        #endregion

        #region checker and accessors

        /// <summary>
        /// Gives every setting its default before any XML is read; the readers only overwrite what
        /// the document contains, and the writers omit several values while they hold these
        /// defaults.
        /// </summary>
        public EsiSlaveInfo(Context context)
        {
            // Must come first because the IsEnabled assignment below writes to Source.Options.
            Source = context;
            LayoutItems = new List<EsiPortLabel>();
            Title = Messages.Empty();
            IsLocked = true;
            Format = StepKind.Step0;
            IsPrimary = false;
            IsEnabled = false;
            Timeout = 0u;
            MinWidth = 3000u;
            MaxWidth = 10000u;
            MinHeight = 5000u;
            MaxHeight = 200u;
            StatusCode = 18;
            UsesFallbackCode = false;
            // The empty dependency list is created with a null name; LoadFromDocument clears and
            // refills it.
            Dependencies = new SlotDefinitionList(null);
            Output = new SlotListCollection();
            Status = EsiMdpMode.None;
        }

        /// <summary>
        /// Returns the Limit of the first rule that has a Limit and targets targetId, or null when
        /// none does. Sections must be loaded, because LINQ throws on a null source.
        /// </summary>
        public uint? FindRuleLimit(uint targetId)
        {
            SectionRule rule = Sections.FirstOrDefault(x => x.Limit.HasValue && x.TargetId.HasValue && x.TargetId == targetId);
            if (rule != null)
                return rule.Limit;
            return null;
        }

        #endregion

        #region read and write

        #region identity

        /// <summary>
        /// nav is the identity element. Its attributes give index, limit, depth, required, format,
        /// primary, enabled and timeout, and its text gives Title. The method stops early when the
        /// argument check on context returns true.
        /// </summary>
        private void ReadIdentity(EsiContext context, XPathNavigator nav)
        {
            if (Logger.InternalError.AssertArgument(context != null, Messages.ErrIdentityContext()))
                return;
            string indexText = nav.GetAttribute(Messages.AttrIndex(), Messages.Empty());
            // The element's typed value doubles as the incremental identifier for compact devices.
            string value = nav.TypedValue.ToString();

            // Only for a compact device with no index attribute whose value starts with the
            // incremental prefix: the first two characters are dropped and, when the rest parses
            // as an unsigned number, it is formatted into the incremental index text.
            if (indexText == string.Empty && value.StartsWith(Messages.IncrementalPrefix()) && IsCompact)
            {
                string suffix = value.Substring(2);
                uint number;
                if (uint.TryParse(suffix, out number))
                {
                    suffix = string.Format(Messages.IncrementalFormat(), number);
                    indexText = Messages.IncrementalUrnPrefix() + suffix + Messages.IncrementalUrnSuffix();
                }
            }

            // A missing index is reported and Index keeps its previous value.
            if (indexText == string.Empty)
                EniFileWriter.ReportError(context, nav, Messages.ErrIndexMissing());
            else
            {
                // The parser's uint.MaxValue result is treated as failure and reported like a
                // missing index.
                Index = EniFileWriter.ParseUInt(indexText, context, nav);
                if (Index == uint.MaxValue)
                    EniFileWriter.ReportError(context, nav, Messages.ErrIndexMissing());
            }

            string limitText = nav.GetAttribute(Messages.AttrLimit(), Messages.Empty());
            // For compact incremental values the fixed incremental limit replaces whatever the
            // limit attribute said, even when it was present.
            if (value.StartsWith(Messages.IncrementalPrefix()) && IsCompact)
                limitText = Messages.IncrementalLimit();
            if (limitText == string.Empty)
                EniFileWriter.ReportError(context, nav, Messages.ErrLimitMissing());
            else
            {
                Limit = EniFileWriter.ParseUInt(limitText, context, nav);
                if (Limit == uint.MaxValue)
                    EniFileWriter.ReportError(context, nav, Messages.ErrLimitMissing());
            }

            // Depth is optional; without the attribute it keeps its previous value.
            string depthText = nav.GetAttribute(Messages.AttrDepth(), Messages.Empty());
            if (depthText != string.Empty)
            {
                Depth = EniFileWriter.ParseUInt(depthText, context, nav);
                if (Depth == uint.MaxValue)
                    EniFileWriter.ReportError(context, nav, Messages.ErrDepthInvalid());
            }

            // When present, only the exact true text gives true; any other text gives false.
            // Without the attribute the previous value stays.
            string requiredText = nav.GetAttribute(Messages.AttrRequired(), Messages.Empty());
            if (requiredText != string.Empty)
            {
                IsRequired = false;
                if (requiredText.Equals(Messages.TrueValue()))
                    IsRequired = true;
            }

            string formatText = nav.GetAttribute(Messages.AttrFormat(), Messages.Empty());
            // The current Format is passed along with the text, so the converter has the existing
            // value at hand while it parses.
            if (formatText != string.Empty)
                Format = StepKindConverter.Parse(Format, formatText);

            string primaryText = nav.GetAttribute(Messages.AttrPrimary(), Messages.Empty());
            if (primaryText != string.Empty)
            {
                IsPrimary = false;
                if (primaryText.Equals(Messages.TrueValue()))
                    IsPrimary = true;
            }

            string enabledText = nav.GetAttribute(Messages.AttrEnabled(), Messages.Empty());
            // Goes through the IsEnabled setter, so the context's suppression option changes as
            // well.
            if (enabledText != string.Empty)
                IsEnabled = EniFileWriter.ParseBool(context, enabledText);

            string timeoutText = nav.GetAttribute(Messages.AttrTimeout(), Messages.Empty());
            if (timeoutText != string.Empty)
            {
                Timeout = EniFileWriter.ParseUIntValue(timeoutText, context, nav);
                if (Timeout == uint.MaxValue)
                    EniFileWriter.ReportError(context, nav, Messages.ErrTimeoutInvalid());
            }

            // The element's text becomes the title shown for the device.
            Title = nav.Value;
        }

        /// <summary>
        /// Writes index, limit, depth and required every time. Format, primary, enabled and timeout
        /// are written only when they differ from the constructor defaults, so reading the element
        /// back restores those defaults.
        /// </summary>
        private void WriteIdentity(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.IdName());
            writer.WriteAttributeString(Messages.AttrIndex(), Messages.Empty(), Index.ToString());
            // A null Limit becomes an empty attribute, because Nullable<uint>.ToString returns an
            // empty string when there is no value.
            writer.WriteAttributeString(Messages.AttrLimit(), Messages.Empty(), Limit.ToString());
            writer.WriteAttributeString(Messages.AttrDepth(), Messages.Empty(), Depth.ToString());
            writer.WriteAttributeString(Messages.AttrRequired(), Messages.Empty(), IsRequired ? Messages.TrueValue() : Messages.FalseValue());
            if (Format != StepKind.Step0)
                writer.WriteAttributeString(Messages.AttrFormat(), Messages.Empty(), StepKindConverter.ToText(Format));
            if (IsPrimary)
                writer.WriteAttributeString(Messages.AttrPrimary(), Messages.Empty(), Messages.TrueValue());
            if (IsEnabled)
                writer.WriteAttributeString(Messages.AttrEnabled(), Messages.Empty(), Messages.TrueText());
            if (Timeout != 0u)
                writer.WriteAttributeString(Messages.AttrTimeout(), Messages.Empty(), Timeout.ToString());
            writer.WriteValue(Title);
            writer.WriteEndElement();
        }

        #endregion

        #region presentation

        /// <summary>
        /// child is the same navigator object as nav, not a clone. Moving into the children moves
        /// the caller's navigator, and the MoveToParent at the end puts it back on the presentation
        /// element so ReadBase's sibling loop can continue.
        /// </summary>
        private void ReadPresentation(EsiContext context, XPathNavigator nav)
        {
            if (Logger.InternalError.AssertArgument(context != null, Messages.ErrPresentationContext()))
                return;
            XPathNavigator child = nav;
            // An element without children leaves the navigator where it was, so returning here
            // needs no MoveToParent.
            if (!child.MoveToFirstChild())
                return;
            do
            {
                string name = child.Name;
                if (name.Equals(Messages.ElemPosition()))
                {
                    // The position value is optional inside the position element; int.MaxValue
                    // from the reader is reported as invalid.
                    XPathNavigator node = child.SelectSingleNode(Messages.ElemPositionValue());
                    if (node != null)
                    {
                        Position = EniFileWriter.ReadInt(context, node);
                        if (Position == int.MaxValue)
                            EniFileWriter.ReportError(context, nav, Messages.ErrPositionInvalid());
                    }
                    // A layout element switches on IsExpanded and resets caption, scale, size,
                    // rotation and skew to fixed values before the optional items below override
                    // some of them.
                    node = child.SelectSingleNode(Messages.ElemLayout());
                    if (node != null)
                    {
                        XPathNavigator font = node.SelectSingleNode(Messages.ElemFont());
                        XPathNavigator block = font != null ? font.SelectSingleNode(Messages.ElemPrimary()) : null;
                        IsExpanded = true;
                        Caption = Messages.DefaultCaption();
                        Scale = 1d;
                        Width = 24d;
                        Height = 24d;
                        Rotation = 0d;
                        Skew = 0d;
                        XPathNavigator item = block != null ? block.SelectSingleNode(Messages.ElemStyle()) : null;
                        // A true style flag also switches Caption to the italic caption.
                        if (item != null)
                        {
                            IsItalic = EniFileWriter.ParseBool(context, item.Value);
                            if (IsItalic)
                                Caption = Messages.ItalicCaption();
                        }
                        item = block != null ? block.SelectSingleNode(Messages.ElemOffset()) : null;
                        if (item != null)
                            Offset = EniFileWriter.ParseDouble(context, item.Value, item);
                        item = block != null ? block.SelectSingleNode(Messages.ElemMargin()) : null;
                        if (item != null)
                        {
                            Margin = EniFileWriter.ParseDouble(context, item.Value, item);
                            // The alignment attribute accepts the long or the short end and start
                            // texts; anything else, including no attribute, gives Auto.
                            string align = item.GetAttribute(Messages.IdName(), Messages.Empty());
                            if (align.Equals(Messages.AlignEnd()) || align.Equals(Messages.AlignEndShort()))
                                Alignment = Alignment2.End;
                            else if (align.Equals(Messages.AlignStart()) || align.Equals(Messages.AlignStartShort()))
                                Alignment = Alignment2.Start;
                            else
                                Alignment = Alignment2.Auto;
                        }
                        // Only whether the overlay element exists matters; its content is not
                        // read.
                        item = block != null ? block.SelectSingleNode(Messages.ElemOverlay()) : null;
                        if (item != null)
                            IsOverlay = true;
                        else
                            IsOverlay = false;

                        // The secondary block fills the second set of fields: wrapped, padding,
                        // line height, secondary alignment and clipping.
                        block = font != null ? font.SelectSingleNode(Messages.ElemSecondary()) : null;
                        if (block != null)
                        {
                            item = block.SelectSingleNode(Messages.ElemStyle());
                            if (item != null)
                                IsWrapped = EniFileWriter.ParseBool(context, item.Value);
                            item = block.SelectSingleNode(Messages.ElemOffset());
                            if (item != null)
                                Padding = EniFileWriter.ParseDouble(context, item.Value, item);
                            item = block.SelectSingleNode(Messages.ElemMargin());
                            if (item != null)
                            {
                                LineHeight = EniFileWriter.ParseDouble(context, item.Value, item);
                                string align = item.GetAttribute(Messages.IdName(), Messages.Empty());
                                if (align.Equals(Messages.AlignEnd()) || align.Equals(Messages.AlignEndShort()))
                                    SecondaryAlignment = Alignment2.End;
                                else if (align.Equals(Messages.AlignStart()) || align.Equals(Messages.AlignStartShort()))
                                    SecondaryAlignment = Alignment2.Start;
                                else
                                    SecondaryAlignment = Alignment2.Auto;
                            }
                            item = block.SelectSingleNode(Messages.ElemOverlay());
                            // Clipping is set from the presence of the overlay element in the
                            // secondary block, the same way IsOverlay is set in the primary one.
                            IsClipped = item != null;
                        }
                        // The style element under layout holds two spacing values: the primary one
                        // goes to Spacing and the secondary one to Opacity.
                        XPathNavigator spacing = node.SelectSingleNode(Messages.ElemStyle());
                        if (spacing != null)
                        {
                            block = spacing.SelectSingleNode(Messages.ElemPrimary());
                            if (block != null)
                            {
                                item = block.SelectSingleNode(Messages.ElemSpacing());
                                if (item != null)
                                    Spacing = EniFileWriter.ParseDouble(context, item.Value, item);
                            }
                            block = spacing.SelectSingleNode(Messages.ElemSecondary());
                            if (block != null)
                            {
                                item = block.SelectSingleNode(Messages.ElemSpacing());
                                if (item != null)
                                    Opacity = EniFileWriter.ParseDouble(context, item.Value, item);
                            }
                        }
                    }
                }
                else if (name.Equals(Messages.ElemSize()))
                {
                    // Each of the four bounds is read in turn, and a result of uint.MaxValue is
                    // reported with its own message.
                    XPathNavigator bounds = child.SelectSingleNode(Messages.ElemBounds());
                    if (bounds != null)
                    {
                        XPathNavigator dimension = bounds.SelectSingleNode(Messages.ElemMinWidth());
                        MinWidth = EniFileWriter.ReadDimension(context, dimension);
                        if (MinWidth == uint.MaxValue)
                            EniFileWriter.ReportError(context, dimension, Messages.ErrMinWidthInvalid());
                        dimension = bounds.SelectSingleNode(Messages.ElemMaxWidth());
                        MaxWidth = EniFileWriter.ReadDimension(context, dimension);
                        if (MaxWidth == uint.MaxValue)
                            EniFileWriter.ReportError(context, dimension, Messages.ErrMaxWidthInvalid());
                        dimension = bounds.SelectSingleNode(Messages.ElemMinHeight());
                        MinHeight = EniFileWriter.ReadDimension(context, dimension);
                        if (MinHeight == uint.MaxValue)
                            EniFileWriter.ReportError(context, dimension, Messages.ErrMinHeightInvalid());
                        dimension = bounds.SelectSingleNode(Messages.ElemMaxHeight());
                        MaxHeight = EniFileWriter.ReadDimension(context, dimension);
                        if (MaxHeight == uint.MaxValue)
                            EniFileWriter.ReportError(context, dimension, Messages.ErrMaxHeightInvalid());
                    }
                }
                else if (name.Equals(Messages.ElemStatusCode()))
                {
                    // Values above ushort.MaxValue are reported before the cast to ushort.
                    uint code = EniFileWriter.ReadUInt(context, child);
                    if (code > ushort.MaxValue)
                        EniFileWriter.ReportError(context, nav, Messages.ElemStatusCode());
                    StatusCode = (ushort)code;
                }
                else if (name.Equals(Messages.ElemFallback()))
                {
                    // A true fallback flag also sets StatusCode to 308. If a status code element
                    // follows it, StatusCode is overwritten, but EffectiveStatusCode still returns
                    // 308 while the flag is set.
                    UsesFallbackCode = EniFileWriter.ParseBool(context, child.Value);
                    if (UsesFallbackCode)
                        StatusCode = 308;
                }
                else if (name.Equals(Messages.ElemPortLabel()))
                {
                    // A label is created only when the id child has non-empty text. An empty id is
                    // reported; a missing id child drops the label without a report.
                    EsiPortLabel label = null;
                    XPathNavigator field = child.SelectSingleNode(Messages.IdName());
                    if (field != null)
                    {
                        string id = field.Value;
                        if (string.IsNullOrEmpty(id))
                            EniFileWriter.ReportError(context, field, Messages.ErrEmptyId());
                        else
                        {
                            label = new EsiPortLabel();
                            label.Name = id;
                        }
                    }
                    if (label != null)
                    {
                        field = child.SelectSingleNode(Messages.ElemValue());
                        if (field != null)
                            label.Value = field.Value;
                        field = child.SelectSingleNode(Messages.ElemLayout());
                        if (field != null)
                        {
                            // The primary block gives MinX (spacing) and MinY (extent), and the
                            // secondary block gives MaxX and MaxY.
                            XPathNavigator first = field.SelectSingleNode(Messages.ElemPrimary());
                            if (first != null)
                            {
                                XPathNavigator extent = first.SelectSingleNode(Messages.ElemSpacing());
                                if (extent != null)
                                    label.MinX = EniFileWriter.ParseDouble(context, extent.Value, extent);
                                extent = first.SelectSingleNode(Messages.ElemExtent());
                                if (extent != null)
                                    label.MinY = EniFileWriter.ParseDouble(context, extent.Value, extent);
                            }
                            XPathNavigator second = field.SelectSingleNode(Messages.ElemSecondary());
                            if (second != null)
                            {
                                XPathNavigator extent = second.SelectSingleNode(Messages.ElemSpacing());
                                if (extent != null)
                                    label.MaxX = EniFileWriter.ParseDouble(context, extent.Value, extent);
                                extent = second.SelectSingleNode(Messages.ElemExtent());
                                if (extent != null)
                                    label.MaxY = EniFileWriter.ParseDouble(context, extent.Value, extent);
                            }
                        }
                    }
                    // Labels are appended in document order and never replace an earlier label
                    // with the same name.
                    if (label != null)
                        LayoutItems.Add(label);
                }
            } while (child.MoveToNext());
            // Returns the shared navigator to the presentation element for the caller.
            child.MoveToParent();
        }

        /// <summary>
        /// Writes the element ReadPresentation reads. The layout block goes out only when Position
        /// has a value and IsExpanded is set, while the size block, the status code and the labels
        /// are always written.
        /// </summary>
        private void WritePresentation(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.ElemPresentation());
            if (Position.HasValue)
            {
                writer.WriteStartElement(Messages.ElemPosition());
                writer.WriteElementString(Messages.ElemPositionValue(), Position.Value.ToString());
                if (IsExpanded)
                {
                    writer.WriteStartElement(Messages.ElemLayout());
                    writer.WriteStartElement(Messages.ElemFont());
                    writer.WriteStartElement(Messages.ElemPrimary());
                    // bool.ToString gives True or False; the reader turns it back through
                    // ParseBool.
                    writer.WriteElementString(Messages.ElemStyle(), IsItalic.ToString());
                    writer.WriteElementString(Messages.ElemOffset(), EniFileWriter.FormatDouble(Offset));
                    writer.WriteStartElement(Messages.ElemMargin());
                    // The alignment is written as its enum name, and the reader compares it
                    // against the alignment texts, falling back to Auto.
                    writer.WriteAttributeString(Messages.IdName(), Messages.Empty(), Alignment.ToString());
                    writer.WriteString(EniFileWriter.FormatDouble(Margin));
                    writer.WriteEndElement();
                    if (IsOverlay)
                    {
                        writer.WriteStartElement(Messages.ElemOverlay());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement(Messages.ElemSecondary());
                    writer.WriteElementString(Messages.ElemStyle(), IsWrapped.ToString());
                    writer.WriteElementString(Messages.ElemOffset(), EniFileWriter.FormatDouble(Padding));
                    writer.WriteStartElement(Messages.ElemMargin());
                    writer.WriteAttributeString(Messages.IdName(), Messages.Empty(), SecondaryAlignment.ToString());
                    writer.WriteString(EniFileWriter.FormatDouble(LineHeight));
                    writer.WriteEndElement();
                    if (IsClipped)
                    {
                        writer.WriteStartElement(Messages.ElemOverlay());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(Messages.ElemStyle());
                    writer.WriteStartElement(Messages.ElemPrimary());
                    writer.WriteElementString(Messages.ElemSpacing(), EniFileWriter.FormatDouble(Spacing));
                    writer.WriteEndElement();
                    writer.WriteStartElement(Messages.ElemSecondary());
                    writer.WriteElementString(Messages.ElemSpacing(), EniFileWriter.FormatDouble(Opacity));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteStartElement(Messages.ElemSize());
            writer.WriteStartElement(Messages.ElemBounds());
            writer.WriteElementString(Messages.ElemMinWidth(), MinWidth.ToString());
            writer.WriteElementString(Messages.ElemMaxWidth(), MaxWidth.ToString());
            writer.WriteElementString(Messages.ElemMinHeight(), MinHeight.ToString());
            writer.WriteElementString(Messages.ElemMaxHeight(), MaxHeight.ToString());
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteElementString(Messages.ElemStatusCode(), StatusCode.ToString());
            // The fallback element is written only when set, because an absent element leaves the
            // flag false.
            if (UsesFallbackCode)
                writer.WriteElementString(Messages.ElemFallback(), Messages.TrueText());
            foreach (EsiPortLabel label in LayoutItems)
            {
                writer.WriteStartElement(Messages.ElemPortLabel());
                writer.WriteElementString(Messages.IdName(), label.Name);
                writer.WriteElementString(Messages.ElemValue(), label.Value);
                // Label layout depends on IsExpanded alone, so it is written even when Position is
                // null and the main layout was skipped.
                if (IsExpanded)
                {
                    writer.WriteStartElement(Messages.ElemLayout());
                    writer.WriteStartElement(Messages.ElemPrimary());
                    writer.WriteElementString(Messages.ElemSpacing(), EniFileWriter.FormatDouble(label.MinX));
                    writer.WriteElementString(Messages.ElemExtent(), EniFileWriter.FormatDouble(label.MinY));
                    writer.WriteEndElement();
                    writer.WriteStartElement(Messages.ElemSecondary());
                    writer.WriteElementString(Messages.ElemSpacing(), EniFileWriter.FormatDouble(label.MaxX));
                    writer.WriteElementString(Messages.ElemExtent(), EniFileWriter.FormatDouble(label.MaxY));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        #endregion

        #region bounds

        /// <summary>
        /// Start, middle and finish are each optional; a missing element leaves the value null, and
        /// uint.MaxValue from the reader is reported.
        /// </summary>
        private void ReadBounds(EsiContext context, XPathNavigator nav)
        {
            if (Logger.InternalError.AssertArgument(context != null, Messages.ErrBoundsContext()))
                return;
            XPathNavigator node = nav.SelectSingleNode(Messages.ElemStart());
            if (node != null)
            {
                Start = EniFileWriter.ReadUInt(context, node);
                if (Start == uint.MaxValue)
                    EniFileWriter.ReportError(context, node, Messages.ErrStartInvalid());
            }
            node = nav.SelectSingleNode(Messages.ElemMiddle());
            if (node != null)
            {
                Middle = EniFileWriter.ReadUInt(context, node);
                if (Middle == uint.MaxValue)
                    EniFileWriter.ReportError(context, node, Messages.ErrMiddleInvalid());
            }
            node = nav.SelectSingleNode(Messages.ElemFinish());
            if (node != null)
            {
                Finish = EniFileWriter.ReadUInt(context, node);
                if (Finish == uint.MaxValue)
                    EniFileWriter.ReportError(context, node, Messages.ErrFinishInvalid());
            }
        }

        /// <summary>
        /// The range element is always written, empty when all three values are null, and each
        /// present value becomes one child.
        /// </summary>
        private void WriteBounds(XmlWriter writer)
        {
            writer.WriteStartElement(Messages.ElemRange());
            if (Start.HasValue)
                writer.WriteElementString(Messages.ElemStart(), Start.ToString());
            if (Middle.HasValue)
                writer.WriteElementString(Messages.ElemMiddle(), Middle.ToString());
            if (Finish.HasValue)
                writer.WriteElementString(Messages.ElemFinish(), Finish.ToString());
            writer.WriteEndElement();
        }

        #endregion

        #region base

        /// <summary>
        /// Alias and compact are read before ReadIdentity because the incremental-id handling there
        /// depends on IsCompact.
        /// </summary>
        private void ReadBase(EsiContext context, XPathNavigator nav)
        {
            Alias = nav.GetAttribute(Messages.AttrAlias(), Messages.Empty());
            string compact = nav.GetAttribute(Messages.AttrCompact(), Messages.Empty());
            if (compact != string.Empty)
                IsCompact = EniFileWriter.ToBool(compact);

            XPathNavigator idNode = nav.SelectSingleNode(Messages.IdName());
            ReadIdentity(context, idNode);
            // A missing alias is reported and replaced by the default unless the id is the unnamed
            // id. An unnamed id always gets the unnamed alias, even when an alias attribute was
            // present.
            if (Alias == string.Empty && !idNode.TypedValue.Equals(Messages.UnnamedId()))
            {
                EniFileWriter.ReportError(context, nav, Messages.ErrAliasMissing());
                Alias = Messages.DefaultAlias();
            }
            else if (idNode.TypedValue.Equals(Messages.UnnamedId()))
                Alias = Messages.UnnamedAlias();

            // As in ReadPresentation, the caller's navigator itself walks the children;
            // MoveToParent at the end returns it to the slave element for ReadFurtherData and the
            // selects in LoadFromDocument.
            if (!nav.MoveToFirstChild())
                return;
            do
            {
                string name = nav.Name;
                // The identity element was already handled above and is skipped here.
                if (!name.Equals(Messages.IdName()))
                {
                    if (name.Equals(Messages.ElemDescription()))
                    {
                        // The first description seen is kept as a fallback, and any later one in
                        // context.Language replaces it. With entries in de and en and Language en,
                        // the en text wins; the last matching entry wins when several match.
                        string language = nav.GetAttribute(Messages.AttrLanguage(), Messages.Empty());
                        string text = nav.Value;
                        if (Description == null)
                            Description = text;
                        if (!string.IsNullOrEmpty(language) && language.Equals(context.Language))
                            Description = text;
                    }
                    else if (name.Equals(Messages.ElemLabel()))
                    {
                        string language = nav.GetAttribute(Messages.AttrLanguage(), Messages.Empty());
                        string text = nav.Value;
                        if (Label == null)
                            Label = text;
                        if (!string.IsNullOrEmpty(language) && language.Equals(context.Language))
                            Label = text;
                    }
                    else if (name.Equals(Messages.ElemPresentation()))
                        ReadPresentation(context, nav);
                    else if (name.Equals(Messages.ElemRange()))
                        ReadBounds(context, nav);
                }
            } while (nav.MoveToNext());
            nav.MoveToParent();
        }

        /// <summary>
        /// Every attribute of the slave element (alias, compact and the further data) must be
        /// written before the first child, because XmlWriter rejects attributes after content; that
        /// is why WriteIdentity comes only after them.
        /// </summary>
        private void WriteBase(XmlWriter writer)
        {
            writer.WriteAttributeString(Messages.AttrAlias(), Messages.Empty(), Alias);
            if (IsCompact)
                writer.WriteAttributeString(Messages.AttrCompact(), Messages.Empty(), IsCompact.ToString());
            WriteFurtherData(writer);

            WriteIdentity(writer);

            writer.WriteElementString(Messages.ElemDescription(), Description);
            writer.WriteElementString(Messages.ElemLabel(), Label);
            WritePresentation(writer);
            WriteBounds(writer);
        }

        #endregion

        #region further description data

        // The attributes of the slave element that hold the further description data, and the
        // element of the vendor specific part.
        private const string PhysicsAttribute = "Physics";
        private const string GroupAttribute = "GroupType";
        private const string CommentAttribute = "Comment";
        private const string SerialNoAttribute = "SerialNo";
        private const string IdentificationValueAttribute = "IdentificationValue";
        private const string SlaveDeviceIdAttribute = "SlaveDeviceId";
        private const string SafetyParaMappingAttribute = "SafetyParaMapping";
        private const string OverrideProfileAttribute = "OverrideProfile";
        private const string AddressReservedAttribute = "AddressReserved";
        private const string VoeAttribute = "VoE";
        private const string FoeAttribute = "FoE";
        private const string BootstrapAttribute = "Bootstrap";
        private const string VendorSpecificElement = "VendorSpecific";

        /// <summary>
        /// Reads extra attributes from the slave element. An absent text attribute leaves its
        /// property unchanged, while the flag attributes are always assigned, false when absent.
        /// </summary>
        private void ReadFurtherData(EsiContext context, XPathNavigator nav)
        {
            string text = nav.GetAttribute(PhysicsAttribute, string.Empty);
            if (text != string.Empty)
                Physics = text;
            text = nav.GetAttribute(GroupAttribute, string.Empty);
            if (text != string.Empty)
                Group = text;
            text = nav.GetAttribute(CommentAttribute, string.Empty);
            if (text != string.Empty)
                Comment = text;
            text = nav.GetAttribute(SerialNoAttribute, string.Empty);
            if (text != string.Empty)
                SerialNo = EniFileWriter.ParseUInt32(text, context, nav);
            text = nav.GetAttribute(IdentificationValueAttribute, string.Empty);
            // The parsed 32-bit value is cast to ushort.
            if (text != string.Empty)
                IdentificationValue = (ushort)EniFileWriter.ParseUInt32(text, context, nav);
            text = nav.GetAttribute(SlaveDeviceIdAttribute, string.Empty);
            if (text != string.Empty)
                SlaveDeviceId = text;
            HasSafetyParaMapping = ReadFlag(context, nav, SafetyParaMappingAttribute);
            OverrideProfileUsed = ReadFlag(context, nav, OverrideProfileAttribute);
            IsAddressReserved = ReadFlag(context, nav, AddressReservedAttribute);
            // A protocol or feature that is present gets a marker object; absent ones stay null.
            bool voe = ReadFlag(context, nav, VoeAttribute);
            bool foe = ReadFlag(context, nav, FoeAttribute);
            // A protocol set is created only when VoE or FoE is set; otherwise MailboxProtocols
            // keeps its earlier value, which may be null.
            if (voe || foe)
                MailboxProtocols = new MailboxProtocolSet { Voe = voe ? (object)true : null, Foe = foe ? (object)true : null };
            if (ReadFlag(context, nav, BootstrapAttribute))
                Mailbox = new MailboxFeatures { Bootstrap = true };

            // The vendor specific element is copied into its own XmlDocument, so it stays usable
            // after the source navigator is gone; WriteTo writes it back at the end of the slave
            // element.
            XPathNavigator vendorSpecific = nav.SelectSingleNode(VendorSpecificElement);
            if (vendorSpecific != null)
            {
                VendorSpecific = new XmlDocument();
                using (XmlWriter vendorWriter = VendorSpecific.CreateNavigator().AppendChild())
                {
                    vendorSpecific.WriteSubtree(vendorWriter);
                }
            }
        }

        /// <summary>
        /// Writes the attributes ReadFurtherData reads; WriteTo writes the vendor specific part.
        /// </summary>
        private void WriteFurtherData(XmlWriter writer)
        {
            // Zero SerialNo and IdentificationValue and null texts are skipped, so reading the
            // element back leaves those properties at their defaults.
            if (!string.IsNullOrEmpty(physics))
                writer.WriteAttributeString(PhysicsAttribute, physics);
            if (Group != null)
                writer.WriteAttributeString(GroupAttribute, Group);
            if (Comment != null)
                writer.WriteAttributeString(CommentAttribute, Comment);
            if (SerialNo != 0u)
                writer.WriteAttributeString(SerialNoAttribute, SerialNo.ToString());
            if (IdentificationValue != 0)
                writer.WriteAttributeString(IdentificationValueAttribute, IdentificationValue.ToString());
            if (SlaveDeviceId != null)
                writer.WriteAttributeString(SlaveDeviceIdAttribute, SlaveDeviceId);
            WriteFlag(writer, SafetyParaMappingAttribute, HasSafetyParaMapping);
            WriteFlag(writer, OverrideProfileAttribute, OverrideProfileUsed);
            WriteFlag(writer, AddressReservedAttribute, IsAddressReserved);
            WriteFlag(writer, VoeAttribute, MailboxProtocols != null && MailboxProtocols.Voe != null);
            WriteFlag(writer, FoeAttribute, MailboxProtocols != null && MailboxProtocols.Foe != null);
            WriteFlag(writer, BootstrapAttribute, Mailbox != null && Mailbox.Bootstrap != null);
        }

        /// <summary>
        /// An absent attribute gives false; a present one is parsed by ParseBool.
        /// </summary>
        private static bool ReadFlag(EsiContext context, XPathNavigator nav, string name)
        {
            string text = nav.GetAttribute(name, string.Empty);
            return text != string.Empty && EniFileWriter.ParseBool(context, text);
        }

        /// <summary>
        /// Only true flags are written, so false and absent read back the same.
        /// </summary>
        private static void WriteFlag(XmlWriter writer, string name, bool value)
        {
            if (value)
                EniFileWriter.WriteBool(writer, name, true);
        }

        #endregion

        #region Xml readers and writers

        /// <summary>
        /// The order matters. ReadBase must run first because it reads IsCompact and the identity
        /// that sets Limit, and Limit is used for the cache keys below. ComputeStatus runs last
        /// because it needs Filters and Dependencies.
        /// </summary>
        public void LoadFromDocument(EsiContext context, FileEntry file)
        {
            XPathNavigator nav = file.Kind.Navigator;
            // ReadBase leaves nav on the slave element again, so the attribute reads and selects
            // below start from there.
            ReadBase(context, nav);
            ReadFurtherData(context, nav);

            XPathNodeIterator entries = nav.Select(Messages.XPathEntries());
            Entries = Range.ReadAll(context, entries);

            XPathNodeIterator children = nav.Select(Messages.XPathChildren());
            Children = CoeDeviceInfo.LoadAll(context, children);

            XPathNodeIterator sections = nav.Select(Messages.XPathSections());
            // Sections and Templates get this instance as owner.
            Sections = SectionRule.ReadAll(context, sections, this);

            XPathNodeIterator groups = nav.Select(Messages.mu());
            Groups = IndexAllocator.ParseSettings(context, groups);

            XPathNodeIterator templates = nav.Select(Messages.XPathTemplates());
            Templates = PdoEntry2.ParseEntries(context, templates, this);

            XPathNodeIterator shapes = nav.Select(Messages.LI());
            Shapes = ProcessVariable.ReadAll(context, Region.Second, shapes);
            XPathNodeIterator markers = nav.Select(Messages.Li());
            Markers = ProcessVariable.ReadAll(context, Region.First, markers);

            XPathNavigator header = nav.SelectSingleNode(Messages.HeaderElement());
            // A header, when present, sets the context's flag option: Flag0 and IsFlagged when
            // active, Flag1 and not flagged when not.
            Header = HeaderInfo.Read(context, header);
            if (Header != null)
            {
                context.Context.Options.Flag = Header.IsActive ? FlagKind.Flag0 : FlagKind.Flag1;
                context.Context.Options.IsFlagged = Header.IsActive;
            }

            XPathNavigator script = nav.SelectSingleNode(Messages.XPathScript());
            Script = ChannelGroup.FromXml(context, script, this);
            XPathNavigator filters = nav.SelectSingleNode(Messages.XPathFilters());
            Filters = Section.FromXml(context, filters);

            XPathNavigator metadata = nav.SelectSingleNode(Messages.XPathMetadata());
            Metadata = DeviceMetadata.Read(context, metadata, this);

            // The cache is shared by the whole project, so lists loaded here are reused by every
            // device that names the same key.
            SlotListCache cache = Source.Project.SlotCache;
            // Clearing first keeps a second load from adding the lists again.
            Output.Clear();
            Dependencies.Clear();
            if (context.ReadMode == EsiContext.XmlReadMode.Reference)
            {
                // The lists written with the slave (WriteTo) fill the cache where it lacks them,
                // so a slave read into another project keeps its modules.
                XPathNodeIterator written = nav.Select(Messages.SlotListElement());
                while (written.MoveNext())
                {
                    // A list already in the cache keeps its cached content; the written copy is
                    // loaded only for names the cache lacks.
                    string name = written.Current.GetAttribute(Messages.Cb(), string.Empty);
                    if (!cache.Lists.ContainsKey(name))
                    {
                        SlotDefinitionList list = new SlotDefinitionList(name);
                        list.Load(context, written.Current);
                        cache.Lists.Add(name, list);
                    }
                }
                XPathNodeIterator references = nav.Select(Messages.ElemDependency());
                while (references.MoveNext())
                {
                    Logger.InternalError.DebugAssert(references.Current != null, Messages.ErrNullDependency());
                    // Lookup order: the full key, then the bare file name, then the key (the file
                    // name when that matched) plus the limit suffix. For "dir/mods.xml" with Limit
                    // 5, if "mods.xml" is cached it is used, and a cached "mods.xml" plus
                    // separator and "5" takes precedence.
                    string key = references.Current.Value;
                    if (!cache.Lists.ContainsKey(key))
                    {
                        string fileName = Path.GetFileName(key);
                        if (fileName != null && cache.Lists.ContainsKey(fileName))
                            key = fileName;
                        string limitedKey = key + (Limit.HasValue ? Messages.LimitSeparator() + Limit.ToString() : Messages.Empty());
                        if (fileName != null && cache.Lists.ContainsKey(limitedKey))
                            key = limitedKey;
                    }
                    // The list is used only when the assertion call returns false for the presence
                    // check; an unknown key goes to the assertion with its message and is skipped.
                    if (!Logger.InternalError.DebugAssert(cache.Lists.ContainsKey(key), string.Format(Messages.ErrUnknownDependency(), key)))
                    {
                        SlotDefinitionList list = cache.Lists[key];
                        Output.Add(list);
                        Dependencies.AddRange(list);
                    }
                }
            }
            else
            {
                // In the default mode the entries come from the file itself. Each is cached under
                // its symbol plus the limit suffix, and lists already cached under that key are
                // reused without loading.
                EsiEntryList items = file.Kind.GetEntries();
                string previousPath = context.FilePath;
                string directory = Path.GetDirectoryName(context.FilePath);
                foreach (EsiEntry item in items)
                {
                    string name = item.Symbol;
                    string key = name + (Limit.HasValue ? Messages.LimitSeparator() + Limit.ToString() : Messages.Empty());
                    SlotDefinitionList list;
                    if (cache.Lists.ContainsKey(key))
                        list = cache.Lists[key];
                    else
                    {
                        // FilePath is pointed at the entry's file next to the description while
                        // that list loads, and restored after the loop.
                        context.FilePath = Path.Combine(directory ?? Messages.Empty(), name);
                        list = new SlotDefinitionList(key);
                        list.Load(context, item.Navigator);
                        cache.Lists.Add(key, list);
                    }
                    Output.Add(list);
                    Dependencies.AddRange(list);
                }
                context.FilePath = previousPath;
            }

            // The document subtree is copied into an XmlDocument of its own, like the vendor
            // specific part.
            XPathNavigator documentNode = nav.SelectSingleNode(Messages.XPathDocument());
            if (documentNode != null)
            {
                Document = new XmlDocument();
                using (XmlWriter documentWriter = Document.CreateNavigator().AppendChild())
                {
                    documentNode.WriteSubtree(documentWriter);
                }
            }
            Status = ComputeStatus();
        }

        /// <summary>
        /// Writes the slave element in nearly the read order. With withSignature set it also writes
        /// the whole project slot cache and, when the context has one, its signature.
        /// </summary>
        public void WriteTo(XmlWriter writer, bool withSignature = false)
        {
            writer.WriteStartElement(Messages.ElemSlave());
            WriteBase(writer);
            if (Entries != null)
                Range.WriteAll(writer, Entries);
            if (Children != null)
                CoeDeviceInfo.WriteAll(writer, Children);
            if (Sections != null)
                SectionRule.WriteAll(writer, Sections);
            if (Groups != null)
                IndexAllocator.WriteSettings(writer, Groups);
            if (Templates != null)
                PdoEntry2.WriteEntries(writer, Templates);
            if (Shapes != null)
                ProcessVariable.WriteAll(writer, Shapes);
            if (Markers != null)
                ProcessVariable.WriteAll(writer, Markers);
            if (Header != null)
                Header.WriteXml(writer);
            if (Script != null)
                Script.WriteXml(writer);
            if (Filters != null)
                Filters.WriteXml(writer);
            if (Metadata != null)
                Metadata.WriteXml(writer);
            // The names of the dependency lists are written, then the lists. Reading them back
            // requires Reference mode, which takes the lists into the cache the names refer to.
            foreach (SlotDefinitionList list in Output)
                writer.WriteElementString(Messages.ElemDependency(), list.Name);
            foreach (SlotDefinitionList list in Output)
                list.WriteXml(writer);
            if (Document != null)
                Document.CreateNavigator().WriteSubtree(writer);
            if (VendorSpecific != null)
                VendorSpecific.CreateNavigator().WriteSubtree(writer);
            if (withSignature)
            {
                // The complete cache is written, not only the lists this device uses.
                Source.Project.SlotCache.WriteXml(writer);

                byte[] signature = Source.Signature;
                if (signature != null)
                    writer.WriteElementString(Messages.ElemSignature(), EniFileWriter.EncodeBytes(signature));
            }
            writer.WriteEndElement();
        }

        #endregion

        #endregion

        /// <summary>
        /// Loads this device from Source.File in the default read mode, with Source as both the
        /// context and the project's master and the file path taken from the file.
        /// </summary>
        internal void LoadFromFile(string language)
        {
            EsiContext context = new EsiContext();
            context.Context = Source;
            context.Master = Source.Project;
            context.ReadMode = EsiContext.XmlReadMode.Default;
            context.FilePath = Source.File.Path;
            context.Language = language;
            LoadFromDocument(context, Source.File);
        }

        /// <summary>
        /// Returns None without filters or without dependencies. A slot is collected when its name
        /// is empty, when some grid has no cells, or when some grid has a cell keyed by the slot
        /// name. Every grid must contain every collected slot for Full; the first miss gives
        /// Partial.
        /// </summary>
        private EsiMdpMode ComputeStatus()
        {
            if (Filters == null || Dependencies.Count == 0)
                return EsiMdpMode.None;
            List<SlotDefinition> unmatched = new List<SlotDefinition>();
            foreach (SlotDefinition slot in Dependencies)
            {
                // Example: grids G1 with cell "A" and G2 with cells but none keyed "A". Slot "A"
                // is collected because G1 has the key; if G2 does not contain it, the result is
                // Partial.
                if (string.IsNullOrEmpty(slot.Name) || !Filters.All(grid => grid.GetCells().Count > 0 && grid.GetCells().FirstOrDefault(key => key.GetKey() == slot.Name) == null))
                    unmatched.Add(slot);
            }

            // With no grids this loop does nothing, and the result is Full even though some slots
            // were collected.
            foreach (Grid grid in Filters)
            {
                foreach (SlotDefinition slot in unmatched)
                {
                    if (!grid.Contains(slot))
                        return EsiMdpMode.Partial;
                }
            }
            return EsiMdpMode.Full;
        }

        #region inner classes

        /// <summary>
        /// One labelled port read from the presentation element; the Min values come from the
        /// primary layout block and the Max values from the secondary one.
        /// </summary>
        public class EsiPortLabel
        {
            public string Name { get; set; }

            public string Value { get; set; }

            public double MinX { get; set; }

            public double MinY { get; set; }

            public double MaxX { get; set; }

            public double MaxY { get; set; }
        }

        /// <summary>
        /// Result of ComputeStatus. Any value other than None makes the device modular.
        /// </summary>
        public enum EsiMdpMode
        {
            None = 0,
            Partial = 1,
            Full = 2,
            /// <summary>
            /// Every module fits every slot: the same as Full.
            /// </summary>
            AnyWithAny = Full,
        }

        /// <summary>
        /// Text alignment read from the alignment attribute; any text not recognised as start or
        /// end reads as Auto.
        /// </summary>
        public enum Alignment2
        {
            Auto = 0,
            Start = 1,
            End = 2,
        }

        #endregion
    }
}
