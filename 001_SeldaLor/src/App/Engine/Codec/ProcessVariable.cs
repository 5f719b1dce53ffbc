/*
 * Holds one process-data variable parsed from an XML element: flags and optional limits from its
 * attributes, a sequence value with negate and exact flags, a text, a list of points, a list of
 * elements with bit lengths and a list of codes. ReadAll builds instances from an iterator and
 * WriteTo emits the same attribute and element names, so the two must change together. Weight is
 * the sum of the elements' bit lengths, computed lazily and cached; CountMatching and
 * SumBytesForKind select variables by MinValue and read that weight. DeepCopy gives a copy with
 * its own element and point lists.
 */
#pragma warning disable 1591
namespace App.Engine.Codec
{
    using App.Outline;
    using System;
    using System.Collections.Generic;
    using System.Xml.XPath;
    using Topology;
    
    internal class ProcessVariable
    {
        /// <summary>
        /// Null until Weight or RecomputeWeight first runs; afterwards it is not refreshed when
        /// Items changes, so code that edits Items must call RecomputeWeight.
        /// </summary>
        private uint? mWeight;
        /// <summary>
        /// Dropped by RecomputeWeight when its Export count no longer equals Items.Count.
        /// </summary>
        private App.Outline.Section mOwner;
        private List<VariableElement> mItems;
        /// <summary>
        /// Numbers read by ReadAll from the elements selected by Messages.sO() and written back as
        /// such elements in the same order.
        /// </summary>
        private List<uint> mCodes;
        private bool mIsEnabled;
        /// <summary>
        /// Null when the attribute is absent; WriteTo passes them to WriteOptionalAttribute.
        /// </summary>
        private bool? mRequiredFlag;
        private bool? mProhibitedFlag;
        /// <summary>
        /// Compared with the value argument by CountMatching and SumBytesForKind, where a null
        /// never matches; ReadAll reports an error when it parses to uint.MaxValue but still stores
        /// it.
        /// </summary>
        private uint? mMinValue;
        private uint? mMaxValue;
        /// <summary>
        /// Optional signed limits, null when their attributes are absent, written back as read.
        /// </summary>
        private int? mMinCount;
        private int? mMaxCount;
        private bool mIsFixed;
        /// <summary>
        /// Set from the constructor argument; WriteTo uses it to choose the element name.
        /// </summary>
        private Region mKind;
        private uint mSequence;
        /// <summary>
        /// Negate and exact flags of the sequence element, read from and written to that element's
        /// attributes rather than the variable's own.
        /// </summary>
        private bool mIsNegated;
        private bool mIsExact;
        private string mText;
        /// <summary>
        /// Points read from the point elements, each carrying its own value and negate and exact
        /// flags.
        /// </summary>
        private List<Point> mChildren;
        private bool mIsActive;
        
        /// <summary>
        /// All three lists are created here, so a fresh instance never has null Items, Children or
        /// Codes; ReadAll later replaces Items and Children but keeps this Codes list.
        /// </summary>
        public ProcessVariable(Region kind) : 
                base()
        {
            this.Kind = kind;
            this.Items = new List<VariableElement>();
            this.IsEnabled = false;
            this.Children = new List<Point>();
            this.Codes = new List<uint>();
        }
        
