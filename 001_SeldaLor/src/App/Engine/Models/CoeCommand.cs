/*
 * Represents one command record and reads and writes it as an XML element. The record holds flags,
 * a version, a list of BlockKind values, a length limit, an offset, a sort order, a byte payload
 * and an optional label. Load fills a new instance from a navigator and keeps the constructor
 * defaults for anything optional that is absent. Save writes the element back in a fixed order
 * that Load can read. LoadAll appends every node of an iterator, and Clone2 copies a record
 * without sharing its page list or payload array.
 */
using System.Collections.Generic;

using System.Xml.XPath;
using System.Xml;
using App.Engine.Codec;
using Localization;
using Topology;

namespace App.Engine.Models
{
    class CoeCommand : IProjectData
    {
        #region Publish Constant
        /// <summary>
        /// Equal to uint.MaxValue, the same value the constructor assigns to the version.
        /// </summary>
        public const uint NoValue = 0xFFFFFFFF;
        #endregion

        #region private member

        private bool _isEnabled;

        private bool _isLocked;

        private uint _sortOrder;

        private List<BlockKind> _pages;

        private uint _lengthLimit;

        private bool _isVisible;

        private bool _isExpanded;
        private uint _offset;

        /// <summary>
        /// Payload bytes, exposed both through GetData and through the explicit
        /// IProjectData.GetPayload.
        /// </summary>
        private byte[] _data;

        /// <summary>
        /// Set by SetLabel and read by GetTitle; GetLabel does not return it.
        /// </summary>
        private string _title;

        private uint _version;
        #endregion

        #region publish method
        public bool GetIsEnabled()
        {
            return _isEnabled;
        }
        public void SetIsEnabled(bool value)
        {
            _isEnabled = value;
        }

        public bool GetIsLocked()
        {
            return _isLocked;
        }
        public void SetIsLocked(bool value)
        {
            _isLocked = value;
        }

        public uint GetSortOrder()
        {
            return _sortOrder;
        }
        public void SetSortOrder(uint value)
        {
            _sortOrder = value;
        }

        public List<BlockKind> GetPages()
        {
            return _pages;
        }
        public void SetPages(List<BlockKind> value)
        {
            _pages = value;
        }

        public uint GetLengthLimit()
        {
            return _lengthLimit;
        }
        public void SetLengthLimit(uint value)
        {
            _lengthLimit = value;
        }

        public bool GetIsVisible()
        {
            return _isVisible;
        }
        public void SetIsVisible(bool value)
        {
            _isVisible = value;
        }

        public bool GetIsExpanded()
        {
            return _isExpanded;
        }
        public void SetIsExpanded(bool value)
        {
            _isExpanded = value;
        }

        public uint GetOffset()
        {
            return _offset;
        }
        public void SetOffset(uint value)
        {
            _offset = value;
        }

        public byte[] GetData()
        {
            return _data;
        }
        public void SetPayload(byte[] value)
        {
            _data = value;
        }

        byte[] IProjectData.GetPayload()
        {
            return GetData();
        }

        public string GetTitle()
        {
            return _title;
        }
        public void SetLabel(string value)
        {
            _title = value;
        }
        #endregion


        #region property
        /// <summary>
        /// Builds display text from the length limit and offset using the FmtLabel format instead
        /// of returning the stored title.
        /// </summary>
        public string GetLabel()
        {
            return string.Format(Messages.FmtLabel(), GetLengthLimit(), this.GetOffset());
        }

        public string GetPath()
        {
            return Messages.ElemPage();
        }

        public uint GetVersion()
        {
            return _version;
        }
        public void SetVersion(uint value)
        {
            _version = value;
        }


        #endregion

        #region const
        /// <summary>
        /// These defaults survive Load when the XML omits the values: sort order 1, version
        /// uint.MaxValue and an empty page list. Offset and the flags stay 0 and false.
        /// </summary>
        public CoeCommand()
        {
            SetPages(new List<BlockKind>());
            SetSortOrder(1);
            SetVersion(uint.MaxValue);
        }
        #endregion

