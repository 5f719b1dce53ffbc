using System;
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;
using EcEniEngine.Xml;
using EcResources;
using EcWrapperDotNet;

namespace SeldaLor
{
    /// <summary>Base device for all gateway objects.</summary>
    public class EcGatewayDevice : EcTreeDevice
    {
        /// <summary>Create an instance of class EcGatewayDevice.</summary>
        public EcGatewayDevice() { }

        #region --- ToString methods ---

        /// <summary> ToString  </summary>
        public override string ToString()
        {
            return LocaleKeys.ec_device_name_gateway_device_desc.AsLocalized() + UniqueId + LocaleKeys.ccBracketClose.AsLocalized();
        }

        /// <summary>  ToTreeName  </summary>
        public override string ToTreeName()
        {
            return LocaleKeys.ec_device_name_gateway_device.AsTreeName() + UniqueId;
        }
        #endregion

        #region --- GatewayIsSupported methods ---

        /// <summary> GatewayIsSupported with paramter 'Filter' </summary>
        public virtual bool GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature feature)
        {
            return false;
        }

        #endregion

        #region --- GetProcessImageDevice method ---

        /// <summary>Get the ENI Process Image device of the parent</summary>
        public virtual EcEniGatewayDevice GetProcessImageDevice(EcGatewayDevice gatewayDevice)
        {
            // The default has no process-image device. EcGateway.IsCatalogDeviceAllowed then
            // refuses catalog devices under this parent.
            return null;
        }

        #endregion

        #region -- ReadOdEntries method --

        /// <summary>Get OdEntries</summary>
        public virtual List<EcEniGatewayDevice.OdEntry> ReadOdEntries()
        {
            // Returns null rather than an empty list when the OD is not supported.
            return null;
        }
        #endregion

        #region --- WriteOdEntry method ---

        /// <summary>Commit the edited subentry</summary>
        public virtual bool WriteOdSubEntry(List<EcEniGatewayDevice.OdEntry> entries, EcEniGatewayDevice.OdSubEntry subEntry, string value)
        {
            // The sub-entry may come from a different copy of the entry list. When its parent is
            // not in entries, the entry with the same Index is looked up there and the value is
            // written to the sub-entry at the same position. If either lookup fails, nothing is
            // written and false is returned.
            if (subEntry.Parent != null && !entries.Contains(subEntry.Parent))
            {
                var entry = entries.FirstOrDefault(o => o.Index == subEntry.Parent.Index);
                if (entry == null)
                {
                    return false;
                }
                // Relies on both copies listing their sub-entries in the same order. Only the
                // position is matched, not the sub-entry's identity.
                var index = subEntry.Parent.SubEntries.IndexOf(subEntry);
                if (index == -1)
                {
                    return false;
                }
                subEntry = entry.SubEntries[index];
            }
            // Only the in-memory value is set here. WriteOdEntries has to commit it to the device.
            subEntry.Value = value;
            return true;
        }

        /// <summary>Commit the edited entries</summary>
        public virtual bool WriteOdEntries(List<EcEniGatewayDevice.OdEntry> entries, bool skipUpdateDependencies = false)
        {
            return false;
        }

        /// <summary>Run an OD action</summary>
        public virtual bool RunOdAction(EcEniGatewayDevice.OdAction action, string[] args = null, bool skipUpdateDependencies = false)
        {
            return false;
        }
        #endregion

        #region --- ReadSlotModuleData, ApplySlot, ClearSlot methods ---

        /// <summary>returns the slots the gateway slave owns and their possible modules and configurations.</summary>
        public virtual EcEniGatewayDevice.GatewaySlotModuleData ReadSlotModuleData()
        {
            return null;
        }

        /// <summary>Applies a module entry to a slot of the gateway slave.</summary>
        public virtual bool ApplySlot(EcEniGatewayDevice.GatewaySlot slot, EcEniGatewayDevice.GatewayModuleEntry moduleEntry, bool skipUpdateDependencies = false)
        {
            return false;
        }

        /// <summary>Clears an added slot.</summary>
        public virtual bool ClearSlot(EcEniGatewayDevice.GatewaySlot slot, bool skipUpdateDependencies = false)
        {
            return false;
        }

        #endregion

        #region --- ReadFilterData, WriteFilterData methods ---

        /// <summary> Read filter data from the gateway slave </summary>
        public virtual EcEniGatewayDevice.GatewayFilterData ReadFilterData()
        {
            return null;
        }

        /// <summary>Commit an edited filter data entry</summary>
        public virtual bool WriteFilterData(EcEniGatewayDevice.GatewayFilterData filterData,
            EcEniGatewayDevice.OdSubEntry subEntry, string value)
        {
            // The default only stores the value on the sub-entry. filterData is not used until the
            // bulk WriteFilterData commits it.
            subEntry.Value = value;
            return true;
        }

        /// <summary>Commit all edited filter data entry</summary>
        public virtual bool WriteFilterData(EcEniGatewayDevice.GatewayFilterData filterData,
            bool skipUpdateDependencies = false)
        {
            return false;
        }

        /// <summary> Gets all actions for the gateway device </summary>
        public virtual EcEniGatewayDevice.OdAction[] GetOdActions()
        {
            return null;
        }

        #endregion
    }
}
