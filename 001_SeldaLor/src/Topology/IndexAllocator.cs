/*
 * Holds settings read from an XML description and writes them back out, for two kinds of entries.
 * IndexAllocator records carry addresses, length, size, a control byte and flags, and PdoEntry2
 * records carry flags, a bit length and a text value. Each type's static parse method walks an
 * XPathNodeIterator, reads attributes from each node, reports bad numbers through
 * EniFileWriter.ReportError and returns a list. The matching write method emits one element per
 * list item with the same attribute names, so a parsed list can be written back. IndexAllocator
 * can also find a list position by usage, and it rewrites bit 1 of its control byte from the
 * owning slave's sync manager mode.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;
using EcEniEngine;
using App.Diagnostics;
using App.Engine.Codec;
namespace Topology
{
	#region internal class Sm
	/// <summary>
	/// Nullable members stay null when their attribute is absent, so the writer can tell "not
	/// given" from zero. Size is always assigned during parsing, while ControlRegister and
	/// IsDefault keep 0 and false when their attribute is absent.
	/// </summary>
	internal class IndexAllocator
	{
       /// <summary>
       /// Set from the element's text in ParseSettings; an element whose text matches none of the
       /// five known strings never becomes a list entry.
       /// </summary>
       private SourceKind usage;
       private uint? physicalStartAddress;
       private uint? logicalStartAddress;
       private uint? length;
       private uint size;
       private byte controlRegister;
       private bool? isEnabled;
       private bool? isFixed;
       private bool isDefault;
       public SourceKind Usage
       {
            get { return usage; }
            set { usage = value; }
       }
       public uint? PhysicalStartAddress
       {
            get { return physicalStartAddress; }
            set { physicalStartAddress = value; }
       }
       public uint? LogicalStartAddress
       {
            get { return logicalStartAddress; }
            set { logicalStartAddress = value; }
       }
       public uint? Length
       {
            get { return length; }
            set { length = value; }
       }
       public uint Size
       {
            get { return size; }
            set { size = value; }
       }
       public byte ControlRegister
       {
            get { return controlRegister; }
            set { controlRegister = value; }
       }
       public bool? IsEnabled
       {
            get { return isEnabled; }
            set { isEnabled = value; }
       }
       public bool? IsFixed
       {
            get { return isFixed; }
            set { isFixed = value; }
       }
       public bool IsDefault
       {
            get { return isDefault; }
            set { isDefault = value; }
       }
		#region FUNCTIONS

		#region INTERNAL

		#region INDEXES

		/// <summary>
		/// Method to find SM index
		/// </summary>
		/// <param name="smList">List of sm</param>
		/// <param name="smType">SM type to find</param>
		/// <returns>SM index or -1 if not found</returns>
		public static int IndexOfUsage(List<IndexAllocator> smList, SourceKind smType)
		{
            // A null list is treated as having no match.
            if(smList==null)
            {
                return -1;
            }
            // The index counts every slot, null ones included, so the result is a valid position
            // in smList, and the first match wins. For example, searching [null, Source2 entry,
            // Source2 entry] for Source2 returns 1.
            int index=0;
            foreach(IndexAllocator sm in smList)
            {
                if(sm!=null && sm.Usage==smType)
                {
                    return index;
                }
                index++;
            }
			return -1;
		}

		#endregion

		#region DISPLAY

		/// <summary>
		/// Display operator override
		/// </summary>
		/// <returns>dispaly format</returns>
		public override string ToString()
		{
			// Joins Usage and IsEnabled with a separator; a null IsEnabled contributes empty text
			// to the concatenation.
			return (this.Usage) + Localization.Messages.tk() + (this.IsEnabled);
		}

		#endregion

		/// <summary>
		/// Read all SM section
		/// </summary>
		/// <param name="document">XML wrapper class</param>
		/// <param name="smIterator">XML iterator over all SM sections</param>
		/// <returns>SM list for the esi slave</returns>
		internal static List<IndexAllocator> ParseSettings(EsiContext document, XPathNodeIterator smIterator)
		{
			// The list is created before the null check, so callers always get a non-null list,
			// which may be empty.
			List<IndexAllocator> smList=new List<IndexAllocator>();
			if(smIterator==null){
                return smList;
            }
            while(smIterator.MoveNext())
            {
                IndexAllocator sm=new IndexAllocator();
                // Each optional attribute is parsed only when GetAttribute returns non-empty text.
                // A ReadUInt result of uint.MaxValue is treated as the failure marker: an error is
                // reported, but the value is still stored on the entry.
                string physicalStartText=smIterator.Current.GetAttribute(Localization.Messages.nH(), Localization.Messages.N());
                if(physicalStartText!=string.Empty)
                {
                    sm.PhysicalStartAddress=EniFileWriter.ReadUInt(physicalStartText, document, smIterator.Current);
                    if(sm.PhysicalStartAddress==uint.MaxValue && sm.PhysicalStartAddress.HasValue)
                    {
                        EniFileWriter.ReportError(document, smIterator.Current, Localization.Messages.tL());
                    }
                }
                string logicalStartText=smIterator.Current.GetAttribute(Localization.Messages.nh(), Localization.Messages.N());
                if(logicalStartText!=string.Empty)
                {
                    sm.LogicalStartAddress=EniFileWriter.ReadUInt(logicalStartText, document, smIterator.Current);
                    if(sm.LogicalStartAddress==uint.MaxValue && sm.LogicalStartAddress.HasValue)
                    {
                        EniFileWriter.ReportError(document, smIterator.Current, Localization.Messages.tl());
                    }
                }
                string lengthText=smIterator.Current.GetAttribute(Localization.Messages.nI(),Localization.Messages.N());
                if(lengthText!=string.Empty)
                {
                    sm.Length=EniFileWriter.ReadUInt(lengthText, document, smIterator.Current);
                    if(sm.Length==uint.MaxValue && sm.Length.HasValue)
                    {
                        EniFileWriter.ReportError(document, smIterator.Current, Localization.Messages.tM());
                    }
                }
                // Unlike the other attributes, size is read without an emptiness check, so
                // ReadUInt receives whatever GetAttribute returned, including empty text when the
                // attribute is missing.
                string sizeText=smIterator.Current.GetAttribute(Localization.Messages.ni(), Localization.Messages.N());
                sm.Size=EniFileWriter.ReadUInt(sizeText, document, smIterator.Current);
                if(sm.Size==uint.MaxValue)
                {
                    EniFileWriter.ReportError(document, smIterator.Current, Localization.Messages.tm());
                }
                string controlText=smIterator.Current.GetAttribute(Localization.Messages.nJ(), Localization.Messages.N());
                if(controlText!=string.Empty)
                {
                    // The control byte is assigned only after a successful parse; on failure
                    // ControlRegister keeps its default of 0.
                    uint controlValue=EniFileWriter.ReadUInt(controlText, document, smIterator.Current);
                    if(controlValue==uint.MaxValue)
                    {
                        EniFileWriter.ReportError(document, smIterator.Current, Localization.Messages.tN());
                    }
                    else
                    {
                        sm.ControlRegister=(byte)controlValue;
                    }
                }
                string enableText=smIterator.Current.GetAttribute(Localization.Messages.cw(), Localization.Messages.N());
                if(enableText!=string.Empty)
                {
                    // Only 0 and 1 are accepted. For example, "2" reports an error and leaves
                    // IsEnabled null, while "1" gives true.
                    uint enableValue=EniFileWriter.ReadUInt(enableText, document, smIterator.Current);
                    if(enableValue==uint.MaxValue || (enableValue!=0 && enableValue!=1))
                    {
                        EniFileWriter.ReportError(document, smIterator.Current, Localization.Messages.tn());
                    }
                    else
                    {
                        sm.IsEnabled=new bool?(enableValue==1);
                    }
                }
                string fixedText=smIterator.Current.GetAttribute(Localization.Messages.mX(), Localization.Messages.N());
                if(fixedText!=string.Empty)
                {
                    // IsFixed and IsDefault go through ParseBool rather than ReadUInt, so they
                    // accept whatever text forms that helper accepts.
                    sm.IsFixed=EniFileWriter.ParseBool(document, fixedText);
                }
                string defaultText=smIterator.Current.GetAttribute(Localization.Messages.tO(), Localization.Messages.N());
                if(defaultText!=string.Empty)
                {
                    sm.IsDefault=EniFileWriter.ParseBool(document, defaultText);
                }
                // The node's text, not an attribute, selects the usage, using exact string
                // comparison against five fixed strings.
                string smType=smIterator.Current.Value;
                if(smType==Localization.Messages.jy())sm.Usage=SourceKind.Source1;
                else if(smType==Localization.Messages.jZ())sm.Usage=SourceKind.Source2;
                else if(smType==Localization.Messages.jw())sm.Usage=SourceKind.Source3;
                else if(smType==Localization.Messages.jX())sm.Usage=SourceKind.Source4;
                else if(smType==Localization.Messages.jY())sm.Usage=SourceKind.Source0;
                else continue;
                smList.Add(sm);
            }
			return smList;
		}

		/// <summary>
		/// Write all SM section
		/// </summary>
		/// <param name="document">XML wrapper class</param>
		/// <param name="smList">SM list for the esi slave</param>
		internal static void WriteSettings(XmlWriter document, List<IndexAllocator> smList)
		{
			// Entries are written in list order, each as its own element via WriteXml.
			foreach (IndexAllocator sm in smList)sm.WriteXml(document);
		}

		#region PRIVATE

		/// <summary>
		/// Write specific SM section
		/// </summary>
		/// <param name="document">XML wrapper class</param>
		internal void WriteXml(XmlWriter document)
		{
			// Attributes are written with the same names, and in the same order, that
			// ParseSettings reads them.
			document.WriteStartElement(Localization.Messages.mu());
			EniFileWriter.WriteAttribute(document, Localization.Messages.nH(), this.PhysicalStartAddress, Localization.Messages.N());
			EniFileWriter.WriteAttribute(document, Localization.Messages.nh(), this.LogicalStartAddress, Localization.Messages.N());
			EniFileWriter.WriteAttribute(document, Localization.Messages.nI(), Length, Localization.Messages.N());
			EniFileWriter.WriteAttribute(document, Localization.Messages.ni(), this.Size, Localization.Messages.N());
			// The control byte goes through WriteDecimalAttribute, a different helper from the one
			// used for the other numeric attributes.
			EniFileWriter.WriteDecimalAttribute(document, Localization.Messages.nJ(), new uint?(this.ControlRegister), Localization.Messages.N());
			// IsEnabled is written only when it has a value, with true and false mapped to two
			// fixed strings.
			if(this.IsEnabled.HasValue)document.WriteAttributeString(Localization.Messages.cw(), Localization.Messages.N(), this.IsEnabled.Value ? Localization.Messages.T() : Localization.Messages.S());
			EniFileWriter.WriteAttribute(document, Localization.Messages.mX(), this.IsFixed, Localization.Messages.N());
			EniFileWriter.WriteAttribute(document, Localization.Messages.tO(), this.IsDefault, Localization.Messages.N());
			// Source0's string is the starting value, so Source0 and any usage not named in the
			// switch are written with it; each case mirrors the mapping in ParseSettings.
			string smType=Localization.Messages.jY();
			switch(this.Usage)
			{
                case SourceKind.Source1:smType=Localization.Messages.jy();break;
                case SourceKind.Source2:smType=Localization.Messages.jZ();break;
                case SourceKind.Source3:smType=Localization.Messages.jw();break;
                case SourceKind.Source4:smType=Localization.Messages.jX();break;
			}
			document.WriteValue(smType);
			document.WriteEndElement();
		}

		#endregion

		/// <summary>
		/// Force the syncmanager mode of a mailbox sm
		/// </summary>
		/// <param name="slave">slave being treated</param>
		/// <param name="sm">mailbox sm being treated</param>
		/// <returns>the forced sm mode</returns>
		public static byte AdjustControlByte(Context slave, IndexAllocator sm)
		{
			// Only Source3 and Source4 entries can be changed; any other usage returns the current
			// byte untouched.
			bool isMailbox=(sm.Usage == SourceKind.Source4 || sm.Usage == SourceKind.Source3);
			byte controlByte;
			// EBuffered clears bit 1 (mask 253 = 0xFD), and EMailbox sets it (OR 2). The new byte
			// is stored on sm and returned, so calling again gives the same result. For example,
			// 38 (0x26) becomes 36 in EBuffered mode, and 36 becomes 38 in EMailbox mode; any
			// other mode leaves the byte as it is.
			if(isMailbox && slave.Configuration.SyncManagerMode==EcEniSlaveSettings.SyncManagerModes.EBuffered)
			{
				sm.ControlRegister=(controlByte=(byte)(sm.ControlRegister& 253));
				return controlByte;
			}
			if(isMailbox && slave.Configuration.SyncManagerMode==EcEniSlaveSettings.SyncManagerModes.EMailbox)
			{
				sm.ControlRegister=(controlByte=(byte)(sm.ControlRegister| 2));
				return controlByte;
			}
			return sm.ControlRegister;
		}

		#endregion

		#endregion //FUNCTIONS

		#endregion //internal class Sm
	}
	#region internal class Pdo
	/// <summary>
	/// Each instance is tied to the EsiSlaveInfo passed to its constructor, and Direction's private
	/// setter keeps that link from being changed from outside the class.
	/// </summary>
	internal class PdoEntry2
	{
		#region DATA

		private uint? offset;
		private EsiSlaveInfo direction;
		private bool? isOptional;
		private bool? isLocked;
		private string name;
		private uint bitLength;
		private bool isMapped;

		#region ESI

		/// <summary>
		/// ESI representation of the parent object
		/// </summary>
		internal EsiSlaveInfo Direction
		{
			get{return direction;}
			private set{direction=value;}
		}

		/// <summary>
		/// Is the PDO mandatory? 
		/// </summary>
		public bool? IsOptional
		{
			get{return isOptional;}
			set{isOptional=value;}
		}

		/// <summary>
		/// Is this PDO a fixed one?
		/// </summary>
		public bool? IsLocked
		{
			get{return isLocked;}
			set{isLocked=value;}
		}

		/// <summary>
		/// PDO name
		/// </summary>
		public string Value
		{
			get{return name;}
			set{name=value;}
		}

		/// <summary>
		/// PDO index
		/// </summary>
		public uint BitLength
		{
			get{return bitLength;}
			set{bitLength=value;}
		}

		/// <summary>
		/// Sync manager PDO index
		/// </summary>
		public uint Offset
		{
			// Offset falls back to BitLength until an offset is assigned; after that, the stored
			// value wins. For example, with BitLength 16 and no offset it returns 16, and after
			// Offset = 8 it returns 8.
			get
			{
				return this.offset ?? BitLength;
			}
			set{offset=new uint?(value);}
		}

		/// <summary>
		/// XML section generated in such a way as to avoid redundancy
		/// </summary>
		public bool IsMapped
		{
			get{return isMapped;}
			// The setter is protected, so code outside this class and its subclasses can read
			// IsMapped but not change it; within this class, ParseEntries and CreateDefault set
			// it.
			protected set{isMapped=value;}
		}

		#endregion

		#endregion

		#region CTROR

		/// <summary>
		/// Constructor for the Pdo class
		/// </summary>
		/// <param name="esiObject">ESI object container</param>
		internal PdoEntry2(EsiSlaveInfo esiObject)
		{
			this.Direction=esiObject;
		}

		#endregion
	
		#region FUNCTIONS

		#region DISPLAY

		/// <summary>
		/// Display operator override
		/// </summary>
		/// <returns>dispaly format</returns>
		public override string ToString()
		{
			// Shows Value followed by BitLength, between two fixed strings.
			return this.Value + Localization.Messages.to() + (this.BitLength) + Localization.Messages.KM();
		}

		#endregion

		/// <summary>
		/// Create a PDO in case not available in the source XML
		/// </summary>
		/// <returns>the PDO</returns>
		internal static PdoEntry2 CreateDefault(EsiSlaveInfo esiObject)
		{
            // The fallback entry is marked mapped and takes Localization.Messages.N() as its text,
            // the same value passed as the namespace argument to every GetAttribute call in this
            // class.
            PdoEntry2 pdo = new PdoEntry2(esiObject);
            pdo.IsMapped = true;
            pdo.Value = Localization.Messages.N();
            return pdo;
		}

		/// <summary>
		/// Read all PDO section
		/// </summary>
		/// <param name="document">XML wrapper class</param>
		/// <param name="pdoIterator">XML iterator over all PDO sections</param>
		/// <param name="esiObject">ESI object container</param>
		/// <returns>PDO list for the esi slave</returns>
		internal static List<PdoEntry2> ParseEntries(EsiContext document, XPathNodeIterator pdoIterator, EsiSlaveInfo esiObject)
		{
			List<PdoEntry2> pdoList = new List<PdoEntry2>();
			if(pdoIterator != null){
                while(pdoIterator.MoveNext()){
					PdoEntry2 pdo = new PdoEntry2(esiObject);
					string optionalText = pdoIterator.Current.GetAttribute(Localization.Messages.tP(), Localization.Messages.N());
					if(optionalText != string.Empty){
						pdo.IsOptional = EniFileWriter.ParseBool(document, optionalText);
					}
					string lockedText = pdoIterator.Current.GetAttribute(Localization.Messages.tp(), Localization.Messages.N());
					if(lockedText != string.Empty){
						pdo.IsLocked = EniFileWriter.ParseBool(document, lockedText);
					}
					// BitLength is read only in read mode a; in other modes it stays 0, and Offset
					// then also returns 0 until an offset is set.
					if(document.ReadMode == EsiContext.XmlReadMode.a){
						string indexText = pdoIterator.Current.GetAttribute(Localization.Messages.tQ(), Localization.Messages.N());
						if(indexText != string.Empty){
							pdo.BitLength = EcXmlUtility.ParseUint(indexText, document, null);
						}
					}
					string mappedText = pdoIterator.Current.GetAttribute(Localization.Messages.tq(), Localization.Messages.N());
					if(mappedText != string.Empty){
						pdo.IsMapped = EniFileWriter.ParseBool(document, mappedText);
					}
					// The element's text content becomes Value, just as WriteXml writes Value back
					// as text content.
					pdo.Value = pdoIterator.Current.Value;
					pdoList.Add(pdo);
				}
			}
			// An empty result, whether from a null iterator or from no nodes, is replaced by a
			// single default entry, so this method never returns an empty list.
			if(pdoList.Count == 0){
				pdoList.Add(CreateDefault(esiObject));
			}
			return pdoList;
		}

		/// <summary>
		/// Write all PDO section
		/// </summary>
		/// <param name="document">XML wrapper class</param>
		/// <param name="pdoList">PDO list in the esi slave</param>
		internal static void WriteEntries(XmlWriter document, List<PdoEntry2> pdoList)
		{
			foreach (PdoEntry2 pdo in pdoList)
				pdo.WriteXml(document);
		}

		#region PRIVATE

		/// <summary>
		/// Write specific PDO section
		/// </summary>
		/// <param name="document">XML wrapper class</param>
		internal void WriteXml(XmlWriter document)
		{
			// Uses the same attribute names that ParseEntries reads. BitLength is written whatever
			// the read mode was, and text content is written only when Value is non-null.
			document.WriteStartElement(Localization.Messages.mx());
			EniFileWriter.WriteAttribute(document, Localization.Messages.tP(), this.IsOptional);
			EniFileWriter.WriteAttribute(document, Localization.Messages.tp(), this.IsLocked);
			EniFileWriter.WriteAttribute(document, Localization.Messages.tQ(), BitLength);
			EniFileWriter.WriteAttribute(document, Localization.Messages.tq(), this.IsMapped);
			if(this.Value != null)
				document.WriteValue(this.Value);
			document.WriteEndElement();
		}

		#endregion

		#endregion //FUNCTIONS
    }

	#endregion
}
