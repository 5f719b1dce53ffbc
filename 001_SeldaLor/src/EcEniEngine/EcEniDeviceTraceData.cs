/*
 * Mirrors a device's trace variables, which live in the device mapping's trace data. Read copies
 * each mapped variable into the Variables snapshot. The operations change the mapping, not the
 * snapshot, and then call the device's UpdateDependencies, so Read must run again to see their
 * effect. Create returns null when the argument check on the device answers true.
 */
using System.Collections.Generic;

namespace EcEniEngine
{
    public class EcEniDeviceTraceData
    {
        #region Properties
        #region Device
        private EcEniDevice _Device;

        public EcEniDevice Device
        {
            get { return this._Device; }
            protected set { this._Device = value; }
        }

        #endregion // Device
        #region Variables
        private List<Variable> _Variables;

        public List<Variable> Variables
        {
            get { return this._Variables; }
            protected set { this._Variables = value; }
        }
        #endregion // Variables
        #endregion // Properties


        #region Initialization
        private EcEniDeviceTraceData(EcEniDevice d)
        {
            this.Device = d;
            this.Variables = new List<Variable>();
        }

        public static EcEniDeviceTraceData Create(EcEniDevice device)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null, EcResources.StringTable.ENG_EEEDTDCE_01))
            {
                return null;
            }

            var iiidtd = new EcEniDeviceTraceData(device);

            return iiidtd;
        }

        /// <summary>
        /// Builds new Variable objects, so editing the snapshot leaves the mapping unchanged. It
        /// always returns true.
        /// </summary>
        public bool Read()
        {
            this.Variables.Clear();
            foreach (var i in this.Device.Mapping.TraceData.Variables)
            {
                this.Variables.Add(new Variable() { Name = i.Name, BitSize = i.BitSize, DataType = i.DataType, BitOffset = i.BitOffset });
            }

            return true;
        }
        #endregion // Initialization


        #region Operations

        public bool AddVariable(Variable variable)
        {
            // The new entry is appended at the end and takes only the name, bit size and data
            // type.
            this.Device.Mapping.TraceData.Variables.Add(new EcEniTraceDataVariable() { Name = variable.Name, BitSize = variable.BitSize, DataType = variable.DataType });

            this.Device.UpdateDependencies();

            return true;
        }


        /// <summary>
        /// idx indexes the mapping's list, which matches the snapshot order only right after Read.
        /// </summary>
        public bool EditVariable(int idx, string name)
        {
            this.Device.Mapping.TraceData.Variables[idx].Name = name;

            this.Device.UpdateDependencies();

            return true;
        }


        /// <summary>
        /// With tryOnly it only checks that idx + step stays in range and changes nothing. For
        /// example, idx 0 and step -1 gives -1, so it returns false. Without tryOnly it swaps
        /// without that check, so callers probe first.
        /// </summary>
        public bool MoveVariable(int idx, int step, bool tryOnly = false)
        {
            if (tryOnly)
            {
                if (((idx + step) < 0) || ((idx + step) >= this.Device.Mapping.TraceData.Variables.Count))
                {
                    return false;
                }
            }
            else
            {
                // Swap variables...
                var tTmp = this.Device.Mapping.TraceData.Variables[idx];
                // With 3 variables, idx 2 and step -1 swap entries 2 and 1.
                this.Device.Mapping.TraceData.Variables[idx] = this.Device.Mapping.TraceData.Variables[idx + step];
                this.Device.Mapping.TraceData.Variables[idx + step] = tTmp;

                this.Device.UpdateDependencies();
            }

            return true;
        }


        public bool RemoveVariable(int idx)
        {
            // The entry is looked up by index and then removed as an object from the same list.
            this.Device.Mapping.TraceData.Variables.Remove(this.Device.Mapping.TraceData.Variables[idx]);

            this.Device.UpdateDependencies();

            return true;
        }


        public bool ClearVariables()
        {
            // UpdateDependencies runs only when there was something to clear; an empty list still
            // returns true.
            if (this.Device.Mapping.TraceData.Variables.Count > 0)
            {
                this.Device.Mapping.TraceData.Variables.Clear();
                this.Device.UpdateDependencies();
            }

            return true;
        }

        #endregion // Operations

        /// <summary>
        /// A detached copy of one trace variable, holding its name, bit position, bit size and type
        /// name.
        /// </summary>
        public class Variable
        {
            private string _Name;

            public string Name
            {
                get { return _Name; }
                set { _Name = value; }
            }

            private uint _BitOffset;

            public uint BitOffset
            {
                get { return _BitOffset; }
                set { _BitOffset = value; }
            }

            private uint _BitSize;

            public uint BitSize
            {
                get { return _BitSize; }
                set { _BitSize = value; }
            }

            private string _DataType;

            public string DataType
            {
                get { return this._DataType; }
                set { this._DataType = value; }
            }
        }
    }
}
