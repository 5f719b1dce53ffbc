/*
 * Wraps the recorder (DAQ) functions of the master unit behind one EcDevice. Create lists the file
 * name of each recorder dump in the current scan. Most methods forward a recorder index to the
 * master unit. GetRecorderVariables and GetRecorderMemoryVariableValues run only when
 * EcDeviceCfgDaq.EnableDaqMemoryVariables is set and the index is below the number of dumps. The
 * values method cuts the raw recorder memory into fixed-size entries, one per cycle, and formats
 * each variable into a variables-by-cycles text table.
 */
namespace SeldaLor
{
    using EcEniEngine;
    using EcResources;
    using EcWrapperDotNet;
    using EtherCatMaster;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Logger = EcResources.Logger;

    public class EcDeviceDiagDaq
    {
        private readonly EcDevice _device;
        private List<string> _recorders;

        private EcDeviceDiagDaq(EcDevice device)
        {
            this._device = device;
            this.Recorders = new List<string>();
        }

        /// <summary>
        /// Returns null when AssertArgument reports a null device. Otherwise the instance is built,
        /// even if the scan has no dumps.
        /// </summary>
        public static EcDeviceDiagDaq Create(EcDevice device)
        {
            if (Logger.InternalError.AssertArgument(device != null, Resources.ERROR_ARGUMENT_INVALID_DEVICE + Resources.ERROR_ARGUMENT_NULL))
            {
                return null;
            }
            EcDeviceDiagDaq daq = new EcDeviceDiagDaq(device);
            // With null Dumps, Recorders stays empty. Otherwise one file name is added per dump in
            // order, so Recorders[i] matches Dumps[i].
            if (device.GetMasterUnit().GetCurrentScan().Dumps != null)
            {
                foreach (Master.RecorderDump recorder in device.GetMasterUnit().GetCurrentScan().Dumps)
                {
                    daq.Recorders.Add(recorder.FileName);
                }
            }
            return daq;
        }

        /// <summary>
        /// The result comes straight from the master unit call, using the given index and 0u.
        /// </summary>
        public bool StartRecorder(int recorderIdx)
        {
            return this._device.GetMasterUnit().ResetRecorder(recorderIdx, 0u);
        }

        public bool StopRecorder(int recorderIdx)
        {
            return this._device.GetMasterUnit().StartRecorder(recorderIdx, 0u);
        }

        public RecorderInfo GetRecorderInfo(int recorderIdx)
        {
            return this._device.GetMasterUnit().GetRecorderInfo(recorderIdx);
        }

        /// <summary>
        /// Returns null in three cases: the memory-variable flag is off, the index is at or past
        /// the end of Dumps, or the dump has no variables.
        /// </summary>
        public Variable[] GetRecorderVariables(int recorderIdx)
        {
            if (!EcDeviceCfgDaq.EnableDaqMemoryVariables)
            {
                return null;
            }
            if (recorderIdx >= this._device.GetMasterUnit().GetCurrentScan().Dumps.Length)
            {
                return null;
            }
            if (this._device.GetMasterUnit().GetCurrentScan().Dumps[recorderIdx].Variables == null)
            {
                return null;
            }
            List<Variable> list = new List<Variable>();
            foreach (RecorderVariable variable in this._device.GetMasterUnit().GetCurrentScan().Dumps[recorderIdx].Variables)
            {
                // Each wrapper keeps the RecorderVariable in its context, so
                // GetRecorderMemoryVariableValue can pass the same object back to the master unit.
                // Name, type, offset and size are copied for display.
                Variable item = new Variable();
                item.SetRecorderVariable(variable);
                item.Name = variable.Name;
                item.DataType = variable.DataType;
                item.Offset = variable.Offset;
                item.Size = variable.Size;
                list.Add(item);
            }
            return list.ToArray();
        }

        public byte[] GetRecorderMemoryData(int recorderIdx)
        {
            return this._device.GetMasterUnit().GetRecorderData(recorderIdx);
        }

        /// <summary>
        /// Because of the "as" cast, a Variable whose context isn't a RecorderVariable is passed to
        /// the master unit as null.
        /// </summary>
        public string GetRecorderMemoryVariableValue(int recorderIdx, byte[] data, Variable variable)
        {
            return this._device.GetMasterUnit().GetRecorderVariableText(recorderIdx, data, variable.GetRecorderVariable() as RecorderVariable);
        }

        /// <summary>
        /// Returns the table as textArray[variable][cycle], or null under the same checks as
        /// GetRecorderVariables, and also when the master unit returns no data.
        /// </summary>
        public string[][] GetRecorderMemoryVariableValues(int recorderIdx)
        {
            if (!EcDeviceCfgDaq.EnableDaqMemoryVariables)
            {
                return null;
            }
            if (recorderIdx >= this._device.GetMasterUnit().GetCurrentScan().Dumps.Length)
            {
                return null;
            }
            Master.RecorderDump recorder = this._device.GetMasterUnit().GetCurrentScan().Dumps[recorderIdx];
            if (recorder.Variables == null)
            {
                return null;
            }
            byte[] srcArray = this.GetRecorderMemoryData(recorderIdx);
            if (srcArray == null)
            {
                return null;
            }
            string[][] textArray = new string[recorder.MemoryInfo.VariablesCount][];
            for (int j = 0; j < recorder.MemoryInfo.VariablesCount; j++)
            {
                textArray[j] = new string[recorder.MemoryInfo.CycleCount];
            }
            // This buffer is reused for every cycle. For example, with DataEntrySize 16, cycle 2
            // copies source bytes 32 to 47 into it before each variable is formatted.
            byte[] destinationArray = new byte[recorder.MemoryInfo.DataEntrySize];
            for (int i = 0; i < recorder.MemoryInfo.CycleCount; i++)
            {
                Array.Copy(srcArray, (i * recorder.MemoryInfo.DataEntrySize), destinationArray, 0L, (long) destinationArray.Length);
                for (int k = 0; k < recorder.Variables.Length; k++)
                {
                    string str = this._device.GetMasterUnit().GetRecorderVariableText(recorderIdx, destinationArray, recorder.Variables[k]);
                    // Null or empty text becomes SYMBOL_EMPTY, so every filled cell holds a
                    // non-empty string.
                    if (string.IsNullOrEmpty(str))
                    {
                        str = Resources.SYMBOL_EMPTY;
                    }
                    textArray[k][i] = str;
                }
            }
            return textArray;
        }

        public List<string> Recorders
        {
            get
            {
                return this._recorders;
            }
            set
            {
                this._recorders = value;
            }
        }

        /// <summary>
        /// The context is kept as object with internal accessors, so code outside this assembly
        /// sees only name, type, offset and size.
        /// </summary>
        public class Variable
        {
            private object _ctxt;
            private string _name;
            private string _datatype;
            private uint _offset;
            private uint _size;

            internal object GetRecorderVariable()
            {
                return this._ctxt;
            }

            internal void SetRecorderVariable(object value)
            {
                this._ctxt = value;
            }

            public string Name
            {
                get
                {
                    return this._name;
                }
                set
                {
                    this._name = value;
                }
            }

            public string DataType
            {
                get
                {
                    return this._datatype;
                }
                set
                {
                    this._datatype = value;
                }
            }

            public uint Offset
            {
                get
                {
                    return this._offset;
                }
                set
                {
                    this._offset = value;
                }
            }

            public uint Size
            {
                get
                {
                    return this._size;
                }
                set
                {
                    this._size = value;
                }
            }
        }
    }
}