        public App.Outline.Section Owner
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mOwner;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mOwner = value;
            }
        }
        
        public List<VariableElement> Items
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mItems;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mItems = value;
            }
        }
        
        public List<uint> Codes
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mCodes;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mCodes = value;
            }
        }
        
        public bool IsEnabled
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mIsEnabled;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mIsEnabled = value;
            }
        }
        
        public bool? RequiredFlag
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mRequiredFlag;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mRequiredFlag = value;
            }
        }
        
        public bool? ProhibitedFlag
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mProhibitedFlag;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mProhibitedFlag = value;
            }
        }
        
        public uint? MinValue
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mMinValue;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mMinValue = value;
            }
        }
        
        public uint? MaxValue
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mMaxValue;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mMaxValue = value;
            }
        }
        
        public int? MinCount
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mMinCount;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mMinCount = value;
            }
        }
        
        public int? MaxCount
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mMaxCount;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mMaxCount = value;
            }
        }
        
        public bool IsFixed
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mIsFixed;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mIsFixed = value;
            }
        }
        
        public Region Kind
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mKind;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mKind = value;
            }
        }
        
        public uint Sequence
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mSequence;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mSequence = value;
            }
        }
        
        public bool IsNegated
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mIsNegated;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mIsNegated = value;
            }
        }
        
        public bool IsExact
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mIsExact;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mIsExact = value;
            }
        }
        
        public string Text
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mText;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mText = value;
            }
        }
        
        public List<Point> Children
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mChildren;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mChildren = value;
            }
        }

        public bool IsActive 
        {
            [System.Runtime.CompilerServices.CompilerGenerated()]
            get
            {
                return this.mIsActive;
            }
            [System.Runtime.CompilerServices.CompilerGenerated()]
            set
            {
                this.mIsActive = value;
            }
        }
        
        /// <summary>
        /// Reading Weight may run RecomputeWeight, which can also clear Owner, so even callers that
        /// only read, such as ToString and CountMatching, can change state.
        /// </summary>
        public uint Weight
        {
            get
            {
                if ((this.mWeight.HasValue == false))
                {
                    this.RecomputeWeight();
                }
                return this.mWeight.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Reading Weight here computes and caches it on first use.
        /// </summary>
        public override string ToString()
        {
            return string.Concat(new object[] {
                        global::Localization.Messages.mu(),
                        this.MinValue,
                        global::Localization.Messages.mV(),
                        this.Text,
                        global::Localization.Messages.mv(),
                        this.Kind,
                        global::Localization.Messages.sl(),
                        this.Weight});
        }
        
        public void RecomputeWeight()
        {
            // A stale owner is detected by size alone: an Owner whose Export count differs from
            // Items.Count is discarded before the weight is rebuilt.
            if (((this.Owner != null) 
                        && (this.Owner.Export.Count != this.Items.Count)))
            {
                this.Owner = null;
            }
            // Example: elements of 8, 16 and 1 bits give a weight of 25.
            uint weight = 0;
            
            foreach (VariableElement item in this.Items)
            {
                weight += item.BitLength;
            }
            this.mWeight = weight;
        }
        
        internal ProcessVariable DeepCopy()
        {
            // MemberwiseClone copies the scalar fields, the cached mWeight and Owner, and shares
            // the Codes list; Items and Children are then rebuilt from cloned members so edits to
            // them stay on the copy.
            ProcessVariable objCopy = ((ProcessVariable)(this.MemberwiseClone()));
            objCopy.Items = new List<VariableElement>();
            foreach (VariableElement item in this.Items)
            {
                objCopy.Items.Add(item.Clone());
            }
            objCopy.Children = new List<Point>();
            foreach (Point point in this.Children)
            {
                objCopy.Children.Add(point.Clone());
            }
            return objCopy;
        }
        
        /// <summary>
        /// The filter depends on allocator.IsFixed: when it is true, variables flagged prohibited
        /// are skipped whatever their weight; otherwise variables whose weight is 0 are skipped and
        /// the prohibited flag is ignored. For the rest, MinValue is compared with value, and a
        /// null MinValue never compares equal.
        /// </summary>
        internal static uint CountMatching(List<ProcessVariable> list, IndexAllocator allocator, uint value)
        {
            uint count = 0;
            foreach (ProcessVariable pv in list)
            {
                if ((allocator.IsFixed == true))
                {
                    // Only an explicit true skips the variable; null or false lets it through.
                    if ((pv.ProhibitedFlag == true))
                    {
                        continue;
                    }
                }
                else if ((pv.Weight == 0))
                {
                    continue;
                }
                if ((pv.MinValue == value))
                {
                    count++;
                    break;
                }
            }
            return count;
        }
        
        /// <summary>
        /// A null list yields 0. Otherwise the weights of variables whose MinValue equals value are
        /// summed in bits, passed to BitAlignment.AlignToByte and divided by 8 to give bytes.
        /// Example: matching weights 12 and 7 sum to 19 bits before alignment, while a variable
        /// with another or a null MinValue adds nothing.
        /// </summary>
        internal static uint SumBytesForKind(List<ProcessVariable> list, uint value)
        {
            uint length = 0;
            if ((list == null))
            {
                return length;
            }
            foreach (ProcessVariable pv in list)
            {
                if ((pv.MinValue == value))
                {
                    length += pv.Weight;
                }
            }
            return (BitAlignment.AlignToByte(length) / 8);
        }
        
        /// <summary>
        /// Each node from itr becomes one variable of the given kind. GetAttribute returns an empty
        /// string for a missing attribute, so each optional value is parsed only when present and
        /// otherwise keeps its default: false for the plain flags, null for the nullable flags,
        /// limits and counts.
        /// </summary>
        internal static List<ProcessVariable> ReadAll(EsiContext context, Region kind, XPathNodeIterator itr)
        {
            List<ProcessVariable> list = new List<ProcessVariable>();
            while (itr.MoveNext())
            {
                XPathNavigator nav = itr.Current;
                ProcessVariable item = new ProcessVariable(kind);
                string str = nav.GetAttribute(global::Localization.Messages.HH(), global::Localization.Messages.N());
                if ((str != string.Empty))
                {
                    item.IsEnabled = EniFileWriter.ParseBool(context, str);
                }
                str = nav.GetAttribute(global::Localization.Messages.mw(), global::Localization.Messages.N());
                if ((str != string.Empty))
                {
                    item.RequiredFlag = EniFileWriter.ParseBool(context, str);
                }
                str = nav.GetAttribute(global::Localization.Messages.mX(), global::Localization.Messages.N());
                if ((str != string.Empty))
                {
                    item.ProhibitedFlag = EniFileWriter.ParseBool(context, str);
                }
                str = nav.GetAttribute(global::Localization.Messages.mu(), global::Localization.Messages.N());
                if ((str != string.Empty))
                {
                    // uint.MaxValue marks a failed parse: an error is reported against this node,
                    // yet the value is still kept on the item.
                    item.MinValue = EniFileWriter.ParseUInt32(str, context, nav);
                    if ((item.MinValue == uint.MaxValue))
                    {
                        EniFileWriter.ReportError(context, nav, global::Localization.Messages.sM());
                    }
                }
                str = nav.GetAttribute(global::Localization.Messages.mx(), global::Localization.Messages.N());
                if ((str != string.Empty))
                {
                    item.MaxValue = EniFileWriter.ParseUInt32(str, context, nav);
                    if ((item.MaxValue == uint.MaxValue))
                    {
                        EniFileWriter.ReportError(context, nav, global::Localization.Messages.sm());
                    }
                }
                str = nav.GetAttribute(global::Localization.Messages.Ri(), global::Localization.Messages.N());
                if ((str != string.Empty))
                {
                    item.MinCount = EniFileWriter.ParseInt32(str, null, null);
                }
                str = nav.GetAttribute(global::Localization.Messages.sN(), global::Localization.Messages.N());
                if ((str != string.Empty))
                {
                    item.MaxCount = EniFileWriter.ParseInt32(str, null, null);
                }
                str = nav.GetAttribute(global::Localization.Messages.SR(), global::Localization.Messages.N());
                if ((str != string.Empty))
                {
                    item.IsFixed = EniFileWriter.ParseBool(context, str);
                }
                // The sequence element holds the negate and exact flags as attributes and its
                // index as content; WriteTo writes the same shape.
                XPathNavigator sequenceNode = nav.SelectSingleNode(global::Localization.Messages.Cp());
                item.Sequence = EniFileWriter.ReadIndex(context, sequenceNode);
                str = sequenceNode.GetAttribute(global::Localization.Messages.SQ(), global::Localization.Messages.N());
                if ((str != string.Empty))
                {
                    item.IsNegated = EniFileWriter.ParseBool(context, str);
                }
                str = sequenceNode.GetAttribute(global::Localization.Messages.Sq(), global::Localization.Messages.N());
                if ((str != string.Empty))
                {
                    item.IsExact = EniFileWriter.ParseBool(context, str);
                }
                item.Text = EniFileWriter.ReadElementText(context, nav, global::Localization.Messages.Cb());
                item.Children = new List<Point>();
                // Each point element gives one Point; its flags default to false when absent, and
                // an index that reads as uint.MaxValue is reported and left out, so Children may
                // hold fewer entries than there are point elements.
                XPathNodeIterator pointItr = nav.Select(global::Localization.Messages.mY());
                while (pointItr.MoveNext())
                {
                    bool negated = false;
                    str = pointItr.Current.GetAttribute(global::Localization.Messages.SQ(), global::Localization.Messages.N());
                    if ((str != string.Empty))
                    {
                        negated = EniFileWriter.ParseBool(context, str);
                    }
                    bool exact = false;
                    str = pointItr.Current.GetAttribute(global::Localization.Messages.Sq(), global::Localization.Messages.N());
                    if ((str != string.Empty))
                    {
                        exact = EniFileWriter.ParseBool(context, str);
                    }
                    uint value = EniFileWriter.ReadIndex(context, pointItr.Current);
                    if ((value == uint.MaxValue))
                    {
                        EniFileWriter.ReportError(context, pointItr.Current, global::Localization.Messages.sn());
                    }
                    else
                    {
                        Point point = new Point();
                        point.Value = value;
                        point.IsNegated = negated;
                        point.IsExact = exact;
                        item.Children.Add(point);
                    }
                }
                // Elements are kept in document order; their bit lengths later make up Weight.
                item.Items = new List<VariableElement>();
                XPathNodeIterator elementItr = nav.Select(global::Localization.Messages.iD());
                while (elementItr.MoveNext())
                {
                    VariableElement element = VariableElement.Parse(context, elementItr.Current);
                    item.Items.Add(element);
                }
                // Codes are appended to the list the constructor created.
                XPathNodeIterator codeItr = nav.Select(global::Localization.Messages.sO());
                while (codeItr.MoveNext())
                {
                    uint code = EniFileWriter.ReadUInt32(context, codeItr.Current);
                    item.Codes.Add(code);
                }
                list.Add(item);
            }
            return list;
        }
        
        /// <summary>
        /// Writes the variables in list order, one element each.
        /// </summary>
        internal static void WriteAll(System.Xml.XmlWriter writer, List<ProcessVariable> list)
        {
            foreach (ProcessVariable item in list)
            {
                item.WriteTo(writer);
            }
        }
        
        /// <summary>
        /// Writes the shape ReadAll reads: attributes first, then the sequence element, text,
        /// points, elements and codes.
        /// </summary>
        internal void WriteTo(System.Xml.XmlWriter writer)
        {
            string elementName = global::Localization.Messages.N();
            // Kinds First, Second and Fourth have their own element names; any other kind falls
            // back to Messages.N().
            switch (this.Kind)
            {
                case Region.First:
                    elementName = global::Localization.Messages.Li();
                    break;
                case Region.Second:
                    elementName = global::Localization.Messages.LI();
                    break;
                case Region.Fourth:
                    elementName = global::Localization.Messages.SC();
                    break;
            }
            writer.WriteStartElement(elementName);
            // All attributes go before the first child element, since XmlWriter rejects attributes
            // once element content has started. IsEnabled and IsFixed are always wrapped in a
            // value, while the two nullable flags go through WriteOptionalAttribute.
            EniFileWriter.WriteAttribute(writer, global::Localization.Messages.HH(), new bool?(this.IsEnabled), global::Localization.Messages.N());
            EniFileWriter.WriteOptionalAttribute(writer, global::Localization.Messages.mw(), this.RequiredFlag, global::Localization.Messages.N());
            EniFileWriter.WriteOptionalAttribute(writer, global::Localization.Messages.mX(), this.ProhibitedFlag, global::Localization.Messages.N());
            EniFileWriter.WriteAttribute(writer, global::Localization.Messages.mu(), this.MinValue, global::Localization.Messages.N());
            EniFileWriter.WriteAttribute(writer, global::Localization.Messages.mx(), this.MaxValue, global::Localization.Messages.N());
            EniFileWriter.WriteAttribute(writer, global::Localization.Messages.Ri(), this.MinCount, global::Localization.Messages.N());
            EniFileWriter.WriteAttribute(writer, global::Localization.Messages.sN(), this.MaxCount, global::Localization.Messages.N());
            EniFileWriter.WriteAttribute(writer, global::Localization.Messages.SR(), new bool?(this.IsFixed), global::Localization.Messages.N());
            writer.WriteStartElement(global::Localization.Messages.Cp());
            EniFileWriter.WriteAttribute(writer, global::Localization.Messages.SQ(), new bool?(this.IsNegated), global::Localization.Messages.N());
            EniFileWriter.WriteAttribute(writer, global::Localization.Messages.Sq(), new bool?(this.IsExact), global::Localization.Messages.N());
            // Written with FormatIndex where ReadAll reads it with ReadIndex, so the two must
            // agree on format.
            writer.WriteValue(EniFileWriter.FormatIndex(this.Sequence));
            writer.WriteEndElement();
            writer.WriteElementString(global::Localization.Messages.Cb(), this.Text);
            foreach (Point point in this.Children)
            {
                writer.WriteStartElement(global::Localization.Messages.mY());
                EniFileWriter.WriteAttribute(writer, global::Localization.Messages.SQ(), new bool?(point.IsNegated), global::Localization.Messages.N());
                EniFileWriter.WriteAttribute(writer, global::Localization.Messages.Sq(), new bool?(point.IsExact), global::Localization.Messages.N());
                writer.WriteValue(EniFileWriter.FormatIndex(point.Value));
                writer.WriteEndElement();
            }
            foreach (VariableElement val in this.Items)
            {
                val.WriteTo(writer);
            }
            foreach (uint code in this.Codes)
            {
                // Codes are written as decimal text and read back by ReadAll with ReadUInt32.
                writer.WriteElementString(global::Localization.Messages.sO(), code.ToString());
            }
            writer.WriteEndElement();
        }
    }
}
