using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using EcResources;
using Logger = EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// Builds the SoE object dictionary for one slave from the object dictionary in that slave's
    /// device description.
    /// </summary>
    public class EcEniSoeOdCreator
    {
        #region [ --- Member Variables --- ]

        private readonly EcEniSlave                 m_CdtdSlave;

        #endregion [ --- Member Variables --- ]



        #region [ --- Constructors --- ]

        /// <summary>
        /// A null slave is accepted here; CreateOd then returns null instead of throwing.
        /// </summary>
        public EcEniSoeOdCreator(EcEniSlave slave)
        {
            m_CdtdSlave = slave;
        }

        #endregion [ --- Constructors --- ]



        #region [ --- Public Methods --- ]

        /// <summary>
        /// Returns null if any link from the slave to its description document or object dictionary
        /// is missing, or if the progress bar is cancelled. A partly built dictionary is never
        /// returned.
        /// </summary>
        public EcEniSoeOd CreateOd(bool loadIndicesOnly = false)
        {
            if (m_CdtdSlave == null)
                { return null; }
            if (m_CdtdSlave.GetSlaveContext() == null)
                { return null; }
            if (m_CdtdSlave.GetSlaveContext().EsiInfo == null)
                { return null; }
            if (m_CdtdSlave.GetSlaveContext().EsiInfo.Document == null)
                { return null; }
            if (m_CdtdSlave.GetInfoOd() == null)
                { return null; }

            EcEniFile theEniInstance = m_CdtdSlave.Device.AppInstance;
            EcInfoOd theSlaveOd = m_CdtdSlave.GetInfoOd();

            EcEniSoeOd theOd = new EcEniSoeOd(theEniInstance, m_CdtdSlave.Address, theSlaveOd);

            // The bar is sized to the object count, and each object advances it by one Update.
            using (EcProgressBar pb = EcProgressBar.Create(theSlaveOd.Objects.Count))
            {
                foreach (KeyValuePair<uint, EcInfoOdObject> objectEntry in theSlaveOd.Objects)
                {
                    EcInfoOdObject theSlaveOdObject = objectEntry.Value;
                    EcEniSoeOdObject theOdObject = new EcEniSoeOdObject(theOd) {Index = objectEntry.Key, Name = theSlaveOdObject.Name, BitSize = theSlaveOdObject.BitSize};
                    CreateSoeOdObject(theOdObject, theSlaveOdObject);
                    // A cancel drops the whole result, and the object just built is not added.
                    if (!pb.Update()) { return null; }
                    // Keys come from the source dictionary, so Add cannot meet a duplicate index
                    // here.
                    theOd.Objects.Add(objectEntry.Key, theOdObject);
                }
            }
            return theOd;
        }


        /// <summary>
        /// If the object's type name is not in the parent's type table, the object stays with its
        /// default value and no type, and only a notification is raised.
        /// </summary>
        private void CreateSoeOdObject(EcEniSoeOdObject targetOdObject, EcInfoOdObject sourceOdObject)
        {
            SoeGenInfo soeGenInfo = new SoeGenInfo
            {objInfo = sourceOdObject.Info, rcObjIdx = sourceOdObject.Index, givenName = sourceOdObject.Name}
            ;

            // The lookup writes its result straight into the rcDt field, and every handler below
            // reads the type from that field.
            if(!sourceOdObject.Parent.DataTypes.TryGetValue(sourceOdObject.TypeName, out soeGenInfo.rcDt))
            {
                targetOdObject.Parent.AppInstance.EniEngine.Notify(EcEniEngineCode.EInfDatatypeNotFound, m_CdtdSlave.Name, sourceOdObject.TypeName);
                return;
            }
            CreateSoeOdObject(targetOdObject, sourceOdObject, soeGenInfo);
        }


		/// <summary>
		/// Dispatches on the kind of the type in soeGenInfo.rcDt. Complex and array handlers call
		/// back into this method, so nested types recurse through here.
		/// </summary>
		private void CreateSoeOdObject(EcEniSoeOdObject targetOdObject, EcInfoOdObject sourceOdObject, SoeGenInfo soeGenInfo)
        {
        	if(soeGenInfo.rcDt is EcInfoOdDataTypeSimple)
        	{
        		// Simple types here
        		CreateStdSoeOdObject(targetOdObject, soeGenInfo);
        		return;
        	}
        	if(soeGenInfo.rcDt is EcInfoOdDataTypeArray)
        	{
        		CreateArrayOdObject(targetOdObject, sourceOdObject, soeGenInfo);
        		return;
        	}
        	if(soeGenInfo.rcDt is EcInfoOdDataTypeEnum)
        	{
        		CreateEnumOdObject(targetOdObject, soeGenInfo);
        		return;
        	}
        	if(soeGenInfo.rcDt is EcInfoOdDataTypeComplex)
        	{
        		CreateComplexOdObject(targetOdObject, sourceOdObject, soeGenInfo);
        		return;
        	}
            // Any other kind of type is reported and leaves the target unchanged.
            targetOdObject.Parent.AppInstance.EniEngine.Notify(EcEniEngineCode.EInfUnableToHandleCoeOdObject, targetOdObject.Parent.XmlSlaveAddress(), targetOdObject.SoEDataTypeIdx);
        }


        /// <summary>
        /// Walks the sub-items of a complex type. One shared soeGenInfo is changed for each
        /// sub-item, so after return its rcDt and givenName hold the last sub-item's values.
        /// objInfo is kept, so the parent's default applies to every sub-item.
        /// </summary>
        internal void CreateComplexOdObject(EcEniSoeOdObject targetOdObject, EcInfoOdObject sourceOdObject, SoeGenInfo soeGenInfo)
        {
        	if (Logger.InternalError.AssertArgument(targetOdObject != null && sourceOdObject != null && soeGenInfo != null, za.aoq.ig()))
            {
                return;
            }
            
        	EcInfoOdDataTypeComplex dt = soeGenInfo.rcDt as EcInfoOdDataTypeComplex;
	        // Sub-items are visited in the key order of the SubItems dictionary.
	        foreach(KeyValuePair<uint, EcInfoOdDataTypeSubItem> si in dt.SubItems)
    	    {
    	    	// Get RefType DT
    	    	var siDt = si.Value;
    	    	// A sub-item whose type is not found ends the walk, and the remaining sub-items
    	    	// are not handled.
    	    	if(!sourceOdObject.Parent.DataTypes.TryGetValue(siDt.TypeName, out soeGenInfo.rcDt))
    	    	{
    	    		targetOdObject.Parent.AppInstance.EniEngine.Notify(EcEniEngineCode.EInfDatatypeNotFound, m_CdtdSlave.Name, siDt.TypeName);
                	return;
    	    	}
    	    	
    	    	soeGenInfo.givenName = siDt.Name;
    	    
    	    	// Every sub-item is written into the same target object, so the last handled
    	    	// sub-item sets its type and default.
    	    	CreateSoeOdObject(targetOdObject, sourceOdObject, soeGenInfo);
    	    }        	
        }
        
        
        /// <summary>
        /// Writes the plain value first and then attaches the enum constants to it.
        /// </summary>
        private void CreateEnumOdObject(EcEniSoeOdObject targetOdObject, SoeGenInfo soeGenInfo)
        {
        	EcInfoOdDataTypeEnum dt = soeGenInfo.rcDt as EcInfoOdDataTypeEnum;
        	
        	targetOdObject = CreateStdSoeOdObject(targetOdObject, soeGenInfo);
        	
        	if(targetOdObject != null)
        	{
        		// Overlay enum here
                // Create Enum type descriptor   			
                targetOdObject.SoeOdEnumDescription = new EcEniSoeOdEnumDtor();

                // Constants keep their declared order, and duplicates are not filtered out.
                foreach(EcInfoOdDataTypeEnumConstant ec in dt.Constants)
                {
                	var newEc = new EcEniSoeOdEnumConstant{Name = ec.Text, Value = ec.Enum};
                	// Add entry to enum dt here
                	targetOdObject.SoeOdEnumDescription.Constants.Add(newEc);
                }
        	}
        }
        

		/// <summary>
		/// Sets the value type from the type name and, if object info exists, a default raw value.
		/// Returns the same object it was given.
		/// </summary>
		private EcEniSoeOdObject CreateStdSoeOdObject(EcEniSoeOdObject targetOdObject, SoeGenInfo soeGenInfo)
		{
			EcEniSoeOdDataType soeObjType = EcEniSoeOdDataType.ENoEntry;
			// Parse does not use its first argument. An unrecognised name yields EUnknown, not
			// ENoEntry.
			soeObjType = EcEniSoeOdDataTypeHelper.Parse(soeObjType, soeGenInfo.rcDt.Name);
			
            targetOdObject.Value.Type = soeObjType;

            if (soeGenInfo.objInfo != null)
            {
                // Any conversion failure is swallowed. RawValue then keeps its earlier content,
                // and the type is still set.
                try
                {
                    // A default string wins over default data, and default data wins over a
                    // numeric default.
                    if (soeGenInfo.objInfo.DefaultString != null)
                    {
                        ASCIIEncoding ascii = new ASCIIEncoding();
                        // ASCIIEncoding replaces characters outside 7-bit ASCII with '?'.
                        targetOdObject.Value.RawValue = ascii.GetBytes(soeGenInfo.objInfo.DefaultString);
                    }
                    else if (soeGenInfo.objInfo.DefaultData != null)
                    {
                        targetOdObject.Value.RawValue = soeGenInfo.objInfo.DefaultData;
                    }
                    else if (soeGenInfo.objInfo.DefaultValue != null)
                    {
                        // The cast gives exactly 4 bytes, which Real32Value needs, because it
                        // returns NaN for any other length.
                        if (soeObjType == EcEniSoeOdDataType.EReal32)
                        {
                            targetOdObject.Value.RawValue = BitConverter.GetBytes((float)soeGenInfo.objInfo.DefaultValue.Value);
                        }
                        else
                        {
                            // The byte width here follows the type of DefaultValue, not
                            // soeObjType. The integer getters pad or cut the value to their own
                            // width.
                            targetOdObject.Value.RawValue = BitConverter.GetBytes(soeGenInfo.objInfo.DefaultValue.Value);
                        }
                    }
                }
                catch
                {
                }
            }
            
            return targetOdObject;
		}
		

        /// <summary>
        /// Handles only one-dimensional arrays. Element entries get a type but never a default,
        /// because objInfo is cleared.
        /// </summary>
        internal void CreateArrayOdObject(EcEniSoeOdObject targetOdObject, EcInfoOdObject sourceOdObject, SoeGenInfo soeGenInfo)
        {
            if (Logger.InternalError.AssertArgument(targetOdObject != null && sourceOdObject != null && soeGenInfo != null, za.aoq.ig()))
            {
                return;
            }

            EcInfoOdDataTypeArray dt = soeGenInfo.rcDt as EcInfoOdDataTypeArray;

            // Multi-dimensional arrays are reported and skipped.
            if (dt.Dim.Length != 1)
            {
                targetOdObject.Parent.AppInstance.EniEngine.Notify(EcEniEngineCode.EInfUnableToHandleCoeOdObject, targetOdObject.Parent.XmlSlaveAddress(), targetOdObject.SoEDataTypeIdx);
                return;
            }

            var soeMetaDataType = EcEniSoeOdDataType.ENoEntry;
            soeMetaDataType = EcEniSoeOdDataTypeHelper.Parse(soeMetaDataType, soeGenInfo.rcDt.Name);
            
            uint arrayEntryCount = 0;
            // If the array's own type name parses to a member other than the one with value zero,
            // the whole array is written once with the array type itself.
            if((int)soeMetaDataType != 0)
            {
            	// STRING OD Objects, treat as a single base type, res = 1
            	arrayEntryCount = 1;
            }
            else
            {
            	// Otherwise there is one pass per element. Zero elements means the target is left
            	// as it was.
            	arrayEntryCount = dt.Dim[0].Elements;
            }

            for (int cnt = 0; cnt < arrayEntryCount; cnt++)
            {
                if (dt.BaseTypeName == null)
                {
                    targetOdObject.Parent.AppInstance.EniEngine.Notify(EcEniEngineCode.EWrnCoeOdBaseTypeNameIsNotDeclared, m_CdtdSlave.Address, dt.Name);
                    return;
                }

                EcInfoOdDataType refDt;
                if (!sourceOdObject.Parent.DataTypes.TryGetValue(dt.BaseTypeName, out refDt))
                {
                    targetOdObject.Parent.AppInstance.EniEngine.Notify(EcEniEngineCode.EInfDatatypeNotFound, m_CdtdSlave.Address, dt.BaseTypeName);
                    return;
                }

                EcInfoOdObjectInfo  objInfo     = null;
                string              givenName   = za.aoq.hM();

                // Element passes use the base type, and the single pass uses the array type.
                soeGenInfo.rcDt = (int)soeMetaDataType == 0 ? refDt : dt;
                // A null objInfo means CreateStdSoeOdObject sets only Value.Type.
                soeGenInfo.objInfo = objInfo;
                // The given name is replaced only when there is more than one pass.
                if (arrayEntryCount != 1 || objInfo != null)
                    { soeGenInfo.givenName = givenName; }

                // All passes write the same target object.
                CreateStdSoeOdObject(targetOdObject, soeGenInfo);
            }
        }
        #endregion [ --- Public Methods --- ]



        #region [ --- Nested Types --- ]

        /// <summary>
        /// Mutable state passed down the creation calls. Complex and array handlers overwrite rcDt,
        /// objInfo and givenName in place.
        /// </summary>
        internal class SoeGenInfo
        {
            public string               givenName;
            public uint                 rcObjIdx;
            public EcInfoOdObjectInfo   objInfo;
            internal EcInfoOdDataType   rcDt;
        }

        #endregion [ --- Nested Types --- ]
    }

    #region [ --- Public Objects --- ]

    /// <summary>
    /// SoE object dictionary of one slave, with objects keyed by object index.
    /// </summary>
    public class EcEniSoeOd
    {
        #region [ --- Properties --- ]

        /// <summary>
        /// SortedDictionary keeps the objects in ascending index order for enumeration.
        /// </summary>
        public SortedDictionary<uint, EcEniSoeOdObject> Objects { get; private set; } // OD Objects
        internal EcEniFile AppInstance { get; set; } // The overall eni instance
        

        internal uint XmlSlaveAddress() { return m_XmlSlaveAddress; } // The slave address of the slave we are building an OD for
        private void XmlSlaveAddress(uint s) { m_XmlSlaveAddress = s; }
        
        internal EcInfoOd XmlSlaveOd() { return m_SlaveOd; } // The OD of Slave we are building an OD for
        private void XmlSlaveOd(EcInfoOd o) { m_SlaveOd = o; }
        #endregion [ --- Properties --- ]



        #region [ --- Member Variables --- ]

        private uint                                                m_XmlSlaveAddress;
        private EcInfoOd                                            m_SlaveOd;

        #endregion [ --- Member Variables --- ]



        #region [ --- Constructors --- ]

        internal EcEniSoeOd(EcEniFile instance, uint slaveAddress, EcInfoOd slaveOd)
        {
            this.Objects = new SortedDictionary<uint, EcEniSoeOdObject>();
            this.AppInstance = instance;
            XmlSlaveAddress(slaveAddress);
            XmlSlaveOd(slaveOd);
        }

        #endregion [ --- Constructors --- ]



        #region [ --- Public Methods --- ]

        /// <summary>
        /// The base class does nothing. Derived classes can refresh the objects from a live slave.
        /// </summary>
        public virtual void UpdateObjectsFromSlave()
        {
        }


        /// <summary>
        /// The base class changes nothing and reports false.
        /// </summary>
        public virtual bool UpdateSubIndices(uint index, bool onFirstRowExpandOnly)
        {
           return false;
        }

        #endregion [ --- Public Methods --- ]
    }

    

    /// <summary>
    /// One named value of an enum type. ToString returns the name for display.
    /// </summary>
    public class EcEniSoeOdEnumConstant
    {
        #region [ --- Properties --- ]

        public string Name { get { return m_Name; } set { m_Name = value; } }
        public int Value { get { return m_Value; } set { m_Value = value; } }

        #endregion [ --- Properties --- ]



        #region [ --- Member Variables --- ]

        private string m_Name;
        private int m_Value;

        #endregion [ --- Member Variables --- ]

        #region [ --- Methods --- ]

        public override string ToString()
        {
            return Name;
        }

        #endregion [ --- Methods --- ]
    }


    /// <summary>
    /// Constant list attached to an enum-typed object. It starts empty, never null.
    /// </summary>
    public class EcEniSoeOdEnumDtor
    {
        #region [ --- Properties --- ]

        public List<EcEniSoeOdEnumConstant> Constants { get { return m_Constants; } set { m_Constants = value; } }

        #endregion [ --- Properties --- ]



        #region [ --- Member Variables --- ]

        private List<EcEniSoeOdEnumConstant> m_Constants;

        #endregion [ --- Member Variables --- ]


        #region [ --- Constructors --- ]

        /// <summary>
        /// Default constructor. 
        /// </summary>
        public EcEniSoeOdEnumDtor()
        {
            this.Constants = new List<EcEniSoeOdEnumConstant>();
        }

        #endregion [ --- Constructors --- ]
    }

    /// <summary>
    /// Raw bytes of an object value plus the SoE type that decides how the bytes are read.
    /// Multi-byte values are stored in BitConverter byte order, which is little-endian on usual
    /// platforms.
    /// </summary>
    public class EcEniSoeOdValue
    {
        #region [ --- Properties --- ]

        public byte[] RawValue { get { return m_RawValue; } set { m_RawValue = value; } }
        public EcEniSoeOdDataType Type { get { return m_Type; } set { m_Type = value; } }

        #endregion [ --- Properties --- ]



        #region [ --- Member Variables --- ]

        private byte[]              m_RawValue;
        private EcEniSoeOdDataType  m_Type;

        #endregion [ --- Member Variables --- ]



        #region [ --- Public Methods --- ]

        /// <summary>
        /// Any nonzero first byte reads as true. The setter always leaves exactly one byte of 0 or
        /// 1.
        /// </summary>
        public bool BooleanValue
        {
            get
            {
                // Delphi int to bool negations
                if (m_RawValue == null || m_RawValue.Length == 0)
                    { return false; }
                return (m_RawValue[0] != 0);
            }
            set
            {
                // A longer or missing buffer is replaced, so setting a flag drops the other bytes.
                if (m_RawValue == null || m_RawValue.Length != 1)
                    { m_RawValue = new byte[1]; }
                m_RawValue[0] = (value) ? (byte)1 : (byte)0;
            }
        }


        /// <summary>
        /// Decodes all stored bytes as ASCII. The setter ignores null and keeps the old value.
        /// </summary>
        public string AsciiStringValue
        {
            get
            {
                if (m_RawValue == null)
                    { return za.aoq.d(); }
                ASCIIEncoding ascii = new ASCIIEncoding();
                return ascii.GetString(m_RawValue);
            }
            set
            {
                if (Logger.InternalError.Assert(value != null, za.aoq.il()))
                    { return; }
                ASCIIEncoding ascii = new ASCIIEncoding();
                m_RawValue = ascii.GetBytes(value);
            }
        }


        /// <summary>
        /// UnicodeEncoding defaults to UTF-16 little-endian, and GetBytes writes no byte order
        /// mark.
        /// </summary>
        public string UnicodeStringValue
        {
            get
            {
                if (m_RawValue == null)
                    { return za.aoq.d(); }
                UnicodeEncoding unicode = new UnicodeEncoding();
                return unicode.GetString(m_RawValue);
            }
            set
            {
                if (Logger.InternalError.Assert(value != null, za.aoq.iM()))
                    { return; }
                UnicodeEncoding unicode = new UnicodeEncoding();
                m_RawValue = unicode.GetBytes(value);
            }
        }


        /// <summary>
        /// Requires exactly 4 bytes and returns NaN otherwise. Unlike the integer getters, it does
        /// no padding.
        /// </summary>
        public float Real32Value
        {
            get
            {
                if (m_RawValue == null || m_RawValue.Length != sizeof(Single))
                    { return float.NaN; }
                return BitConverter.ToSingle(m_RawValue, 0);
            }
            set
            {
                m_RawValue = BitConverter.GetBytes(value);
            }
        }
        

        /// <summary>
        /// Requires exactly 8 bytes and returns NaN otherwise.
        /// </summary>
        public double Real64Value
        {
            get
            {
                if (m_RawValue == null || m_RawValue.Length != sizeof(double))
                    { return double.NaN; }
                return BitConverter.ToDouble(m_RawValue, 0);
            }
            set
            {
                m_RawValue = BitConverter.GetBytes(value);
            }
        }


        /// <summary>
        /// An empty value reads as 0xFF. Longer buffers return their first byte.
        /// </summary>
        public Byte Uint8Value
        {
            get
            {
                if (m_RawValue != null && m_RawValue.Length >= sizeof(Byte))
                    { return m_RawValue[0]; }
                return 0xFF;
            }
            set
            {
                if (m_RawValue == null || m_RawValue.Length != sizeof(Byte))
                    { m_RawValue = new byte[1]; }
                m_RawValue[0] = value;
            }
        }


        /// <summary>
        /// The multi-byte unsigned getters zero-pad short buffers and cut long ones. An empty value
        /// reads as all bits set.
        /// </summary>
        public UInt16 Uint16Value
        {
            get
            {
                byte[] bytes = GetRawBytes(sizeof(UInt16), false);
                if (bytes != null)
                    { return BitConverter.ToUInt16(bytes, 0); }
                return 0xFFFF;
            }
        }


        public UInt32 Uint32Value
        {
            get
            {
                byte[] bytes = GetRawBytes(sizeof(UInt32), false);
                if (bytes != null)
                    { return BitConverter.ToUInt32(bytes, 0); }
                return 0xFFFFFFFF;
            }
        }


        public UInt64 Uint64Value
        {
            get
            {
                byte[] bytes = GetRawBytes(sizeof(UInt64), false);
                if (bytes != null)
                    { return BitConverter.ToUInt64(bytes, 0); }
                return 0xFFFFFFFFFFFFFFFF;
            }
        }


        /// <summary>
        /// An empty value reads as 0x7F.
        /// </summary>
        public sbyte Int8Value
        {
            get
            {
                if (m_RawValue != null && m_RawValue.Length >= sizeof(Byte))
                    { return (sbyte)m_RawValue[0]; }
                return 0x7F;
            }
            set
            {
                if (m_RawValue == null || m_RawValue.Length != sizeof(Byte))
                    { m_RawValue = new byte[1]; }
                m_RawValue[0] = (Byte)value;
            }
        }


        /// <summary>
        /// The signed getters sign-extend short buffers and return -1 when empty.
        /// </summary>
        public Int16 Int16Value
        {
            get
            {
                byte[] bytes = GetRawBytes(sizeof(Int16), true);
                if (bytes != null)
                    { return BitConverter.ToInt16(bytes, 0); }
                return -1;
            }
        }


        public Int32 Int32Value
        {
            get
            {
                byte[] bytes = GetRawBytes(sizeof(Int32), true);
                if (bytes != null)
                    { return BitConverter.ToInt32(bytes, 0); }
                return -1;
            }
        }


        public Int64 Int64Value
        {
            get
            {
                byte[] bytes = GetRawBytes(sizeof(Int64), true);
                if (bytes != null)
                    { return BitConverter.ToInt64(bytes, 0); }
                return -1;
            }
        }


        /// <summary>
        /// The 24-bit types are read through the 32-bit getters, and the 40-, 48- and 56-bit types
        /// through the 64-bit ones. This relies on GetRawBytes padding the shorter stored values.
        /// Unlisted types return the raw array itself.
        /// </summary>
        public object Value
        {
            get
            {
                switch (Type)
                {
                    case EcEniSoeOdDataType.EInteger8:  { return Int8Value; }
                    case EcEniSoeOdDataType.EInteger16: { return Int16Value; }
                    case EcEniSoeOdDataType.EInteger24: { return Int32Value; }
                    case EcEniSoeOdDataType.EInteger32: { return Int32Value; }
                    case EcEniSoeOdDataType.EInteger40: { return Int64Value; }
                    case EcEniSoeOdDataType.EInteger48: { return Int64Value; }
                    case EcEniSoeOdDataType.EInteger56: { return Int64Value; }
                    case EcEniSoeOdDataType.EInteger64: { return Int64Value; }

                    case EcEniSoeOdDataType.EUnsigned8:  { return Uint8Value; }
                    case EcEniSoeOdDataType.EUnsigned16: { return Uint16Value; }
                    case EcEniSoeOdDataType.EUnsigned24: { return Uint32Value; }
                    case EcEniSoeOdDataType.EUnsigned32: { return Uint32Value; }
                    case EcEniSoeOdDataType.EUnsigned40: { return Uint64Value; }
                    case EcEniSoeOdDataType.EUnsigned48: { return Uint64Value; }
                    case EcEniSoeOdDataType.EUnsigned56: { return Uint64Value; }
                    case EcEniSoeOdDataType.EUnsigned64: { return Uint64Value; }

                    case EcEniSoeOdDataType.EReal32: { return Real32Value; }
                    case EcEniSoeOdDataType.EReal64: { return Real64Value; }

                    case EcEniSoeOdDataType.EVisibleString:  { return AsciiStringValue; }
                    case EcEniSoeOdDataType.EUnicodeString:  { return UnicodeStringValue; }

                    case EcEniSoeOdDataType.EBoolean:  { return BooleanValue; }
                    case EcEniSoeOdDataType.EBit:      { return BooleanValue; }

                    case EcEniSoeOdDataType.EByte: { return Uint8Value; }
                    case EcEniSoeOdDataType.EWord: { return Uint16Value; }
                    case EcEniSoeOdDataType.EDword: { return Uint32Value; }

                    case EcEniSoeOdDataType.EBit1: { return Uint8Value; }
                    case EcEniSoeOdDataType.EBit2: { return Uint8Value; }
                    case EcEniSoeOdDataType.EBit3: { return Uint8Value; }
                    case EcEniSoeOdDataType.EBit4: { return Uint8Value; }
                    case EcEniSoeOdDataType.EBit5: { return Uint8Value; }
                    case EcEniSoeOdDataType.EBit6: { return Uint8Value; }
                    case EcEniSoeOdDataType.EBit7: { return Uint8Value; }
                    case EcEniSoeOdDataType.EBit8: { return Uint8Value; }
                    
                    case EcEniSoeOdDataType.EBitArr8:  { return Uint8Value; }
                    case EcEniSoeOdDataType.EBitArr16: { return Uint16Value; }
                    case EcEniSoeOdDataType.EBitArr32: { return Uint32Value; }

                    default: { return m_RawValue; }
                }
            }
        }

        #endregion [ --- Public Methods --- ]


        #region [ --- Methods --- ]

        /// <summary>
        /// Value is computed twice here, once for the null test and once for the text.
        /// </summary>
        public override string ToString()
        {
            if (Value == null)
                { return za.aoq.d(); }
            return Value.ToString();
        }


        /// <summary>
        /// Widens or cuts the stored bytes to byteCount. Returns null when the value is empty or
        /// more than 8 bytes are asked for. For example, raw {0x34, 0x92} read as a signed 4-byte
        /// value becomes {0x34, 0x92, 0xFF, 0xFF}, which is -28108.
        /// </summary>
        private byte[] GetRawBytes(uint byteCount, bool isSignedType)
        {
            if (m_RawValue == null || m_RawValue.Length < 1 || byteCount > 8)
                { return null; }

            // When the stored value is at least byteCount long, the copy fills every byte and any
            // 0xFF fill is overwritten.
            byte[] bytes = new byte[byteCount];

            // Checking for negatives in signed environments
            if (isSignedType && (m_RawValue[m_RawValue.Length - 1] & 0x80) != 0)
            {
                for (int cnt = 0; cnt < byteCount; cnt++)
                    { bytes[cnt] = 0xFF; }
            }

            // Copy at max props or bytes to add
            Buffer.BlockCopy(m_RawValue, 0, bytes, 0, Math.Min(m_RawValue.Length, (int)byteCount));

            return bytes;
        }


        /// <summary>
        /// Keeps only the first byteCount bytes, zero-filling past the source. Returns false and
        /// leaves the value unchanged if byteCount is 0 or greater than 8.
        /// </summary>
        private bool SetRawBytes(byte[] bytes, uint byteCount)
        {
            if (bytes == null || bytes.Length < 1 || bytes.Length > 8 || byteCount < 1 || byteCount > 8)
                { return false; }
            m_RawValue = new byte[byteCount];
            Buffer.BlockCopy(bytes, 0, m_RawValue, 0, Math.Min(bytes.Length, (int)byteCount));
            return true;
        }


        /// <summary>
        /// For example, SetUint(0x123456u, 3) stores {0x56, 0x34, 0x12}.
        /// </summary>
        public bool SetUint(UInt64 uintVal, uint byteLen)
        {
            return SetRawBytes(BitConverter.GetBytes(uintVal), byteLen);
        }


        public bool SetUint(UInt32 uintVal, uint byteLen)
        {
            return SetRawBytes(BitConverter.GetBytes(uintVal), byteLen);
        }


        /// <summary>
        /// For example, SetInt(-2, 3) stores {0xFE, 0xFF, 0xFF}, and Int32Value reads it back as
        /// -2. Bytes past the source width are zero, also for negative values.
        /// </summary>
        public bool SetInt(Int64 intVal, uint byteLen)
        {
            return SetRawBytes(BitConverter.GetBytes(intVal), byteLen);
        }


        public bool SetInt(Int32 intVal, uint byteLen)
        {
            return SetRawBytes(BitConverter.GetBytes(intVal), byteLen);
        }

        #endregion [ --- Methods --- ]
    }

    /// <summary>
    /// Static extension class methods return the name of a type asked for.
    /// </summary>
    public static class EcEniSoeOdDataTypeHelper
    {
        /// <summary>
        /// Returns the string based representation of an EtherCAT meta type
        /// </summary>
        /// <param name="input"></param>
        /// <param name="arrayMemberCnt"></param>
        /// <returns></returns>
        public static string GetName(this EcEniSoeOdDataType input, int arrayMemberCnt = 0)
        {
            // Returns the same names that Parse compares against, so a new member needs a case in
            // both methods.
            switch (input)
            {
                case EcEniSoeOdDataType.EBoolean:           { return za.aoq.im();  }
                case EcEniSoeOdDataType.EBit:               { return za.aoq.iN();  }
                case EcEniSoeOdDataType.EByte:              { return za.aoq.@in();  }
                case EcEniSoeOdDataType.EWord:              { return za.aoq.iO();  }
                case EcEniSoeOdDataType.EDword:             { return za.aoq.io();  }
                case EcEniSoeOdDataType.EBit1:              { return za.aoq.iP();  }
                case EcEniSoeOdDataType.EBit2:              { return za.aoq.ip();  }
                case EcEniSoeOdDataType.EBit3:              { return za.aoq.iQ();  }
                case EcEniSoeOdDataType.EBit4:              { return za.aoq.iq();  }
                case EcEniSoeOdDataType.EBit5:              { return za.aoq.iR();  }
                case EcEniSoeOdDataType.EBit6:              { return za.aoq.ir();  }
                case EcEniSoeOdDataType.EBit7:              { return za.aoq.iS();  }
                case EcEniSoeOdDataType.EBit8:              { return za.aoq.@is();  }
                case EcEniSoeOdDataType.EBitArr8:           { return za.aoq.iT();  }
                case EcEniSoeOdDataType.EBitArr16:          { return za.aoq.it();  }
                case EcEniSoeOdDataType.EBitArr32:          { return za.aoq.iU();  }
                case EcEniSoeOdDataType.EInteger8:          { return za.aoq.iu();  }
                case EcEniSoeOdDataType.EInteger16:         { return za.aoq.iV();  }
                case EcEniSoeOdDataType.EInteger24:         { return za.aoq.iv();  }
                case EcEniSoeOdDataType.EInteger32:         { return za.aoq.iW();  }
                case EcEniSoeOdDataType.EInteger40:         { return za.aoq.iw();  }
                case EcEniSoeOdDataType.EInteger48:         { return za.aoq.iX();  }
                case EcEniSoeOdDataType.EInteger56:         { return za.aoq.ix();  }
                case EcEniSoeOdDataType.EInteger64:         { return za.aoq.iY();  }
                case EcEniSoeOdDataType.EUnsigned8:         { return za.aoq.iy();  }
                case EcEniSoeOdDataType.EUnsigned16:        { return za.aoq.iZ();  }
                case EcEniSoeOdDataType.EUnsigned24:        { return za.aoq.iz();  }
                case EcEniSoeOdDataType.EUnsigned32:        { return za.aoq.JA();  }
                case EcEniSoeOdDataType.EUnsigned40:        { return za.aoq.Ja();  }
                case EcEniSoeOdDataType.EUnsigned48:        { return za.aoq.JB();  }
                case EcEniSoeOdDataType.EUnsigned56:        { return za.aoq.Jb();  }
                case EcEniSoeOdDataType.EUnsigned64:        { return za.aoq.JC();  }
                case EcEniSoeOdDataType.EReal32:            { return za.aoq.Jc();  }
                case EcEniSoeOdDataType.EReal64:            { return za.aoq.JD();  }
                // A visible string name carries arrayMemberCnt as it is.
                case EcEniSoeOdDataType.EVisibleString:     { return za.aoq.Jd() + arrayMemberCnt.ToString() + za.aoq.FB(); }
                // These names carry arrayMemberCnt - 1, so a count of 4 gives 3, and the default
                // of 0 gives -1.
                case EcEniSoeOdDataType.EOctetString:       { return za.aoq.JE() + (arrayMemberCnt - 1) + za.aoq.Je(); }
                case EcEniSoeOdDataType.EUnicodeString:     { return za.aoq.JE() + (arrayMemberCnt - 1) + za.aoq.JF(); }
                case EcEniSoeOdDataType.EArrayOfInteger16:  { return za.aoq.JE() + (arrayMemberCnt - 1) + za.aoq.Jf(); }
                case EcEniSoeOdDataType.EArrayOfInteger8:   { return za.aoq.JE() + (arrayMemberCnt - 1) + za.aoq.JG(); }
                case EcEniSoeOdDataType.EArrayOfInteger32:  { return za.aoq.JE() + (arrayMemberCnt - 1) + za.aoq.Jg(); }
                case EcEniSoeOdDataType.EArrayOfUnsigned32: { return za.aoq.JE() + (arrayMemberCnt - 1) + za.aoq.JH(); }

                default:                                    { return za.aoq.Bm();  }
            }
        }


        /// <summary>
        /// Used for parsing string data about an OD object type. 
        /// </summary>
        /// <param name="input">Item to return the type to</param>
        /// <param name="dtString">String representation of an OD object's type</param>
        /// <returns>Returns a coe type based on input dt</returns>
        public static EcEniSoeOdDataType Parse(this EcEniSoeOdDataType input, string dtString)
        {
            // A null or empty name yields EUnknown once the assertion has reported it.
            if (Logger.InternalError.Assert(!string.IsNullOrEmpty(dtString), za.aoq.LE()))
                { return EcEniSoeOdDataType.EUnknown; }
            
            // The name is trimmed and upper-cased first, so the compared names must be upper case
            // to match.
            dtString = dtString.Trim().ToUpper();

            switch (dtString)
            {
                case var s when s == za.aoq.im():  { return EcEniSoeOdDataType.EBoolean; }
                case var s when s == za.aoq.iN():  { return EcEniSoeOdDataType.EBit; }
                case var s when s == za.aoq.@in():  { return EcEniSoeOdDataType.EByte; }
                case var s when s == za.aoq.iO():  { return EcEniSoeOdDataType.EWord; }
                case var s when s == za.aoq.io():  { return EcEniSoeOdDataType.EDword; }
                case var s when s == za.aoq.iP():  { return EcEniSoeOdDataType.EBit1; }
                case var s when s == za.aoq.ip():  { return EcEniSoeOdDataType.EBit2; }
                case var s when s == za.aoq.iQ():  { return EcEniSoeOdDataType.EBit3; }
                case var s when s == za.aoq.iq():  { return EcEniSoeOdDataType.EBit4; }
                case var s when s == za.aoq.iR():  { return EcEniSoeOdDataType.EBit5; }
                case var s when s == za.aoq.ir():  { return EcEniSoeOdDataType.EBit6; }
                case var s when s == za.aoq.iS():  { return EcEniSoeOdDataType.EBit7; }
                case var s when s == za.aoq.@is():  { return EcEniSoeOdDataType.EBit8; }
                case var s when s == za.aoq.iT():  { return EcEniSoeOdDataType.EBitArr8; }
                case var s when s == za.aoq.it():  { return EcEniSoeOdDataType.EBitArr16; }
                case var s when s == za.aoq.iU():  { return EcEniSoeOdDataType.EBitArr32; }
                case var s when s == za.aoq.iu():  { return EcEniSoeOdDataType.EInteger8; }
                case var s when s == za.aoq.iV():  { return EcEniSoeOdDataType.EInteger16; }
                case var s when s == za.aoq.iv():  { return EcEniSoeOdDataType.EInteger24; }
                case var s when s == za.aoq.iW():  { return EcEniSoeOdDataType.EInteger32; }
                case var s when s == za.aoq.iw():  { return EcEniSoeOdDataType.EInteger40; }
                case var s when s == za.aoq.iX():  { return EcEniSoeOdDataType.EInteger48; }
                case var s when s == za.aoq.ix():  { return EcEniSoeOdDataType.EInteger56; }
                case var s when s == za.aoq.iY():  { return EcEniSoeOdDataType.EInteger64; }
                case var s when s == za.aoq.iy():  { return EcEniSoeOdDataType.EUnsigned8; }
                case var s when s == za.aoq.iZ():  { return EcEniSoeOdDataType.EUnsigned16; }
                case var s when s == za.aoq.iz():  { return EcEniSoeOdDataType.EUnsigned24; }
                case var s when s == za.aoq.JA():  { return EcEniSoeOdDataType.EUnsigned32; }
                case var s when s == za.aoq.Ja():  { return EcEniSoeOdDataType.EUnsigned40; }
                case var s when s == za.aoq.JB():  { return EcEniSoeOdDataType.EUnsigned48; }
                case var s when s == za.aoq.Jb():  { return EcEniSoeOdDataType.EUnsigned56; }
                case var s when s == za.aoq.JC():  { return EcEniSoeOdDataType.EUnsigned64; }
                case var s when s == za.aoq.Jc():  { return EcEniSoeOdDataType.EReal32; }
                case var s when s == za.aoq.JD():  { return EcEniSoeOdDataType.EReal64; }
            }

            // Sized string and array names embed a count, so only their prefix and suffix are
            // compared. The first matching test wins.
            if (dtString.StartsWith(za.aoq.Jd())) { return EcEniSoeOdDataType.EVisibleString; }
            if (dtString.StartsWith(za.aoq.JE()) && dtString.EndsWith(za.aoq.Je())) { return EcEniSoeOdDataType.EOctetString; }
            if (dtString.StartsWith(za.aoq.JE()) && dtString.EndsWith(za.aoq.JF())) { return EcEniSoeOdDataType.EUnicodeString; }
            if (dtString.StartsWith(za.aoq.JE()) && dtString.EndsWith(za.aoq.Jf())) { return EcEniSoeOdDataType.EArrayOfInteger16; }
            if (dtString.StartsWith(za.aoq.JE()) && dtString.EndsWith(za.aoq.JG())) { return EcEniSoeOdDataType.EArrayOfInteger8; }
            if (dtString.StartsWith(za.aoq.JE()) && dtString.EndsWith(za.aoq.Jg())) { return EcEniSoeOdDataType.EArrayOfInteger32; }
            if (dtString.StartsWith(za.aoq.JE()) && dtString.EndsWith(za.aoq.JH())) { return EcEniSoeOdDataType.EArrayOfUnsigned32; }

            return EcEniSoeOdDataType.EUnknown;
        }
    }

    /// <summary>
    /// Static extensions class returns the names of members a type
    /// </summary>
    public static class EcEniSoeOdAccessFlagsHelper
    {
        /// <summary>
        /// Returns the string based name of an EtherCAT meta type
        /// </summary>
        /// <param name="input"> The meta type you want the name of </param>
        public static string GetName(this EcEniSoeOdAccessFlags input)
        {
            // This method uses a switch statement to determine which text or string to return to the caller depending on the value of the input enum
            switch (input)
            {
                case EcEniSoeOdAccessFlags.EReadOnly:   { return za.aoq.JJ();  }
                case EcEniSoeOdAccessFlags.EWriteOnly:  { return za.aoq.Jj();  }
                case EcEniSoeOdAccessFlags.EReadWrite:  { return za.aoq.JK();  }
                // Any other flag value maps to this fallback name.
                default:                                { return za.aoq.Jk();  }
            }
        }
    }

    #endregion [ --- Public Objects --- ]
}
