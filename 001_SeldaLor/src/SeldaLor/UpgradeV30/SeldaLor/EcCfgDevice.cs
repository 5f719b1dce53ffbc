using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaLor.UpgradeV30.SeldaLor
{
    /// <summary>
    /// Handling of device settings.
    /// </summary>
    public class EcDeviceCfgSettings
    {
        #region Devices settings

        #region Members

        readonly EcDevice m_Device;

        #endregion

        #region Properties

        /// <summary>
        /// Current settings of the device.
        /// </summary>
        public DeviceSettings Settings { get; set; }

        /// <summary>
        /// Cycle time (us) calculated from cycle time and cycle frequency of the settings.
        /// </summary>
        public uint CycleTimeUs
        {
            // A new calculator is built on every read from the current Settings, so the result
            // follows any later change to CycleTimeUs or CycleFrequency. Settings must not be null
            // here.
            get
            {
                App.Outline.ConfigHandle.CycleTimeCalculator calculator = new App.Outline.ConfigHandle.CycleTimeCalculator(Settings.CycleTimeUs, Settings.CycleFrequency);
                return calculator.GetCycleTimeUs();
            }
        }

        #endregion

        #region Enums
        /// <summary>
        /// The numeric values are cast straight to and from the native DC mode enum in
        /// WriteToNative and ReadFromNative, so members must keep their order and values.
        /// </summary>
        public enum SettingsDcMode
        {
            EDcModeMasterShift = 0,
            EDcModeBusShift,
            EDcModeExternalSync
        }

        /// <summary>
        /// This keeps the value layout of MasterMode without ECaptureFile. Both enums share 0, 1
        /// and 2, so a stored value keeps its meaning in either one.
        /// </summary>
        public enum MasterModeUntilV28
        {
            EOffline = 0x00,
            ERemote,
            ELocal
        }

        public enum MasterMode
        {
            EOffline = 0x00,
            ERemote,
            ELocal,
            ECaptureFile
        }

        #endregion

        #region Types
        public class MasterProperty
        {
            public string Name;

            public string Value;
        }

        public class CyclicTask
        {
            #region Members

            string m_Comment;
            uint? m_CycleTime;
            uint? m_CycleFrequency;
            string m_TaskId;

            #endregion

            #region Properties

            public string Comment
            {
                get
                {
                    return m_Comment;
                }

                set
                {
                    m_Comment = value;
                }
            }

            public uint? CycleTime
            {
                get
                {
                    return m_CycleTime;
                }

                set
                {
                    m_CycleTime = value;
                }
            }

            public uint? CycleFrequency
            {
                get
                {
                    return m_CycleFrequency;
                }

                set
                {
                    m_CycleFrequency = value;
                }
            }

            public string TaskId
            {
                get
                {
                    return m_TaskId;
                }

                set
                {
                    m_TaskId = value;
                }
            }

            #endregion
        }

        public class DeviceSettings
        {
            #region Properties

            public int SelectedNetworkAdapter { get; set; }

            public bool EoeUseEndPointDriver { get; set; }

            public string EoeConnectionName { get; set; }

            public uint CycleTimeUs { get; set; }

            public uint? CycleFrequency { get; set; }

            /// <summary>
            /// This is serialized under the element name "Mode". It is kept beside Mode, which uses
            /// "Mode2", so both element names map to a property.
            /// </summary>
            [System.Xml.Serialization.XmlElement("Mode")]
            public MasterModeUntilV28 ModeUntilV28 { get; set; }

            /// <summary>
            /// This is stored as "Mode2", so the wider enum with ECaptureFile does not reuse the
            /// "Mode" element of MasterModeUntilV28.
            /// </summary>
            [System.Xml.Serialization.XmlElement("Mode2")]
            public MasterMode Mode { get; set; }

            public uint InitCmdsRetries { get; set; }

            public string LocalEniFile { get; set; }

            public System.Collections.Generic.List<CyclicTask> CyclicTasks { get; set; }

            public SettingsDcMode DcMode { get; set; }

            public bool ContinuousRunTimeMeasuring { get; set; }

            public bool SyncWindowMonitoring { get; set; }

            public bool SystemTime64Bit { get; set; }

            public uint ExternalSyncSlaveAddress { get; set; }

            public byte[] SourceMacAddress { get; set; }

            public System.Collections.Generic.List<MasterProperty> MasterProperties { get; set; }

            public string CaptureFile { get; set; }

            public uint CaptureFileIdx { get; set; }

            #endregion

            #region Constructors

            /// <summary>
            /// The lists are created here so the readers and writers below can call Clear and Add
            /// without null checks. This holds only while no caller sets them to null.
            /// </summary>
            public DeviceSettings()
            {
                MasterProperties = new System.Collections.Generic.List<MasterProperty>();
                CyclicTasks = new System.Collections.Generic.List<CyclicTask>();

                // EtherCAT default
                DcMode = SettingsDcMode.EDcModeBusShift;
            }

            #endregion
        }
        #endregion

        #region Ctor/Dtor

        /// <summary>
        /// This is private, so instances only come from Create, which checks device first.
        /// </summary>
        EcDeviceCfgSettings(EcDevice device)
        {
            m_Device = device;
            Settings = new DeviceSettings();
        }
        #endregion

        #region Factory methods

        /// <summary>
        /// Create an EcDeviceCfgSettings object.
        /// </summary>
        /// <param name="device">The device which will be configured.</param>
        /// <returns>EcDeviceCfgSettings object if successful.</returns>
        public static EcDeviceCfgSettings Create(EcDevice device)
        {
            // When AssertArgument reports a failed check the factory returns null, so callers must
            // handle a null result.
            if (EcResources.Logger.InternalError.AssertArgument(device != null, "device"))
            {
                return null;
            }

            EcDeviceCfgSettings converter = new EcDeviceCfgSettings(device);

            // EMI: Bus Master 'CycleTime'
            if (!string.IsNullOrEmpty(device.Emi.MasterGrp["CycleTime"].Value))
            {
                converter.Settings.CycleTimeUs = device.Emi.MasterGrp["CycleTime"].GetAsUint32(EcEmiProperty.EObject.EValue);
            }

            // EMI: CycleFrequency
            if (!string.IsNullOrEmpty(device.Emi.MasterGrp["Frequency"].Value))
            {
                // The user frequency counts only when the Frequency selection is 1 and
                // CycleFrequency is not empty. Any other selection, for example 0, leaves
                // CycleFrequency null.
                if (device.Emi.MasterGrp["Frequency"].GetAsUint32(EcEmiProperty.EObject.EValue) == 1 && // selection: "User defined frequency"
                    !string.IsNullOrEmpty(device.Emi.MasterGrp["CycleFrequency"].Value))
                {
                    converter.Settings.CycleFrequency = device.Emi.MasterGrp["CycleFrequency"].GetAsUint32(EcEmiProperty.EObject.EValue);
                }
            }

            // EMI: Bus Master 'SpecialInitCmdRetries'
            if (!string.IsNullOrEmpty(device.Emi.MasterGrp["SpecialInitCmdRetries"].Value))
            {
                converter.Settings.InitCmdsRetries = device.Emi.MasterGrp["SpecialInitCmdRetries"].GetAsUint32(EcEmiProperty.EObject.EValue);
            }

            // *PARAMETER
            if (device.Emi.ParamsGrp != null && device.Emi.ParamsGrp.Properties.Count > 0)
            {
                // The defaults are replaced only when the EMI group has at least one parameter. An
                // empty or null group keeps the existing list.
                converter.Settings.MasterProperties.Clear();

                // Parameters are copied in the dictionary's enumeration order, and the name comes
                // from the property, not from the key.
                foreach (System.Collections.Generic.KeyValuePair<string, EcEmiProperty> param in device.Emi.ParamsGrp.Properties)
                {
                    EcEmiProperty property = param.Value;
                    converter.Settings.MasterProperties.Add(new MasterProperty { Name = property.Name, Value = property.Value });
                }
            }

            // EMI: Distributed Clocks 'DcMode'
            if (device.Emi.DcGrp["DcMode"].GetAsUint32(EcEmiProperty.EObject.EValue) != 0)
            {
                if (device.Emi.DcGrp["DcMode"].GetAsUint32(EcEmiProperty.EObject.EValue) == 1)
                {
                    converter.Settings.DcMode = SettingsDcMode.EDcModeMasterShift;
                }
                if (device.Emi.DcGrp["DcMode"].GetAsUint32(EcEmiProperty.EObject.EValue) == 2)
                {
                    converter.Settings.DcMode = SettingsDcMode.EDcModeBusShift;
                }
            }

            //	EMI: Distributed Clocks 'ContinuousRuntimeMeasuring'
            if (device.Emi.DcGrp["ContinuousRuntimeMeasuring"].GetAsBoolean(EcEmiProperty.EObject.EValue))
            {
                converter.Settings.ContinuousRunTimeMeasuring = device.Emi.DcGrp["ContinuousRuntimeMeasuring"].GetAsBoolean(EcEmiProperty.EObject.EValue);
            }

            // EMI: Distributed Clocks 'SyncWindowMonitorEnabled'
            if (device.Emi.DcGrp["SyncWindowMonitorEnabled"].GetAsBoolean(EcEmiProperty.EObject.EValue))
            {
                converter.Settings.SyncWindowMonitoring = device.Emi.DcGrp["SyncWindowMonitorEnabled"].GetAsBoolean(EcEmiProperty.EObject.EValue);
            }

            // EMI: Local system settings (EoE)
            if (!string.IsNullOrEmpty(device.Emi.LocalSystemGrp["SelectedNetworkAdapter"].Value))
            {
                // int.Parse throws a FormatException or OverflowException for non-numeric or too
                // large text. Only an empty value is skipped above.
                converter.Settings.SelectedNetworkAdapter = int.Parse(device.Emi.LocalSystemGrp["SelectedNetworkAdapter"].Value);
            }
            return converter;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Get data from converter into 'EDeviceSettings' structure of the device.
        /// </summary>
        public void Read()
        {
            // With no topology the current Settings stay unchanged.
            if (m_Device.GetSlaveTopology() == null)
            {
                return;
            }

            ReadFromNative(m_Device.GetSlaveTopology().GetMasterSettings(), Settings);
        }

        /// <summary>
        /// Set data of 'EDeviceSettings' structureEDcMode device converter.
        /// </summary>
        /// <param name="settings">Settings to applied on device.</param>
        /// <param name="skipUpdateDependencies"> Is only used for internal ui setting changes of the tip wizard. /></param>
        /// <returns>True in case of success. False in case of error.</returns>
        public bool Write(DeviceSettings settings, bool skipUpdateDependencies = false)
        {
            // The caller's object is stored by reference, so later edits to it also show in
            // Settings.
            Settings = settings;

            App.Outline.ConfigHandle master = m_Device.GetSlaveTopology();
            if (master == null)
            {
                return false;
            }

            // The native settings are fetched, filled, then passed back to the master. Filling
            // happens first so the master gets a complete set.
            App.Outline.ConfigHandle.MasterSettings tmpSettings = master.GetMasterSettings();

            WriteToNative(settings, tmpSettings);

            master.SetMasterSettings(tmpSettings, false);

            // The notifications go out only after the native settings are pushed, so listeners
            // read the new state. Both tabs are notified because DC fields are written together
            // with cycle fields.
            m_Device.GetEventNotifier().Notify(NotificationCode.EOnSettingsTabChanged, null);
            m_Device.GetEventNotifier().Notify(NotificationCode.EOnDcTabChanged, null);

            m_Device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// This copies scalar fields and replaces both native lists. Afterwards the native side
        /// mirrors the converter's lists, including their order and any duplicates.
        /// </summary>
        internal static void WriteToNative(DeviceSettings converterSettings, App.Outline.ConfigHandle.MasterSettings masterSettings)
        {
            if (EcResources.Logger.InternalError.AssertArgument(converterSettings != null, "converterSettings"))
            {
                return;
            }

            if (EcResources.Logger.InternalError.AssertArgument(masterSettings != null, "masterSettings"))
            {
                return;
            }

            masterSettings.SetCycleTime(converterSettings.CycleTimeUs);
            masterSettings.SetCycleFrequency(converterSettings.CycleFrequency);

            masterSettings.SetInitCmdRetries(converterSettings.InitCmdsRetries);

            masterSettings.SetLocalEniFile(converterSettings.LocalEniFile);

            // This cast depends on SettingsDcMode and the native enum sharing numeric values.
            masterSettings.SetDcMode((App.Outline.ConfigHandle.MasterDcMode)converterSettings.DcMode);
            masterSettings.SetContinuousRunTimeMeasuring(converterSettings.ContinuousRunTimeMeasuring);
            masterSettings.SetSyncWindowMonitoring(converterSettings.SyncWindowMonitoring);

            masterSettings.SetSystemTime64Bit(converterSettings.SystemTime64Bit);
            masterSettings.SetExternalSyncSlaveAddress(converterSettings.ExternalSyncSlaveAddress);
            masterSettings.SetSourceMacAddress(converterSettings.SourceMacAddress);

            // *PARAMETER
            masterSettings.GetParameters().Clear();
            foreach (MasterProperty param in converterSettings.MasterProperties)
            {
                masterSettings.GetParameters().Add(new App.Outline.ConfigHandle.MasterSettings.MasterParameter
                {
                    Name = param.Name,
                    Value = param.Value
                });
            }

            masterSettings.GetTasks().Clear();
            foreach (CyclicTask job in converterSettings.CyclicTasks)
            {
                masterSettings.GetTasks().Add(ToNativeCyclicTask(job));
            }
        }

        /// <summary>
        /// This is the reverse of WriteToNative. Converter lists are cleared and rebuilt, so
        /// entries that exist only on the converter side are dropped.
        /// </summary>
        internal static void ReadFromNative(App.Outline.ConfigHandle.MasterSettings masterSettings, DeviceSettings converterSettings)
        {
            if (EcResources.Logger.InternalError.AssertArgument(masterSettings != null, "masterSettings"))
            {
                return;
            }

            if (EcResources.Logger.InternalError.AssertArgument(converterSettings != null, "converterSettings"))
            {
                return;
            }

            converterSettings.CycleTimeUs = masterSettings.GetCycleTimeUs();
            converterSettings.CycleFrequency = masterSettings.GetCycleFrequency();

            converterSettings.InitCmdsRetries = masterSettings.GetInitCmdRetries();

            converterSettings.LocalEniFile = masterSettings.GetLocalEniFile();

            // A native value outside 0 to 2 still casts without error and yields an unnamed
            // SettingsDcMode value.
            converterSettings.DcMode = (SettingsDcMode)masterSettings.GetDcMode();
            converterSettings.ContinuousRunTimeMeasuring = masterSettings.GetContinuousRunTimeMeasuring();
            converterSettings.SyncWindowMonitoring = masterSettings.GetSyncWindowMonitoring();

            converterSettings.SystemTime64Bit = masterSettings.GetSystemTime64Bit();
            converterSettings.ExternalSyncSlaveAddress = masterSettings.GetExternalSyncSlaveAddress();
            converterSettings.SourceMacAddress = masterSettings.GetSourceMacAddress();

            // *PARAMETER
            converterSettings.MasterProperties.Clear();
            foreach (App.Outline.ConfigHandle.MasterSettings.MasterParameter param in masterSettings.GetParameters())
            {
                converterSettings.MasterProperties.Add(new MasterProperty
                {
                    Name = param.Name,
                    Value = param.Value
                });
            }

            converterSettings.CyclicTasks.Clear();
            foreach (App.Outline.ConfigHandle.MasterSettings.MasterCyclicTask job in masterSettings.GetTasks())
            {
                converterSettings.CyclicTasks.Add(ToCyclicTask(job));
            }
        }

        /// <summary>
        /// Returns null when masterSetting is null, and that null is added to CyclicTasks as is.
        /// </summary>
        internal static CyclicTask ToCyclicTask(App.Outline.ConfigHandle.MasterSettings.MasterCyclicTask masterSetting)
        {
            if (EcResources.Logger.InternalError.AssertArgument(masterSetting != null, "masterSetting"))
            {
                return null;
            }

            return new CyclicTask
            {
                Comment = masterSetting.GetComment(),
                CycleTime = masterSetting.GetCycleTime(),
                CycleFrequency = masterSetting.GetCycleFrequency(),
                TaskId = masterSetting.GetTaskId()
            };
        }

        /// <summary>
        /// Nullable CycleTime and CycleFrequency pass through unchanged, so null stays null on the
        /// native side.
        /// </summary>
        internal static App.Outline.ConfigHandle.MasterSettings.MasterCyclicTask ToNativeCyclicTask(CyclicTask cfg)
        {
            if (EcResources.Logger.InternalError.AssertArgument(cfg != null, "cfg"))
            {
                return null;
            }

            App.Outline.ConfigHandle.MasterSettings.MasterCyclicTask masterSettings = new App.Outline.ConfigHandle.MasterSettings.MasterCyclicTask();

            masterSettings.SetComment(cfg.Comment);
            masterSettings.SetCycleTime(cfg.CycleTime);
            masterSettings.SetCycleFrequency(cfg.CycleFrequency);
            masterSettings.SetTaskId(cfg.TaskId);

            return masterSettings;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Handles slave-to-slave configuration settings.
    /// </summary>
    public class EcDeviceCfgSlaveToSlave
    {
        #region Members
        readonly EcDevice m_Device;
        #endregion

        #region Types
        /// <summary>
        /// Copy-link one slave to another slave.
        /// </summary>
        public class CopyLinkEntry
        {
            /// <summary>
            /// Unique ID.
            /// </summary>
            public uint UniqueId { get; set; }
            /// <summary>
            /// Bit offset.
            /// </summary>
            public uint BitOffset { get; set; }
            /// <summary>
            /// PDO index.
            /// </summary>
            public uint? PdoIndex { get; set; }
        }

        /// <summary>
        /// Copy-link with destination and size.
        /// </summary>
        public class CopyLink
        {
            #region Properties
            /// <summary>
            /// Source.
            /// </summary>
            public EcDeviceCfgSlaveToSlave.CopyLinkEntry Src { get; set; }

            /// <summary>
            /// Destination.
            /// </summary>
            public EcDeviceCfgSlaveToSlave.CopyLinkEntry Dst { get; set; }

            /// <summary>
            /// Size (Bit).
            /// </summary>
            public uint BitSize { get; set; }

            /// <summary>
            /// Read-only.
            /// </summary>
            public Boolean IsReadOnly { get; set; }
            #endregion

            /// <summary>
            /// Convert object to string.
            /// </summary>
            /// <returns>Formatted string which represents this object.</returns>
            public override string ToString()
            {
                // The first two fields are decimal id and hex offset for the source, then hex id
                // and decimal offset for the destination, then size. Example: ids 5 and 7, offsets
                // 16 and 32, size 8 give "5,0x10,0x7,32,8".
                return string.Format("{0},0x{1:x},0x{2:x},{3},{4}", Src.UniqueId, Src.BitOffset, Dst.UniqueId, Dst.BitOffset, BitSize);
            }
        }
        #endregion

        /// <summary>
        /// Copy-Links between slave OD.
        /// </summary>
        public List<CopyLink> CopyLinks { get; set; }

        /// <summary>
        /// Constructor/Destructor
        /// </summary>
        EcDeviceCfgSlaveToSlave(EcDevice device)
        {
            m_Device = device;
            CopyLinks = new List<CopyLink>();
        }

        /// <summary>
        /// Create an EcDeviceCfgSlaveToSlave object.
        /// </summary>
        /// <param name="device">The device which will be configured.</param>
        /// <returns>EcDeviceCfgSlaveToSlave object if successful.</returns>
        public static EcDeviceCfgSlaveToSlave Create(EcDevice device)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, "device"))
            {
                return null;
            }
            return new EcDeviceCfgSlaveToSlave(device);
        }

        /// <summary>
        /// Applies a specific link.
        /// </summary>
        /// <param name="srcSlave">The source slave.</param>
        /// <param name="dstSlave">The destination slave.</param>
        /// <param name="srcBitOffs">The source slave bit offset.</param>
        /// <param name="dstBitOffs">The destination slave bit offset.</param>
        /// <param name="srcPdoIndex">The source slave pdo index.</param>
        /// <param name="dstPdoIndex">The destination slave pdo index.</param>
        /// <param name="bitSize">The size (bit) of the link.</param>
        /// <param name="readOnly">The read-only flag.</param>
        /// <param name="skipUpdateDependencies"> Is only used for internal ui setting changes of the tip wizard. /></param>
        public void ApplyLink(EcSlave srcSlave, EcSlave dstSlave, uint srcBitOffs, uint dstBitOffs, uint? srcPdoIndex, uint? dstPdoIndex, uint bitSize, bool readOnly, bool skipUpdateDependencies = false)
        {
            // The slaves supply only their UniqueId, and offsets and PDO indexes are stored as
            // given. Null slaves throw NullReferenceException here.
            CopyLink copyLink = new CopyLink
            {
                Src = new CopyLinkEntry { UniqueId = srcSlave.UniqueId, BitOffset = srcBitOffs, PdoIndex = srcPdoIndex },
                Dst = new CopyLinkEntry { UniqueId = dstSlave.UniqueId, BitOffset = dstBitOffs, PdoIndex = dstPdoIndex },
                BitSize = bitSize,
                IsReadOnly = readOnly
            };

            // No duplicate check is made, so the same link applied twice is stored twice.
            CopyLinks.Add(copyLink);
            // The notification goes out before dependencies update, and only the update is skipped
            // by skipUpdateDependencies.
            m_Device.GetEventNotifier().Notify(NotificationCode.EOnApplySlaveLink, copyLink);

            if (!skipUpdateDependencies)
            {
                m_Device.UpdateDependencies(false);
            }
        }

        /// <summary>
        /// Clears a specific link.
        /// </summary>
        /// <param name="copyLink">The link to be cleared.</param>
        public void ClearLink(CopyLink copyLink)
        {
            if (EcResources.Logger.InternalError.AssertArgument(copyLink != null, "copyLink"))
            {
                return;
            }
            // CopyLink does not override Equals, so only the same instance is removed. The
            // notification and update still happen when nothing was removed.
            CopyLinks.Remove(copyLink);
            m_Device.GetEventNotifier().Notify(NotificationCode.EOnClearSlaveLink, copyLink);
            m_Device.UpdateDependencies(false);
        }

        /// <summary>
        /// Clears all existings links.
        /// </summary>
        public void ClearLinks()
        {
            // The loop runs over a snapshot because removing from the list while enumerating it
            // would throw InvalidOperationException. Dependencies are updated once after all
            // removals.
            foreach (CopyLink link in CopyLinks.ToArray())
            {
                CopyLinks.Remove(link);
                m_Device.GetEventNotifier().Notify(NotificationCode.EOnClearSlaveLink, link);
            }
            m_Device.UpdateDependencies(false);
        }

        /// <summary>
        /// Calculated the absolute bit offset within the device image.
        /// </summary>
        /// <param name="copyLinkEntry">A CopyLinkEntry.</param>
        /// <param name="isInput">If the image is input or output data.</param>
        /// <returns>The absolute bit offset within the device image. 0 if the bit offset can't be calculated.</returns>
        public uint CalcAbsoluteBitOffset(CopyLinkEntry copyLinkEntry, Boolean isInput)
        {
            // The result 0 means both "not found" and a real offset of 0, so callers cannot tell
            // them apart.
            EcSlave slave = m_Device.Slaves.FirstOrDefault(x => x.UniqueId == copyLinkEntry.UniqueId);
            if (slave == null)
            {
                return 0x0;
            }

            // The variable is matched by its Offset equal to the entry's BitOffset, and the first
            // match wins. isInput is not used in the lookup.
            EcSlaveCfgVariables.Variable slaveVariable = slave.VariablesData.Variables.FirstOrDefault(x => x.Offset == copyLinkEntry.BitOffset);
            if (slaveVariable == null)
            {
                return 0x0;
            }

            EcSlaveCfgVariables.OffsetCalculator offsetCalculator = new EcSlaveCfgVariables.OffsetCalculator();
            return offsetCalculator.CalcAbsoluteBitOffset(slaveVariable);
        }
    }

    /// <summary>
    /// Handling of trace data settings.
    /// </summary>
    public class EcDeviceCfgTraceData
    {
        #region Members
        readonly EcDevice m_Device;
        #endregion

        #region Types
        /// <summary>
        /// Trace variable, essentially just a name and reference to the variable.
        /// </summary>
        [System.Xml.Serialization.XmlType("TraceVariable")]
        public class Variable
        {
            /// <summary>
            /// Variable name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Variable bit offset.
            /// </summary>
            public uint BitOffset { get; set; }

            /// <summary>
            /// Variable bit size.
            /// </summary>
            public uint BitSize { get; set; }

            /// <summary>
            /// Variable data type.
            /// </summary>
            public string DataType { get; set; }

            /// <summary>
            /// Whether the variable is an input.
            /// </summary>
            public bool IsInput { get; set; }
        }
        #endregion

        #region Ctor/Dtor

        EcDeviceCfgTraceData(EcDevice device)
        {
            // If device is null, Variables stays null. Create checks device first, so this only
            // matters for direct construction.
            if (EcResources.Logger.InternalError.AssertArgument(device != null, "device"))
            {
                return;
            }
            m_Device = device;
            Variables = new System.Collections.Generic.List<Variable>();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Device to which the traces belongs to.
        /// </summary>
        public EcDevice Device
        {
            get
            {
                return m_Device;
            }
        }

        /// <summary>
        /// Variables to be used in 'TRACE' command.
        /// </summary>
        public System.Collections.Generic.List<Variable> Variables { get; set; }
        #endregion

        #region Factory methods
        /// <summary>
        /// Create an EcDeviceCfgTraceData object.
        /// </summary>
        /// <param name="device">The device which will be configured.</param>
        /// <returns>EcDeviceCfgTraceData object if successful.</returns>
        public static EcDeviceCfgTraceData Create(EcDevice device)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, "device"))
            {
                return null;
            }
            return new EcDeviceCfgTraceData(device);
        }
        #endregion

        #region Private methods
        internal static App.Engine.Tracing.VariableRecord FindNativeArg(App.Outline.ConfigHandle masterTarget, Variable toInternal)
        {
            if (EcResources.Logger.InternalError.AssertArgument(masterTarget != null, "masterTarget"))
            {
                return null;
            }
            if (EcResources.Logger.InternalError.AssertArgument(toInternal != null, "toInternal"))
            {
                return null;
            }
            // The condition fails for every input variable, so an input variable always yields
            // null. Otherwise the first native record with the same offset is returned.
            return masterTarget.GetTrace().GetMonitorSubscriptions().FirstOrDefault(x => x.BitOffset == toInternal.BitOffset && !toInternal.IsInput);
        }

        internal static App.Engine.Tracing.VariableRecord ToNativeArg(Variable cfgVariable)
        {
            if (EcResources.Logger.InternalError.AssertArgument(cfgVariable != null, "cfgVariable"))
            {
                return null;
            }

            App.Engine.Tracing.VariableRecord arg = new App.Engine.Tracing.VariableRecord();
            arg.Name = cfgVariable.Name;
            arg.BitOffset = cfgVariable.BitOffset;
            arg.BitSize = cfgVariable.BitSize;
            arg.DataType = cfgVariable.DataType;
            return arg;
        }
        #endregion

        #region Operations
        /// <summary>
        /// Add a variable to the trace variables.
        /// </summary>
        /// <param name="variable">Variable to be added.</param>
        /// <returns>True on success. False in case of error.</returns>
        public bool AddVariable(Variable variable)
        {
            // No check for null or duplicates is made, and the method always reports true.
            Variables.Add(variable);
            m_Device.GetEventNotifier().Notify(NotificationCode.EOnTraceDataTabChanged, null);
            m_Device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Edit an existing variable.
        /// </summary>
        /// <param name="variable">Variable to be modified.</param>
        /// <returns>True on success. False in case of error.</returns>
        public bool EditVariable(Variable variable)
        {
            // The variable is edited in place through its reference, so only notification and
            // dependency update remain to do.
            m_Device.GetEventNotifier().Notify(NotificationCode.EOnTraceDataTabChanged, null);
            m_Device.UpdateDependencies(false);
            return true;
        }

        /// <summary>
        /// Check if a variable can be moved.
        /// </summary>
        /// <param name="variable">Variable in question.</param>
        /// <param name="step">Step count to be moved (forward: +1; backward: -1)</param>
        /// <returns>True if the variable can be moved. False otherwise.</returns>
        public bool CanMoveVariable(Variable variable, int step)
        {
            // Example: with 3 variables, index 2 and step +1 give 3, which is not below Count, so
            // the result is false.
            return TryMoveVariable(variable, step, true);
        }

        /// <summary>
        /// Moves a variable.
        /// </summary>
        /// <param name="variable">Variable to be moved.</param>
        /// <param name="step">Step count to be moved (forward: +1; backward: -1)</param>
        public void MoveVariable2(Variable variable, int step)
        {
            // This asserts on any false result. The message says "not found", but only the non-try
            // path is used, which is false only when the variable is missing.
            EcResources.Logger.InternalError.Assert(TryMoveVariable(variable, step, false), "Can't move variable, variable not found: '" + variable.Name + "'");
        }

        /// <summary>
        /// Moves a variable.
        /// </summary>
        /// <param name="variable">Variable to be moved.</param>
        /// <param name="step">Step count to be moved (forward: +1; backward: -1)</param>
        /// <param name="tryOnly">If true will only return the validity.
        ///                      If false it will move the variable.</param>
        /// <returns>True if the variable can be moved. False otherwise.</returns>
        [Obsolete("MoveVariable is deprecated, please use MoveVariable2 instead.")]
        public bool MoveVariable(Variable variable, int step, bool tryOnly = false)
        {
            return TryMoveVariable(variable, step, tryOnly);
        }

        /// <summary>
        /// Moves a variable.
        /// </summary>
        /// <param name="variable">Variable to be moved.</param>
        /// <param name="step">Step count to be moved (forward: +1; backward: -1)</param>
        /// <param name="tryOnly">If true will only return the validity.
        ///                      If false it will move the variable.</param>
        /// <returns>True if the variable can be moved. False otherwise.</returns>
        bool TryMoveVariable(Variable variable, int step, bool tryOnly = false)
        {
            // IndexOf uses reference equality because Variable does not override Equals.
            int index = Variables.IndexOf(variable);
            if (index == -1)
            {
                return false;
            }
            return MoveVariable(index, step, tryOnly);
        }

        /// <summary>
        /// Moves a variable.
        /// </summary>
        /// <param name="index">Index of the element to be moved.</param>
        /// <param name="step">Step count to be moved (forward: +1; backward: -1)</param>
        /// <param name="tryOnly">If true will only return the validity.
        ///                      If false it will move the variable.</param>
        /// <returns>True if the variable can be moved. False otherwise.</returns>
        bool MoveVariable(int index, int step, bool tryOnly = false)
        {
            if (tryOnly)
            {
                // Only the target index is checked. Any step size is allowed as long as index +
                // step stays within the list.
                if (index + step >= 0 && index + step < Variables.Count)
                {
                    return true;
                }
                return false;
            }

            // In the non-try path the range is not checked. An out-of-range target throws
            // ArgumentOutOfRangeException from the list indexer.
            Variable temp = Variables[index];
            Variables[index] = Variables[index + step];
            Variables[index + step] = temp;

            // This is a swap of two entries. It matters because CalcAbsoluteBitOffsetOfVariable
            // uses the list position.
            m_Device.GetEventNotifier().Notify(NotificationCode.EOnTraceDataTabChanged, null);

            m_Device.UpdateDependencies(false);

            return true;
        }

        /// <summary>
        /// Remove a variable from trace variables.
        /// </summary>
        /// <param name="variable">Variable to be removed.</param>
        /// <returns>True on success. False in case of error.</returns>
        public bool RemoveVariable(Variable variable)
        {
            // The notification and update happen whether or not the variable was in the list, and
            // the result is always true.
            Variables.Remove(variable);
            m_Device.GetEventNotifier().Notify(NotificationCode.EOnTraceDataTabChanged, null);

            m_Device.UpdateDependencies(false);

            return true;
        }

        /// <summary>
        /// Removes all variables.
        /// </summary>
        /// <returns>True on success. False in case of error.</returns>
        public bool ClearVariables()
        {
            Variables.Clear();
            m_Device.GetEventNotifier().Notify(NotificationCode.EOnTraceDataTabChanged, null);

            m_Device.UpdateDependencies(false);

            return true;
        }

        /// <summary>
        /// Calculated the absolute bit offset within the master image for a trace variable.
        /// </summary>
        /// <param name="device">The device in question.</param>
        /// <param name="variable">A trace variable.</param>
        /// <returns>The absolute bit offset within the master image for a trace variable. 0 if the bit offset can't be calculated.</returns>
        public static uint CalcAbsoluteBitOffsetOfVariable(EcDevice device, Variable variable)
        {
            if (EcResources.Logger.InternalError.AssertArgument(variable != null, "variable"))
            {
                return 0;
            }
            if (EcResources.Logger.InternalError.AssertArgument(device != null, "device"))
            {
                return 0;
            }
            App.Outline.ConfigHandle masterTarget = device.GetEniManager().GetConfigSynced();
            if (masterTarget == null)
            {
                return 0;
            }
            // The position in TraceData.Variables is used as an index into the native list, so
            // both lists must keep the same order and length. The offset is not looked up by name
            // or offset.
            int index = device.TraceData.Variables.IndexOf(variable);
            if (index == -1)
            {
                return 0;
            }
            return masterTarget.GetTrace().GetMonitorSubscriptions()[index].BitOffset;
        }
        #endregion
    }
}
