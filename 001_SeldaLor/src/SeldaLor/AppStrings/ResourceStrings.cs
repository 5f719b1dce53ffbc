namespace SeldaLor
{
    /// <summary>
    /// AppStrings declares nothing of its own and only nests ResourceStrings, so callers always
    /// write AppStrings.ResourceStrings before a member.
    /// </summary>
    public static class AppStrings
    {
        /// <summary>
        /// The hidden string table of the core. Its texts are not part of the source; each member
        /// returns its own name.
        /// </summary>
        public static class ResourceStrings
        {
            /// <summary>
            /// Every member is static and returns a nameof constant. A call needs no setup, never
            /// throws, never returns null or an empty string, and allocates nothing. Members are
            /// listed alphabetically ignoring case. Where names differ only in case, the upper-case
            /// spelling comes first.
            /// </summary>
            public static string aA() { return nameof(aA); }
            /// <summary>
            /// aaA and aaa differ only in case. C# and ordinal comparison keep them apart. A
            /// case-insensitive comparer, such as StringComparer.OrdinalIgnoreCase in a dictionary,
            /// would treat their texts as one key.
            /// </summary>
            public static string aaA() { return nameof(aaA); }
            public static string aaa() { return nameof(aaa); }
            public static string aaB() { return nameof(aaB); }
            public static string aab() { return nameof(aab); }
            public static string aaC() { return nameof(aaC); }
            public static string aaD() { return nameof(aaD); }
            public static string aaL() { return nameof(aaL); }
            public static string aal() { return nameof(aal); }
            public static string aAm() { return nameof(aAm); }
            public static string aAn() { return nameof(aAn); }
            public static string aAO() { return nameof(aAO); }
            public static string aAP() { return nameof(aAP); }
            public static string aAp() { return nameof(aAp); }
            public static string aAQ() { return nameof(aAQ); }
            public static string aAq() { return nameof(aAq); }
            public static string aAr() { return nameof(aAr); }
            public static string aAV() { return nameof(aAV); }
            public static string aAW() { return nameof(aAW); }
            public static string aAw() { return nameof(aAw); }
            public static string abj() { return nameof(abj); }
            public static string aBK() { return nameof(aBK); }
            public static string aBL() { return nameof(aBL); }
            public static string aBR() { return nameof(aBR); }
            /// <summary>
            /// Acceleration is a property while its neighbours are methods, so callers read it
            /// without parentheses. Turning a property into a method, or the reverse, breaks every
            /// caller at compile time.
            /// </summary>
            public static string Acceleration { get { return nameof(Acceleration); } }
            public static string aCe() { return nameof(aCe); }
            public static string aCn() { return nameof(aCn); }
            public static string aCO() { return nameof(aCO); }
            public static string aCo() { return nameof(aCo); }
            public static string aCP() { return nameof(aCP); }
            public static string aCp() { return nameof(aCp); }
            /// <summary>
            /// The returned text is the identifier itself. A rename through a refactoring tool also
            /// rewrites the nameof argument, so the text follows the new name and any stored copy
            /// of the old text stops matching.
            /// </summary>
            public static string ActualTopologyName() { return nameof(ActualTopologyName); }
            public static string adA() { return nameof(adA); }
            public static string ada() { return nameof(ada); }
            public static string adB() { return nameof(adB); }
            public static string adb() { return nameof(adb); }
            public static string adC() { return nameof(adC); }
            public static string adc() { return nameof(adc); }
            public static string adD() { return nameof(adD); }
            /// <summary>
            /// add is a contextual keyword only inside event accessors, so it is a legal method
            /// name here and nameof(add) yields exactly add.
            /// </summary>
            public static string add() { return nameof(add); }
            public static string AddingEsiFileFailed() { return nameof(AddingEsiFileFailed); }
            public static string AddingEsiReferenceFailed() { return nameof(AddingEsiReferenceFailed); }
            public static string adE() { return nameof(adE); }
            public static string ade() { return nameof(ade); }
            public static string adF() { return nameof(adF); }
            public static string adf() { return nameof(adf); }
            public static string adG() { return nameof(adG); }
            public static string adg() { return nameof(adg); }
            public static string adH() { return nameof(adH); }
            public static string adh() { return nameof(adh); }
            public static string adI() { return nameof(adI); }
            public static string adi() { return nameof(adi); }
            public static string adJ() { return nameof(adJ); }
            public static string adj() { return nameof(adj); }
            public static string adK() { return nameof(adK); }
            public static string adk() { return nameof(adk); }
            public static string adL() { return nameof(adL); }
            public static string adl() { return nameof(adl); }
            public static string adM() { return nameof(adM); }
            public static string adm() { return nameof(adm); }
            public static string adN() { return nameof(adN); }
            public static string adn() { return nameof(adn); }
            public static string adO() { return nameof(adO); }
            public static string ado() { return nameof(ado); }
            public static string adP() { return nameof(adP); }
            public static string adp() { return nameof(adp); }
            public static string adQ() { return nameof(adQ); }
            public static string adq() { return nameof(adq); }
            public static string adR() { return nameof(adR); }
            public static string adr() { return nameof(adr); }
            /// <summary>
            /// aDS, aDs, adS and ads become the same text when case is ignored, so a
            /// case-insensitive lookup would merge four distinct members into one entry.
            /// </summary>
            public static string aDS() { return nameof(aDS); }
            public static string aDs() { return nameof(aDs); }
            public static string adS() { return nameof(adS); }
            public static string ads() { return nameof(ads); }
            public static string aDT() { return nameof(aDT); }
            public static string aDt() { return nameof(aDt); }
            public static string adT() { return nameof(adT); }
            public static string adt() { return nameof(adt); }
            public static string aDU() { return nameof(aDU); }
            public static string aDu() { return nameof(aDu); }
            public static string adU() { return nameof(adU); }
            public static string adu() { return nameof(adu); }
            public static string aDV() { return nameof(aDV); }
            public static string aDv() { return nameof(aDv); }
            public static string adV() { return nameof(adV); }
            public static string adv() { return nameof(adv); }
            public static string aDW() { return nameof(aDW); }
            public static string aDw() { return nameof(aDw); }
            public static string adW() { return nameof(adW); }
            public static string adw() { return nameof(adw); }
            public static string aDX() { return nameof(aDX); }
            public static string aDx() { return nameof(aDx); }
            public static string adX() { return nameof(adX); }
            public static string adx() { return nameof(adx); }
            public static string aDY() { return nameof(aDY); }
            public static string aDy() { return nameof(aDy); }
            public static string adY() { return nameof(adY); }
            public static string ady() { return nameof(ady); }
            public static string aDZ() { return nameof(aDZ); }
            public static string aDz() { return nameof(aDz); }
            public static string adZ() { return nameof(adZ); }
            public static string adz() { return nameof(adz); }
            public static string aE() { return nameof(aE); }
            public static string aEA() { return nameof(aEA); }
            public static string aEa() { return nameof(aEa); }
            public static string aEB() { return nameof(aEB); }
            public static string aEb() { return nameof(aEb); }
            public static string aEC() { return nameof(aEC); }
            public static string aEc() { return nameof(aEc); }
            public static string aED() { return nameof(aED); }
            public static string aEd() { return nameof(aEd); }
            public static string aEE() { return nameof(aEE); }
            public static string aEe() { return nameof(aEe); }
            public static string aEF() { return nameof(aEF); }
            public static string aEf() { return nameof(aEf); }
            public static string aEG() { return nameof(aEG); }
            public static string aEg() { return nameof(aEg); }
            public static string aEH() { return nameof(aEH); }
            public static string aEh() { return nameof(aEh); }
            public static string aEI() { return nameof(aEI); }
            public static string aEi() { return nameof(aEi); }
            public static string aEJ() { return nameof(aEJ); }
            public static string aEj() { return nameof(aEj); }
            public static string aEK() { return nameof(aEK); }
            public static string aEk() { return nameof(aEk); }
            public static string aEL() { return nameof(aEL); }
            public static string aep() { return nameof(aep); }
            public static string aEt() { return nameof(aEt); }
            public static string aEW() { return nameof(aEW); }
            public static string aEw() { return nameof(aEw); }
            public static string aFu() { return nameof(aFu); }
            public static string aFV() { return nameof(aFV); }
            public static string ag() { return nameof(ag); }
            public static string aGc() { return nameof(aGc); }
            public static string aGi() { return nameof(aGi); }
            public static string aGj() { return nameof(aGj); }
            public static string aGK() { return nameof(aGK); }
            public static string aGk() { return nameof(aGk); }
            public static string aGN() { return nameof(aGN); }
            public static string aGn() { return nameof(aGn); }
            public static string aGo() { return nameof(aGo); }
            public static string ah() { return nameof(ah); }
            public static string aHW() { return nameof(aHW); }
            public static string aI() { return nameof(aI); }
            public static string aj() { return nameof(aj); }
            public static string aK() { return nameof(aK); }
            public static string ak() { return nameof(ak); }
            public static string AllMarker() { return nameof(AllMarker); }
            public static string Ampere { get { return nameof(Ampere); } }
            public static string AoeClassName() { return nameof(AoeClassName); }
            public static string AoeEqualsHashCodeProperty() { return nameof(AoeEqualsHashCodeProperty); }
            public static string AoeModifierArgMsg() { return nameof(AoeModifierArgMsg); }
            public static string AoeModifierParam() { return nameof(AoeModifierParam); }
            public static string AoeMoveInitCmdArgMsg() { return nameof(AoeMoveInitCmdArgMsg); }
            public static string AoeMoveInitCmdMsg() { return nameof(AoeMoveInitCmdMsg); }
            public static string AoeNoInitCmdListMsg() { return nameof(AoeNoInitCmdListMsg); }
            public static string AoeNoInitCmdListParam() { return nameof(AoeNoInitCmdListParam); }
            /// <summary>
            /// The returned text holds no braces, since an identifier cannot contain them.
            /// string.Format therefore returns it unchanged and ignores any arguments passed with
            /// it. The same holds for every member named with Format.
            /// </summary>
            public static string AppendSlaveFailedFormat() { return nameof(AppendSlaveFailedFormat); }
            public static string Area { get { return nameof(Area); } }
            public static string ArgumentError() { return nameof(ArgumentError); }
            public static string ArrayElementName { get { return nameof(ArrayElementName); } }
            public static string ArrayTypePrefix { get { return nameof(ArrayTypePrefix); } }
            public static string ArrayTypeSuffix { get { return nameof(ArrayTypeSuffix); } }
            /// <summary>
            /// No two members share a name, so no two Key members return the same text under
            /// ordinal comparison. AutoIncAddressKey and AutoIncAddressKeyFormat give two distinct
            /// keys.
            /// </summary>
            public static string AutoIncAddressKey() { return nameof(AutoIncAddressKey); }
            public static string AutoIncAddressKeyFormat() { return nameof(AutoIncAddressKeyFormat); }
            public static string BankViolationConnectedToMaster() { return nameof(BankViolationConnectedToMaster); }
            public static string BankViolationConnectedToOtherBanks() { return nameof(BankViolationConnectedToOtherBanks); }
            public static string BankViolationIncompatiblePort() { return nameof(BankViolationIncompatiblePort); }
            public static string Bar { get { return nameof(Bar); } }
            public static string Bit { get { return nameof(Bit); } }
            /// <summary>
            /// Bit1Name to Bit8Name differ in a single digit only, so an ordinal sort of their
            /// texts keeps the order 1 to 8.
            /// </summary>
            public static string Bit1Name { get { return nameof(Bit1Name); } }
            public static string Bit2Name { get { return nameof(Bit2Name); } }
            public static string Bit3Name { get { return nameof(Bit3Name); } }
            public static string Bit4Name { get { return nameof(Bit4Name); } }
            public static string Bit5Name { get { return nameof(Bit5Name); } }
            public static string Bit6Name { get { return nameof(Bit6Name); } }
            public static string Bit7Name { get { return nameof(Bit7Name); } }
            public static string Bit8Name { get { return nameof(Bit8Name); } }
            public static string BitTypePrefix { get { return nameof(BitTypePrefix); } }
            public static string bk() { return nameof(bk); }
            public static string bM() { return nameof(bM); }
            /// <summary>
            /// BOOLEAN, DEFAULT, FIXED, STRING and TYPE return their names in upper case. A
            /// comparison that must match them has to keep that case unless it ignores case.
            /// </summary>
            public static string BOOLEAN() { return nameof(BOOLEAN); }
            public static string bS() { return nameof(bS); }
            public static string bs() { return nameof(bs); }
            public static string bT() { return nameof(bT); }
            public static string bt() { return nameof(bt); }
            public static string bU() { return nameof(bU); }
            public static string bu() { return nameof(bu); }
            public static string BusSlaveInfoKey() { return nameof(BusSlaveInfoKey); }
            public static string BusSlaveInfoMinVersion() { return nameof(BusSlaveInfoMinVersion); }
            public static string BV() { return nameof(BV); }
            public static string bV() { return nameof(bV); }
            public static string bv() { return nameof(bv); }
            /// <summary>
            /// by is a contextual keyword only inside query expressions, so it is valid as a method
            /// name and nameof(by) yields by.
            /// </summary>
            public static string by() { return nameof(by); }
            /// <summary>
            /// In expressions inside ResourceStrings, the simple name Byte binds to this property.
            /// Static members of the type therefore need System.Byte or byte written out.
            /// </summary>
            public static string Byte { get { return nameof(Byte); } }
            public static string ByteArrayTypeName() { return nameof(ByteArrayTypeName); }
            public static string CacheKeyFormat() { return nameof(CacheKeyFormat); }
            public static string Candela { get { return nameof(Candela); } }
            public static string Cb() { return nameof(Cb); }
            public static string CC() { return nameof(CC); }
            public static string Celsius { get { return nameof(Celsius); } }
            public static string CfgAddressKey() { return nameof(CfgAddressKey); }
            public static string CfgAddressKeyFormat() { return nameof(CfgAddressKeyFormat); }
            public static string CfgSlaveInfoKey() { return nameof(CfgSlaveInfoKey); }
            public static string CG() { return nameof(CG); }
            public static string ChildrenDeviceIsNull() { return nameof(ChildrenDeviceIsNull); }
            public static string ChildrenSlaveIsNull() { return nameof(ChildrenSlaveIsNull); }
            public static string CI() { return nameof(CI); }
            public static string Ci() { return nameof(Ci); }
            public static string Cl() { return nameof(Cl); }
            public static string CM() { return nameof(CM); }
            public static string CmdRegionStartAddress() { return nameof(CmdRegionStartAddress); }
            public static string Cn() { return nameof(Cn); }
            public static string CoeEntryDescKeyFormat() { return nameof(CoeEntryDescKeyFormat); }
            public static string CoeObjectDescKeyFormat() { return nameof(CoeObjectDescKeyFormat); }
            public static string CoeOdBaseTypeNameIsNotDeclared() { return nameof(CoeOdBaseTypeNameIsNotDeclared); }
            public static string CoeOdDatatypeIsNotDeclared() { return nameof(CoeOdDatatypeIsNotDeclared); }
            public static string CoeOdListKeyFormat() { return nameof(CoeOdListKeyFormat); }
            public static string CoeUploadKeyFormat() { return nameof(CoeUploadKeyFormat); }
            public static string CompilingXMLSchemaFailed() { return nameof(CompilingXMLSchemaFailed); }
            public static string ConfigurationIsNull() { return nameof(ConfigurationIsNull); }
            public static string CopySlaveFailed() { return nameof(CopySlaveFailed); }
            public static string Counts { get { return nameof(Counts); } }
            public static string Cp() { return nameof(Cp); }
            public static string Cr() { return nameof(Cr); }
            public static string CreateAlignPdoUndefInSyncMgr() { return nameof(CreateAlignPdoUndefInSyncMgr); }
            public static string CreateAlignPdoUndefOutSyncMgr() { return nameof(CreateAlignPdoUndefOutSyncMgr); }
            public static string Current { get { return nameof(Current); } }
            public static string Cv() { return nameof(Cv); }
            public static string CW() { return nameof(CW); }
            public static string cW() { return nameof(cW); }
            public static string Cycles { get { return nameof(Cycles); } }
            public static string CyclicWkcErrorName() { return nameof(CyclicWkcErrorName); }
            public static string DatatypeNotFound() { return nameof(DatatypeNotFound); }
            public static string DataTypePrefix { get { return nameof(DataTypePrefix); } }
            public static string DateFormat() { return nameof(DateFormat); }
            public static string DcmSyncName() { return nameof(DcmSyncName); }
            public static string DcOversamplingNotSupported() { return nameof(DcOversamplingNotSupported); }
            public static string DcSlaveSyncName() { return nameof(DcSlaveSyncName); }
            /// <summary>
            /// In expressions inside ResourceStrings, the simple name Debug binds to this method,
            /// so System.Diagnostics.Debug has to be qualified in full within the class.
            /// </summary>
            public static string Debug() { return nameof(Debug); }
            public static string DEFAULT() { return nameof(DEFAULT); }
            public static string DefaultBaseFileName() { return nameof(DefaultBaseFileName); }
            public static string DefaultDescription() { return nameof(DefaultDescription); }
            public static string DefaultDeviceName() { return nameof(DefaultDeviceName); }
            public static string DefaultFileExtension() { return nameof(DefaultFileExtension); }
            public static string DefaultMasterName() { return nameof(DefaultMasterName); }
            public static string DefaultParentPort() { return nameof(DefaultParentPort); }
            public static string DefaultSlaveName() { return nameof(DefaultSlaveName); }
            public static string DefaultSlaveNameMinimal() { return nameof(DefaultSlaveNameMinimal); }
            public static string DefaultSlaveNameWithoutEsi() { return nameof(DefaultSlaveNameWithoutEsi); }
            public static string DeletingEsiFileFailed() { return nameof(DeletingEsiFileFailed); }
            public static string DESCRIPTION() { return nameof(DESCRIPTION); }
            public static string DeviceIsNull() { return nameof(DeviceIsNull); }
            public static string DeviceNullMessage() { return nameof(DeviceNullMessage); }
            public static string DeviceTextPrefix() { return nameof(DeviceTextPrefix); }
            public static string DeviceTextSuffix() { return nameof(DeviceTextSuffix); }
            public static string DeviceTreeName() { return nameof(DeviceTreeName); }
            public static string DeviceTreeNamePrefix() { return nameof(DeviceTreeNamePrefix); }
            public static string di() { return nameof(di); }
            public static string dimensionless { get { return nameof(dimensionless); } }
            public static string DIntArrayBaseType { get { return nameof(DIntArrayBaseType); } }
            public static string DstSettingsArgMsg() { return nameof(DstSettingsArgMsg); }
            public static string DuplicateEsiDeviceFound() { return nameof(DuplicateEsiDeviceFound); }
            public static string DuplicateEsiDeviceInEsiFound() { return nameof(DuplicateEsiDeviceInEsiFound); }
            public static string DuplicateOdObj() { return nameof(DuplicateOdObj); }
            public static string eA() { return nameof(eA); }
            public static string ea() { return nameof(ea); }
            /// <summary>
            /// Among these four, upper case comes first because ordinal values put 'B' (66) before
            /// 'b' (98).
            /// </summary>
            public static string EB() { return nameof(EB); }
            public static string Eb() { return nameof(Eb); }
            public static string eB() { return nameof(eB); }
            public static string eb() { return nameof(eb); }
            public static string EC() { return nameof(EC); }
            public static string Ec() { return nameof(Ec); }
            public static string eC() { return nameof(eC); }
            public static string ec() { return nameof(ec); }
            /// <summary>
            /// These upper-case snake-case names are properties, as is the EC_ group below, so
            /// callers use them without parentheses.
            /// </summary>
            public static string EC_CTX_REMOVE { get { return nameof(EC_CTX_REMOVE); } }
            public static string EC_ERR_ARGUMENT_SLAVE { get { return nameof(EC_ERR_ARGUMENT_SLAVE); } }
            public static string EC_FM_EL6751_EL6752_BAUDRATE { get { return nameof(EC_FM_EL6751_EL6752_BAUDRATE); } }
            public static string EC_FM_EL6751_EL6752_INPUT_SHIFT_TIME_IN_PERCENT { get { return nameof(EC_FM_EL6751_EL6752_INPUT_SHIFT_TIME_IN_PERCENT); } }
            public static string EC_FM_EL6751_EL6752_MESSAGES { get { return nameof(EC_FM_EL6751_EL6752_MESSAGES); } }
            public static string EC_FM_EL6751_EL6752_MS { get { return nameof(EC_FM_EL6751_EL6752_MS); } }
            public static string EC_FM_EL6751_EL6752_POD_NUMB { get { return nameof(EC_FM_EL6751_EL6752_POD_NUMB); } }
            public static string EC_FM_EL6751_EL6752_QUEUE_SIZE { get { return nameof(EC_FM_EL6751_EL6752_QUEUE_SIZE); } }
            public static string EC_FM_MULTIPLICATOR { get { return nameof(EC_FM_MULTIPLICATOR); } }
            public static string EC_GD_EL6751 { get { return nameof(EC_GD_EL6751); } }
            public static string EC_GN_EL6751_APPEND { get { return nameof(EC_GN_EL6751_APPEND); } }
            public static string EC_GN_EL6751_CAN_SETTINGS { get { return nameof(EC_GN_EL6751_CAN_SETTINGS); } }
            public static string EC_GN_EL6751_FILTER_ACCEPTANCE_CODE { get { return nameof(EC_GN_EL6751_FILTER_ACCEPTANCE_CODE); } }
            public static string EC_GN_EL6751_FILTER_INSTANCE { get { return nameof(EC_GN_EL6751_FILTER_INSTANCE); } }
            public static string EC_GN_EL6751_NODE_CONFIGURATION { get { return nameof(EC_GN_EL6751_NODE_CONFIGURATION); } }
            public static string EC_GN_EL6751_NODE_GROUP_NAME { get { return nameof(EC_GN_EL6751_NODE_GROUP_NAME); } }
            public static string EC_GN_EL6751_NODE_NODE { get { return nameof(EC_GN_EL6751_NODE_NODE); } }
            public static string EC_GN_EL6751_NODE_PROCESS_DATA { get { return nameof(EC_GN_EL6751_NODE_PROCESS_DATA); } }
            public static string EC_GN_EL6751_PDO { get { return nameof(EC_GN_EL6751_PDO); } }
            public static string EC_GN_EL6751_PDO_COB_ID { get { return nameof(EC_GN_EL6751_PDO_COB_ID); } }
            public static string EC_GN_EL6751_PDO_GROUP_NAME { get { return nameof(EC_GN_EL6751_PDO_GROUP_NAME); } }
            public static string EC_GN_EL6751_PDO_RESPONSE_COB_ID { get { return nameof(EC_GN_EL6751_PDO_RESPONSE_COB_ID); } }
            public static string EC_GN_EL6751_RECEIVE_PDO { get { return nameof(EC_GN_EL6751_RECEIVE_PDO); } }
            public static string EC_GN_EL6751_RECEIVE_PDO_GROUP_NAME { get { return nameof(EC_GN_EL6751_RECEIVE_PDO_GROUP_NAME); } }
            public static string EC_GN_EL6751_RESTOOR_ON_DEMAND_RECEIVE_PDO { get { return nameof(EC_GN_EL6751_RESTOOR_ON_DEMAND_RECEIVE_PDO); } }
            public static string EC_GN_EL6751_SAVE_ON_DEMAND_PDO { get { return nameof(EC_GN_EL6751_SAVE_ON_DEMAND_PDO); } }
            public static string EC_GN_EL6751_SDO { get { return nameof(EC_GN_EL6751_SDO); } }
            public static string EC_GN_EL6751_SDO_GROUP_NAME { get { return nameof(EC_GN_EL6751_SDO_GROUP_NAME); } }
            public static string EC_GN_EL6751_SDO_INDEX { get { return nameof(EC_GN_EL6751_SDO_INDEX); } }
            public static string EC_GN_EL6751_SLAVE { get { return nameof(EC_GN_EL6751_SLAVE); } }
            public static string EC_GN_EL6751_SLAVE_NODE_ADDRESS { get { return nameof(EC_GN_EL6751_SLAVE_NODE_ADDRESS); } }
            public static string EC_GN_EL6751_USE_AS_CAN_INTERFACE { get { return nameof(EC_GN_EL6751_USE_AS_CAN_INTERFACE); } }
            public static string EC_GN_EL6751_VARIABLE { get { return nameof(EC_GN_EL6751_VARIABLE); } }
            public static string EC_GN_EL6751_VARIABLE_DATA_TYPE { get { return nameof(EC_GN_EL6751_VARIABLE_DATA_TYPE); } }
            public static string EC_GN_EL6751_VARIABLE_GROUP_NAME { get { return nameof(EC_GN_EL6751_VARIABLE_GROUP_NAME); } }
            public static string EC_GN_EL6751_VARIABLES { get { return nameof(EC_GN_EL6751_VARIABLES); } }
            public static string EC_GN_SUB_ENTRY_NAME { get { return nameof(EC_GN_SUB_ENTRY_NAME); } }
            public static string EC_JB_ESM_CFG_STATE_ERROR { get { return nameof(EC_JB_ESM_CFG_STATE_ERROR); } }
            /// <summary>
            /// EC_RC_UINT16 sorts before EC_RC_UINT8 because text compares character by character,
            /// and '1' precedes '8'. The list keeps text order, not numeric order.
            /// </summary>
            public static string EC_RC_UINT { get { return nameof(EC_RC_UINT); } }
            public static string EC_RC_UINT16 { get { return nameof(EC_RC_UINT16); } }
            public static string EC_RC_UINT8 { get { return nameof(EC_RC_UINT8); } }
            /// <summary>
            /// EcatSlaveIsNull follows the EC_ names because the listing folds case to lower, where
            /// '_' (95) comes before 'a' (97).
            /// </summary>
            public static string EcatSlaveIsNull() { return nameof(EcatSlaveIsNull); }
            public static string EcEl6224IoddFile() { return nameof(EcEl6224IoddFile); }
            public static string EcEl6224SlaveDeviceFormat() { return nameof(EcEl6224SlaveDeviceFormat); }
            public static string EcEl6224SlaveName() { return nameof(EcEl6224SlaveName); }
            public static string EcEl6224SlaveNameFormat() { return nameof(EcEl6224SlaveNameFormat); }
            public static string EcEl6224SlavePidiName() { return nameof(EcEl6224SlavePidiName); }
            public static string EcEl6224SlavePidoName() { return nameof(EcEl6224SlavePidoName); }
            public static string EcEl6224SlaveTreeNamePrefix() { return nameof(EcEl6224SlaveTreeNamePrefix); }
            public static string EcEl6224SlaveTreeNameSeparator() { return nameof(EcEl6224SlaveTreeNameSeparator); }
            public static string EcErrInvalidArgumentOne { get { return nameof(EcErrInvalidArgumentOne); } }
            public static string EcErrOdEntryHandling { get { return nameof(EcErrOdEntryHandling); } }
            public static string EcInfOdObjectNull { get { return nameof(EcInfOdObjectNull); } }
            public static string ED() { return nameof(ED); }
            public static string Ed() { return nameof(Ed); }
            public static string eD() { return nameof(eD); }
            public static string ed() { return nameof(ed); }
            public static string EE() { return nameof(EE); }
            public static string Ee() { return nameof(Ee); }
            public static string eE() { return nameof(eE); }
            public static string ee() { return nameof(ee); }
            public static string EepromKeyFormat() { return nameof(EepromKeyFormat); }
            public static string EF() { return nameof(EF); }
            public static string Ef() { return nameof(Ef); }
            public static string eF() { return nameof(eF); }
            public static string ef() { return nameof(ef); }
            public static string EG() { return nameof(EG); }
            public static string Eg() { return nameof(Eg); }
            public static string eG() { return nameof(eG); }
            public static string eg() { return nameof(eg); }
            public static string EH() { return nameof(EH); }
            public static string Eh() { return nameof(Eh); }
            public static string eH() { return nameof(eH); }
            public static string eh() { return nameof(eh); }
            public static string eHertz { get { return nameof(eHertz); } }
            public static string EI() { return nameof(EI); }
            public static string Ei() { return nameof(Ei); }
            public static string eI() { return nameof(eI); }
            public static string ei() { return nameof(ei); }
            public static string EJ() { return nameof(EJ); }
            public static string Ej() { return nameof(Ej); }
            public static string EK() { return nameof(EK); }
            public static string Ek() { return nameof(Ek); }
            public static string EL() { return nameof(EL); }
            public static string El() { return nameof(El); }
            public static string EM() { return nameof(EM); }
            public static string Em() { return nameof(Em); }
            public static string EmiMasterRedundancy() { return nameof(EmiMasterRedundancy); }
            public static string EN() { return nameof(EN); }
            public static string En() { return nameof(En); }
            public static string EncoderPulses { get { return nameof(EncoderPulses); } }
            /// <summary>
            /// Endl, EndlTab and Tab return their names as words. An identifier cannot hold a line
            /// break or tab character, so none of these texts contains one.
            /// </summary>
            public static string Endl() { return nameof(Endl); }
            public static string EndlTab() { return nameof(EndlTab); }
            public static string EniDefaultString() { return nameof(EniDefaultString); }
            public static string EniErrorsOccurred() { return nameof(EniErrorsOccurred); }
            public static string EniErrorsSolved() { return nameof(EniErrorsSolved); }
            public static string EniImportCheckSettings() { return nameof(EniImportCheckSettings); }
            public static string EniImportCheckSlaves() { return nameof(EniImportCheckSlaves); }
            public static string EniInitCmdNotFound() { return nameof(EniInitCmdNotFound); }
            public static string EniSlaveArgMsg() { return nameof(EniSlaveArgMsg); }
            public static string EntryPrefix { get { return nameof(EntryPrefix); } }
            public static string EnumSizeSeparator { get { return nameof(EnumSizeSeparator); } }
            public static string EnumSizeSeparatorWide { get { return nameof(EnumSizeSeparatorWide); } }
            public static string EnumTypePrefix { get { return nameof(EnumTypePrefix); } }
            public static string EO() { return nameof(EO); }
            public static string Eo() { return nameof(Eo); }
            public static string EP() { return nameof(EP); }
            public static string Ep() { return nameof(Ep); }
            public static string EQ() { return nameof(EQ); }
            public static string Eq() { return nameof(Eq); }
            public static string eQ() { return nameof(eQ); }
            public static string ER() { return nameof(ER); }
            public static string Er() { return nameof(Er); }
            public static string eR() { return nameof(eR); }
            public static string er() { return nameof(er); }
            public static string Error_Argument_eni_slave_null() { return nameof(Error_Argument_eni_slave_null); }
            public static string Error_Argument_null() { return nameof(Error_Argument_null); }
            public static string Error_DeviceIsNull() { return nameof(Error_DeviceIsNull); }
            public static string Error_MasterSyncUnitIsNull() { return nameof(Error_MasterSyncUnitIsNull); }
            public static string Error_MasterSyncUnitsInvalid() { return nameof(Error_MasterSyncUnitsInvalid); }
            public static string Error_SlaveIsNull() { return nameof(Error_SlaveIsNull); }
            public static string Error_SlaveMustNotBeNull() { return nameof(Error_SlaveMustNotBeNull); }
            public static string Error_SyncUnitPairIsNull() { return nameof(Error_SyncUnitPairIsNull); }
            public static string Error_SyncUnitPairListInvalid() { return nameof(Error_SyncUnitPairListInvalid); }
            public static string Error_SyncUnitPairsInvalid() { return nameof(Error_SyncUnitPairsInvalid); }
            public static string ErrorBadConnection() { return nameof(ErrorBadConnection); }
            public static string ErrorGatewayIsNullInConstructor() { return nameof(ErrorGatewayIsNullInConstructor); }
            public static string ErrorMultiple() { return nameof(ErrorMultiple); }
            public static string ErrorMultipleMixed() { return nameof(ErrorMultipleMixed); }
            public static string ErrorNoError() { return nameof(ErrorNoError); }
            public static string ErrorNoInformationAvailable() { return nameof(ErrorNoInformationAvailable); }
            public static string ErrorSoftwareMachineStateError() { return nameof(ErrorSoftwareMachineStateError); }
            public static string ErrorUnknown() { return nameof(ErrorUnknown); }
            public static string ES() { return nameof(ES); }
            public static string Es() { return nameof(Es); }
            public static string eS() { return nameof(eS); }
            public static string EscRegisterKeyFormat() { return nameof(EscRegisterKeyFormat); }
            public static string EsiDeviceGroupNotFound() { return nameof(EsiDeviceGroupNotFound); }
            public static string ET() { return nameof(ET); }
            public static string Et() { return nameof(Et); }
            public static string eT() { return nameof(eT); }
            public static string et() { return nameof(et); }
            public static string EthernetAddressKey() { return nameof(EthernetAddressKey); }
            public static string EU() { return nameof(EU); }
            public static string Eu() { return nameof(Eu); }
            public static string eU() { return nameof(eU); }
            public static string eu() { return nameof(eu); }
            public static string EV() { return nameof(EV); }
            public static string Ev() { return nameof(Ev); }
            public static string eV() { return nameof(eV); }
            public static string ev() { return nameof(ev); }
            public static string EvalVersionExpired() { return nameof(EvalVersionExpired); }
            public static string EW() { return nameof(EW); }
            public static string Ew() { return nameof(Ew); }
            public static string eW() { return nameof(eW); }
            public static string ew() { return nameof(ew); }
            public static string EX() { return nameof(EX); }
            public static string Ex() { return nameof(Ex); }
            public static string ex() { return nameof(ex); }
            public static string ExcludedTypeName { get { return nameof(ExcludedTypeName); } }
            public static string ExpectedProcessVarInfoExKey() { return nameof(ExpectedProcessVarInfoExKey); }
            public static string ExpectedProcessVarInfoKey() { return nameof(ExpectedProcessVarInfoKey); }
            public static string ExpectedTopologyName() { return nameof(ExpectedTopologyName); }
            public static string ExportingEsiFileFailed() { return nameof(ExportingEsiFileFailed); }
            /// <summary>
            /// ExtensionSeparator, GroupSeparator and ValueSeparator return whole words. Splitting
            /// text on them matches only that exact word, never a single character.
            /// </summary>
            public static string ExtensionSeparator() { return nameof(ExtensionSeparator); }
            public static string EY() { return nameof(EY); }
            public static string Ey() { return nameof(Ey); }
            public static string eY() { return nameof(eY); }
            public static string EZ() { return nameof(EZ); }
            public static string Ez() { return nameof(Ez); }
            public static string Fd() { return nameof(Fd); }
            public static string FE() { return nameof(FE); }
            public static string Fe() { return nameof(Fe); }
            public static string FF() { return nameof(FF); }
            public static string Ff() { return nameof(Ff); }
            public static string FI() { return nameof(FI); }
            public static string Fi() { return nameof(Fi); }
            public static string FileNotFound() { return nameof(FileNotFound); }
            public static string FindEniSlaveArgMsg() { return nameof(FindEniSlaveArgMsg); }
            public static string FindInitCmdArgMsg() { return nameof(FindInitCmdArgMsg); }
            public static string FIXED() { return nameof(FIXED); }
            public static string FJ() { return nameof(FJ); }
            public static string Fj() { return nameof(Fj); }
            public static string FK() { return nameof(FK); }
            public static string Fk() { return nameof(Fk); }
            public static string FL() { return nameof(FL); }
            public static string Fl() { return nameof(Fl); }
            public static string fL() { return nameof(fL); }
            public static string fl() { return nameof(fl); }
            public static string FM() { return nameof(FM); }
            public static string Fm() { return nameof(Fm); }
            public static string fM() { return nameof(fM); }
            public static string fm() { return nameof(fm); }
            public static string fN() { return nameof(fN); }
            public static string fn() { return nameof(fn); }
            public static string fO() { return nameof(fO); }
            public static string fo() { return nameof(fo); }
            public static string FormatCodeName() { return nameof(FormatCodeName); }
            /// <summary>
            /// FormatEmpty returns its own name, so string.IsNullOrEmpty on its result is always
            /// false.
            /// </summary>
            public static string FormatEmpty() { return nameof(FormatEmpty); }
            public static string FormatNameStatus() { return nameof(FormatNameStatus); }
            public static string FormatNoName() { return nameof(FormatNoName); }
            public static string FormatOneValue() { return nameof(FormatOneValue); }
            public static string fP() { return nameof(fP); }
            public static string fp() { return nameof(fp); }
            public static string fQ() { return nameof(fQ); }
            public static string fq() { return nameof(fq); }
            public static string fR() { return nameof(fR); }
            public static string fr() { return nameof(fr); }
            public static string FrameCountKey() { return nameof(FrameCountKey); }
            public static string FrameErrorCountKey() { return nameof(FrameErrorCountKey); }
            public static string FrameResponseErrorName() { return nameof(FrameResponseErrorName); }
            public static string fS() { return nameof(fS); }
            public static string FW() { return nameof(FW); }
            public static string Fw() { return nameof(Fw); }
            public static string FX() { return nameof(FX); }
            public static string gA() { return nameof(gA); }
            public static string ga() { return nameof(ga); }
            public static string GatewayBK1120N() { return nameof(GatewayBK1120N); }
            public static string GatewayNullAssertion() { return nameof(GatewayNullAssertion); }
            public static string GB() { return nameof(GB); }
            public static string gB() { return nameof(gB); }
            public static string gb() { return nameof(gb); }
            public static string GC() { return nameof(GC); }
            public static string gC() { return nameof(gC); }
            public static string gc() { return nameof(gc); }
            public static string gD() { return nameof(gD); }
            public static string gd() { return nameof(gd); }
            public static string gE() { return nameof(gE); }
            public static string ge() { return nameof(ge); }
            public static string General_Operation_Read() { return nameof(General_Operation_Read); }
            public static string General_Operation_Write() { return nameof(General_Operation_Write); }
            public static string gF() { return nameof(gF); }
            public static string gf() { return nameof(gf); }
            public static string gG() { return nameof(gG); }
            public static string gg() { return nameof(gg); }
            public static string GH() { return nameof(GH); }
            public static string Gh() { return nameof(Gh); }
            public static string gH() { return nameof(gH); }
            public static string gh() { return nameof(gh); }
            public static string GI() { return nameof(GI); }
            public static string Gi() { return nameof(Gi); }
            public static string gI() { return nameof(gI); }
            public static string gi() { return nameof(gi); }
            public static string Gigabit { get { return nameof(Gigabit); } }
            public static string GJ() { return nameof(GJ); }
            public static string Gj() { return nameof(Gj); }
            public static string gJ() { return nameof(gJ); }
            public static string gj() { return nameof(gj); }
            public static string GK() { return nameof(GK); }
            public static string Gk() { return nameof(Gk); }
            public static string gK() { return nameof(gK); }
            public static string gk() { return nameof(gk); }
            public static string GL() { return nameof(GL); }
            public static string Gl() { return nameof(Gl); }
            public static string gL() { return nameof(gL); }
            public static string gl() { return nameof(gl); }
            public static string GM() { return nameof(GM); }
            public static string gM() { return nameof(gM); }
            public static string gm() { return nameof(gm); }
            public static string gN() { return nameof(gN); }
            public static string gn() { return nameof(gn); }
            public static string gO() { return nameof(gO); }
            public static string go() { return nameof(go); }
            public static string gP() { return nameof(gP); }
            public static string gp() { return nameof(gp); }
            public static string gQ() { return nameof(gQ); }
            public static string gq() { return nameof(gq); }
            public static string GR() { return nameof(GR); }
            public static string gR() { return nameof(gR); }
            public static string gr() { return nameof(gr); }
            public static string GroupSeparator() { return nameof(GroupSeparator); }
            public static string Gs() { return nameof(Gs); }
            public static string gS() { return nameof(gS); }
            public static string gs() { return nameof(gs); }
            public static string GT() { return nameof(GT); }
            public static string Gt() { return nameof(Gt); }
            public static string gT() { return nameof(gT); }
            public static string gt() { return nameof(gt); }
            public static string GU() { return nameof(GU); }
            public static string Gu() { return nameof(Gu); }
            public static string gU() { return nameof(gU); }
            public static string gu() { return nameof(gu); }
            public static string GV() { return nameof(GV); }
            public static string Gv() { return nameof(Gv); }
            public static string gV() { return nameof(gV); }
            public static string gv() { return nameof(gv); }
            public static string GW() { return nameof(GW); }
            public static string Gw() { return nameof(Gw); }
            public static string gW() { return nameof(gW); }
            public static string gw() { return nameof(gw); }
            public static string GW_ACTIVATED() { return nameof(GW_ACTIVATED); }
            public static string GW_BAUDRATE() { return nameof(GW_BAUDRATE); }
            public static string GW_ECAT_MAC_ID() { return nameof(GW_ECAT_MAC_ID); }
            public static string GW_EL6752_TREE_NAME() { return nameof(GW_EL6752_TREE_NAME); }
            public static string GW_IO_CYCLE_TIME() { return nameof(GW_IO_CYCLE_TIME); }
            public static string GX() { return nameof(GX); }
            public static string Gx() { return nameof(Gx); }
            public static string gX() { return nameof(gX); }
            public static string gx() { return nameof(gx); }
            public static string GY() { return nameof(GY); }
            public static string Gy() { return nameof(Gy); }
            public static string gY() { return nameof(gY); }
            public static string gy() { return nameof(gy); }
            public static string GZ() { return nameof(GZ); }
            public static string Gz() { return nameof(Gz); }
            public static string gZ() { return nameof(gZ); }
            public static string gz() { return nameof(gz); }
            public static string HA() { return nameof(HA); }
            public static string Ha() { return nameof(Ha); }
            public static string hA() { return nameof(hA); }
            public static string ha() { return nameof(ha); }
            public static string HB() { return nameof(HB); }
            public static string Hb() { return nameof(Hb); }
            public static string hB() { return nameof(hB); }
            public static string hb() { return nameof(hb); }
            public static string HC() { return nameof(HC); }
            public static string Hc() { return nameof(Hc); }
            public static string hC() { return nameof(hC); }
            public static string hc() { return nameof(hc); }
            public static string HcSlaveEntryFormat() { return nameof(HcSlaveEntryFormat); }
            public static string HD() { return nameof(HD); }
            public static string Hd() { return nameof(Hd); }
            public static string hD() { return nameof(hD); }
            public static string hd() { return nameof(hd); }
            public static string HE() { return nameof(HE); }
            public static string He() { return nameof(He); }
            public static string hE() { return nameof(hE); }
            public static string he() { return nameof(he); }
            public static string Height { get { return nameof(Height); } }
            public static string Hertz { get { return nameof(Hertz); } }
            public static string HF() { return nameof(HF); }
            public static string Hf() { return nameof(Hf); }
            public static string hF() { return nameof(hF); }
            public static string hf() { return nameof(hf); }
            public static string HG() { return nameof(HG); }
            public static string Hg() { return nameof(Hg); }
            public static string hG() { return nameof(hG); }
            public static string hg() { return nameof(hg); }
            public static string HH() { return nameof(HH); }
            public static string Hh() { return nameof(Hh); }
            public static string hH() { return nameof(hH); }
            public static string hh() { return nameof(hh); }
            public static string HI() { return nameof(HI); }
            public static string hI() { return nameof(hI); }
            public static string hi() { return nameof(hi); }
            public static string hJ() { return nameof(hJ); }
            public static string hj() { return nameof(hj); }
            public static string hK() { return nameof(hK); }
            public static string hk() { return nameof(hk); }
            public static string hL() { return nameof(hL); }
            public static string hl() { return nameof(hl); }
            public static string hM() { return nameof(hM); }
            public static string hm() { return nameof(hm); }
            public static string hN() { return nameof(hN); }
            public static string hn() { return nameof(hn); }
            public static string hO() { return nameof(hO); }
            public static string ho() { return nameof(ho); }
            public static string HP() { return nameof(HP); }
            public static string Hp() { return nameof(Hp); }
            public static string hP() { return nameof(hP); }
            public static string hp() { return nameof(hp); }
            public static string HQ() { return nameof(HQ); }
            public static string Hq() { return nameof(Hq); }
            public static string hQ() { return nameof(hQ); }
            public static string hq() { return nameof(hq); }
            public static string HR() { return nameof(HR); }
            public static string Hr() { return nameof(Hr); }
            public static string hR() { return nameof(hR); }
            public static string hr() { return nameof(hr); }
            public static string HS() { return nameof(HS); }
            public static string Hs() { return nameof(Hs); }
            public static string hS() { return nameof(hS); }
            public static string hs() { return nameof(hs); }
            public static string HT() { return nameof(HT); }
            public static string Ht() { return nameof(Ht); }
            public static string HU() { return nameof(HU); }
            public static string Hu() { return nameof(Hu); }
            public static string HV() { return nameof(HV); }
            public static string Hv() { return nameof(Hv); }
            public static string HW() { return nameof(HW); }
            public static string Hw() { return nameof(Hw); }
            public static string HX() { return nameof(HX); }
            public static string Hx() { return nameof(Hx); }
            public static string HY() { return nameof(HY); }
            public static string Hy() { return nameof(Hy); }
            public static string HZ() { return nameof(HZ); }
            public static string Hz() { return nameof(Hz); }
            public static string iA() { return nameof(iA); }
            public static string ie() { return nameof(ie); }
            public static string ig() { return nameof(ig); }
            public static string iH() { return nameof(iH); }
            public static string ih() { return nameof(ih); }
            public static string iJ() { return nameof(iJ); }
            public static string il() { return nameof(il); }
            public static string iM() { return nameof(iM); }
            public static string im() { return nameof(im); }
            public static string IndexFormat { get { return nameof(IndexFormat); } }
            public static string InfoUnknown { get { return nameof(InfoUnknown); } }
            public static string InitCmdResponseErrorName() { return nameof(InitCmdResponseErrorName); }
            public static string InsertAfterSlaveFailedFormat() { return nameof(InsertAfterSlaveFailedFormat); }
            public static string InsertSlaveBeforeFailedFormat() { return nameof(InsertSlaveBeforeFailedFormat); }
            public static string InSyncMgrNotDef() { return nameof(InSyncMgrNotDef); }
            public static string IntArrayBaseType { get { return nameof(IntArrayBaseType); } }
            public static string InvalidSyncMgrConfig() { return nameof(InvalidSyncMgrConfig); }
            public static string iP() { return nameof(iP); }
            public static string Ir() { return nameof(Ir); }
            public static string Is() { return nameof(Is); }
            /// <summary>
            /// A static class cannot declare an indexer, so a static property named Item causes no
            /// conflict here.
            /// </summary>
            public static string Item { get { return nameof(Item); } }
            public static string iv() { return nameof(iv); }
            public static string IX() { return nameof(IX); }
            public static string Ix() { return nameof(Ix); }
            public static string ix() { return nameof(ix); }
            public static string IY() { return nameof(IY); }
            public static string j() { return nameof(j); }
            public static string Ja() { return nameof(Ja); }
            public static string Jc() { return nameof(Jc); }
            public static string JD() { return nameof(JD); }
            public static string jE() { return nameof(jE); }
            public static string JF() { return nameof(JF); }
            public static string Jf() { return nameof(Jf); }
            public static string JG() { return nameof(JG); }
            public static string Jg() { return nameof(Jg); }
            public static string JH() { return nameof(JH); }
            public static string Jj() { return nameof(Jj); }
            public static string JK() { return nameof(JK); }
            public static string Jk() { return nameof(Jk); }
            public static string JL() { return nameof(JL); }
            public static string Jm() { return nameof(Jm); }
            public static string Joule { get { return nameof(Joule); } }
            public static string jt() { return nameof(jt); }
            public static string jU() { return nameof(jU); }
            public static string ju() { return nameof(ju); }
            public static string Jv() { return nameof(Jv); }
            public static string JW() { return nameof(JW); }
            public static string jw() { return nameof(jw); }
            public static string jX() { return nameof(jX); }
            public static string K() { return nameof(K); }
            public static string k() { return nameof(k); }
            public static string KEY() { return nameof(KEY); }
            public static string Kilo { get { return nameof(Kilo); } }
            public static string KW() { return nameof(KW); }
            public static string Kw() { return nameof(Kw); }
            public static string KX() { return nameof(KX); }
            public static string Kx() { return nameof(Kx); }
            public static string KY() { return nameof(KY); }
            public static string L() { return nameof(L); }
            public static string l() { return nameof(l); }
            public static string la() { return nameof(la); }
            public static string Length { get { return nameof(Length); } }
            public static string LinkConnectedName() { return nameof(LinkConnectedName); }
            public static string LinkDisconnectedName() { return nameof(LinkDisconnectedName); }
            public static string ListItempostfixRxPdo() { return nameof(ListItempostfixRxPdo); }
            public static string ListItempostfixTxPdo() { return nameof(ListItempostfixTxPdo); }
            public static string Liter { get { return nameof(Liter); } }
            public static string LoadingEsiFileCacheFailed() { return nameof(LoadingEsiFileCacheFailed); }
            public static string LrwActivatedForSlaveOfGroup() { return nameof(LrwActivatedForSlaveOfGroup); }
            public static string Lumen { get { return nameof(Lumen); } }
            public static string Lux { get { return nameof(Lux); } }
            public static string M() { return nameof(M); }
            public static string MailBoxInSyncMgrNotDef() { return nameof(MailBoxInSyncMgrNotDef); }
            public static string Mass { get { return nameof(Mass); } }
            public static string MasterEntryFormat() { return nameof(MasterEntryFormat); }
            public static string MasterHasNoDcSupport() { return nameof(MasterHasNoDcSupport); }
            public static string MasterInfoKey() { return nameof(MasterInfoKey); }
            public static string MasterNameKey() { return nameof(MasterNameKey); }
            public static string MasterStateKey() { return nameof(MasterStateKey); }
            public static string MasterVersionFormat() { return nameof(MasterVersionFormat); }
            /// <summary>
            /// MasterVersionMasterDiagHist and the member below are properties, while
            /// MasterVersionFormat above is a method. Each caller's syntax must match the form.
            /// </summary>
            public static string MasterVersionMasterDiagHist { get { return nameof(MasterVersionMasterDiagHist); } }
            public static string MasterVersionRcvPerformanceInfo { get { return nameof(MasterVersionRcvPerformanceInfo); } }
            /// <summary>
            /// MAX and MIN return words, so int.Parse on their text throws FormatException. They
            /// hold no numeric limit.
            /// </summary>
            public static string MAX() { return nameof(MAX); }
            public static string MaxSyncManagerSize() { return nameof(MaxSyncManagerSize); }
            public static string MdpSlavesIsNull() { return nameof(MdpSlavesIsNull); }
            public static string Mega { get { return nameof(Mega); } }
            public static string Megabit { get { return nameof(Megabit); } }
            public static string MessageDisableSyncManagerWatchdog() { return nameof(MessageDisableSyncManagerWatchdog); }
            public static string MessageLineBreak() { return nameof(MessageLineBreak); }
            public static string MessageLinkMissing() { return nameof(MessageLinkMissing); }
            public static string MessageNoMoreDetails() { return nameof(MessageNoMoreDetails); }
            public static string MessageReferManual() { return nameof(MessageReferManual); }
            public static string MessageValidateConnection() { return nameof(MessageValidateConnection); }
            public static string MessageValidateMdpConfiguration() { return nameof(MessageValidateMdpConfiguration); }
            public static string MessageValidatePdoConfiguration() { return nameof(MessageValidatePdoConfiguration); }
            public static string MessageValidatePort() { return nameof(MessageValidatePort); }
            public static string MessageValidateRealtimeSupport() { return nameof(MessageValidateRealtimeSupport); }
            public static string Meter { get { return nameof(Meter); } }
            public static string MIN() { return nameof(MIN); }
            public static string MinSyncManagerSize() { return nameof(MinSyncManagerSize); }
            public static string MODULE_BASE_NAME() { return nameof(MODULE_BASE_NAME); }
            public static string MQ() { return nameof(MQ); }
            public static string Msg_Argument_eni_pdo_null() { return nameof(Msg_Argument_eni_pdo_null); }
            public static string Msg_Argument_eni_slave_null() { return nameof(Msg_Argument_eni_slave_null); }
            public static string Msg_Argument_list_empty() { return nameof(Msg_Argument_list_empty); }
            public static string Msg_Argument_list_null() { return nameof(Msg_Argument_list_null); }
            /// <summary>
            /// nameof constants are interned, so repeated calls return the same string instance and
            /// reference equality between two results holds.
            /// </summary>
            public static string Msg_Argument_null() { return nameof(Msg_Argument_null); }
            public static string Msg_Argument_pdo_entries_null() { return nameof(Msg_Argument_pdo_entries_null); }
            public static string Msg_Argument_pdo_entry_list_empty() { return nameof(Msg_Argument_pdo_entry_list_empty); }
            public static string Msg_Argument_pdo_null() { return nameof(Msg_Argument_pdo_null); }
            public static string Msg_Argument_slave_null() { return nameof(Msg_Argument_slave_null); }
            public static string Msg_Argument_sync_eni_slave_null() { return nameof(Msg_Argument_sync_eni_slave_null); }
            public static string Msg_Argument_sync_slave_null() { return nameof(Msg_Argument_sync_slave_null); }
            public static string Msg_Argument_sync_unit_list_empty() { return nameof(Msg_Argument_sync_unit_list_empty); }
            public static string Msg_Can_not_move_pdo() { return nameof(Msg_Can_not_move_pdo); }
            public static string Msg_Can_not_move_pdo_entry() { return nameof(Msg_Can_not_move_pdo_entry); }
            /// <summary>
            /// From here the Msg diagnostic members are properties. A new one added as a method
            /// would still compile, but its callers would need parentheses.
            /// </summary>
            public static string MsgDiagHistoryError { get { return nameof(MsgDiagHistoryError); } }
            public static string MsgDiagHistoryId { get { return nameof(MsgDiagHistoryId); } }
            public static string MsgDiagHistoryInformation { get { return nameof(MsgDiagHistoryInformation); } }
            public static string MsgDiagHistoryWarning { get { return nameof(MsgDiagHistoryWarning); } }
            public static string MsgDiagStatisticCodeFormat { get { return nameof(MsgDiagStatisticCodeFormat); } }
            public static string MsgDiagStatisticCodePrefix { get { return nameof(MsgDiagStatisticCodePrefix); } }
            public static string MsgDiagStatisticDurationFormat { get { return nameof(MsgDiagStatisticDurationFormat); } }
            public static string MsgDiagStatisticPerformanceFormat { get { return nameof(MsgDiagStatisticPerformanceFormat); } }
            public static string MsgDiagStatisticSummary { get { return nameof(MsgDiagStatisticSummary); } }
            public static string MsgDiagStatisticSummaryComments { get { return nameof(MsgDiagStatisticSummaryComments); } }
            public static string MsgDiagStatisticSummaryCompany { get { return nameof(MsgDiagStatisticSummaryCompany); } }
            public static string MsgDiagStatisticSummaryLocation { get { return nameof(MsgDiagStatisticSummaryLocation); } }
            public static string MsgDiagStatisticSummaryUser { get { return nameof(MsgDiagStatisticSummaryUser); } }
            public static string MsgEcDeviceDiagStatisticAcknowledge { get { return nameof(MsgEcDeviceDiagStatisticAcknowledge); } }
            public static string MsgEcDeviceDiagStatisticAcyclic { get { return nameof(MsgEcDeviceDiagStatisticAcyclic); } }
            public static string MsgEcDeviceDiagStatisticAverage { get { return nameof(MsgEcDeviceDiagStatisticAverage); } }
            public static string MsgEcDeviceDiagStatisticBootstrap { get { return nameof(MsgEcDeviceDiagStatisticBootstrap); } }
            public static string MsgEcDeviceDiagStatisticCategory { get { return nameof(MsgEcDeviceDiagStatisticCategory); } }
            public static string MsgEcDeviceDiagStatisticCode { get { return nameof(MsgEcDeviceDiagStatisticCode); } }
            public static string MsgEcDeviceDiagStatisticCoeLog { get { return nameof(MsgEcDeviceDiagStatisticCoeLog); } }
            public static string MsgEcDeviceDiagStatisticCommonErrorCounter { get { return nameof(MsgEcDeviceDiagStatisticCommonErrorCounter); } }
            public static string MsgEcDeviceDiagStatisticConfiguration { get { return nameof(MsgEcDeviceDiagStatisticConfiguration); } }
            public static string MsgEcDeviceDiagStatisticCount { get { return nameof(MsgEcDeviceDiagStatisticCount); } }
            public static string MsgEcDeviceDiagStatisticCounter { get { return nameof(MsgEcDeviceDiagStatisticCounter); } }
            public static string MsgEcDeviceDiagStatisticCurrent { get { return nameof(MsgEcDeviceDiagStatisticCurrent); } }
            public static string MsgEcDeviceDiagStatisticCurrentState { get { return nameof(MsgEcDeviceDiagStatisticCurrentState); } }
            public static string MsgEcDeviceDiagStatisticCycleTime { get { return nameof(MsgEcDeviceDiagStatisticCycleTime); } }
            public static string MsgEcDeviceDiagStatisticCyclic { get { return nameof(MsgEcDeviceDiagStatisticCyclic); } }
            public static string MsgEcDeviceDiagStatisticDevice { get { return nameof(MsgEcDeviceDiagStatisticDevice); } }
            public static string MsgEcDeviceDiagStatisticDevices { get { return nameof(MsgEcDeviceDiagStatisticDevices); } }
            public static string MsgEcDeviceDiagStatisticDistributedClocks { get { return nameof(MsgEcDeviceDiagStatisticDistributedClocks); } }
            public static string MsgEcDeviceDiagStatisticDuration { get { return nameof(MsgEcDeviceDiagStatisticDuration); } }
            public static string MsgEcDeviceDiagStatisticEnd { get { return nameof(MsgEcDeviceDiagStatisticEnd); } }
            public static string MsgEcDeviceDiagStatisticForwardRax { get { return nameof(MsgEcDeviceDiagStatisticForwardRax); } }
            public static string MsgEcDeviceDiagStatisticFrames { get { return nameof(MsgEcDeviceDiagStatisticFrames); } }
            public static string MsgEcDeviceDiagStatisticGeneral { get { return nameof(MsgEcDeviceDiagStatisticGeneral); } }
            public static string MsgEcDeviceDiagStatisticHistory { get { return nameof(MsgEcDeviceDiagStatisticHistory); } }
            public static string MsgEcDeviceDiagStatisticId { get { return nameof(MsgEcDeviceDiagStatisticId); } }
            public static string MsgEcDeviceDiagStatisticInformation { get { return nameof(MsgEcDeviceDiagStatisticInformation); } }
            public static string MsgEcDeviceDiagStatisticInit { get { return nameof(MsgEcDeviceDiagStatisticInit); } }
            public static string MsgEcDeviceDiagStatisticInvalidFrames { get { return nameof(MsgEcDeviceDiagStatisticInvalidFrames); } }
            public static string MsgEcDeviceDiagStatisticLinkConnected { get { return nameof(MsgEcDeviceDiagStatisticLinkConnected); } }
            public static string MsgEcDeviceDiagStatisticLog { get { return nameof(MsgEcDeviceDiagStatisticLog); } }
            public static string MsgEcDeviceDiagStatisticLost { get { return nameof(MsgEcDeviceDiagStatisticLost); } }
            public static string MsgEcDeviceDiagStatisticLostLinks { get { return nameof(MsgEcDeviceDiagStatisticLostLinks); } }
            public static string MsgEcDeviceDiagStatisticMax { get { return nameof(MsgEcDeviceDiagStatisticMax); } }
            public static string MsgEcDeviceDiagStatisticMaximum { get { return nameof(MsgEcDeviceDiagStatisticMaximum); } }
            public static string MsgEcDeviceDiagStatisticMeasurement { get { return nameof(MsgEcDeviceDiagStatisticMeasurement); } }
            public static string MsgEcDeviceDiagStatisticMemoryUsage { get { return nameof(MsgEcDeviceDiagStatisticMemoryUsage); } }
            public static string MsgEcDeviceDiagStatisticMessage { get { return nameof(MsgEcDeviceDiagStatisticMessage); } }
            public static string MsgEcDeviceDiagStatisticMinimum { get { return nameof(MsgEcDeviceDiagStatisticMinimum); } }
            public static string MsgEcDeviceDiagStatisticName { get { return nameof(MsgEcDeviceDiagStatisticName); } }
            public static string MsgEcDeviceDiagStatisticNo { get { return nameof(MsgEcDeviceDiagStatisticNo); } }
            public static string MsgEcDeviceDiagStatisticNotAvailable { get { return nameof(MsgEcDeviceDiagStatisticNotAvailable); } }
            public static string MsgEcDeviceDiagStatisticNotifications { get { return nameof(MsgEcDeviceDiagStatisticNotifications); } }
            public static string MsgEcDeviceDiagStatisticOp { get { return nameof(MsgEcDeviceDiagStatisticOp); } }
            public static string MsgEcDeviceDiagStatisticPdiErrorCounter { get { return nameof(MsgEcDeviceDiagStatisticPdiErrorCounter); } }
            public static string MsgEcDeviceDiagStatisticPerformance { get { return nameof(MsgEcDeviceDiagStatisticPerformance); } }
            public static string MsgEcDeviceDiagStatisticPort { get { return nameof(MsgEcDeviceDiagStatisticPort); } }
            public static string MsgEcDeviceDiagStatisticPreOp { get { return nameof(MsgEcDeviceDiagStatisticPreOp); } }
            public static string MsgEcDeviceDiagStatisticProcessingUnitErrorCounter { get { return nameof(MsgEcDeviceDiagStatisticProcessingUnitErrorCounter); } }
            public static string MsgEcDeviceDiagStatisticRax { get { return nameof(MsgEcDeviceDiagStatisticRax); } }
            public static string MsgEcDeviceDiagStatisticSafeOp { get { return nameof(MsgEcDeviceDiagStatisticSafeOp); } }
            public static string MsgEcDeviceDiagStatisticSent { get { return nameof(MsgEcDeviceDiagStatisticSent); } }
            public static string MsgEcDeviceDiagStatisticSeverity { get { return nameof(MsgEcDeviceDiagStatisticSeverity); } }
            public static string MsgEcDeviceDiagStatisticSlave { get { return nameof(MsgEcDeviceDiagStatisticSlave); } }
            public static string MsgEcDeviceDiagStatisticSlavesInMasterState { get { return nameof(MsgEcDeviceDiagStatisticSlavesInMasterState); } }
            public static string MsgEcDeviceDiagStatisticStart { get { return nameof(MsgEcDeviceDiagStatisticStart); } }
            public static string MsgEcDeviceDiagStatisticState { get { return nameof(MsgEcDeviceDiagStatisticState); } }
            public static string MsgEcDeviceDiagStatisticSynchronized { get { return nameof(MsgEcDeviceDiagStatisticSynchronized); } }
            public static string MsgEcDeviceDiagStatisticTime { get { return nameof(MsgEcDeviceDiagStatisticTime); } }
            public static string MsgEcDeviceDiagStatisticTopology { get { return nameof(MsgEcDeviceDiagStatisticTopology); } }
            public static string MsgEcDeviceDiagStatisticTrigger { get { return nameof(MsgEcDeviceDiagStatisticTrigger); } }
            public static string MsgEcDeviceDiagStatisticUnknown { get { return nameof(MsgEcDeviceDiagStatisticUnknown); } }
            public static string MsgEcDeviceDiagStatisticValue { get { return nameof(MsgEcDeviceDiagStatisticValue); } }
            public static string MsgEcDeviceDiagStatisticVersion { get { return nameof(MsgEcDeviceDiagStatisticVersion); } }
            public static string MsgEcDeviceDiagStatisticYes { get { return nameof(MsgEcDeviceDiagStatisticYes); } }
            public static string MsgLogLevelDebug { get { return nameof(MsgLogLevelDebug); } }
            public static string Mv() { return nameof(Mv); }
            public static string Mw() { return nameof(Mw); }
            public static string N() { return nameof(N); }
            public static string n() { return nameof(n); }
            public static string NameCounterFormat() { return nameof(NameCounterFormat); }
            public static string NameToDisplay() { return nameof(NameToDisplay); }
            public static string NameToDisplayForInvisibleSlave() { return nameof(NameToDisplayForInvisibleSlave); }
            public static string nc() { return nameof(nc); }
            public static string ND() { return nameof(ND); }
            public static string Nd() { return nameof(Nd); }
            public static string NE() { return nameof(NE); }
            public static string Ne() { return nameof(Ne); }
            public static string NetworkInterfaceAccessKey() { return nameof(NetworkInterfaceAccessKey); }
            public static string Newton { get { return nameof(Newton); } }
            public static string NoEsiEntryFoundInCache() { return nameof(NoEsiEntryFoundInCache); }
            public static string NoMailboxInSyncMgrConfigured() { return nameof(NoMailboxInSyncMgrConfigured); }
            public static string NoMailboxOutSyncMgrConfigured() { return nameof(NoMailboxOutSyncMgrConfigured); }
            public static string NoSlavesSelected() { return nameof(NoSlavesSelected); }
            public static string nQ() { return nameof(nQ); }
            public static string nq() { return nameof(nq); }
            public static string nR() { return nameof(nR); }
            public static string nr() { return nameof(nr); }
            public static string nS() { return nameof(nS); }
            public static string ns() { return nameof(ns); }
            public static string nT() { return nameof(nT); }
            public static string nt() { return nameof(nt); }
            public static string nU() { return nameof(nU); }
            public static string nu() { return nameof(nu); }
            /// <summary>
            /// NULL_READER and NULL_WRITER return their names as text, and the result is never
            /// null.
            /// </summary>
            public static string NULL_READER() { return nameof(NULL_READER); }
            public static string NULL_WRITER() { return nameof(NULL_WRITER); }
            public static string NumOfSlaveAddressesForLocalDevice() { return nameof(NumOfSlaveAddressesForLocalDevice); }
            public static string nV() { return nameof(nV); }
            public static string nv() { return nameof(nv); }
            public static string O() { return nameof(O); }
            public static string o() { return nameof(o); }
            public static string OA() { return nameof(OA); }
            /// <summary>
            /// The digits in Object2002Key and its neighbours are part of the identifier. They come
            /// back unchanged in the returned text and are not parsed.
            /// </summary>
            public static string Object2002Key() { return nameof(Object2002Key); }
            public static string Object2020Key() { return nameof(Object2020Key); }
            public static string Object2200Key() { return nameof(Object2200Key); }
            public static string ObjectF000Key() { return nameof(ObjectF000Key); }
            public static string ObjectKeyFormat() { return nameof(ObjectKeyFormat); }
            public static string OctetStringBaseType { get { return nameof(OctetStringBaseType); } }
            public static string Ohm { get { return nameof(Ohm); } }
            public static string om() { return nameof(om); }
            public static string OperatingModesCapabilityKey() { return nameof(OperatingModesCapabilityKey); }
            public static string OperationalResistance { get { return nameof(OperationalResistance); } }
            public static string Other_Dimensions { get { return nameof(Other_Dimensions); } }
            public static string OutSyncMgrNotDef() { return nameof(OutSyncMgrNotDef); }
            public static string OverlappingOffsets() { return nameof(OverlappingOffsets); }
            public static string P() { return nameof(P); }
            public static string pa() { return nameof(pa); }
            public static string ParameterDevicesKey() { return nameof(ParameterDevicesKey); }
            public static string ParentSlaveIsNull() { return nameof(ParentSlaveIsNull); }
            public static string ParsingEniFileFailed() { return nameof(ParsingEniFileFailed); }
            public static string ParsingEsiFileFailed() { return nameof(ParsingEsiFileFailed); }
            public static string ParsingExtModuleFailed() { return nameof(ParsingExtModuleFailed); }
            public static string Pascal { get { return nameof(Pascal); } }
            public static string pB() { return nameof(pB); }
            public static string pb() { return nameof(pb); }
            public static string PdiWatchdogName() { return nameof(PdiWatchdogName); }
            public static string PdoCompareIgnoredProperties() { return nameof(PdoCompareIgnoredProperties); }
            public static string PdoEntryFormatToListItem() { return nameof(PdoEntryFormatToListItem); }
            public static string PdoEntryFormatToString() { return nameof(PdoEntryFormatToString); }
            public static string PdoFormatToListItem() { return nameof(PdoFormatToListItem); }
            public static string PdoFormatToString() { return nameof(PdoFormatToString); }
            public static string PdoIndexListModuleNull() { return nameof(PdoIndexListModuleNull); }
            public static string PdoIndexListSlotNull() { return nameof(PdoIndexListSlotNull); }
            public static string PdoMappingRedActive() { return nameof(PdoMappingRedActive); }
            public static string PdoMappingRedGroupBaudrate() { return nameof(PdoMappingRedGroupBaudrate); }
            public static string PdoMappingRedGroupCycleTime() { return nameof(PdoMappingRedGroupCycleTime); }
            public static string PdoMappingRedGroupGUF() { return nameof(PdoMappingRedGroupGUF); }
            public static string PdoMappingRedGroupHSA() { return nameof(PdoMappingRedGroupHSA); }
            public static string PdoMappingRedGroupMaxRetryLimit() { return nameof(PdoMappingRedGroupMaxRetryLimit); }
            public static string PdoMappingRedGroupMaxTsdr() { return nameof(PdoMappingRedGroupMaxTsdr); }
            public static string PdoMappingRedGroupMinSlaveInterval() { return nameof(PdoMappingRedGroupMinSlaveInterval); }
            public static string PdoMappingRedGroupMinTsdr() { return nameof(PdoMappingRedGroupMinTsdr); }
            public static string PdoMappingRedGroupQuietTime() { return nameof(PdoMappingRedGroupQuietTime); }
            public static string PdoMappingRedGroupSetupTime() { return nameof(PdoMappingRedGroupSetupTime); }
            public static string PdoMappingRedGroupSlotTime() { return nameof(PdoMappingRedGroupSlotTime); }
            public static string PdoMappingRedGroupStationAddress() { return nameof(PdoMappingRedGroupStationAddress); }
            public static string PdoMappingRedGroupTTR() { return nameof(PdoMappingRedGroupTTR); }
            public static string PdoUploadSlavesIsNull() { return nameof(PdoUploadSlavesIsNull); }
            public static string PerfMeasCountKey() { return nameof(PerfMeasCountKey); }
            public static string PerfMeasHistogramKey() { return nameof(PerfMeasHistogramKey); }
            public static string PerfMeasInfoKey() { return nameof(PerfMeasInfoKey); }
            /// <summary>
            /// The MinVersion members return their names, and Version.Parse rejects such text by
            /// throwing, so none of them yields a comparable version.
            /// </summary>
            public static string PerfMeasMinVersion() { return nameof(PerfMeasMinVersion); }
            public static string PerfMeasRangeKey() { return nameof(PerfMeasRangeKey); }
            public static string PerfMeasRangeMinVersion() { return nameof(PerfMeasRangeMinVersion); }
            public static string PerfMeasValuesKey() { return nameof(PerfMeasValuesKey); }
            public static string pn() { return nameof(pn); }
            public static string PortPositionStringA() { return nameof(PortPositionStringA); }
            public static string PortPositionStringB() { return nameof(PortPositionStringB); }
            public static string PortPositionStringBackplane() { return nameof(PortPositionStringBackplane); }
            public static string PortPositionStringC() { return nameof(PortPositionStringC); }
            public static string PortPositionStringD() { return nameof(PortPositionStringD); }
            public static string PortPositionStringUndefined() { return nameof(PortPositionStringUndefined); }
            public static string PrimaryCyclicTaskComment() { return nameof(PrimaryCyclicTaskComment); }
            public static string PrimaryCyclicTaskId() { return nameof(PrimaryCyclicTaskId); }
            public static string ProcessDataKeyFormat() { return nameof(ProcessDataKeyFormat); }
            public static string ProcessingExtModuleFailed() { return nameof(ProcessingExtModuleFailed); }
            public static string ProcessingXMLSchemaFailed() { return nameof(ProcessingXMLSchemaFailed); }
            public static string ProcessVarInfoExKey() { return nameof(ProcessVarInfoExKey); }
            public static string ProcessVarInfoExMinVersion() { return nameof(ProcessVarInfoExMinVersion); }
            public static string ProcessVarInfoExSuffix() { return nameof(ProcessVarInfoExSuffix); }
            public static string ProcessVarInfoKey() { return nameof(ProcessVarInfoKey); }
            public static string ProcessVarInfoSuffix() { return nameof(ProcessVarInfoSuffix); }
            public static string ProjectTemplateLoadOption() { return nameof(ProjectTemplateLoadOption); }
            public static string PROPERTY() { return nameof(PROPERTY); }
            public static string ProtocolIsNotSupportedFromMaster() { return nameof(ProtocolIsNotSupportedFromMaster); }
            public static string pS() { return nameof(pS); }
            public static string ps() { return nameof(ps); }
            public static string pT() { return nameof(pT); }
            public static string pU() { return nameof(pU); }
            public static string pu() { return nameof(pu); }
            public static string PV() { return nameof(PV); }
            public static string pV() { return nameof(pV); }
            public static string pv() { return nameof(pv); }
            public static string pW() { return nameof(pW); }
            public static string pw() { return nameof(pw); }
            public static string pZ() { return nameof(pZ); }
            public static string pz() { return nameof(pz); }
            public static string Qa() { return nameof(Qa); }
            public static string Qi() { return nameof(Qi); }
            public static string Quantity { get { return nameof(Quantity); } }
            public static string ReadingEsiDirectoryFailed() { return nameof(ReadingEsiDirectoryFailed); }
            public static string ReadingEsiFileFailed() { return nameof(ReadingEsiFileFailed); }
            /// <summary>
            /// RecordTypeName1 to RecordTypeName5 differ only in their last digit and are listed in
            /// that order.
            /// </summary>
            public static string RecordTypeName1 { get { return nameof(RecordTypeName1); } }
            public static string RecordTypeName2 { get { return nameof(RecordTypeName2); } }
            public static string RecordTypeName3 { get { return nameof(RecordTypeName3); } }
            public static string RecordTypeName4 { get { return nameof(RecordTypeName4); } }
            public static string RecordTypeName5 { get { return nameof(RecordTypeName5); } }
            public static string RegisterResultsKey() { return nameof(RegisterResultsKey); }
            public static string relative { get { return nameof(relative); } }
            public static string RelocateInitCmdModuleNull() { return nameof(RelocateInitCmdModuleNull); }
            public static string RelocateInitCmdSlotNull() { return nameof(RelocateInitCmdSlotNull); }
            public static string RelocatePdoEntryModuleNull() { return nameof(RelocatePdoEntryModuleNull); }
            public static string RelocatePdoEntrySlotNull() { return nameof(RelocatePdoEntrySlotNull); }
            public static string RelocatePdoModuleNull() { return nameof(RelocatePdoModuleNull); }
            public static string RelocatePdoSlotNull() { return nameof(RelocatePdoSlotNull); }
            public static string RestrictedVersionWithoutEniExport() { return nameof(RestrictedVersionWithoutEniExport); }
            public static string RestString() { return nameof(RestString); }
            public static string rH() { return nameof(rH); }
            public static string RootSlaveName() { return nameof(RootSlaveName); }
            public static string Rotation { get { return nameof(Rotation); } }
            public static string rpm { get { return nameof(rpm); } }
            public static string RR() { return nameof(RR); }
            public static string S() { return nameof(S); }
            public static string SbExpectedMismatchCountKey() { return nameof(SbExpectedMismatchCountKey); }
            public static string SbMismatchCountKey() { return nameof(SbMismatchCountKey); }
            public static string SbMismatchCountSuffix() { return nameof(SbMismatchCountSuffix); }
            public static string SbMismatchPrefix() { return nameof(SbMismatchPrefix); }
            public static string SbStatusKey() { return nameof(SbStatusKey); }
            public static string ScanBusName() { return nameof(ScanBusName); }
            public static string SD() { return nameof(SD); }
            public static string Second { get { return nameof(Second); } }
            public static string SettingsArgMsg() { return nameof(SettingsArgMsg); }
            public static string SettingsNullMessage() { return nameof(SettingsNullMessage); }
            public static string SIntArrayBaseType { get { return nameof(SIntArrayBaseType); } }
            public static string SlaveAddressesKey() { return nameof(SlaveAddressesKey); }
            public static string SlaveArgumentNull() { return nameof(SlaveArgumentNull); }
            public static string SlaveCfgData() { return nameof(SlaveCfgData); }
            public static string SlaveCfgSoe_Create_NullArgument() { return nameof(SlaveCfgSoe_Create_NullArgument); }
            public static string SlaveCfgSoe_FindMatchingInitCmd_EniSlave() { return nameof(SlaveCfgSoe_FindMatchingInitCmd_EniSlave); }
            public static string SlaveCfgSoe_FindMatchingInitCmd_InitCmd() { return nameof(SlaveCfgSoe_FindMatchingInitCmd_InitCmd); }
            public static string SlaveCfgSoe_InitCmd_GenerateName() { return nameof(SlaveCfgSoe_InitCmd_GenerateName); }
            public static string SlaveCfgSoe_InitCmd_HashPrefix() { return nameof(SlaveCfgSoe_InitCmd_HashPrefix); }
            public static string SlaveCfgSoe_InitCmd_ToListItem() { return nameof(SlaveCfgSoe_InitCmd_ToListItem); }
            public static string SlaveCfgSoe_ItemList_InitCmds() { return nameof(SlaveCfgSoe_ItemList_InitCmds); }
            public static string SlaveCfgSoe_ItemList_InitCmdsParam() { return nameof(SlaveCfgSoe_ItemList_InitCmdsParam); }
            public static string SlaveCfgSoe_ItemListModifier_EniSlave() { return nameof(SlaveCfgSoe_ItemListModifier_EniSlave); }
            public static string SlaveCfgSoe_ItemListModifier_EniSlaveParam() { return nameof(SlaveCfgSoe_ItemListModifier_EniSlaveParam); }
            public static string SlaveCfgSoe_ItemListModifier_PropertiesToSkip() { return nameof(SlaveCfgSoe_ItemListModifier_PropertiesToSkip); }
            public static string SlaveCfgSoe_ItemListModifier_Slave() { return nameof(SlaveCfgSoe_ItemListModifier_Slave); }
            public static string SlaveCfgSoe_ItemListModifier_SlaveParam() { return nameof(SlaveCfgSoe_ItemListModifier_SlaveParam); }
            public static string SlaveCfgSoe_MoveInitCmd2_MoveFailed() { return nameof(SlaveCfgSoe_MoveInitCmd2_MoveFailed); }
            public static string SlaveCfgSoe_MoveInitCmd_InitCmd() { return nameof(SlaveCfgSoe_MoveInitCmd_InitCmd); }
            public static string SlaveCfgSoe_ToEniInitCmd_InitCmd() { return nameof(SlaveCfgSoe_ToEniInitCmd_InitCmd); }
            public static string SlaveDeviceIsNull() { return nameof(SlaveDeviceIsNull); }
            public static string SlaveEntryFormat() { return nameof(SlaveEntryFormat); }
            public static string SlaveErrorStatusInfoName() { return nameof(SlaveErrorStatusInfoName); }
            public static string SlaveFunctionKeyFormat() { return nameof(SlaveFunctionKeyFormat); }
            public static string SlaveInfoKey() { return nameof(SlaveInfoKey); }
            public static string SlaveIsNull() { return nameof(SlaveIsNull); }
            public static string SlaveMismatchMessage() { return nameof(SlaveMismatchMessage); }
            public static string SlavePresenceName() { return nameof(SlavePresenceName); }
            public static string SlaveReplacedFormat() { return nameof(SlaveReplacedFormat); }
            public static string SlavesNullMessage() { return nameof(SlavesNullMessage); }
            public static string SlaveStateChangedName() { return nameof(SlaveStateChangedName); }
            public static string SlaveStatisticsKey() { return nameof(SlaveStatisticsKey); }
            public static string SlaveStatisticsMinVersion() { return nameof(SlaveStatisticsMinVersion); }
            public static string SlavesText() { return nameof(SlavesText); }
            public static string SlavesWithSameNameFound() { return nameof(SlavesWithSameNameFound); }
            public static string SlavesWithSamePhyAddressFound() { return nameof(SlavesWithSamePhyAddressFound); }
            public static string SlavesWithSameStationAliasAddressFound() { return nameof(SlavesWithSameStationAliasAddressFound); }
            public static string SlaveText() { return nameof(SlaveText); }
            public static string SlaveValueKey() { return nameof(SlaveValueKey); }
            public static string SlotModuleListInvalid() { return nameof(SlotModuleListInvalid); }
            public static string SlotModuleListParameter() { return nameof(SlotModuleListParameter); }
            public static string SlotNrTerminalMaskD() { return nameof(SlotNrTerminalMaskD); }
            public static string SoeSupportKey() { return nameof(SoeSupportKey); }
            public static string SoeUploadKeyFormat() { return nameof(SoeUploadKeyFormat); }
            public static string SourceDeviceIsNull() { return nameof(SourceDeviceIsNull); }
            public static string SourceEcatSlaveIsNull() { return nameof(SourceEcatSlaveIsNull); }
            public static string SpecialPrefix() { return nameof(SpecialPrefix); }
            public static string StateChangedName() { return nameof(StateChangedName); }
            public static string StationAddressCountKey() { return nameof(StationAddressCountKey); }
            public static string StationAddressKey() { return nameof(StationAddressKey); }
            public static string StationAddressKeyFormat() { return nameof(StationAddressKeyFormat); }
            public static string StatusSlaveErrorName() { return nameof(StatusSlaveErrorName); }
            public static string Steps { get { return nameof(Steps); } }
            public static string StreamNullMessage() { return nameof(StreamNullMessage); }
            public static string STRING() { return nameof(STRING); }
            public static string SubDeviceFeature() { return nameof(SubDeviceFeature); }
            public static string SyncMgrIdxOfFmmuIsOutOfBounds() { return nameof(SyncMgrIdxOfFmmuIsOutOfBounds); }
            public static string SyncUnitFormatToListItem() { return nameof(SyncUnitFormatToListItem); }
            /// <summary>
            /// T is a method here, not a type parameter. ResourceStrings is not generic, so T()
            /// always returns the text T.
            /// </summary>
            public static string T() { return nameof(T); }
            public static string Tab() { return nameof(Tab); }
            public static string TargetSlaveIsNull() { return nameof(TargetSlaveIsNull); }
            public static string Temperature { get { return nameof(Temperature); } }
            public static string Tesla { get { return nameof(Tesla); } }
            public static string Time { get { return nameof(Time); } }
            public static string TimeFormat() { return nameof(TimeFormat); }
            public static string ToStringAt() { return nameof(ToStringAt); }
            public static string ToStringEnd() { return nameof(ToStringEnd); }
            public static string TreeNameRedundancy() { return nameof(TreeNameRedundancy); }
            public static string TreeNameRedUnknownModule() { return nameof(TreeNameRedUnknownModule); }
            /// <summary>
            /// bool.Parse ignores case and reads this text as true. YES below is rejected by
            /// bool.Parse with FormatException.
            /// </summary>
            public static string TRUE() { return nameof(TRUE); }
            public static string ts() { return nameof(ts); }
            public static string TYPE() { return nameof(TYPE); }
            public static string Uc() { return nameof(Uc); }
            public static string UD() { return nameof(UD); }
            public static string Ud() { return nameof(Ud); }
            public static string UDIntArrayBaseType { get { return nameof(UDIntArrayBaseType); } }
            public static string UE() { return nameof(UE); }
            public static string Ue() { return nameof(Ue); }
            public static string UF() { return nameof(UF); }
            public static string Uf() { return nameof(Uf); }
            public static string UG() { return nameof(UG); }
            public static string Ug() { return nameof(Ug); }
            public static string UH() { return nameof(UH); }
            public static string UINT32() { return nameof(UINT32); }
            public static string UIntArrayTypeName() { return nameof(UIntArrayTypeName); }
            public static string UnableToHandleCoeOdObject() { return nameof(UnableToHandleCoeOdObject); }
            public static string UnalignedTypeName { get { return nameof(UnalignedTypeName); } }
            public static string UnexpectedStateName() { return nameof(UnexpectedStateName); }
            public static string UnicodeStringBaseType { get { return nameof(UnicodeStringBaseType); } }
            public static string UniqueNameFormat() { return nameof(UniqueNameFormat); }
            /// <summary>
            /// The UnitName members are ordered by comparing their suffix characters left to right.
            /// UnitName2F precedes UnitName30 because '2' is below '3'.
            /// </summary>
            public static string UnitName07 { get { return nameof(UnitName07); } }
            public static string UnitName2C { get { return nameof(UnitName2C); } }
            public static string UnitName2D { get { return nameof(UnitName2D); } }
            public static string UnitName2E { get { return nameof(UnitName2E); } }
            public static string UnitName2F { get { return nameof(UnitName2F); } }
            public static string UnitName30 { get { return nameof(UnitName30); } }
            public static string UnitName31 { get { return nameof(UnitName31); } }
            public static string UnitName32 { get { return nameof(UnitName32); } }
            public static string UnitName33 { get { return nameof(UnitName33); } }
            public static string UnitName4C { get { return nameof(UnitName4C); } }
            public static string UnitName4E { get { return nameof(UnitName4E); } }
            public static string UnitName56 { get { return nameof(UnitName56); } }
            public static string UnitName57 { get { return nameof(UnitName57); } }
            public static string UnitName58 { get { return nameof(UnitName58); } }
            public static string UnitName59 { get { return nameof(UnitName59); } }
            public static string UnitName5A { get { return nameof(UnitName5A); } }
            public static string UnitName5B { get { return nameof(UnitName5B); } }
            public static string UnitName5C { get { return nameof(UnitName5C); } }
            public static string UnitName5D { get { return nameof(UnitName5D); } }
            public static string UnitName5E { get { return nameof(UnitName5E); } }
            public static string UnitName5F { get { return nameof(UnitName5F); } }
            /// <summary>
            /// Unknown is a method while Unspecified just below is a property, despite their
            /// similar names.
            /// </summary>
            public static string Unknown() { return nameof(Unknown); }
            public static string Unspecified { get { return nameof(Unspecified); } }
            public static string UpdateDependenciesStarted() { return nameof(UpdateDependenciesStarted); }
            public static string UpdateDependenciesStopped() { return nameof(UpdateDependenciesStopped); }
            public static string UserDefinedNameKey() { return nameof(UserDefinedNameKey); }
            public static string UShortArrayTypeName() { return nameof(UShortArrayTypeName); }
            public static string uU() { return nameof(uU); }
            public static string Ux() { return nameof(Ux); }
            public static string V() { return nameof(V); }
            public static string VALUE() { return nameof(VALUE); }
            public static string ValueSeparator() { return nameof(ValueSeparator); }
            public static string VariableWithSameNameFound() { return nameof(VariableWithSameNameFound); }
            public static string VC() { return nameof(VC); }
            public static string Vc() { return nameof(Vc); }
            public static string VD() { return nameof(VD); }
            public static string Velocity { get { return nameof(Velocity); } }
            public static string Vf() { return nameof(Vf); }
            public static string vF() { return nameof(vF); }
            public static string VG() { return nameof(VG); }
            public static string VH() { return nameof(VH); }
            public static string Vi() { return nameof(Vi); }
            public static string VISIBLE() { return nameof(VISIBLE); }
            public static string VJ() { return nameof(VJ); }
            public static string Vj() { return nameof(Vj); }
            public static string vj() { return nameof(vj); }
            public static string VK() { return nameof(VK); }
            public static string vK() { return nameof(vK); }
            public static string vk() { return nameof(vk); }
            public static string vL() { return nameof(vL); }
            public static string vl() { return nameof(vl); }
            public static string vo() { return nameof(vo); }
            public static string Volt { get { return nameof(Volt); } }
            public static string Volume { get { return nameof(Volume); } }
            public static string vP() { return nameof(vP); }
            public static string vp() { return nameof(vp); }
            public static string vS() { return nameof(vS); }
            public static string vs() { return nameof(vs); }
            public static string WarningDisturbedConnection() { return nameof(WarningDisturbedConnection); }
            public static string WarningLineBreak() { return nameof(WarningLineBreak); }
            public static string WarningLinkMissing() { return nameof(WarningLinkMissing); }
            public static string WarningMultiple() { return nameof(WarningMultiple); }
            public static string Watt { get { return nameof(Watt); } }
            public static string Weber { get { return nameof(Weber); } }
            public static string Wg() { return nameof(Wg); }
            public static string WH() { return nameof(WH); }
            public static string WritingEniFileFailed() { return nameof(WritingEniFileFailed); }
            public static string YES() { return nameof(YES); }
            public static string yJ() { return nameof(yJ); }
            public static string yj() { return nameof(yj); }
            public static string yK() { return nameof(yK); }
            public static string yk() { return nameof(yk); }
            public static string yN() { return nameof(yN); }
            public static string yS() { return nameof(yS); }
            public static string Yx() { return nameof(Yx); }
            public static string YY() { return nameof(YY); }
            public static string zA() { return nameof(zA); }
            public static string za() { return nameof(za); }
            public static string zB() { return nameof(zB); }
            public static string zb() { return nameof(zb); }
            /// <summary>
            /// ZZ and Zz close the list, and under the upper-case-first rule 'Z' (90) precedes 'z'
            /// (122).
            /// </summary>
            public static string ZZ() { return nameof(ZZ); }
            public static string Zz() { return nameof(Zz); }
        }
    }
}
