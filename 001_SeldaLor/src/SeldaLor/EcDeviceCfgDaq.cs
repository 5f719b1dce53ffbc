/*
 * Holds one device's data-acquisition recording setup: a list of recorders, each with file
 * settings, names of recorded variables and comparison triggers, and can write any one recorder
 * out as an XML document. Every method that changes the setup first edits the list, then queues
 * EOnDaqTabChanged on the device's notifier, then calls UpdateDependencies on the device. Export
 * runs from the file overload of ExportRecorder to the stream overload, then to
 * RecorderXmlWriter.WriteDocument, which emits the settings, variables and triggers in that order
 * under one root element. Instances come only from Create, which gives null for a null device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using EcEniEngine;
using EcResources;
using EcWrapperDotNet;

namespace SeldaLor
{
    /// <summary>
    /// DAQ Configuration
    /// </summary>
    public class EcDeviceCfgDaq
    {

        /// <summary>
        /// Static, so one value is shared by every instance regardless of device; nothing in this
        /// class reads or writes it.
        /// </summary>
        public static uint MemoryCycleCount;
        public static bool EnableDaqMemoryVariables;

        /// <summary>
        /// Assigned once in the constructor; it receives all change notifications and supplies the
        /// cycle time written into exported settings.
        /// </summary>
        private readonly EcDevice _device;
        /// <summary>
        /// Defines the underlying device.
        /// </summary>
        public EcDevice Device
        {
            get { return _device; }
        }

        /// <summary>
        /// This class stores the deatils of a single Recorder (or a simple file). 
        /// It means it stores the settigs, variables and triggers details.
        /// </summary>
        [XmlType("DaqRecorder")]
        public class Recorder
        {
            private DaqSettings _settings;
            public DaqSettings Settings
            {
                get { return _settings; }
                set { _settings = value; }
            }

            private List<Variable> _variables;
            public List<Variable> Variables
            {
                get { return _variables; }
                set { _variables = value; }
            }

            private List<Trigger> _triggers;
            public List<Trigger> Triggers
            {
                get { return _triggers; }
                set { _triggers = value; }
            }

            /// <summary>
            /// All three parts start non-null, so a new recorder can be exported at once with empty
            /// variable and trigger sections; the setters still accept null, which would make
            /// export and the Add/Remove methods throw.
            /// </summary>
            public Recorder()
            {
                Settings = new DaqSettings();
                Variables = new List<Variable>();
                Triggers = new List<Trigger>();
            }
        }

        /// <summary>
        /// This represents a recorders settings, aka: what type of file it will be, the sample rate, etc.
        /// </summary>
        public class DaqSettings
        {

            private string _name;
            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            private string _file;
            public string File
            {
                get { return _file; }
                set { _file = value; }
            }

            /// <summary>
            /// Defaults to EMdf, the first ERecorderFormat member, until set.
            /// </summary>
            private ERecorderFormat _format;
            public ERecorderFormat Format
            {
                get { return _format; }
                set { _format = value; }
            }

            /// <summary>
            /// Written unchanged into the exported settings; no range is checked here, so 0 is
            /// exported as 0.
            /// </summary>
            private uint _sampleRate;
            public uint SampleRate
            {
                get { return _sampleRate; }
                set { _sampleRate = value; }
            }

            private bool _realTimeStamp;
            public bool RealTimeStamp
            {
                get { return _realTimeStamp; }
                set { _realTimeStamp = value; }
            }

            private bool _cycleCounter;
            public bool CycleCounter
            {
                get { return _cycleCounter; }
                set { _cycleCounter = value; }
            }
            /// <summary>
            /// WriteSettings emits no element for this flag, so it does not appear in an exported
            /// recorder.
            /// </summary>
            private bool _autoStart;
            public bool AutoStart
            {
                get { return _autoStart; }
                set { _autoStart = value; }
            }
        }

        /// <summary>
        /// A variable that is recorded with the sample rate set by the DaqSettings.
        /// </summary>
        [XmlType("DaqVariable")]
        public class Variable
        {
            private string _name;
            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }
        }

        /// <summary>
        /// A single condition trigger, comparing a variable with either a value or another variable.
        /// </summary>
        public class Trigger
        {
            private string _leftVariable;
            public string LeftVariable
            {
                get { return _leftVariable; }
                set { _leftVariable = value; }
            }

            /// <summary>
            /// Export sorts triggers by which right side is non-null: RightValue puts a trigger in
            /// the value group, RightVariable in the variable group, both puts it in both groups,
            /// and neither leaves it out of the file.
            /// </summary>
            private string _rightVariable;
            public string RightVariable
            {
                get { return _rightVariable; }
                set { _rightVariable = value; }
            }

            private string _rightValue;
            public string RightValue
            {
                get { return _rightValue; }
                set { _rightValue = value; }
            }

            /// <summary>
            /// A new trigger has EUnknown (value 0), which OperatorToString turns into
            /// EcSchemaConstants.EUnknown.
            /// </summary>
            private EOperator _operator;
            public EOperator Operator
            {
                get { return _operator; }
                set { _operator = value; }
            }

            private bool _enable;
            public bool Enable
            {
                get { return _enable; }
                set { _enable = value; }
            }

            private bool _start;
            public bool Start
            {
                get { return _start; }
                set { _start = value; }
            }

            private uint _duration;
            public uint Duration
            {
                get { return _duration; }
                set { _duration = value; }
            }

            private uint _count;
            public uint Count
            {
                get { return _count; }
                set { _count = value; }
            }
        }

        /// <summary>
        /// The member order fixes the numeric values, and EMdf at 0 is the default of
        /// DaqSettings.Format.
        /// </summary>
        public enum ERecorderFormat
        {
            EMdf,
            ECsv
        };

        /// <summary>
        /// EUnknown is first so that a fresh Trigger gets it as its default operator.
        /// </summary>
        public enum EOperator
        {
            EUnknown,
            EEqual,
            EGreater,
            EGreaterOrEqual,
            ESmaller,
            ESmallerOrEqual,
            ENotEqual
        }

        /// <summary>
        /// Writes a recorder as XML.
        /// </summary>
        private class RecorderXmlWriter
        {
            /// <summary>
            /// The device that the XML data should concern.
            /// </summary>
            private readonly EcDevice _device;
            /// <summary>
            /// Read at export time, not copied, so changes made before WriteDocument runs are
            /// included.
            /// </summary>
            private readonly Recorder _recorder;
            
            /// <summary>
            /// Stores the device and the recorder to write.
            /// </summary>
            public RecorderXmlWriter(EcDevice device, Recorder rec)
            {
                this._device = device;
                this._recorder = rec;
            }

            /// <summary>
            /// Writes the recorder to the specified stream, using the XML schema.
            /// </summary>
            public bool WriteDocument(Stream dest)
            {
                // Always write UTF-8.
                Encoding encoding;
                // Both branches pick a UTF-8 encoding; the strict variant, which throws on invalid
                // characters, is only used when the engine default asks for it.
                if (EcEniEngineDefaults.EnhancedUtf8Support)
				{
					// The first true makes the writer emit a byte order mark at the start of the
					// stream.
					encoding = new UTF8Encoding(true, true);
				} 
				else 
				{
					encoding = Encoding.GetEncoding("UTF-8");
				}
                var settings = new XmlWriterSettings
                {
                    Encoding = encoding
                };
                // IndentChars is only set when indenting is on; otherwise the XmlWriter default of
                // no indentation applies.
                if (EcEniEngineDefaults.IndentXmlFiles)
                {
                    settings.Indent = true;
                    settings.IndentChars = EcEniEngineDefaults.IndentCharsForXmlFiles;
                }
                // Disposing the XmlWriter flushes it; with CloseOutput left at its default the
                // stream stays open, and the caller closes it.
                using (var xmlWriter = XmlWriter.Create(dest, settings))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement(EcSchemaConstants.EDaq);

                    // This order is the element order in the output: settings, then variables,
                    // then triggers.
                    WriteSettings(xmlWriter);
                    WriteVariables(xmlWriter);
                    WriteTriggers(xmlWriter);

                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                }
                // Gives true whenever no exception occurred; exceptions from writing go to the
                // caller, and the file overload of ExportRecorder turns them into false.
                return true;
            }

            /// <summary>
            /// Writes the settings.
            /// </summary>
            private void WriteSettings(XmlWriter xmlWriter)
            {
                xmlWriter.WriteStartElement(EcSchemaConstants.ESettings);

                xmlWriter.WriteStartElement(EcSchemaConstants.EFormat);
                // The format goes out as a schema string, not as the enum's name or number.
                xmlWriter.WriteValue(RecorderFormatToString(_recorder.Settings.Format));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement(EcSchemaConstants.EName);
                xmlWriter.WriteValue(_recorder.Settings.Name);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement(EcSchemaConstants.EFile);
                xmlWriter.WriteValue(_recorder.Settings.File);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement(EcSchemaConstants.ESampleRate);
                xmlWriter.WriteValue(_recorder.Settings.SampleRate);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement(EcSchemaConstants.ECycleTimeUs);
                // The cycle time comes from the owning device's settings, not the recorder, so
                // recorders of the same device export the same value.
                xmlWriter.WriteValue(_device.SettingsData.CycleTimeUs);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement(EcSchemaConstants.ERealTimestamp);
                // Booleans are written as the schema's own true/false constants rather than XML
                // boolean values.
                xmlWriter.WriteValue(_recorder.Settings.RealTimeStamp ? EcSchemaConstants.EBooleanTrue : EcSchemaConstants.EBooleanFalse);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement(EcSchemaConstants.ECycleCounter);
                xmlWriter.WriteValue(_recorder.Settings.CycleCounter ? EcSchemaConstants.EBooleanTrue : EcSchemaConstants.EBooleanFalse);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement(); // Setttings
            }

            /// <summary>
            /// Output nests as Variables, then one Variable wrapper, then one element per name
            /// whose tag is EVariable plus its index; with two variables the children are
            /// EVariable+"0" and EVariable+"1". An empty list still writes both wrapper elements
            /// with no children.
            /// </summary>
            private void WriteVariables(XmlWriter xmlWriter)
            {
                xmlWriter.WriteStartElement(EcSchemaConstants.EVariables);
                xmlWriter.WriteStartElement(EcSchemaConstants.EVariable);
                for (int i = 0;i < _recorder.Variables.Count; i++)
                {
                    xmlWriter.WriteStartElement(EcSchemaConstants.EVariable + i);
                    // CDATA lets names hold characters such as < or & without escaping.
                    xmlWriter.WriteCData(_recorder.Variables[i].Name);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }

            /// <summary>
            /// The Triggers element is always written, while each group element appears only when
            /// its filtered list is not empty.
            /// </summary>
            private void WriteTriggers(XmlWriter xmlWriter)
            {
                xmlWriter.WriteStartElement(EcSchemaConstants.ETriggers);

                // Indices restart at 0 in each group: with triggers A (value), B (variable), C
                // (value), the output holds VariableTrigger0=A, VariableTrigger1=C and
                // VariableVariableTrigger0=B.
                var varTrigList = _recorder.Triggers.Where(t => t.RightValue != null).ToList();
                if (varTrigList.Count > 0)
                {
                    xmlWriter.WriteStartElement(EcSchemaConstants.EVariableTrigger);
                    for (int i = 0; i < varTrigList.Count; ++i)
                    {
                        xmlWriter.WriteStartElement(EcSchemaConstants.EVariableTrigger + i);
                        WriteSimpleTrigger(xmlWriter, varTrigList[i], true);
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                var variableVariableTrigList = _recorder.Triggers.Where(t => t.RightVariable != null).ToList();
                if (variableVariableTrigList.Count > 0)
                {
                    xmlWriter.WriteStartElement(EcSchemaConstants.EVariableVariableTrigger);
                    for (int i = 0; i < variableVariableTrigList.Count; ++i)
                    {
                        xmlWriter.WriteStartElement(EcSchemaConstants.EVariableVariableTrigger + i);
                        WriteSimpleTrigger(xmlWriter, variableVariableTrigList[i], false);
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement(); // Triggers
            }

            /// <summary>
            /// Writes a trigger.
            /// If the right side is a value: set rightValue to true, matching VariableTrigger.
            /// If the right side is a variable: set rightValue to false, matching VariableVariableTrigger.
            /// </summary>
            private void WriteSimpleTrigger(XmlWriter xmlWriter, Trigger trigger, bool rightValue)
            {
                // In the value form the left variable goes under EName; in the variable form it
                // goes under ELeftVariable, so the two group layouts differ only in these first
                // two elements.
                if (rightValue)
                {
                    xmlWriter.WriteStartElement(EcSchemaConstants.EName);
                    xmlWriter.WriteValue(trigger.LeftVariable);
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement(EcSchemaConstants.ERightValue);
                    xmlWriter.WriteValue(trigger.RightValue);
                    xmlWriter.WriteEndElement();
                }
                else
                {
                    xmlWriter.WriteStartElement(EcSchemaConstants.ELeftVariable);
                    xmlWriter.WriteValue(trigger.LeftVariable);
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement(EcSchemaConstants.ERightVariable);
                    xmlWriter.WriteValue(trigger.RightVariable);
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteStartElement(EcSchemaConstants.EOperator);
                // Passing false selects the word form of the operator rather than its comparison
                // symbol.
                xmlWriter.WriteValue(OperatorToString(trigger.Operator, false));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement(EcSchemaConstants.EEnable);
                xmlWriter.WriteValue(trigger.Enable ? EcSchemaConstants.EBooleanTrue : EcSchemaConstants.EBooleanFalse);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement(EcSchemaConstants.EStart);
                xmlWriter.WriteValue(trigger.Start ? EcSchemaConstants.EBooleanTrue : EcSchemaConstants.EBooleanFalse);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement(EcSchemaConstants.EDuration);
                xmlWriter.WriteValue(trigger.Duration);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement(EcSchemaConstants.ECount);
                xmlWriter.WriteValue(trigger.Count);
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Exports a recorder to a file.
        /// </summary>
        public bool ExportRecorder(Recorder recorder, string fileName)
        {
            // A true result from AssertArgument means the check failed, so the method returns
            // false without touching the file.
            if (EcResources.Logger.InternalError.AssertArgument(recorder != null,"killmefaster"))
            {
                return false;
            }
            if (EcResources.Logger.InternalError.AssertArgument(fileName != null,"killmefaster"))
            {
                return false;
            }
            Stream stream = null;
            try
            {	// stream for writing
                // FileMode.Create makes a new file or truncates an existing one, so an old export
                // at the same path is overwritten.
                stream = File.Open(fileName, FileMode.Create, FileAccess.Write);
                // The stream overload's return value is not read; true here means that opening and
                // writing raised no exception.
                ExportRecorder(recorder, stream);
                return true;
            }
            catch (Exception e)
            {
                // Any exception, from opening the file or from the XML writer, is logged and
                // reported as false.
                EcResources.Logger.LogManager.GlobalLogger.LogException("killmefaster", e);
                return false;
            }
            finally
            {	// close the writing stream
                // Runs on success and failure alike; stream is still null only when File.Open
                // itself threw.
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }
        /// <summary>
        /// Exports a recorder to a stream.
        /// </summary>
        public bool ExportRecorder(Recorder recorder, Stream stream)
        {
            if (EcResources.Logger.InternalError.AssertArgument(recorder != null,"killmefaster"))
            {
                return false;
            }
            if (EcResources.Logger.InternalError.AssertStreamArgument(stream, true, "killmefaster"))
            {
                return false;
            }
            // Despite its name, this local is the XML writer for the recorder and the device's
            // cycle time.
            var settings = new RecorderXmlWriter(_device, recorder);
            return settings.WriteDocument(stream);
        }

        /// <summary>
        /// This method removes all recorders
        /// </summary>
        public bool ClearRecorders()
        {
            // Every mutator here follows one pattern: change the data, queue EOnDaqTabChanged,
            // then call UpdateDependencies, and return true unconditionally.
            Recorders.Clear();
            _device.Notifier.Add(NotificationCode.EOnDaqTabChanged);
            _device.UpdateDependencies();
            return true;
        }

        /// <summary>
        /// This method will add a new Recorder
        /// </summary>
        public bool AddRecorder(Recorder recorder)
        {
            // List.Add accepts duplicates and null, so the same recorder can be listed twice.
            Recorders.Add(recorder);
            _device.Notifier.Add(NotificationCode.EOnDaqTabChanged);
            _device.UpdateDependencies();
            return true;
        }

        /// <summary>
        /// edit recorder (just notifies about the changed recorder)
        /// </summary>
        public bool EditRecorder(Recorder recorder)
        {
            // Nothing is changed here; the caller must already have edited the recorder, and this
            // call only publishes the change.
            _device.Notifier.Add(NotificationCode.EOnDaqTabChanged);
            _device.UpdateDependencies();
            return true;
        }

        /// <summary>
        /// This method removes a Recorder from the list of entries
        /// </summary>
        public bool RemoveRecorder(Recorder recorder)
        {
            // List.Remove drops only the first matching entry and does nothing if the recorder is
            // absent, but notification and dependency update run either way.
            Recorders.Remove(recorder);
            _device.Notifier.Add(NotificationCode.EOnDaqTabChanged);
            _device.UpdateDependencies();
            return true;
        }

        /// <summary>
        /// This method adds a Variable to one of the recorders.
        /// </summary>
        public bool AddVariable(Recorder recorder, Variable variable)
        {
            // recorder must be non-null and must have a Variables list; it does not have to be one
            // of Recorders.
            recorder.Variables.Add(variable);
            _device.Notifier.Add(NotificationCode.EOnDaqTabChanged);
            _device.UpdateDependencies();
            return true;
        }

        /// <summary>
        /// This method removes a Variable from one of the recorders.
        /// </summary>
        public bool RemoveVariable(Recorder recorder, Variable variable)
        {
            recorder.Variables.Remove(variable);
            _device.Notifier.Add(NotificationCode.EOnDaqTabChanged);
            _device.UpdateDependencies();
            return true;
        }

        /// <summary>
        /// This method adds a trigger to one of the recorders.
        /// </summary>
        public bool AddTrigger(Recorder recorder, Trigger trigger)
        {
            // As with variables, duplicates are allowed and the recorder need not belong to this
            // configuration.
            recorder.Triggers.Add(trigger);
            _device.Notifier.Add(NotificationCode.EOnDaqTabChanged);
            _device.UpdateDependencies();
            return true;
        }

        /// <summary>
        /// edit trigger (just notifies about the changed trigger)
        /// </summary>
        public bool EditTrigger(Recorder recorder, Trigger trigger)
        {
            _device.Notifier.Add(NotificationCode.EOnDaqTabChanged);
            _device.UpdateDependencies();
            return true;
        }

        /// <summary>
        /// This method removes a trigger.
        /// </summary>
        public bool RemoveTrigger(Recorder recorder, Trigger trigger)
        {
            // Removes the first equal entry only; a trigger added twice stays once.
            recorder.Triggers.Remove(trigger);
            _device.Notifier.Add(NotificationCode.EOnDaqTabChanged);
            _device.UpdateDependencies();
            return true;
        }
        /// <summary>
        /// converts the recorderformat enum to string
        /// </summary>
        public static string RecorderFormatToString(ERecorderFormat format)
        {
            // The default branch covers values cast from integers outside the two defined members.
            switch (format)
            {
                case ERecorderFormat.EMdf:
                    return EcSchemaConstants.EFormatMdf;
                case ERecorderFormat.ECsv:
                    return EcSchemaConstants.EFormatCsv;
                default:
                    return EcSchemaConstants.EFormatUnknown;
            }
        }

        /// <summary>
        /// Returns the string representation of an operator.
        /// </summary>
        public static string OperatorToString(EOperator op, bool symbol)
        {
            // For example EGreater with symbol false gives ETriggerGreater and with true gives
            // ETriggerGreaterCmp; EUnknown and out-of-range values give EUnknown whatever symbol
            // is.
            switch (op)
            {
                case EOperator.EEqual: return symbol ? EcSchemaConstants.ETriggerEqualCmp : EcSchemaConstants.ETriggerEqual;
                case EOperator.EGreater: return symbol ? EcSchemaConstants.ETriggerGreaterCmp : EcSchemaConstants.ETriggerGreater;
                case EOperator.EGreaterOrEqual: return symbol ? EcSchemaConstants.ETriggerGreaterOrEqualCmp : EcSchemaConstants.ETriggerGreaterOrEqual;
                case EOperator.ESmaller: return symbol ? EcSchemaConstants.ETriggerSmallerCmp : EcSchemaConstants.ETriggerSmaller;
                case EOperator.ESmallerOrEqual: return symbol ? EcSchemaConstants.ETriggerSmallerOrEqualCmp : EcSchemaConstants.ETriggerSmallerOrEqual;
                case EOperator.ENotEqual: return symbol ? EcSchemaConstants.ETriggerNotEqualCmp : EcSchemaConstants.ETriggerNotEqual;
                default: return EcSchemaConstants.EUnknown;
            }
        }

        private List<Recorder> _recorders;
        /// <summary>
        /// The setter can swap the whole list; the mutators above assume it is non-null.
        /// </summary>
        public List<Recorder> Recorders
        {
            get { return _recorders; }
            set { _recorders = value; }
        }

        /// <summary>
        /// Private, so construction goes through Create, which rejects a null device before this
        /// runs.
        /// </summary>
        private EcDeviceCfgDaq(EcDevice device)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null,"Device argument passed to the EcDeviceCfgDaq constructor is null."))
            {
                return;
            }
            _device = device;
            Recorders = new List<Recorder>();
        }
        /// <summary>
        /// Returns null rather than throwing when device is null, so callers must check the result.
        /// </summary>
        public static EcDeviceCfgDaq Create(EcDevice device)
        {
            if (EcResources.Logger.InternalError.AssertArgument(device != null,"Device argument passed for create configuration is null."))
            {
                return null;
            }
            return new EcDeviceCfgDaq(device);
        }
    }
}
