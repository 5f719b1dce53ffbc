/*
 * Reads one profile out of an XML document through XPath queries and keeps the results as values
 * that outside code can only read. Load walks the profile node in a fixed order: the label and
 * numeric header values, then the two variable lists, the optional primary and secondary ranges,
 * the note and tag command lists, an optional anchor, an optional identity header and finally the
 * active flag. The nested types Extent, Bounds and Header each load their own sub-node in the same
 * way. The EsiContext handle is passed down to every EniFileWriter read. Query paths and display
 * text come from Messages.
 */
using System;
using System.Xml.XPath;
using System.Collections.Generic;

using Localization;
using Topology;

using App.Diagnostics;
using App.Engine.Codec;
using App.Engine.Models;

namespace App.Engine
{
    internal class Profile
    {
        /// <summary>
        /// Each field below is set only through its private setter, and in this class those setters
        /// are called only from Load, so a Profile is filled in one pass and then read-only to
        /// callers.
        /// </summary>
        string m_sLabel;

        uint m_uVersion;

        uint m_uStart;

        uint m_uEnd;

        uint m_uOffset;

        /// <summary>
        /// Stays null unless Load finds the anchor node.
        /// </summary>
        VersionedEntry m_objAnchor;

        List<ProcessVariable> m_lstEntries;

        List<ProcessVariable> m_lstAlternates;

        /// <summary>
        /// Both ranges stay null when their nodes are absent, so readers of PrimaryRange and
        /// SecondaryRange must handle null.
        /// </summary>
        Bounds m_objPrimaryRange;

        Bounds m_objSecondaryRange;
        
        List<CoeCommand> m_lstNotes;
        
        List<InitCmdRecord> m_lstTags;
        
        /// <summary>
        /// Defaults to false and is only ever switched to true by Load; nothing in this class sets
        /// it back to false.
        /// </summary>
        bool m_bIsActive;

        Header m_objIdentity;

        /// <summary>
        /// Created empty by the constructor, so Links() is never null. In this class only that
        /// constructor touches the list.
        /// </summary>
        List<Link> m_lstLinks;

