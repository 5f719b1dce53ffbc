/*
 * Range holds four optional values taken from attributes of one range element. ReadAll drains an
 * iterator and calls Read for each node. Read parses the bounds with ReadUInt and the limits with
 * ReadLimit, passing no navigator. WriteAll emits one element per range, in list order, through
 * WriteXml.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Messages = Localization.Messages;

namespace Topology {
    internal class Range {
        private uint? _LowerBound;

        public uint? LowerBound {
            get { return _LowerBound; }
            set { _LowerBound = value; }
        }

        private uint? _UpperBound;

        public uint? UpperBound {
            get { return _UpperBound; }
            set { _UpperBound = value; }
        }

        private uint? _LowerLimit;

        public uint? LowerLimit {
            get { return _LowerLimit; }
            set { _LowerLimit = value; }
        }

        private uint? _UpperLimit;

        public uint? UpperLimit {
            get { return _UpperLimit; }
            set { _UpperLimit = value; }
        }

        /// <summary>
        /// Advances the given iterator to its end, so the caller cannot reuse it. With no matching
        /// nodes the list is empty.
        /// </summary>
        public static List<Range> ReadAll(EsiContext context, XPathNodeIterator xpNav) {
            List<Range> ranges = new List<Range>();
            while (xpNav.MoveNext()) {
                Range range = Read(context, xpNav.Current);
                ranges.Add(range);
            }
            return ranges;
        }
        public static Range Read(EsiContext context, XPathNavigator xpNav) {
            Range obj = new Range();
            string lowerBoundString = xpNav.GetAttribute(Messages.LowerBoundAttribute(), Messages.Namespace());
            // Missing or empty attributes leave the property null, so WriteXml receives null for
            // anything that was not present.
            if (!string.IsNullOrEmpty(lowerBoundString)) {
                obj.LowerBound = EniFileWriter.ReadUInt(lowerBoundString, context, null);
            }
            string upperBoundString = xpNav.GetAttribute(Messages.UpperBoundAttribute(), Messages.Namespace());
            if (!string.IsNullOrEmpty(upperBoundString)) {
                obj.UpperBound = EniFileWriter.ReadUInt(upperBoundString, context, null);
            }
            string lowerLimitString = xpNav.GetAttribute(Messages.LowerLimitAttribute(), Messages.Namespace());
            if (!string.IsNullOrEmpty(lowerLimitString)) {
                // Limits go through ReadLimit rather than ReadUInt, so they can accept a different
                // text form than the bounds.
                obj.LowerLimit = EniFileWriter.ReadLimit(lowerLimitString, context, null);
            }
            string upperLimitString = xpNav.GetAttribute(Messages.UpperLimitAttribute(), Messages.Namespace());
            if (!string.IsNullOrEmpty(upperLimitString)) {
                obj.UpperLimit = EniFileWriter.ReadLimit(upperLimitString, context, null);
            }
            return obj;
        }
        /// <summary>
        /// Writes no wrapping element; the caller must already have opened the parent element.
        /// </summary>
        internal static void WriteAll(XmlWriter xmlWriter, List<Range> ranges) {
            foreach (Range range in ranges) {
                range.WriteXml(xmlWriter);
            }
        }
        internal void WriteXml(XmlWriter xmlWriter) {
            xmlWriter.WriteStartElement(Messages.RangeElement());
            // Bounds are written with WriteAttributeValue and limits with WriteAttribute, matching
            // the separate parse paths used in Read.
            EniFileWriter.WriteAttributeValue(xmlWriter, Messages.LowerBoundAttribute(), _LowerBound);
            EniFileWriter.WriteAttributeValue(xmlWriter, Messages.UpperBoundAttribute(), _UpperBound);
            EniFileWriter.WriteAttribute(xmlWriter, Messages.LowerLimitAttribute(), _LowerLimit);
            EniFileWriter.WriteAttribute(xmlWriter, Messages.UpperLimitAttribute(), _UpperLimit);
            xmlWriter.WriteEndElement();
        }

    }
}
