namespace Mileria.MNCForECATDataServer {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class IntermediateData {
        
        private IntermediateDataSubDevice[] subDevicesField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("SubDevice", IsNullable=false)]
        public IntermediateDataSubDevice[] SubDevices {
            get {
                return this.subDevicesField;
            }
            set {
                this.subDevicesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class IntermediateDataSubDevice {
        
        private IntermediateDataSubDeviceFixedParam fixedParamField;
        
        private string formNameField;
        
        private string nameField;
        
        private string unitGUIDField;
        
        private IntermediateDataSubDevicePdo[] pdoMappingField;
        
        /// <remarks/>
        public IntermediateDataSubDeviceFixedParam FixedParam {
            get {
                return this.fixedParamField;
            }
            set {
                this.fixedParamField = value;
            }
        }
        
        /// <remarks/>
        public string FormName {
            get {
                return this.formNameField;
            }
            set {
                this.formNameField = value;
            }
        }
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public string UnitGUID {
            get {
                return this.unitGUIDField;
            }
            set {
                this.unitGUIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Pdo", IsNullable=false)]
        public IntermediateDataSubDevicePdo[] PdoMapping {
            get {
                return this.pdoMappingField;
            }
            set {
                this.pdoMappingField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class IntermediateDataSubDeviceFixedParam {
        
        private bool canOpenCompatibleField;
        
        private bool enableMotionFunctionField;
        
        private bool enableNetworkLabelField;
        
        private uint vendorIdField;
        
        private uint productCodeField;
        
        private uint revisionField;
        
        private ushort nodeAddressField;
        
        private ushort autoIncrementAddressField;
        
        private IntermediateDataSubDeviceFixedParamRX rxField;
        
        private IntermediateDataSubDeviceFixedParamRY ryField;
        
        private IntermediateDataSubDeviceFixedParamRWr rWrField;
        
        private IntermediateDataSubDeviceFixedParamRWw rWwField;
        
        private IntermediateDataSubDeviceFixedParamLB lbField;
        
        private IntermediateDataSubDeviceFixedParamLW lwField;
        
        private uint networkSyncField;
        
        private uint stationSubIDField;
        
        private uint canProfileNumField;
        
        /// <remarks/>
        public bool CanOpenCompatible {
            get {
                return this.canOpenCompatibleField;
            }
            set {
                this.canOpenCompatibleField = value;
            }
        }
        
        /// <remarks/>
        public bool EnableMotionFunction {
            get {
                return this.enableMotionFunctionField;
            }
            set {
                this.enableMotionFunctionField = value;
            }
        }
        
        /// <remarks/>
        public bool EnableNetworkLabel {
            get {
                return this.enableNetworkLabelField;
            }
            set {
                this.enableNetworkLabelField = value;
            }
        }
        
        /// <remarks/>
        public uint VendorId {
            get {
                return this.vendorIdField;
            }
            set {
                this.vendorIdField = value;
            }
        }
        
        /// <remarks/>
        public uint ProductCode {
            get {
                return this.productCodeField;
            }
            set {
                this.productCodeField = value;
            }
        }
        
        /// <remarks/>
        public uint Revision {
            get {
                return this.revisionField;
            }
            set {
                this.revisionField = value;
            }
        }
        
        /// <remarks/>
        public ushort NodeAddress {
            get {
                return this.nodeAddressField;
            }
            set {
                this.nodeAddressField = value;
            }
        }
        
        /// <remarks/>
        public ushort AutoIncrementAddress {
            get {
                return this.autoIncrementAddressField;
            }
            set {
                this.autoIncrementAddressField = value;
            }
        }
        
        /// <remarks/>
        public IntermediateDataSubDeviceFixedParamRX RX {
            get {
                return this.rxField;
            }
            set {
                this.rxField = value;
            }
        }
        
        /// <remarks/>
        public IntermediateDataSubDeviceFixedParamRY RY {
            get {
                return this.ryField;
            }
            set {
                this.ryField = value;
            }
        }
        
        /// <remarks/>
        public IntermediateDataSubDeviceFixedParamRWr RWr {
            get {
                return this.rWrField;
            }
            set {
                this.rWrField = value;
            }
        }
        
        /// <remarks/>
        public IntermediateDataSubDeviceFixedParamRWw RWw {
            get {
                return this.rWwField;
            }
            set {
                this.rWwField = value;
            }
        }
        
        /// <remarks/>
        public IntermediateDataSubDeviceFixedParamLB LB {
            get {
                return this.lbField;
            }
            set {
                this.lbField = value;
            }
        }
        
        /// <remarks/>
        public IntermediateDataSubDeviceFixedParamLW LW {
            get {
                return this.lwField;
            }
            set {
                this.lwField = value;
            }
        }
        
        /// <remarks/>
        public uint NetworkSync {
            get {
                return this.networkSyncField;
            }
            set {
                this.networkSyncField = value;
            }
        }
        
        /// <remarks/>
        public uint StationSubID {
            get {
                return this.stationSubIDField;
            }
            set {
                this.stationSubIDField = value;
            }
        }
        
        /// <remarks/>
        public uint CanProfileNum {
            get {
                return this.canProfileNumField;
            }
            set {
                this.canProfileNumField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class IntermediateDataSubDeviceFixedParamRX {
        
        private uint pointField;
        
        private uint firstAddrField;
        
        private uint endAddrField;
        
        /// <remarks/>
        public uint Point {
            get {
                return this.pointField;
            }
            set {
                this.pointField = value;
            }
        }
        
        /// <remarks/>
        public uint FirstAddr {
            get {
                return this.firstAddrField;
            }
            set {
                this.firstAddrField = value;
            }
        }
        
        /// <remarks/>
        public uint EndAddr {
            get {
                return this.endAddrField;
            }
            set {
                this.endAddrField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class IntermediateDataSubDeviceFixedParamRY {
        
        private uint pointField;
        
        private uint firstAddrField;
        
        private uint endAddrField;
        
        /// <remarks/>
        public uint Point {
            get {
                return this.pointField;
            }
            set {
                this.pointField = value;
            }
        }
        
        /// <remarks/>
        public uint FirstAddr {
            get {
                return this.firstAddrField;
            }
            set {
                this.firstAddrField = value;
            }
        }
        
        /// <remarks/>
        public uint EndAddr {
            get {
                return this.endAddrField;
            }
            set {
                this.endAddrField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class IntermediateDataSubDeviceFixedParamRWr {
        
        private uint pointField;
        
        private uint firstAddrField;
        
        private uint endAddrField;
        
        /// <remarks/>
        public uint Point {
            get {
                return this.pointField;
            }
            set {
                this.pointField = value;
            }
        }
        
        /// <remarks/>
        public uint FirstAddr {
            get {
                return this.firstAddrField;
            }
            set {
                this.firstAddrField = value;
            }
        }
        
        /// <remarks/>
        public uint EndAddr {
            get {
                return this.endAddrField;
            }
            set {
                this.endAddrField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class IntermediateDataSubDeviceFixedParamRWw {
        
        private uint pointField;
        
        private uint firstAddrField;
        
        private uint endAddrField;
        
        /// <remarks/>
        public uint Point {
            get {
                return this.pointField;
            }
            set {
                this.pointField = value;
            }
        }
        
        /// <remarks/>
        public uint FirstAddr {
            get {
                return this.firstAddrField;
            }
            set {
                this.firstAddrField = value;
            }
        }
        
        /// <remarks/>
        public uint EndAddr {
            get {
                return this.endAddrField;
            }
            set {
                this.endAddrField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class IntermediateDataSubDeviceFixedParamLB {
        
        private uint pointField;
        
        private uint firstAddrField;
        
        private uint endAddrField;
        
        /// <remarks/>
        public uint Point {
            get {
                return this.pointField;
            }
            set {
                this.pointField = value;
            }
        }
        
        /// <remarks/>
        public uint FirstAddr {
            get {
                return this.firstAddrField;
            }
            set {
                this.firstAddrField = value;
            }
        }
        
        /// <remarks/>
        public uint EndAddr {
            get {
                return this.endAddrField;
            }
            set {
                this.endAddrField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class IntermediateDataSubDeviceFixedParamLW {
        
        private uint pointField;
        
        private uint firstAddrField;
        
        private uint endAddrField;
        
        /// <remarks/>
        public uint Point {
            get {
                return this.pointField;
            }
            set {
                this.pointField = value;
            }
        }
        
        /// <remarks/>
        public uint FirstAddr {
            get {
                return this.firstAddrField;
            }
            set {
                this.firstAddrField = value;
            }
        }
        
        /// <remarks/>
        public uint EndAddr {
            get {
                return this.endAddrField;
            }
            set {
                this.endAddrField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class IntermediateDataSubDevicePdo {
        
        private byte axisIDField;
        
        private ushort pDOConfigField;
        
        private string nameField;
        
        private ushort indexField;
        
        private ushort entryCountField;
        
        private IntermediateDataSubDevicePdoEntry[] entriesField;
        
        /// <remarks/>
        public byte AxisID {
            get {
                return this.axisIDField;
            }
            set {
                this.axisIDField = value;
            }
        }
        
        /// <remarks/>
        public ushort PDOConfig {
            get {
                return this.pDOConfigField;
            }
            set {
                this.pDOConfigField = value;
            }
        }
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public ushort Index {
            get {
                return this.indexField;
            }
            set {
                this.indexField = value;
            }
        }
        
        /// <remarks/>
        public ushort EntryCount {
            get {
                return this.entryCountField;
            }
            set {
                this.entryCountField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Entry", IsNullable=false)]
        public IntermediateDataSubDevicePdoEntry[] Entries {
            get {
                return this.entriesField;
            }
            set {
                this.entriesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class IntermediateDataSubDevicePdoEntry {
        
        private ushort indexField;
        
        private byte subIndexField;
        
        private string nameField;
        
        private string datatypeField;
        
        private bool isArrayField;
        
        private ushort arrayCountField;
        
        private uint dataSizeField;
        
        private uint offsetField;
        
        /// <remarks/>
        public ushort Index {
            get {
                return this.indexField;
            }
            set {
                this.indexField = value;
            }
        }
        
        /// <remarks/>
        public byte SubIndex {
            get {
                return this.subIndexField;
            }
            set {
                this.subIndexField = value;
            }
        }
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public string Datatype {
            get {
                return this.datatypeField;
            }
            set {
                this.datatypeField = value;
            }
        }
        
        /// <remarks/>
        public bool IsArray {
            get {
                return this.isArrayField;
            }
            set {
                this.isArrayField = value;
            }
        }
        
        /// <remarks/>
        public ushort ArrayCount {
            get {
                return this.arrayCountField;
            }
            set {
                this.arrayCountField = value;
            }
        }
        
        /// <remarks/>
        public uint DataSize {
            get {
                return this.dataSizeField;
            }
            set {
                this.dataSizeField = value;
            }
        }
        
        /// <remarks/>
        public uint Offset {
            get {
                return this.offsetField;
            }
            set {
                this.offsetField = value;
            }
        }
    }
}