        /// <summary>
        /// Each getter and setter pair shares one name and differs only by parameter. The getter is
        /// public while the setter is private or internal, which keeps the value read-only outside
        /// the class or assembly.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public string Label()
        {
            return m_sLabel;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void Label(string value)
        {
            m_sLabel = value;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public uint Version()
        {
            return m_uVersion;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void Version(uint value)
        {
            m_uVersion = value;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public uint Start()
        {
            return m_uStart;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void Start(uint value)
        {
            m_uStart = value;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public uint End()
        {
            return m_uEnd;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void End(uint value)
        {
            m_uEnd = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public uint Offset()
        {
            return m_uOffset;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void Offset(uint value)
        {
            m_uOffset = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public VersionedEntry Anchor()
        {
            return m_objAnchor;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void Anchor(VersionedEntry value)
        {
            m_objAnchor = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public List<ProcessVariable> Entries()
        {
            return m_lstEntries;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void Entries(List<ProcessVariable> value)
        {
            m_lstEntries = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public List<ProcessVariable> Alternates()
        {
            return m_lstAlternates;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void Alternates(List<ProcessVariable> value)
        {
            m_lstAlternates = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Bounds PrimaryRange()
        {
            return m_objPrimaryRange;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void PrimaryRange(Bounds value)
        {
            m_objPrimaryRange = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Bounds SecondaryRange()
        {
            return m_objSecondaryRange;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void SecondaryRange(Bounds value)
        {
            m_objSecondaryRange = value;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public List<CoeCommand> Notes()
        {
            return m_lstNotes;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void Notes(List<CoeCommand> value)
        {
            m_lstNotes = value;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public List<InitCmdRecord> Tags()
        {
            return m_lstTags;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void Tags(List<InitCmdRecord> value)
        {
            m_lstTags = value;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsActive()
        {
            return m_bIsActive;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void IsActive(bool value)
        {
            m_bIsActive = value;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        public Header Identity()
        {
            return m_objIdentity;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void Identity(Header value)
        {
            m_objIdentity = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public List<Link> Links()
        {
            return m_lstLinks;
        }
        
        [System.Runtime.CompilerServices.SpecialName]
        private void Links(List<Link> value)
        {
            m_lstLinks = value;
        }

        /// <summary>
        /// Only Links is set here; every other list and object stays null until Load runs.
        /// </summary>
        public Profile()
        {
            this.Links(new List<Link>());
        }

        /// <summary>
        /// Reads the profile's values from the given node and overwrites any earlier values. The
        /// label, version, start, end and offset nodes are read with no null check, so the node is
        /// expected to carry them. The later blocks check for null and leave their member unset
        /// when the node is missing.
        /// </summary>
        public void Load(EsiContext handle, XPathNavigator oXPathNavigator)
        {
            // The label is the raw text value of its node, taken as is without going through
            // EniFileWriter.
            XPathNavigator objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathProfileLabel());
            
            this.Label(objXPath.Value);
            
            objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathProfileVersion());
            // The version is read with ReadValue, while start, end and offset use ReadNumber and
            // are then cast to uint.
            this.Version(EniFileWriter.ReadValue(handle, objXPath));

            objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathProfileStart());
            // The cast to uint keeps only the low 32 bits of the number ReadNumber returns.
            this.Start((uint)EniFileWriter.ReadNumber(handle, objXPath));

            objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathProfileEnd());
            this.End((uint)EniFileWriter.ReadNumber(handle, objXPath));

            objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathProfileOffset());
            this.Offset((uint)EniFileWriter.ReadNumber(handle, objXPath));


            XPathNodeIterator oXPathNodeIterator = oXPathNavigator.Select(Messages.XPathProfileEntries());
            // Entries are read with Region.Second and Alternates with Region.First. Each list is
            // whatever ProcessVariable.ReadAll returns for its node set.
            this.Entries(ProcessVariable.ReadAll(handle, Region.Second, oXPathNodeIterator));

            XPathNodeIterator oXPathNodeIterator2 = oXPathNavigator.Select(Messages.XPathProfileAlternates());
            this.Alternates(ProcessVariable.ReadAll(handle, Region.First, oXPathNodeIterator2));

            objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathProfilePrimaryRange());

            if (objXPath != null)
            {
                // The Bounds object is stored first and then filled through the getter. Load is an
                // instance method that writes into that same stored object.
                this.PrimaryRange(new Bounds());
                this.PrimaryRange().Load(handle, objXPath);
            }

            objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathProfileSecondaryRange());

            if (objXPath != null)
            {
                this.SecondaryRange(new Bounds());
                this.SecondaryRange().Load(handle, objXPath);
            }

            XPathNodeIterator lstNotes = oXPathNavigator.Select(Messages.XPathProfileNotes());
            // The empty list is stored before LoadAll runs because LoadAll is given the list to
            // fill rather than returning one. Skipping this line would pass null into LoadAll.
            this.Notes(new List<CoeCommand>());
            CoeCommand.LoadAll(handle, this.Notes(), lstNotes);

            XPathNodeIterator lstTags = oXPathNavigator.Select(Messages.XPathProfileTags());
            // Tags follow the same pattern as Notes: store an empty list, then let LoadAll fill
            // it.
            this.Tags(new List<InitCmdRecord>());
            InitCmdRecord.LoadAll(handle, this.Tags(), lstTags);

            objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathProfileAnchor());

            if (objXPath != null)
            {
                this.Anchor(new VersionedEntry());
                // Parse receives the freshly constructed entry's current Key together with the
                // node text, and its result replaces the Key.
                this.Anchor().Key = FileKindExtensions.Parse(this.Anchor().Key, objXPath.Value);

                // The anchor version is looked up only when the anchor itself exists. A version
                // node without an anchor node is ignored.
                objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathProfileAnchorVersion());

                if (objXPath != null)
                {
                    this.Anchor().Version = EniFileWriter.ReadUInt(handle, objXPath);
                }
            }

            objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathProfileIdentity());

            if (objXPath != null)
            {
                this.Identity(new Header());
                // The bool returned by Parse is discarded. An identity whose code node is missing
                // is still stored, with Code left at 0 and Token possibly set.
                this.Identity().Parse(handle, objXPath);
            }
            
            // The active flag depends only on whether a set or a clear indicator child exists, not
            // on its content. Either one marks the profile active. If neither exists, or the
            // active node itself is absent, IsActive stays false.
            objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathProfileActive());
            
            if (objXPath != null)
            {
                bool bIsSet = objXPath.SelectSingleNode(Messages.XPathSetIndicator()) != null;
                bool bIsClear = objXPath.SelectSingleNode(Messages.XPathClearIndicator()) != null;
                
                if (bIsSet || bIsClear)
                {
                    this.IsActive(true);
                }
            }
        }

        public override string ToString()
        {
            // Builds a one-line summary. Start and End use the number format from Messages, while
            // Version and Offset are printed with their default formatting. The label sits between
            // a prefix and a suffix at the end.
            return Version() + Messages.ProfileVersionSeparator() + Start().ToString(Messages.ProfileNumberFormat()) 
                    + Messages.ProfileFieldSeparator() + End().ToString(Messages.ProfileNumberFormat())
                    + Messages.ProfileFieldSeparator() + Offset() + Messages.ProfileLabelPrefix() + Label()
                    + Messages.ProfileLabelSuffix();
        }

        /// <summary>
        /// Holds three values read from one sub-node. Each of the three child nodes is read
        /// unconditionally.
        /// </summary>
        public class Extent : ValueTriple
        {
            internal void Load(EsiContext handle, XPathNavigator oXPathNavigator)
            {
                XPathNavigator objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathExtentFirst());
                
                this.First = EniFileWriter.ReadValue(handle, objXPath);

                objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathExtentSecond());
                
                this.Second = EniFileWriter.ReadValue(handle, objXPath);

                objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathExtentThird());

                this.Third = EniFileWriter.ReadValue(handle, objXPath);

            }

        }

        /// <summary>
        /// Connects this profile to a partner profile and holds optional forward and reverse
        /// extents. The partner is fixed at construction. Owner, Forward and Reverse have internal
        /// setters and start as null.
        /// </summary>
        public class Link
        {
            Profile m_objOwner;

            Profile m_objPartner;

            Extent m_objForward;

            Extent m_objReverse;

            [System.Runtime.CompilerServices.SpecialName]
            public Profile Owner()
            {
                return m_objOwner;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal void Owner(Profile value)
            {
                m_objOwner = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public Profile Partner()
            {
                return m_objPartner;
            }

            [System.Runtime.CompilerServices.SpecialName]
            private void Partner(Profile value)
            {
                m_objPartner = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public Extent Forward()
            {
                return m_objForward;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal void Forward(Extent value)
            {
                m_objForward = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public Extent Reverse()
            {
                return m_objReverse;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal void Reverse(Extent value)
            {
                m_objReverse = value;
            }

            public Link(Profile partner)
            {
                this.Partner(partner);
            }

            /// <summary>
            /// Falls back to a fixed message when no owner has been assigned. Otherwise it shows
            /// the owner's summary rather than the partner's.
            /// </summary>
            public override string ToString()
            {
                if (this.Owner() == null)
                {
                    return Messages.LinkNoOwner();
                }

                return this.Owner().ToString();
            }
        }
        
        /// <summary>
        /// A low and high pair read from one sub-node. Load does not check that Low is at most
        /// High.
        /// </summary>
        public class Bounds
        {
            uint m_uLow;
            
            uint m_uHigh;

            [System.Runtime.CompilerServices.SpecialName]
            public uint Low()
            {
                return m_uLow;
            }
            
            [System.Runtime.CompilerServices.SpecialName]
            internal void Low(uint value)
            {
                m_uLow = value;
            }
        
            [System.Runtime.CompilerServices.SpecialName]
            public uint High()
            {
                return m_uHigh;
            }
            
            [System.Runtime.CompilerServices.SpecialName]
            internal void High(uint value)
            {
                m_uHigh = value;
            }
            
            internal void Load(EsiContext handle, XPathNavigator oXPathNavigator)
            {
                XPathNavigator objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathBoundsLow());
                
                // Both bounds are read without null checks on their nodes, so the bounds node is
                // expected to carry both children.
                this.Low(EniFileWriter.ReadUInt(handle, objXPath));

                objXPath = oXPathNavigator.SelectSingleNode(Messages.XPathBoundsHigh());
                this.High(EniFileWriter.ReadUInt(handle, objXPath));
            }

            public override string ToString()
            {
                // Prints Low, a separator from Messages, then High.
                return Low() + Messages.BoundsSeparator() + High();
            }
        }
        
        /// <summary>
        /// Identity values for a profile. Parse fills Token and Code, then Priority and Weight from
        /// the property references it finds.
        /// </summary>
        public class Header
        {
            uint m_uCode;

            ushort m_ushPriority;

            ushort m_ushWeight;

            string m_strToken;

            [System.Runtime.CompilerServices.SpecialName]
            public uint Code()
            {
                return m_uCode;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal void Code(uint value)
            {
                m_uCode = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public ushort Priority()
            {
                return m_ushPriority;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal void Priority(ushort value)
            {
                m_ushPriority = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public ushort Weight()
            {
                return m_ushWeight;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal void Weight(ushort value)
            {
                m_ushWeight = value;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public string Token()
            {
                return m_strToken;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal void Token(string value)
            {
                m_strToken = value;
            }

            /// <summary>
            /// Returns false only when the code node is missing. In that case Token may already be
            /// set while Code, Priority and Weight keep their earlier values. When the code node
            /// exists it returns true, even if no property reference qualifies.
            /// </summary>
            public bool Parse(EsiContext handle, XPathNavigator setOrClearNavigator)
            {
                XPathNavigator objToken = setOrClearNavigator.SelectSingleNode(Messages.XPathHeaderToken());

                if (objToken != null)
                {
                    // XPathNavigator.ToString returns the node's string value, so this matches
                    // reading Value.
                    this.Token(objToken.ToString());
                }

                XPathNavigator objXPath = setOrClearNavigator.SelectSingleNode(Messages.XPathHeaderCode());

                if (objXPath == null)
                {
                    return false;
                }
                
                this.Code(EniFileWriter.ReadUInt(handle, objXPath));
                
                // Each reference in the loop is used only if its type reads as 1 and it has both a
                // position node and a value node. Any other reference is skipped without an error.
                // When several references qualify, each one overwrites Weight and Priority, so the
                // last one wins.
                XPathNodeIterator oEnableNodePropertyRefs = setOrClearNavigator.Select(Messages.XPathHeaderEntries());
                
                while (oEnableNodePropertyRefs.MoveNext())
                {
                    objXPath = oEnableNodePropertyRefs.Current.SelectSingleNode(Messages.XPathPropertyRefType());

                    if (objXPath == null || EniFileWriter.ReadUInt(handle, objXPath) != 1u)
                    {
                        continue;
                    }
                    
                    objXPath = oEnableNodePropertyRefs.Current.SelectSingleNode(Messages.XPathOffsetOrBitPosition());

                    if (objXPath == null)
                    {
                        continue;
                    }
                    
                    // The position is truncated to 16 bits before the comparison below and before
                    // being stored as Priority.
                    ushort ushBitPosition = (ushort)EniFileWriter.ReadUInt(handle, objXPath);
                    
                    objXPath = oEnableNodePropertyRefs.Current.SelectSingleNode(Messages.XPathPropertyRefValue());

                    if (objXPath == null)
                    {
                        continue;
                    }
                    
                    byte[] abyValue = EniFileWriter.ParseBytes(objXPath.Value);
                    
                    // At position 304 the value must be exactly 6 bytes, and Weight is built from
                    // the last two bytes, index 4 as the low byte and index 5 as the high byte. A
                    // null result or any other length skips the reference.
                    if (ushBitPosition == 304)
                    {
                        if (abyValue == null || abyValue.Length != 6)
                        {
                            continue;
                        }
                        
                        this.Weight((ushort)((abyValue[5] << 8) | abyValue[4]));
                    }
                    else
                    {
                        // At any other position the value must be exactly 2 bytes, read
                        // little-endian. For example, bytes 0x34, 0x12 give 0x1234, which is 4660.
                        if (abyValue == null || abyValue.Length != 2)
                        {
                            continue;
                        }
                        
                        this.Weight((ushort)((abyValue[1] << 8) | abyValue[0]));
                    }
                    
                    // Priority is set only after a Weight was stored. A reference rejected by a
                    // length check changes neither field, so the two always come from the same
                    // reference.
                    this.Priority(ushBitPosition);
                }

                return true;
            }

            /// <summary>
            /// Leaves every field at its default: the numbers at 0 and Token null until Parse sets
            /// them.
            /// </summary>
            public Header()
            {
                
            }
        }
    }
}