        #region publish method
        /// <summary>
        /// Copy this record.
        /// </summary>
        /// <returns></returns>
        internal CoeCommand Clone2()
        {
            // MemberwiseClone copies fields shallowly, so the page list and payload array are
            // replaced with copies afterward. Without that, changing the clone's pages or bytes
            // would also change this record. The title string needs no copy because strings are
            // immutable.
            CoeCommand anntyn = (CoeCommand)this.MemberwiseClone();
            anntyn.SetPages(new List<BlockKind>(this.GetPages()));
            anntyn.SetPayload(this.GetData() == null ? null : (byte[])this.GetData().Clone());
            return anntyn;
        }

        #endregion

        #region publish static method
        /// <summary>
        /// Read all records from the iterator.
        /// </summary>
        /// <param name="ctxInstnc"></param>
        /// <param name="lbs"></param>
        /// <param name="nvIterator"></param>
        internal static void LoadAll(EsiContext ctxInstnc, List<CoeCommand> lbs, XPathNodeIterator nvIterator)
        {
            // Appends to the caller's list without clearing it first.
            while (nvIterator.MoveNext())
            {
                lbs.Add(Load(ctxInstnc, nvIterator.Current));
            }
        }
        #endregion

        #region privete static method
        /// <summary>
        /// Read from config file.
        /// </summary>
        /// <param name="ctxInstnc"></param>
        /// <param name="nvNode"></param>
        /// <returns></returns>
        internal static CoeCommand Load(EsiContext ctxInstnc, XPathNavigator nvNode)
        {
            CoeCommand afTgl = new CoeCommand();

            // Locked is converted by ParseBool with the context. Enabled uses ParseFlag and
            // version uses ParseNumber, and neither gets the context. Save writes Enabled as
            // bool.ToString text, "True" or "False", not through WriteBool.
            string ntEnd = nvNode.GetAttribute(Messages.AttrLocked(), Messages.EmptyText());
            if (ntEnd != string.Empty)
                afTgl.SetIsLocked(EniFileWriter.ParseBool(ctxInstnc, ntEnd));

            string DfVl = nvNode.GetAttribute(Messages.AttrEnabled(), Messages.EmptyText());
            if (DfVl != string.Empty)
                afTgl.SetIsEnabled(EniFileWriter.ParseFlag(DfVl));

            string sDnlVl = nvNode.GetAttribute(Messages.AttrVersion(), Messages.EmptyText());
            if (sDnlVl != string.Empty) afTgl.SetVersion(EniFileWriter.ParseNumber(sDnlVl, null, null));

            XPathNodeIterator ldCCs = nvNode.Select(Messages.ElemKind());
            while (ldCCs.MoveNext())
            {
                // Each ElemKind element's text becomes a BlockKind through ParseLabel, starting
                // from Block0, and is appended in document order.
                BlockKind co = BlockKind.Block0;
                co = KindExtensions.ParseLabel(co, ldCCs.Current.Value);

                afTgl.GetPages().Add(co);
            }

            // The length-limit element is read unconditionally. Its navigator is reused below for
            // the visible and expanded attributes, which sit on this element rather than on the
            // command node.
            XPathNavigator lsml = nvNode.SelectSingleNode(Messages.ElemLengthLimit());
            afTgl.SetLengthLimit(EniFileWriter.ReadUInt(ctxInstnc, lsml));
            // A result of uint.MaxValue is reported through ReportInvalid but is still kept;
            // offset and sort order below follow the same pattern.
            if (afTgl.GetLengthLimit() == uint.MaxValue)
            {
                EniFileWriter.ReportInvalid(ctxInstnc, lsml, Messages.ErrLengthLimit());
            }

            string Rslt1 = lsml.GetAttribute(Messages.AttrVisible(), Messages.EmptyText());
            if (Rslt1 != string.Empty)
                afTgl.SetIsVisible(EniFileWriter.ParseBool(ctxInstnc, Rslt1));

            string Rslt2 = lsml.GetAttribute(Messages.AttrExpanded(), Messages.EmptyText());
            if (Rslt2 != string.Empty)
                afTgl.SetIsExpanded(EniFileWriter.ParseBool(ctxInstnc, Rslt2));

            // Offset is optional; without its element it stays 0.
            XPathNavigator nvCooperativlyInstructed = nvNode.SelectSingleNode(Messages.ElemOffset());
            if (nvCooperativlyInstructed != null)
            {
                afTgl.SetOffset(EniFileWriter.ReadUInt(ctxInstnc, nvCooperativlyInstructed));
                if (afTgl.GetOffset() == uint.MaxValue)
                {
                    EniFileWriter.ReportInvalid(ctxInstnc, nvCooperativlyInstructed, Messages.ErrOffset());
                }
            }

            // The data element's text is converted into the payload by ParseBytes.
            XPathNavigator nvIC = nvNode.SelectSingleNode(Messages.ElemData());
            afTgl.SetPayload(EniFileWriter.ParseBytes(nvIC.Value));

            // The optional label element sets the title. Save writes it as CDATA, and Value
            // returns its text either way.
            XPathNavigator ifNm = nvNode.SelectSingleNode(Messages.ElemLabel());
            if (ifNm != null)
                afTgl.SetLabel(ifNm.Value);

            // Sort order keeps the constructor default of 1 when its element is absent.
            XPathNavigator TmpltLgth = nvNode.SelectSingleNode(Messages.ElemSortOrder());
            if (TmpltLgth != null)
            {
                afTgl.SetSortOrder(EniFileWriter.ReadUInt(ctxInstnc, TmpltLgth));
                if (afTgl.GetSortOrder() == uint.MaxValue)
                {
                    EniFileWriter.ReportInvalid(ctxInstnc, TmpltLgth, Messages.ErrSortOrder());
                }
            }

            return afTgl;
        }
        /// <summary>
        /// Write to config file.
        /// </summary>
        /// <param name="xmlWrtr"></param>
        internal void Save(XmlWriter xmlWrtr)
        {
            xmlWrtr.WriteStartElement(Messages.ElemCommand());

            // Attributes go first because XmlWriter cannot add attributes to an element after
            // child content has been written.
            EniFileWriter.WriteBool(xmlWrtr, Messages.AttrLocked(), GetIsLocked());
            xmlWrtr.WriteAttributeString(Messages.AttrEnabled(), this.GetIsEnabled().ToString());
            // Version is written in decimal, so the default uint.MaxValue appears as 4294967295.
            xmlWrtr.WriteAttributeString(Messages.AttrVersion(),
                GetVersion().ToString());

            foreach (BlockKind di in this.GetPages())
            {
                xmlWrtr.WriteElementString(Messages.ElemKind(),
                    KindExtensions.ToLabel(di));
            }

            // Visible and expanded are attributes of this element, so they must come before
            // WriteValue for the same reason.
            xmlWrtr.WriteStartElement(Messages.ElemLengthLimit());
            EniFileWriter.WriteBool(xmlWrtr, Messages.AttrVisible(), this.GetIsVisible());
            EniFileWriter.WriteBool(xmlWrtr, Messages.AttrExpanded(), GetIsExpanded());
            xmlWrtr.WriteValue(
                EniFileWriter.FormatValue(GetLengthLimit()));
            xmlWrtr.WriteEndElement();

            // Offset and sort order are always written, even though Load treats both as optional.
            xmlWrtr.WriteElementString(Messages.ElemOffset(), this.GetOffset().ToString());

            xmlWrtr.WriteElementString(Messages.ElemSortOrder(), this.GetSortOrder().ToString());

            xmlWrtr.WriteElementString(Messages.ElemData(),
                EniFileWriter.FormatBytes(this.GetData()));

            // The label element is written only for a non-empty title, so an empty-string title
            // comes back from Load as null.
            if (!string.IsNullOrEmpty(this.GetTitle()))
            {
                xmlWrtr.WriteStartElement(Messages.ElemLabel());
                xmlWrtr.WriteCData(this.GetTitle());
                xmlWrtr.WriteEndElement();
            }

            xmlWrtr.WriteEndElement();
        }
        #endregion
    }
}
