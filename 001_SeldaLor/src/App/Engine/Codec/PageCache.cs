/*
 * Holds one page's flags, its title and an ordered list of CoeCommand records, and converts them
 * to and from an XML element. Load builds a PageCache from an XPathNavigator and applies only the
 * attributes that are present. It then loads each command child through CoeCommand.Load. Save
 * writes the same attributes and calls Save on every command in list order. Reading a title can
 * also replace the children of the context's EsiInfo, so loading changes state shared through the
 * Context.
 */
using System.Collections.Generic;

using System.Xml.XPath;
using System.Xml;

using App.Diagnostics;
using App.Engine.Models;
using Localization;
using Topology;

namespace App.Engine.Codec
{
    class PageCache
    {
        #region private member
        /// <summary>
        /// Context given to the constructor; Load takes it from EsiContext.GetContext and uses its
        /// File and EsiInfo while handling the title.
        /// </summary>
        private Context _root;

        private bool _isPinned;
        private bool _isHidden;

        private bool _isReadOnly;

        private bool _isSealed;
        /// <summary>
        /// Read from and written to the AttrLocked attribute rather than an attribute of its own.
        /// </summary>
        private bool _isPublished;

        /// <summary>
        /// Null until set; Save omits the title attribute while it is null, so an unset title does
        /// not come back as an empty one.
        /// </summary>
        private string _title;
        private bool _isDefault;
        private bool _isActive;
        /// <summary>
        /// The constructor sets this to an empty list, so Load and Save can add to it and enumerate
        /// it directly unless SetItems is later given null.
        /// </summary>
        private List<CoeCommand> _items;
        #endregion

        #region publish method
        public Context GetRoot()
        {
            return _root;
        }
        /// <summary>
        /// Setter for _root; the constructor calls it first.
        /// </summary>
        public void PageCache2(Context value)
        {
            _root = value;
        }
        public bool GetIsPinned()
        {
            return _isPinned;
        }
        public void SetIsPinned(bool value)
        {
            _isPinned = value;
        }
        public bool GetIsHidden()
        {
            return _isHidden;
        }
        public void SetIsHidden(bool value)
        {
            _isHidden = value;
        }
        public bool GetIsReadOnly()
        {
            return _isReadOnly;
        }
        public void SetIsReadOnly(bool value)
        {
            _isReadOnly = value;
        }
        public bool GetIsSealed()
        {
            return _isSealed;
        }
        public void SetIsSealed(bool value)
        {
            _isSealed = value;
        }
        public bool GetIsPublished()
        {
            return _isPublished;
        }
        public void SetIsPublished(bool value)
        {
            _isPublished = value;
        }
        public string GetTitle()
        {
            return _title;
        }
        public void SetTitle(string value)
        {
            _title = value;
        }
        public bool GetIsDefault()
        {
            return _isDefault;
        }
        public void SetIsDefault(bool value)
        {
            _isDefault = value;
        }
        public bool GetIsActive()
        {
            return _isActive;
        }
        public void SetIsActive(bool value)
        {
            _isActive = value;
        }
        public List<CoeCommand> GetItems()
        {
            return _items;
        }
        public void SetItems(List<CoeCommand> value)
        {
            _items = value;
        }
        #endregion

        #region constructor
        /// <summary>
        /// Leaves every flag false and the title null; Load then overwrites only what the XML
        /// supplies.
        /// </summary>
        public PageCache(Context Name)
        {
            this.PageCache2(Name);
            this.SetItems(new List<CoeCommand>());
        }
        #endregion

