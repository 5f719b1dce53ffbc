/*
 * Exposes the hot-connect and pinned process-image settings of the group headed by one slave, for
 * binding in a dialog. Update looks the group record up in the device's groups data. It runs on
 * first activation, on refresh, and on tree or hot-connect-tab notifications while the view is
 * active; otherwise a pending flag defers it to the next activation. Each setter writes straight
 * into that record and then calls MarkProcessImageAsModified to hand it back to the groups data,
 * and most setters also raise change notifications. Until Update has found a group, GroupSettings
 * is null, getters that read the group return defaults, and setters do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using EcDevice = SeldaLor.EcDevice;
using EcDeviceCfgGroups = SeldaLor.EcDeviceCfgGroups;
using EcDeviceCfgSettings = SeldaLor.EcDeviceCfgSettings;
using EcEmiProperty = SeldaLor.EcEmiProperty;
using EcEniDevice = EcEniEngine.EcEniDevice;
using EcSlave = SeldaLor.EcSlave;
using EcSlaveCfgVariables = SeldaLor.EcSlaveCfgVariables;
using EcTreeDevice = SeldaLor.EcTreeDevice;

namespace EcViewModel.ItemVM
{
    /// <summary>
    /// Implements IDataErrorInfo so that bindings with data-error validation can show the text
    /// returned by the indexer; only IdentificationValue is ever reported as invalid.
    /// </summary>
    public class CfgHcViewModel: ViewModelBase, IDataErrorInfo
    {
        private readonly TreeVM.DeviceViewModel _deviceVm;
        /// <summary>
        /// True when a refresh was requested while the view was not active; it starts as true so
        /// that the first OnActivation loads the group.
        /// </summary>
        private bool _isRefreshPending;

        /// <summary>
        /// If AssertArgument returns true for any check, the constructor returns before assigning
        /// anything, so _deviceVm and Slave stay null; mainDialogVm is only checked, never stored.
        /// </summary>
        public CfgHcViewModel(MainDialogViewModel mainDialogVm, TreeVM.DeviceViewModel deviceVm, EcSlave slave)
        {
            // check args
            if (EcResources.Logger.InternalError.AssertArgument(mainDialogVm != null, "CfgHcViewModel: mainDialogVm is null"))
            {
                return;
            }
            
            if (EcResources.Logger.InternalError.AssertArgument(deviceVm != null, "CfgHcViewModel: deviceVm is null"))
            {
                return;
            }

            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "CfgHcViewModel: slave is null"))
            {
                return;
            }

            _deviceVm = deviceVm;
            Slave = slave;
            _isRefreshPending = true;
        }

        /// <summary>
        /// Clears the group and slave references after base disposal; the getters then fall back to
        /// defaults through their IsDisposing and null-group guards.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            GroupSettings = null;
            Slave = null;
        }

        #region IDataErrorInfo

        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Returns LangMan text 2314 only when IdentificationValue is queried while the group is
        /// hot-connect and its value is 0; any other property, or a nonzero value, yields null,
        /// which counts as valid.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                if (propertyName.Equals("IdentificationValue") && (HotConnectGroup && (IdentificationValue == 0)))
                {
                    return LangMan[2314].Text;
                }

                return null;
            }
        }

        #endregion IDataErrorInfo

        #region ViewModelStuff

        private EcSlave Slave { get; set; }

        private EcDeviceCfgGroups.Group GroupSettings { get; set; }

        #endregion ViewModelStuff

        #region Bindings

        public bool PinnedGroup
        {
            get
            {
                // The conditional operator binds more loosely than ||, so either guard being true
                // selects false.
                return IsDisposing || GroupSettings == null ? false : GroupSettings.PinGroup;
            }

            set
            {
                if (IsDisposing || GroupSettings == null)
                {
                    return;
                }

                if (value == GroupSettings.PinGroup)
                {
                    return;
                }

                GroupSettings.PinGroup = value;
                MarkProcessImageAsModified();

                // update whole dialog incl. offset fields
                OnPropertyChanged(string.Empty);
            }
        }

        public bool IsPinnedGroupEnabled
        {
            get
            {
                // Pinning is offered only when the device's layout does not ignore user offsets
                // and the group has at least one variable in either direction.
                return (!Slave.Device.IsProcessImageLayoutFeatureSet(EcEniDevice.SettingsProcessImageLayout.IgnoreUserPdiOffsetSettings)
                    && (IsPinnedInputOffsetEnabled || IsPinnedOutputOffsetEnabled));
            }
        }

        public bool IsPinnedInputOffsetEnabled
        {
            get
            {
                return IsPinnedOffsetEnabled(true);
            }
        }

        public uint PinnedInputOffset
        {
            get
            {
                if (IsDisposing || GroupSettings == null)
                {
                    return 0;
                }

                return GroupSettings.PdiInOffset;
            }

            set
            {
                if (IsDisposing || GroupSettings == null)
                {
                    return;
                }

                if (value == GroupSettings.PdiInOffset)
                {
                    return;
                }

                // The offset is stored without a range check, and unlike most setters no
                // property-change notification follows.
                GroupSettings.PdiInOffset = value;
                MarkProcessImageAsModified();
            }
        }

        public bool IsPinnedOutputOffsetEnabled
        {
            get 
            {
                return IsPinnedOffsetEnabled(false);
            }
        } 

        public uint PinnedOutputOffset
        {
            get
            {
                if (IsDisposing || GroupSettings == null)
                {
                    return 0;
                }

                return GroupSettings.PdiOutOffset;
            }

            set
            {
                if (IsDisposing || GroupSettings == null)
                {
                    return;
                }

                if (value == GroupSettings.PdiOutOffset)
                {
                    return;
                }

                GroupSettings.PdiOutOffset = value;
                MarkProcessImageAsModified();
            }
        }

        public bool HotConnectGroup
        {
            get
            {
                return IsDisposing || GroupSettings == null ? false : GroupSettings.HcIdentificationValue != null;
            }

            set
            {
                if (IsDisposing || GroupSettings == null)
                {
                    return;
                }

                // Does nothing when the requested state already matches whether an identification
                // value is present.
                if (value == (GroupSettings.HcIdentificationValue != null))
                {
                    return;
                }

                // When the slave carries its own identification value, enabling copies it into the
                // group as a 16-bit value and disabling clears it.
                if (Slave.SettingsData.Settings.IdentificationValue != null)
                {
                    if (value)
                    {
                        GroupSettings.HcIdentificationValue = Convert.ToUInt16(Slave.SettingsData.Settings.IdentificationValue);
                    }
                    else
                    {
                        GroupSettings.HcIdentificationValue = null;
                    }
                }
                else
                {
                    // Here the group value is still null, so IdentificationValue reads 0; enabling
                    // therefore stores 0, and the indexer then reports error 2314 until a nonzero
                    // value is entered.
                    GroupSettings.HcIdentificationValue = value ?  (ushort?)IdentificationValue :  null;
                }

                MarkProcessImageAsModified();
                // Refreshes everything, because IdentificationValue, its validation and the enable
                // states all depend on this flag.
                OnPropertyChanged(string.Empty);
            }
        }

        public bool IsHotConnectGroupEnabled
        {
            get
            {
                // Hot connect cannot be toggled for a slave whose input port type is EBus, or for
                // a group that the groups data classes as a floating hot-connect group.
                if (IsDisposing || Slave == null || GroupSettings == null)
                {
                    return false;
                }

                if (Slave.IsInputPortTypeEbus())
                {
                    return false;
                }

                if (Slave.Device.GroupsData.IsFloatingHcGroup(GroupSettings))
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsHotConnectSupported
        {
            get
            {
                // Reads the HotConnect entry of the device's feature group as a boolean value.
                return Slave.Device.Emi.FeaturesGrp["HotConnect"].GetAsBoolean(EcEmiProperty.EObject.EValue);
            }
        }

        public string IdentificationOffset
        {
            get
            {
                // Formats the identification address as four uppercase hex digits, for example 300
                // gives "0x012C".
                return string.Format("0x{0:X4}", Slave.SettingsData.Settings.IdentificationAdo);
            }
        }

        public uint IdentificationValue
        {
            get
            {
                return IsDisposing || GroupSettings == null ||  GroupSettings.HcIdentificationValue == null ? 0u : GroupSettings.HcIdentificationValue.Value;
            }

            set
            {
                // Edits are ignored while hot connect is off (the value is null); the value only
                // appears through the HotConnectGroup setter.
                if (IsDisposing || GroupSettings == null || GroupSettings.HcIdentificationValue == null)
                {
                    return;
                }

                if (value == GroupSettings.HcIdentificationValue.Value)
                {
                    return;
                }

                GroupSettings.HcIdentificationValue = (ushort)value;
                MarkProcessImageAsModified();
                // Raising a change for IdentificationValue makes validating bindings query the
                // indexer again, so the zero-value error appears or clears.
                OnPropertyChanged("IdentificationValue");
            }
        }

        public string GroupName
         {
            get
            {
                return IsDisposing || GroupSettings == null ? string.Empty : GroupSettings.Name;
            }

            set
            {
                if (IsDisposing || GroupSettings == null)
                {
                    return;
                }

                if (value == GroupSettings.Name)
                {
                    return;
                }

                GroupSettings.Name = value;
                MarkProcessImageAsModified();
                OnPropertyChanged("GroupName");
            }
        }

        public ushort MsuId
        {
            get
            {
                return IsDisposing || GroupSettings == null ? (ushort)0 : GroupSettings.MsuId;
            }

            set
            {
                if (IsDisposing || GroupSettings == null)
                {
                    return;
                }

                if (value == GroupSettings.MsuId)
                {
                    return;
                }

                GroupSettings.MsuId = value;
                MarkProcessImageAsModified();
                OnPropertyChanged("MsuId");
            }
        }

        public string TopologyPosition
        {
            get
            {
                // Checked in order: the head of a detached hot-connect group gets text 2340, a
                // slave with nothing on port A gets 2342, and otherwise text 2315 is formatted
                // with the parent's name.
                if (Slave.Device.GroupsData.IsHeadOfDetachedHcGroup(Slave))
                {
                    return LangMan[2340].Text;
                }

                EcSlave parentSlave = Slave.GetConnectedSlave(EcSlave.SlavePort.PortName.EPortA);
                if (parentSlave == null)
                {
                    return LangMan[2342].Text;
                }

                // A parent that is the root slave is shown by the device's name, for example
                // "Device 1", instead of the root slave's own display name.
                return parentSlave.IsRootSlave ? string.Format(LangMan[2315].Text, _deviceVm.Device.Name) : string.Format(LangMan[2315].Text, parentSlave.DisplayName);
            }
        }

        #endregion Bindings

        #region Overrides

        public override void OnActivation()
        {
            base.OnActivation();

            // The flag is cleared before Update so that a notification raised during the update
            // can set it again.
            if (_isRefreshPending)
            {
                _isRefreshPending = false;
                Update();
            }
        }

        public override void OnRefresh()
        {
            Update();
        }

        public override void OnGenericDeviceNotification(SeldaLor.NotificationCode code, object data, string msg)
        {
            if (code == SeldaLor.NotificationCode.EOnUpdateTree ||
                code == SeldaLor.NotificationCode.EOnHcTabChanged)
            {
                // Updates at once only when the main dialog shows this view; otherwise the work is
                // deferred to the next OnActivation.
                if ((_deviceVm.MainDialogVm != null) && _deviceVm.MainDialogVm.IsActiveView(this))
                {
                    Update();
                }
                else
                {
                    _isRefreshPending = true;
                }
            }
        }
        #endregion Overrides

        #region OwnMethods

        public void Update()
        {
            // Re-reads the group whose head is this slave; a null result leaves every group-bound
            // property at its default.
            GroupSettings = Slave.Device.GroupsData.GetGroupByHeadSlave(Slave);
            
            // An empty property name signals that all properties have changed, so every binding
            // reads its value again.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Called after each group edit; every call here passes the current record with true as the
        /// second argument.
        /// </summary>
        private void MarkProcessImageAsModified()
        {
            // indicate, that the settings have been changed
            Slave.Device.GroupsData.Update(GroupSettings, true);
        }

        private bool IsPinnedOffsetEnabled(bool forInput)
        {
            if (IsDisposing || GroupSettings == null)
            {
                return false;
            }

            // get all slaves in the current group
            List<EcSlave> groupSlaves = new List<EcSlave>();
            // Member ids that match no slave's UniqueId are skipped.
            foreach (uint member in GroupSettings.Members)
            {
                EcSlave groupSlave = Slave.Device.Slaves.FirstOrDefault(s => s.UniqueId == member);
                if (groupSlave != null)
                {
                    groupSlaves.Add(groupSlave);
                }
            }

            // check whether the group contains at least one variable of the requested direction
            foreach (EcSlave slave in groupSlaves)
            {
                foreach (EcSlaveCfgVariables.Variable variable in slave.VariablesData.Variables)
                {
                    // Stops at the first variable of the requested direction; for example, a group
                    // whose slaves have only output variables gives false for input and true for
                    // output.
                    if (variable.IsInput != forInput)
                    {
                        continue;
                    }

                    return true;
                }
            }

            return false;
        }

        #endregion OwnMethods
    }
}
