/*
 * Gathers the configuration variables of all slaves on a device into one read-only list. Slaves
 * are taken in the order the device's ENI manager returns them, and each slave's variables are
 * appended in turn. CreateVariables builds an instance, reads at once and returns only the list.
 * Create returns an instance whose Variables stays empty until Read is called; Read can be called
 * again to rebuild the list.
 */
using System.Collections.ObjectModel;
using EcEniEngine;
using EcResources;
using Logger = EcResources.Logger;

namespace SeldaLor.UpgradeV30.SeldaLor {
    public class EcDeviceCfgVariables {
        private readonly EcDevice ownerDevice;

        public ReadOnlyCollection<EcSlaveCfgVariables.Variable> Variables { get; set; }

        private EcDeviceCfgVariables(EcDevice device) {
            ownerDevice = device;
            Variables = new System.Collections.Generic.List<EcSlaveCfgVariables.Variable>().AsReadOnly();
        }

        public static ReadOnlyCollection<EcSlaveCfgVariables.Variable> CreateVariables(EcDevice device) {
            // A null device yields null instead of a list.
            if (Logger.InternalError.AssertArgument(device != null, "Device can not be null")) {
                return null;
            }

            var vcfg = new EcDeviceCfgVariables(device);
            vcfg.Read();

            return vcfg.Variables;
        }

        public static EcDeviceCfgVariables Create(EcDevice device) {
            if (Logger.InternalError.AssertArgument(device != null, "Device can not be null")) {
                return null;
            }

            return new EcDeviceCfgVariables(device);
        }

        public bool Read() {
            var tempVariables = new System.Collections.Generic.List<EcSlaveCfgVariables.Variable>();

            foreach (var slave in ownerDevice.GetEniManager().GetSlavesInEniOrder()) {
                tempVariables.AddRange(slave.VariablesData.Variables);
            }

            // The whole list is replaced in one assignment after every slave has been gathered.
            // Read has no failure path, so it always returns true.
            Variables = tempVariables.AsReadOnly();
            return true;
        }
    }
}
