/*
 * Gathers the process variables of every slave of a device into one read-only list, in the order
 * the device's process image returns its slaves in bus order. Read rebuilds the list on each call.
 * CreateVariables is a one-shot helper that creates an instance, reads, and returns only the list.
 */
namespace SeldaLor
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class EcDeviceCfgVariables
    {
        private readonly EcDevice dev;

        /// <summary>
        /// Empty until Read runs; the constructor sets an empty list so the property is not null
        /// after construction.
        /// </summary>
        private ReadOnlyCollection<EcSlaveCfgVariables.Variable> variables;

        public ReadOnlyCollection<EcSlaveCfgVariables.Variable> Variables
        {
            get { return this.variables; }
            set { this.variables = value; }
        }
        
        private EcDeviceCfgVariables(EcDevice device)
        {
            this.dev = device;
            this.Variables = new List<EcSlaveCfgVariables.Variable>().AsReadOnly();
        }

        /// <summary>
        /// Returns null when the helper flags a null device; otherwise the list returned reflects
        /// the variables present at this call.
        /// </summary>
        public static ReadOnlyCollection<EcSlaveCfgVariables.Variable> CreateVariables(EcDevice device)
        {
            if (EcResources.Logger.InternalError.AssertArgument(
                device != null,
                "Device is 'null'"))
            {
                return null;
            }

            var thiz = new EcDeviceCfgVariables(device);
            thiz.Read();
            return thiz.Variables;
        }

        public static EcDeviceCfgVariables Create(EcDevice device)
        {
            if (EcResources.Logger.InternalError.AssertArgument(
                device != null,
                "Device is 'null'"))
            {
                return null;
            }
            return new EcDeviceCfgVariables(device);
        }

        /// <summary>
        /// Copies the slaves' variable references at call time, so later changes to a slave's
        /// variables show only after the next Read. Always returns true.
        /// </summary>
        public bool Read()
        {
            var list = new List<EcSlaveCfgVariables.Variable>();

            foreach (var slave in this.dev.ProcessImage.GetSlavesInBusOrder())
            {
                list.AddRange(slave.VariablesData.Variables);
            }

            this.Variables = list.AsReadOnly();
            return true;
        }
    }
}