        #region publish static method
        /// <summary>
        /// Read from Xml file
        /// </summary>
        /// <param name="ctxInstnc"></param>
        /// <param name="nvNode"></param>
        /// <returns></returns>
        public static PageCache Load(EsiContext ctxInstnc, XPathNavigator nvNode)
        {
            Context Name = ctxInstnc.GetContext();
            PageCache gm = new PageCache(Name);

            // GetAttribute returns an empty string for a missing attribute, so each flag keeps its
            // default false unless the attribute is present. A present value is converted by
            // ParseBool, which also receives the context.
            string spMsgAnntn = nvNode.GetAttribute(Messages.AttrPinned(), Messages.EmptyText());
            if (spMsgAnntn != string.Empty)
                gm.SetIsPinned(EniFileWriter.ParseBool(ctxInstnc, spMsgAnntn));

            string sELFlBack = nvNode.GetAttribute(Messages.AttrHidden(), Messages.EmptyText());
            if (sELFlBack != string.Empty)
                gm.SetIsHidden(EniFileWriter.ParseBool(ctxInstnc, sELFlBack));

            string spCrdData = nvNode.GetAttribute(Messages.AttrReadOnly(), Messages.EmptyText());
            if (spCrdData != string.Empty)
                gm.SetIsReadOnly(EniFileWriter.ParseBool(ctxInstnc, spCrdData));

            string spChkRslt = nvNode.GetAttribute(Messages.AttrSealed(), Messages.EmptyText());
            if (spChkRslt != string.Empty)
                gm.SetIsSealed(EniFileWriter.ParseBool(ctxInstnc, spChkRslt));

            // The AttrLocked attribute feeds IsPublished, the same attribute Save writes from
            // GetIsPublished.
            string spPIN = nvNode.GetAttribute(Messages.AttrLocked(), Messages.EmptyText());
            if (spPIN != string.Empty)
                gm.SetIsPublished(EniFileWriter.ParseBool(ctxInstnc, spPIN));

            string sConti = nvNode.GetAttribute(Messages.AttrTitle(), Messages.EmptyText());
            if (sConti != string.Empty)
            {
                gm.SetTitle(sConti);

                // The title is looked up among the entries of the context file's kind. If an entry
                // matches and has a non-null Definition, the context's EsiInfo gets a new Children
                // list holding one CoeDeviceInfo that wraps that Definition, which replaces any
                // earlier children. Without a match, only the title is stored.
                if (Name.File.Kind.GetEntries() != null)
                {
                    EsiEntry Stp = Name.File.Kind.GetEntries().Find(sConti);

                    if (Stp != null && Stp.Definition != null)
                    {
                        EsiSlaveInfo amNd = Name.EsiInfo;

                        List<CoeDeviceInfo> Cmds = new List<CoeDeviceInfo>();
                        Cmds.Add(new CoeDeviceInfo()
                        {
                            Body = Stp.Definition
                        });

                        amNd.Children = Cmds;
                    }
                }
            }

            string scnUpdt = nvNode.GetAttribute(Messages.AttrDefault(), Messages.EmptyText());
            if (scnUpdt != string.Empty)
                gm.SetIsDefault(EniFileWriter.ParseBool(ctxInstnc, scnUpdt));

            string sAcat = nvNode.GetAttribute(Messages.AttrActive(), Messages.EmptyText());
            if (sAcat != string.Empty)
                gm.SetIsActive(EniFileWriter.ParseBool(ctxInstnc, sAcat));

            // Each ElemCommand child becomes a CoeCommand in document order, and Save writes them
            // back in that same list order.
            XPathNodeIterator insTg = nvNode.Select(Messages.ElemCommand());
            while (insTg.MoveNext())
            {
                CoeCommand TgRl = CoeCommand.Load(ctxInstnc, insTg.Current);
                gm.GetItems().Add(TgRl);
            }
            return gm;
        }
        /// <summary>
        /// Save to Xml file
        /// </summary>
        /// <param name="xmlText"></param>
        public void Save(XmlWriter xmlText)
        {
            // Attributes are written in the order Load reads them, and all of them come before the
            // command elements, because XmlWriter does not accept attributes once child content
            // has been written.
            xmlText.WriteStartElement(Messages.ElemPage());
            EniFileWriter.WriteBool(xmlText, Messages.AttrPinned(), GetIsPinned());
            EniFileWriter.WriteBool(xmlText, Messages.AttrHidden(), GetIsHidden());
            EniFileWriter.WriteBool(xmlText, Messages.AttrReadOnly(), GetIsReadOnly());
            EniFileWriter.WriteBool(xmlText, Messages.AttrSealed(), GetIsSealed());
            EniFileWriter.WriteBool(xmlText, Messages.AttrLocked(), GetIsPublished());
            if (GetTitle() != null)
            {
                xmlText.WriteAttributeString(Messages.AttrTitle(), GetTitle());
            }
            EniFileWriter.WriteBool(xmlText, Messages.AttrDefault(), GetIsDefault());
            EniFileWriter.WriteBool(xmlText, Messages.AttrActive(), GetIsActive());

            foreach (CoeCommand thTR in GetItems())
            {
                thTR.Save(xmlText);
            }

            xmlText.WriteEndElement();
        }


        #endregion

    }
}
