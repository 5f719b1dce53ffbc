/*
 * Exports the process variables of an EcDevice in a format chosen by name: two CSV layouts, a CSV
 * with live values, a padded text listing of structure declarations, or XML. Export and GetData
 * build a fresh list of exporters on every call, pick the first one whose FormatName equals the
 * requested name, and have it either write a file or return its data in memory. In memory the data
 * is a list of string rows, a list of text lines or a MemoryStream. Each exporter first gathers
 * ExportEntry objects. When online these come from slave configuration variables and are sorted by
 * CompareByDirectionAndOffset; offline they come from the device's process variables, with or
 * without aliases. CsvHelper turns the CSV rows into separator-joined lines on disk.
 */
using EcEniEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace SeldaLor
{
    /// <summary>
    /// Static entry point; the nested types hold the entry model, the exporters and the CSV helper
    /// they share.
    /// </summary>
    public class EcExportVariables
    {
        /// <summary>
        /// Writes the device's variables to fileName in the format whose name equals formatName
        /// (string.Equals, so ordinal and case-sensitive). Returns false when an argument check
        /// stops the call, when no exporter matches, or when the chosen exporter reports failure.
        /// The &amp;&amp; keeps ExportToFile from running when nothing matched.
        /// </summary>
        public static bool Export(EcDevice device, string formatName, string fileName, bool online = false)
        {
            // Each argument goes through the logger's InternalError.Assert with its own message.
            // When Assert returns true, the call ends with false before any exporter is built.
            if (EcResources.Logger.InternalError.Assert(device != null, AppStrings.ResourceStrings.IX()))
            {
                return false;
            }
            if (EcResources.Logger.InternalError.Assert(formatName != null, AppStrings.ResourceStrings.Ix()))
            {
                return false;
            }
            if (EcResources.Logger.InternalError.Assert(fileName != null, AppStrings.ResourceStrings.IY()))
            {
                return false;
            }

            // A new set of exporter instances per call, so per-instance buffers such as
            // TextDocumentExporter's line list start empty every time.
            List<ExporterBase> exporters = new List<ExporterBase>
                {
                    new CsvVariableExporter(),
                    new CsvBitMapExporter(),
                    new TextDocumentExporter(),
                    new XmlExporter()
                };
            // The value exporter is registered only for online export, because its rows read
            // current values through SlaveCfgEntry.DisplayValue.
            if (online)
            {
                exporters.Add(new CsvValueExporter());
            }

            // FirstOrDefault yields null for an unknown name. If two exporters shared a name, the
            // earlier one in the list would win.
            var exporter = exporters.FirstOrDefault(e => e.FormatName().Equals(formatName));
            return (exporter != null) && exporter.ExportToFile(device, fileName, online);
        }

        /// <summary>
        /// Returns the in-memory form of an export instead of writing a file: a
        /// List&lt;string[]&gt; for the CSV formats, the List&lt;string&gt; of lines for the text
        /// format, or a MemoryStream for XML. It returns null when no format matches. There is no
        /// file name to check here.
        /// </summary>
        public static object GetData(EcDevice device, string formatName, bool online)
        {
            if (EcResources.Logger.InternalError.Assert(device != null, AppStrings.ResourceStrings.IX()))
            {
                return false;
            }
            if (EcResources.Logger.InternalError.Assert(formatName != null, AppStrings.ResourceStrings.Ix()))
            {
                return false;
            }

            // Same exporter set as Export but without the value exporter, so asking for that
            // format here yields null even when online.
            List<ExporterBase> exporters = new List<ExporterBase>
                {
                    new CsvVariableExporter(),
                    new CsvBitMapExporter(),
                    new TextDocumentExporter(),
                    new XmlExporter()
                };

            var exporter = exporters.FirstOrDefault(e => e.FormatName().Equals(formatName));
            return (exporter == null) ? null : exporter.ExportToObject(device, online);
        }

        /// <summary>
        /// Reads and writes separated-value files line by line, using one static separator that
        /// every caller shares.
        /// </summary>
        public class CsvHelper
        {
            /// <summary>
            /// Cache for the separator. It is null until DefaultListSeparator is first read or
            /// explicitly set.
            /// </summary>
            private static char? m_DefaultListSeparator = null;

            public static char DefaultListSeparator
            {
                get
                {
                    // The first read takes the current culture's TextInfo.ListSeparator. A
                    // separator that is not exactly one character long falls back to a space. The
                    // result stays cached for the whole process, even if the culture changes
                    // later, until the setter overwrites it.
                    if (!m_DefaultListSeparator.HasValue)
                    {
                        char[] charArrayListSeperator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator.ToCharArray();
                        if (charArrayListSeperator.Length != 1)
                        {
                            m_DefaultListSeparator = ' ';
                        }
                        else
                        {
                            m_DefaultListSeparator = charArrayListSeperator[0];
                        }
                    }
                    return m_DefaultListSeparator.Value;
                }
                set
                {
                    m_DefaultListSeparator = value;
                }
            }

            /// <summary>
            /// Escapes one column value before it is joined. Null or empty input returns N()
            /// directly, with no substitution. Otherwise three fixed substitutions run, and then
            /// every occurrence of the separator character is replaced, so a value cannot split
            /// into extra columns when Read later splits the line.
            /// </summary>
            private static string prepareString(string s, char sep)
            {
                if (string.IsNullOrEmpty(s))
                {
                    return AppStrings.ResourceStrings.N();
                }
                // The substitutions run in this order, so text produced by an earlier Replace can
                // be changed again by a later one.
                s = s.Replace(AppStrings.ResourceStrings.ZZ(), AppStrings.ResourceStrings.Zz());
                s = s.Replace(AppStrings.ResourceStrings.zA(), AppStrings.ResourceStrings.za());
                s = s.Replace(AppStrings.ResourceStrings.di(), AppStrings.ResourceStrings.zB());
                s = s.Replace((sep.ToString() ?? AppStrings.ResourceStrings.N()), AppStrings.ResourceStrings.ts());
                return s;
            }

            public static List<string[]> Read(string file)
            {
                // Relies on DefaultListSeparator, so the first use of either overload fixes the
                // culture-derived separator for all later calls.
                return Read(file, DefaultListSeparator);
            }

            /// <summary>
            /// Reads the whole file into memory and splits each line at every separator, with no
            /// quoting. A row therefore has one more column than it has separators, and a blank
            /// line gives a one-element array.
            /// </summary>
            public static List<string[]> Read(string file, char sep)
            {
                return File.ReadAllLines(file).Select(line => line.Split(sep)).ToList();
            }

            public static void Write(string file, IEnumerable<string[]> content)
            {
                Write(file, content, DefaultListSeparator);
            }

            /// <summary>
            /// Builds every line in memory first and writes them in a single File.WriteAllLines
            /// call, which creates or overwrites the file. File system exceptions reach the caller;
            /// WriteCsv catches them.
            /// </summary>
            public static void Write(string file, IEnumerable<string[]> content, char sep)
            {
                List<string> result = new List<string>();
                foreach (string[] cols in content)
                {
                    string currentLine = AppStrings.ResourceStrings.N();
                    foreach (string col in cols)
                    {
                        // A separator is inserted before a column only when the line already holds
                        // text.
                        if (currentLine.Length > 0)
                        {
                            currentLine += sep.ToString();
                        }
                        currentLine += prepareString(col, sep);
                    }
                    result.Add(currentLine);
                }
                File.WriteAllLines(file, result.ToArray());
            }
        }

        /// <summary>
        /// Address and name of the slave a variable belongs to. The CSV exporters and the per-slave
        /// text structures skip entries whose address is 0.
        /// </summary>
        private class SlaveInfo
        {
            uint _address;

            public uint Address
            {
                get { return _address; }
                set { _address = value; }
            }

            string _name;

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }
        }

        /// <summary>
        /// Source-independent view of one process variable, used by every exporter. The exporters
        /// treat Offset and Size as bit counts, dividing by 8 and taking the remainder for byte and
        /// bit positions. The setters are protected, so only the factory methods of the derived
        /// classes fill them.
        /// </summary>
        private class ExportEntry
        {
            private bool _isAlignmentEntry;
            private bool _isInput;
            private uint _size;
            private uint _offset;
            private string _fullName;
            private string _dataType;
            private string _comment;
            SlaveInfo _slave;

            public bool IsAlignmentEntry
            {
                get { return _isAlignmentEntry; }
                protected set { _isAlignmentEntry = value; }
            }

            public bool IsInput
            {
                get { return _isInput; }
                protected set { _isInput = value; }
            }

            public uint Size
            {
                get { return _size; }
                protected set { _size = value; }
            }

            public uint Offset
            {
                get { return _offset; }
                protected set { _offset = value; }
            }

            public string FullName
            {
                get { return _fullName; }
                protected set { _fullName = value; }
            }

            public string DataType
            {
                get { return _dataType; }
                protected set { _dataType = value; }
            }

            public string Comment
            {
                get { return _comment; }
                protected set { _comment = value; }
            }

            public SlaveInfo Slave
            {
                get { return _slave; }
                protected set { _slave = value; }
            }

            /// <summary>
            /// Current value as text. It is null here, so only entries that override it
            /// (SlaveCfgEntry) produce values; CsvValueExporter writes N() for a null.
            /// </summary>
            public virtual string DisplayValue()
            {
                return null;
            }
        }

        /// <summary>
        /// Entry built from an offline ENI process variable. It keeps the variable so the XML
        /// exporter can write its PDO fields.
        /// </summary>
        private class EniVariableEntry : ExportEntry
        {
            private EcEniSlaveVariables.Variable _variable;

            public EcEniSlaveVariables.Variable Variable
            {
                get { return _variable; }
                private set { _variable = value; }
            }

            /// <summary>
            /// Copies the variable's fields and creates a new SlaveInfo from the parent's slave, so
            /// no two entries share a SlaveInfo instance.
            /// </summary>
            private static ExportEntry FromVariable(EcEniSlaveVariables.Variable variable)
            {
                EniVariableEntry cfgVariable = new EniVariableEntry()
                {
                    Variable = variable,
                    IsAlignmentEntry = variable.IsAlignmentEntry,
                    IsInput = variable.IsInput,
                    Size = variable.Size,
                    Offset = variable.Offset,
                    FullName = variable.FullName,
                    DataType = variable.DataType,
                    Comment = variable.Comment
                };
                cfgVariable.Slave = new SlaveInfo
                {
                    Address = variable.Parent.Slave.Address,
                    Name = variable.Parent.Slave.Name,
                };

                return cfgVariable;
            }

            /// <summary>
            /// Returns entries in input order. When includeAliasesForExport is true, each variable
            /// is immediately followed by its alias entries. The text exporter passes false, so its
            /// structures contain only base variables; the CSV and XML exporters pass true.
            /// </summary>
            public static List<ExportEntry> FromVariables(List<EcEniSlaveVariables.Variable> variables, bool includeAliasesForExport = true)
            {
                List<ExportEntry> variableInfos = new List<ExportEntry>();
                foreach (var variable in variables)
                {
                    variableInfos.Add(FromVariable(variable));

                    if (includeAliasesForExport)
                    {
                        // An alias belongs to the variable when its PDO index, entry index and
                        // subindex all match and its IsOutput is the opposite of the variable's
                        // IsInput. Several aliases can match one variable, and each one becomes
                        // its own entry.
                        foreach (var alias in variable.Parent.AliasList.Where(a => (a.PdoIndex == variable.Pdo.Index) && (a.PdoEntryIndex == variable.PdoEntry.Index) && (a.PdoEntrySubIndex == variable.PdoEntry.Subindex) && (a.IsOutput == !variable.IsInput)))
                        {
                            variableInfos.Add(AliasVariableEntry.FromAlias(variable, alias));
                        }
                    }
                }
                return variableInfos;
            }
        }

        /// <summary>
        /// Entry for an alias overlaying a variable. Name, type, size and absolute offset come from
        /// the alias, while the alignment flag, direction and slave come from the underlying
        /// variable. Comment is never set, so it stays null.
        /// </summary>
        private class AliasVariableEntry : ExportEntry
        {
            private EcEniSlaveVariables.Variable _variable;

            public EcEniSlaveVariables.Variable Variable
            {
                get { return _variable; }
                private set { _variable = value; }
            }

            private EcEniSlaveVariables.AliasVariable _aliasVariable;

            public EcEniSlaveVariables.AliasVariable AliasVariable
            {
                get
                {
                    return _aliasVariable;
                }
                private set
                {
                    _aliasVariable = value;
                }
            }

            public static ExportEntry FromAlias(EcEniSlaveVariables.Variable variable, EcEniSlaveVariables.AliasVariable alias)
            {
                AliasVariableEntry extendedvariable = new AliasVariableEntry()
                {
                    Variable = variable,
                    AliasVariable = alias,
                    IsAlignmentEntry = variable.IsAlignmentEntry,
                    IsInput = variable.IsInput,
                    Size = alias.Size,
                    Offset = alias.AbsoluteOffset,
                    FullName = alias.FullName,
                    DataType = alias.DataTypeName
                };
                extendedvariable.Slave = new SlaveInfo
                {
                    Address = variable.Parent.Slave.Address,
                    Name = variable.Parent.Slave.Name,
                };
                return extendedvariable;
            }
        }

        /// <summary>
        /// Entry built from an online slave configuration variable. Its DisplayValue reads the live
        /// value.
        /// </summary>
        private class SlaveCfgEntry : ExportEntry
        {
            private EcSlaveCfgVariables.Variable _variable;

            public EcSlaveCfgVariables.Variable Variable
            {
                get { return _variable; }
                private set { _variable = value; }
            }

            /// <summary>
            /// A root slave gets address 0 here, so the CSV exporters and the text exporter's
            /// per-slave structures drop its variables. The whole-image text structures still
            /// include them.
            /// </summary>
            public static ExportEntry FromSlaveCfg(EcSlaveCfgVariables.Variable variable)
            {
                return new SlaveCfgEntry()
                {
                    Variable = variable,
                    IsAlignmentEntry = variable.IsAlignmentEntry,
                    IsInput = variable.IsInput,
                    Size = variable.Size,
                    Offset = variable.Offset,
                    FullName = variable.FullName,
                    DataType = variable.DataType,
                    Comment = variable.Comment,
                    Slave = new SlaveInfo
                    {
                        Address = variable.Slave.IsRootSlave ? 0 : variable.Slave.Address,
                        Name = variable.Slave.Name
                    }
                };
            }

            /// <summary>
            /// Creates diagnostic access for the variable's slave. It reads from the master unit's
            /// data buffer when one is available and otherwise reads the value directly. A null
            /// value gives S(), a bool maps to T() or S(), and any other value uses its ToString.
            /// </summary>
            public override string DisplayValue()
            {
                EcSlaveDiagVariables diagVars = EcSlaveDiagVariables.Create(this.Variable.Slave);
                object value = this.Variable.Slave.Device.GetMasterUnit().IsDataBufferAvailable() ? diagVars.ReadLatestValueFromBuffer(this.Variable) : diagVars.ReadValue(this.Variable);
                string result = AppStrings.ResourceStrings.S();
                if (value != null)
                {
                    if (value is bool)
                    {
                        result = ((bool)value) ? AppStrings.ResourceStrings.T() : AppStrings.ResourceStrings.S();
                    }
                    else
                    {
                        result = value.ToString();
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Contract shared by all exporters: a name used for lookup, a file export that reports
        /// success, and an export that returns the data as an object.
        /// </summary>
        private abstract class ExporterBase
        {
            public abstract string FormatName();
            public abstract bool ExportToFile(EcDevice device, string fileName, bool online);
            public abstract object ExportToObject(EcDevice device, bool online);

            /// <summary>
            /// Writes the rows through CsvHelper with the default separator. Any exception is
            /// logged together with the file name and turned into false.
            /// </summary>
            protected bool WriteCsv(IEnumerable<string[]> content, string fileName)
            {
                try
                {
                    CsvHelper.Write(fileName, content);
                    return true;
                }
                catch (Exception e)
                {
                    EcResources.Logger.LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.zb() + fileName + AppStrings.ResourceStrings.L(), e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Produces one row per variable: full name, an optional comment, slave address, data type,
        /// direction, bit offset and bit size.
        /// </summary>
        private class CsvVariableExporter : ExporterBase
        {
            List<string[]> data;

            public override string FormatName()
            {
                return AppStrings.ResourceStrings.bk();
            }

            public override bool ExportToFile(EcDevice device, string fileName, bool online)
            {
                this.Export_Internal(device, online);
                return WriteCsv(data, fileName);
            }

            public override object ExportToObject(EcDevice device, bool online)
            {
                this.Export_Internal(device, online);
                // Returns the list that was just rebuilt. A later call on the same instance
                // replaces data with a new list.
                return data;
            }

            /// <summary>
            /// Rebuilds data from scratch: one header row, then one row per qualifying variable.
            /// </summary>
            private void Export_Internal(EcDevice device, bool online)
            {
                data = new List<string[]>();

                List<string> header = new List<string>
                {
                    AppStrings.ResourceStrings.Cb()
                };
                // The comment column depends on a feature flag in the device's EMI features group.
                // The same flag is read again for every row, so the header and the rows keep the
                // same column count.
                if (device.Emi.FeaturesGrp[AppStrings.ResourceStrings.gL()].GetAsBoolean(EcEmiProperty.EObject.EValue))
                {
                    header.Add(AppStrings.ResourceStrings.CI());
                }
                header.AddRange(new string[]
                {
                    AppStrings.ResourceStrings.EU(),
                    AppStrings.ResourceStrings.aDS(),
                    AppStrings.ResourceStrings.Cr(),
                    AppStrings.ResourceStrings.aDs(),
                    AppStrings.ResourceStrings.Cl()
                });
                data.Add(header.ToArray());

                // Online, entries come from EcDeviceDiagVariables and are sorted inputs first,
                // then by ascending bit offset. Offline, they are the process variables with their
                // aliases, in the device's own order and unsorted.
                List<ExportEntry> variables = online ? EcDeviceDiagVariables.CreateVariables(device).Select(v => SlaveCfgEntry.FromSlaveCfg(v)).ToList() : EniVariableEntry.FromVariables(device.ProcessImage.GetDevice().GetProcessVariables(), true);
                if (online)
                {
                    variables.Sort(CompareByDirectionAndOffset);
                }

                foreach (var variable in variables)
                {
                    // Alignment entries and variables of slave address 0, which includes the root
                    // slave online, produce no row.
                    if (variable.IsAlignmentEntry || (variable.Slave.Address == 0))
                    {
                        continue;
                    }
                    var entries = new List<string>();
                    entries.Add(variable.FullName);
                    if (device.Emi.FeaturesGrp[AppStrings.ResourceStrings.gL()].GetAsBoolean(EcEmiProperty.EObject.EValue))
                    {
                        entries.Add(variable.Comment);
                    }
                    entries.Add(variable.Slave.Address.ToString());
                    entries.Add(variable.DataType);
                    entries.Add(variable.IsInput ? AppStrings.ResourceStrings.aaL() : AppStrings.ResourceStrings.aal());
                    // Offset and size are written as raw bit counts; for example, a 16-bit
                    // variable at byte 3 shows 24 and 16.
                    entries.Add(variable.Offset.ToString());
                    entries.Add(variable.Size.ToString());
                    data.Add(entries.ToArray());
                }
            }
        }

        /// <summary>
        /// Same columns as CsvVariableExporter plus a value column filled from DisplayValue. Only
        /// Export offers this exporter, and only when online.
        /// </summary>
        private class CsvValueExporter : ExporterBase
        {
            List<string[]> data;

            public override string FormatName()
            {
                return AppStrings.ResourceStrings.aDT();
            }

            public override bool ExportToFile(EcDevice device, string fileName, bool online)
            {
                this.Export_Internal(device, online);
                return WriteCsv(data, fileName);
            }

            public override object ExportToObject(EcDevice device, bool online)
            {
                this.Export_Internal(device, online);
                return data;
            }

            private void Export_Internal(EcDevice device, bool online)
            {
                data = new List<string[]>();

                List<string> header = new List<string>
                {
                    AppStrings.ResourceStrings.Cb()
                };
                if (device.Emi.FeaturesGrp[AppStrings.ResourceStrings.gL()].GetAsBoolean(EcEmiProperty.EObject.EValue))
                {
                    header.Add(AppStrings.ResourceStrings.CI());
                }
                header.AddRange(new string[]
                {
                    AppStrings.ResourceStrings.EU(),
                    AppStrings.ResourceStrings.aDS(),
                    AppStrings.ResourceStrings.Cr(),
                    AppStrings.ResourceStrings.aDs(),
                    AppStrings.ResourceStrings.Cl(),
                    AppStrings.ResourceStrings.CC(),
                });

                data.Add(header.ToArray());

                List<ExportEntry> variables = online ? EcDeviceDiagVariables.CreateVariables(device).Select(v => SlaveCfgEntry.FromSlaveCfg(v)).ToList() : EniVariableEntry.FromVariables(device.ProcessImage.GetDevice().GetProcessVariables(), true);
                if (online)
                {
                    variables.Sort(CompareByDirectionAndOffset);
                }

                foreach (var variable in variables)
                {
                    if (variable.IsAlignmentEntry || (variable.Slave.Address == 0))
                    {
                        continue;
                    }
                    var entries = new List<string>();
                    entries.Add(variable.FullName);
                    if (device.Emi.FeaturesGrp[AppStrings.ResourceStrings.gL()].GetAsBoolean(EcEmiProperty.EObject.EValue))
                    {
                        entries.Add(variable.Comment);
                    }
                    entries.Add(variable.Slave.Address.ToString());
                    entries.Add(variable.DataType);
                    entries.Add(variable.IsInput ? AppStrings.ResourceStrings.aaL() : AppStrings.ResourceStrings.aal());
                    entries.Add(variable.Offset.ToString());
                    entries.Add(variable.Size.ToString());

                    // The base DisplayValue returns null for non-online entries, and null is
                    // written as N().
                    var strval = variable.DisplayValue();
                    entries.Add(strval ?? AppStrings.ResourceStrings.N());

                    data.Add(entries.ToArray());
                }
            }
        }

        /// <summary>
        /// Maps each variable to an address string made of a direction prefix, a size code and the
        /// byte offset, plus the bit number for single bits. Variables of any size other than 1, 8,
        /// 16, 32 or 64 bits get no row, and neither do multi-bit variables that do not start on a
        /// byte boundary.
        /// </summary>
        private class CsvBitMapExporter : ExporterBase
        {
            List<string[]> data;

            public override string FormatName()
            {
                return AppStrings.ResourceStrings.aDt();
            }

            public override bool ExportToFile(EcDevice device, string fileName, bool online)
            {
                this.Export_Internal(device, online);
                return WriteCsv(data, fileName);
            }

            public override object ExportToObject(EcDevice device, bool online)
            {
                this.Export_Internal(device, online);
                return data;
            }

            private void Export_Internal(EcDevice device, bool online)
            {
                data = new List<string[]>();

                data.Add(new string[]
                {
                    AppStrings.ResourceStrings.Cb(),
                    AppStrings.ResourceStrings.EU(),
                    AppStrings.ResourceStrings.aDS(),
                    AppStrings.ResourceStrings.by()
                });

                List<ExportEntry> variables = online ? EcDeviceDiagVariables.CreateVariables(device).Select(v => SlaveCfgEntry.FromSlaveCfg(v)).ToList() : EniVariableEntry.FromVariables(device.ProcessImage.GetDevice().GetProcessVariables(), true);
                if (online)
                {
                    variables.Sort(CompareByDirectionAndOffset);
                }

                foreach (var variable in variables)
                {
                    if (variable.IsAlignmentEntry || (variable.Slave.Address == 0))
                    {
                        continue;
                    }

                    // The direction prefix starts the address string; the size code and the
                    // position are appended below.
                    string dir = variable.IsInput ? AppStrings.ResourceStrings.aDu() : AppStrings.ResourceStrings.aDU();

                    string size;
                    uint eniSize = variable.Size;

                    // Only the five listed bit sizes have a size code. Any other size, such as a
                    // 12-bit value, reaches default, whose continue moves on to the next variable
                    // of the enclosing foreach.
                    switch (eniSize)
                    {
                        case 1:
                            size = AppStrings.ResourceStrings.RR();
                            break;
                        case 8:
                            size = AppStrings.ResourceStrings.Kw();
                            break;
                        case 16:
                            size = AppStrings.ResourceStrings.aBR();
                            break;
                        case 32:
                            size = AppStrings.ResourceStrings.Kx();
                            break;
                        case 64:
                            size = AppStrings.ResourceStrings.MQ();
                            break;
                        default:
                            continue;
                    }

                    uint offset = variable.Offset;

                    // A single bit is addressed by byte and by bit within that byte: offset 13
                    // gives byte 1, then Mv(), then bit 5.
                    if (eniSize == 1)
                    {
                        // Boolean
                        dir += size;
                        dir += (offset / 8);
                        dir += AppStrings.ResourceStrings.Mv();
                        dir += (offset % 8);
                    }
                    else
                    {
                        // Byte, Word, DWord, LWord
                        dir += size;
                        // Wider types get only the byte number, so offset 24 gives 3. An offset
                        // such as 20, which is not a multiple of 8, cannot be expressed this way,
                        // and that variable is dropped below.
                        dir += (offset / 8);

                        if (offset % 8 > 0)
                        {
                            continue;
                        }
                    }

                    data.Add(new string[]
                    {
                        variable.FullName,
                        variable.Slave.Address.ToString(),
                        variable.DataType,
                        dir
                    });
                }
            }
        }

        /// <summary>
        /// Writes a text listing of structure declarations. There is one structure per slave and
        /// direction, and one for the whole input image and one for the whole output image, with
        /// filler members keeping every member at its bit offset. Every line is appended to
        /// resultData.
        /// </summary>
        private class TextDocumentExporter : ExporterBase
        {
            /// <summary>
            /// Column at which the descriptive trailer of member and filler lines begins; shorter
            /// text is padded up to it.
            /// </summary>
            private const int lineWidth = 78;

            /// <summary>
            /// Filled by Export_Internal and never cleared. Export and GetData create a fresh
            /// exporter for each call, so each instance is used once.
            /// </summary>
            readonly List<string> resultData = new List<string>();

            public override string FormatName()
            {
                return AppStrings.ResourceStrings.aDV();
            }

            /// <summary>
            /// Unlike the CSV exporters, building the lines happens inside the try, so a failure
            /// while collecting variables is also logged and returned as false.
            /// </summary>
            public override bool ExportToFile(EcDevice device, string fileName, bool online)
            {
                try
                {
                    this.Export_Internal(device, online);
                    File.WriteAllLines(fileName, resultData.ToArray());
                    return true;
                }
                catch (Exception e)
                {
                    EcResources.Logger.LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.aDv() + fileName + AppStrings.ResourceStrings.L(), e);
                    return false;
                }
            }

            public override object ExportToObject(EcDevice device, bool online)
            {
                this.Export_Internal(device, online);
                return resultData;
            }

            /// <summary>
            /// The order of these calls is the order of the blocks in the output.
            /// </summary>
            private void Export_Internal(EcDevice device, bool online)
            {
                //            
                //    fill header 
                //            
                this.FillIoMapHeader();

                //            
                //    structures per slave: input data, then output data
                //            
                MapProcessDataToIo(device, online, true);
                MapProcessDataToIo(device, online, false);

                //            
                //    structures of the whole process image: input data, then output data
                //            
                MapProcessDataToImage(device, online, true);
                MapProcessDataToImage(device, online, false);

                //            
                //    end of io mapping
                //            
                resultData.Add(AppStrings.ResourceStrings.aDW());
            }

            /// <summary>
            /// Adds the fixed header lines. The first line joins a value fetched from
            /// EcOemDataManager with EcEniEngineDefaults.AssemblyVersionString.
            /// </summary>
            private void FillIoMapHeader()
            {
                resultData.AddRange(new string[]
                {
                    AppStrings.ResourceStrings.aDw() +
                    EcResources.EcOemDataManager.Instance.Get(AppStrings.ResourceStrings.Hq()) +
                    AppStrings.ResourceStrings.aDX() +
                    EcEniEngineDefaults.AssemblyVersionString,

                    AppStrings.ResourceStrings.aDx(),

                    AppStrings.ResourceStrings.aDY(),
                    AppStrings.ResourceStrings.aDy(),
                    AppStrings.ResourceStrings.aDY(),

                    AppStrings.ResourceStrings.aDZ(),
                    AppStrings.ResourceStrings.aDz(),

                    AppStrings.ResourceStrings.adA(),
                    AppStrings.ResourceStrings.aDY(),

                    AppStrings.ResourceStrings.ada(),
                    AppStrings.ResourceStrings.adB(),
                    AppStrings.ResourceStrings.adb(),

                    AppStrings.ResourceStrings.aDY(),

                    AppStrings.ResourceStrings.adC(),
                    AppStrings.ResourceStrings.adc(),

                    AppStrings.ResourceStrings.adD(),
                    AppStrings.ResourceStrings.@add(),

                    AppStrings.ResourceStrings.N(),
                    AppStrings.ResourceStrings.adE(),
                    AppStrings.ResourceStrings.ade(),

                    AppStrings.ResourceStrings.N(),
                    AppStrings.ResourceStrings.adF(),
                    AppStrings.ResourceStrings.N()
                });
            }

            /// <summary>
            /// Collects the slaves that have a variable in either direction, leaving aliases out.
            /// It keeps first-seen order and one entry per address. The SlaveInfo of the first
            /// variable seen for an address is kept, so its name is the one used in structure
            /// names. Online, the sort puts inputs first, so slaves with inputs lead the list.
            /// </summary>
            private List<SlaveInfo> GetAllSlavesWithProcessVariables(EcDevice device, bool online)
            {
                List<SlaveInfo> slaveAddressInformationHashSet = new List<SlaveInfo>();

                var variableInfos = online ? EcDeviceDiagVariables.CreateVariables(device).Select(v => SlaveCfgEntry.FromSlaveCfg(v)).ToList() : EniVariableEntry.FromVariables(device.ProcessImage.GetDevice().GetProcessVariables(), false);
                if (online)
                {
                    variableInfos.Sort(CompareByDirectionAndOffset);
                }

                foreach (var varInfo in variableInfos)
                {
                    if (varInfo.Slave.Address == 0)
                    {
                        continue;
                    }
                    // Duplicates are detected by address alone, so a later SlaveInfo with the same
                    // address but a different name is dropped.
                    if (!slaveAddressInformationHashSet.Any(x => x.Address == varInfo.Slave.Address))
                    {
                        slaveAddressInformationHashSet.Add(varInfo.Slave);
                    }
                }

                return slaveAddressInformationHashSet;
            }

            /// <summary>
            /// Emits a section header for the direction, then one structure per slave that has
            /// variables in that direction. Slaves come from GetAllSlavesWithProcessVariables.
            /// Variables are filtered by direction once and grouped by slave address inside the
            /// loop.
            /// </summary>
            private void MapProcessDataToIo(EcDevice device, bool online, bool isInput)
            {
                //            
                //    fill header
                //            
                if (isInput)
                {
                    resultData.Add(AppStrings.ResourceStrings.adf());
                }
                else
                {
                    resultData.Add(AppStrings.ResourceStrings.adG());
                }
                resultData.Add(AppStrings.ResourceStrings.N());

                //            
                //    loop over all distinct process variables
                //            
                List<SlaveInfo> slavesWithMappedProcessVariables = this.GetAllSlavesWithProcessVariables(device, online);
                // Filtering happens before the entries are built. Offline aliases are left out
                // (false), and online entries are sorted after filtering.
                List<ExportEntry> filteredVariables = online ? EcDeviceDiagVariables.CreateVariables(device).Where(v => v.IsInput == isInput).Select(v => SlaveCfgEntry.FromSlaveCfg(v)).ToList() : EniVariableEntry.FromVariables(device.ProcessImage.GetDevice().GetProcessVariables().Where(v => v.IsInput == isInput).ToList(), false);
                if (online)
                {
                    filteredVariables.Sort(CompareByDirectionAndOffset);
                }

                foreach (var variableInfo in slavesWithMappedProcessVariables)
                {
                    // Structure member name: a fixed prefix, a direction part and the slave name
                    // cut at its first '.' or '(' and cleaned, all upper-cased.
                    string structMember1Name = (AppStrings.ResourceStrings.adg() + (isInput ? AppStrings.ResourceStrings.adh() : AppStrings.ResourceStrings.adH()) + MakeValidMemberName(variableInfo.Name, false)).ToUpper();

                    var variableInfosRelatedToSlave = filteredVariables.Where(x => x.Slave.Address == variableInfo.Address).ToList();

                    // A slave whose variables are all in the other direction gets no structure
                    // here.
                    if (variableInfosRelatedToSlave.Count() == 0)
                    {
                        continue;
                    }

                    resultData.Add(AppStrings.ResourceStrings.adI());
                    // The numeric argument of this line is the byte offset of the slave's first
                    // variable in this direction; for example, bit offset 40 gives 5.
                    resultData.Add(
                        String.Format(AppStrings.ResourceStrings.adi(),
                    (AppStrings.ResourceStrings.adJ() +
                    (isInput ? AppStrings.ResourceStrings.adh() :
                                 AppStrings.ResourceStrings.adH()) +
                    AppStrings.ResourceStrings.adj() +
                    MakeValidMemberName(variableInfo.Name, false)).ToUpper(),
                    variableInfosRelatedToSlave[0].Offset / 8));

                    resultData.Add(AppStrings.ResourceStrings.adK() + structMember1Name);


                    resultData.Add(AppStrings.ResourceStrings.Ja());

                    int nStructMemberCounter = 0;
                    foreach (var varInfo in variableInfosRelatedToSlave)
                    {
                        // Only before the first member: a start that is not byte-aligned gets
                        // leading filler for the bits from the start of its byte. For example, bit
                        // offset 43 adds 3 filler bits, so the member lands at bit 3.
                        if (varInfo == variableInfosRelatedToSlave[0])
                        {
                            uint subIndexMod = varInfo.Offset % 8;
                            if (subIndexMod > 0)
                            {
                                this.ExportIOStructFillUpBit(subIndexMod, ref nStructMemberCounter);
                            }
                        }

                        // prefixSlaveName is false because the structure already belongs to one
                        // slave. Passing this slave's list means successors and gaps are found
                        // among its own variables only.
                        ExportVariableForIO(variableInfosRelatedToSlave, varInfo, false, ref nStructMemberCounter);
                    }

                    resultData.Add(AppStrings.ResourceStrings.adk() + structMember1Name +
                                    AppStrings.ResourceStrings.Fe());
                    resultData.Add(AppStrings.ResourceStrings.adL());
                    resultData.Add(AppStrings.ResourceStrings.N());
                }
            }

            /// <summary>
            /// Emits one structure covering the whole input or output image, with member names
            /// prefixed by the slave name. Nothing is written, not even the section header, when
            /// the direction has no variables. Unlike the per-slave structures, entries of address
            /// 0 are kept.
            /// </summary>
            private void MapProcessDataToImage(EcDevice device, bool online, bool isInput)
            {
                List<ExportEntry> filteredVariables = online ? EcDeviceDiagVariables.CreateVariables(device).Where(v => v.IsInput == isInput).Select(v => SlaveCfgEntry.FromSlaveCfg(v)).ToList() : EniVariableEntry.FromVariables(device.ProcessImage.GetDevice().GetProcessVariables().Where(v => v.IsInput == isInput).ToList(), false);
                if (online)
                {
                    filteredVariables.Sort(CompareByDirectionAndOffset);
                }

                if (filteredVariables.Count == 0)
                {
                    return;
                }

                if (isInput)
                {
                    resultData.Add(AppStrings.ResourceStrings.adl());
                }
                else
                {
                    resultData.Add(AppStrings.ResourceStrings.adM());
                }
                resultData.Add(AppStrings.ResourceStrings.N());

                string structName = (AppStrings.ResourceStrings.adm() + MakeValidMemberName(AppStrings.ResourceStrings.adN() + (isInput ? AppStrings.ResourceStrings.aaL() : AppStrings.ResourceStrings.aal()), false)).ToUpper();

                resultData.Add(AppStrings.ResourceStrings.adI());
                resultData.Add(AppStrings.ResourceStrings.adK() + structName);
                resultData.Add(AppStrings.ResourceStrings.Ja());

                int nStructMemberCounter = 0;
                // Leading filler covers bits 0 up to the first variable's offset. Offset 20, for
                // example, becomes a 4-bit filler followed by a 2-byte filler through
                // ExportIOStructFillUpBit.
                if (filteredVariables[0].Offset != 0)
                {
                    this.ExportIOStructFillUpBit(filteredVariables[0].Offset, ref nStructMemberCounter);
                }

                foreach (var varInfo in filteredVariables)
                {
                    ExportVariableForIO(filteredVariables, varInfo, true, ref nStructMemberCounter);
                }

                resultData.Add(AppStrings.ResourceStrings.adk() + structName + AppStrings.ResourceStrings.Fe());
                resultData.Add(AppStrings.ResourceStrings.adL());
                resultData.Add(AppStrings.ResourceStrings.N());
            }

            /// <summary>
            /// Appends one member line for an entry, then whatever filler is needed before the next
            /// entry in variableInfos. Alignment entries become filler only. After the last entry,
            /// filler pads up to the next byte boundary. nStructMemberCounter is passed by ref so
            /// filler names stay unique across the whole structure.
            /// </summary>
            private void ExportVariableForIO(List<ExportEntry> variableInfos, ExportEntry variableInfo, bool prefixSlaveName, ref int nStructMemberCounter)
            {
                if (variableInfo.IsAlignmentEntry)
                {
                    // An alignment entry becomes filler of its own size, and a gap after it is
                    // filled as well. No byte-boundary padding is added when it is the last entry.
                    this.ExportIOStructFillUpBitAlignmentEntry(variableInfo.Offset, variableInfo.Size, ref nStructMemberCounter);

                    ExportEntry varNext = GetSuccessorInfo(variableInfos, variableInfo);
                    if (varNext != null)
                    {
                        // gap is the first bit after this entry. Filler is added only when the
                        // next entry starts later; touching or overlapping entries add nothing.
                        var gap = variableInfo.Offset + variableInfo.Size;
                        if (gap < varNext.Offset)
                        {
                            this.ExportIOStructFillUpGap(gap, varNext.Offset, ref nStructMemberCounter); // add filler to adapt offset to next variable
                        }
                    }

                    return;
                }

                string strFullName = variableInfo.FullName;
                // The member name is the text after the first '.' of the full name; without a dot,
                // the whole full name is used.
                int dotIndex = variableInfo.FullName.IndexOf('.');
                if (dotIndex != -1)
                {
                    strFullName = variableInfo.FullName.Substring(dotIndex + 1);
                }

                // In the image structure, the part of the full name before its dot, cleaned by
                // MakeValidMemberName, is put in front so that members of different slaves have
                // different names.
                if (prefixSlaveName && dotIndex != -1)
                {
                    strFullName = MakeValidMemberName(variableInfo.FullName, false) + AppStrings.ResourceStrings.ts() + strFullName;
                }

                // The mapped type may carry a second part after ':'. For booleans it is parsed as
                // a bit index; otherwise it is written between rH() and adp() in the declaration.
                string[] strTypes = MapSubIndicesAndOffsetsToIEC(variableInfo.DataType, variableInfo.Size).Split(':');
                bool isBoolean = false;
                // A type of adn() is flagged as boolean and its type text is replaced by adO()
                // before the line is built, so the member prefix chosen below is the one for
                // adO().
                if (strTypes[0].Equals(AppStrings.ResourceStrings.adn()))
                {
                    isBoolean = true;
                    strTypes[0] = AppStrings.ResourceStrings.adO();
                }

                // The type text is padded to 11 characters so that member names line up.
                strFullName =
                                AppStrings.ResourceStrings.vF() +
                                FilledToXNPGString(strTypes[0], 11) +
                                         AppStrings.ResourceStrings.BV() +
                                                 MakeValidMemberName(strFullName, strTypes[0]);

                if (isBoolean)
                {
                    if (strTypes.Length > 1)
                    {
                        // A bit index above 8 first emits whole bytes of filler and keeps only the
                        // remainder. For example, 19 gives subIndexDiv 2, so 16 bits go to
                        // ExportIOStructFillUpBit as a 2-byte filler, and 3 remains as the index.
                        uint subIndex = uint.Parse(strTypes[1]);
                        if (subIndex > 8)
                        {
                            uint subIndexDiv = (subIndex / 8);
                            subIndex = subIndex % 8;
                            this.ExportIOStructFillUpBit(subIndexDiv * 8, ref nStructMemberCounter);
                        }
                        strFullName += AppStrings.ResourceStrings.ado() + subIndex +
                                                AppStrings.ResourceStrings.Fe();
                    }
                    else
                    {
                        strFullName += AppStrings.ResourceStrings.adP();
                    }
                }
                else
                {
                    if (strTypes.Length > 1)
                    {
                        strFullName += AppStrings.ResourceStrings.rH() + strTypes[1] +
                                                    AppStrings.ResourceStrings.adp();
                    }
                    else
                    {
                        strFullName += AppStrings.ResourceStrings.Fe();
                    }
                }

                // Padding to lineWidth starts the trailer column. The trailer is formatted from
                // the full name, the offset as byte and bit, the size as bytes and bits, and the
                // data type; offset 37 and size 12 give 4 and 5, then 1 and 4.
                strFullName = FilledToXNPGString(strFullName, lineWidth);

                strFullName += string.Format(
                    AppStrings.ResourceStrings.adQ(),
                    variableInfo.FullName,
                    variableInfo.Offset / 8,
                    variableInfo.Offset % 8,
                    variableInfo.Size / 8,
                    variableInfo.Size % 8,
                    variableInfo.DataType);



                resultData.Add(strFullName);

                // Same gap rule as for alignment entries, applied after the member line.
                ExportEntry varNext2 = GetSuccessorInfo(variableInfos, variableInfo);
                if (varNext2 != null)
                {
                    var gap = variableInfo.Offset + variableInfo.Size;
                    if (gap < varNext2.Offset)
                    {
                        this.ExportIOStructFillUpGap(gap, varNext2.Offset, ref nStructMemberCounter); // add filler to adapt offset to next variable
                    }
                }
                else
                {
                    // The last entry is padded to the byte boundary. Offset 37 plus size 12 ends
                    // at bit 49, 49 % 8 is 1, so a 7-bit filler is added.
                    var fillUpBits = (variableInfo.Offset + variableInfo.Size) % 8;
                    if (fillUpBits > 0)
                    {
                        this.ExportIOStructFillUpBit(8 - fillUpBits, ref nStructMemberCounter);
                    }
                }
            }

            /// <summary>
            /// Filler for an alignment entry of sizeInBits at exportOffsetInBits. When the entry
            /// reaches the end of its current byte, that byte is completed first, and the rest is
            /// emitted as bits and bytes. Offset 13 with size 10 gives 3 bits to close byte 1 and
            /// then one 7-bit filler. When the entry ends inside its first byte, as with offset 13
            /// and size 2, the whole size goes to the final call.
            /// </summary>
            private void ExportIOStructFillUpBitAlignmentEntry(uint exportOffsetInBits, uint sizeInBits, ref int nStructMemberCounter)
            {
                uint bitsInByte = exportOffsetInBits % 8;
                uint bitCountToFillUp = 8 - bitsInByte;
                if (bitsInByte > 0 && bitCountToFillUp <= sizeInBits)
                {
                    this.ExportIOStructFillUpBit(bitCountToFillUp, ref nStructMemberCounter);
                    sizeInBits -= bitCountToFillUp;
                }

                if (sizeInBits == 0)
                {
                    return;
                }
                this.ExportIOStructFillUpBit(sizeInBits, ref nStructMemberCounter);
            }

            /// <summary>
            /// Treats the value as a bit count and splits it into leftover bits and whole bytes,
            /// then emits them through the four-argument overload with the bits first: 20 becomes a
            /// 4-bit filler followed by a 2-byte filler.
            /// </summary>
            private void ExportIOStructFillUpBit(uint exportOffsetInBits, ref int nStructMemberCounter)
            {
                var evalSubindexMod = exportOffsetInBits;
                var evalIndex = evalSubindexMod % 8;
                var evalSubindexDiv = evalSubindexMod / 8;
                ExportIOStructFillUpBit(evalIndex, evalSubindexDiv, 0, ref nStructMemberCounter);
            }

            /// <summary>
            /// Filler for the bit range from start to end. Start 13 and end 40 give 3 bits to the
            /// boundary, (40-13-3)/8 = 3 bytes and 40%8 = 0 trailing bits.
            /// </summary>
            private void ExportIOStructFillUpGap(uint startInBits, uint endInBits, ref int nStructMemberCounter)
            {
                uint distanceToStartOfByte = startInBits % 8;
                if (distanceToStartOfByte > 0)
                {
                    distanceToStartOfByte = 8 - distanceToStartOfByte;
                }
                // When the next byte boundary lies beyond endInBits, no whole bytes are counted.
                // The subtraction runs only after this check, so the unsigned result cannot wrap
                // around.
                uint byteToEnd = (startInBits + distanceToStartOfByte <= endInBits) ? (endInBits - startInBits - distanceToStartOfByte) / 8 : 0;
                // Trailing bits are the end position within its byte; for example, end 42 gives 2.
                uint placeInByte = endInBits % 8;
                ExportIOStructFillUpBit(distanceToStartOfByte, byteToEnd, placeInByte, ref nStructMemberCounter);
            }

            /// <summary>
            /// Writes up to three filler members, in order: bits up to a byte boundary, whole
            /// bytes, then bits into the final byte. A part of zero is skipped, a part of one uses
            /// the single-bit or single-byte form, and larger parts use the counted form. Every
            /// emitted filler takes the next number from nStructMemberCounter.
            /// </summary>
            private void ExportIOStructFillUpBit(uint distanceToStartOfByte, uint byteToEnd, uint placeInByte, ref int nStructMemberCounter)
            {
                if (distanceToStartOfByte > 0)
                {
                    if (distanceToStartOfByte > 1)
                    {
                        resultData.Add(FilledToXNPGString(
                                      AppStrings.ResourceStrings.adq() + (nStructMemberCounter++) + AppStrings.ResourceStrings.ado() + distanceToStartOfByte + AppStrings.ResourceStrings.Fe(),
                                      lineWidth)
                                      + AppStrings.ResourceStrings.adR());
                    }
                    else
                    {
                        resultData.Add(FilledToXNPGString(
                                       AppStrings.ResourceStrings.adq() + (nStructMemberCounter++) + AppStrings.ResourceStrings.adP(),
                                      lineWidth)
                                      + AppStrings.ResourceStrings.adr());
                    }
                }

                if (byteToEnd > 0)
                {
                    if (byteToEnd > 1)
                    {
                        resultData.Add(FilledToXNPGString(
                                      AppStrings.ResourceStrings.adq() + (nStructMemberCounter++) + AppStrings.ResourceStrings.rH() + byteToEnd + AppStrings.ResourceStrings.adp(),
                                      lineWidth)
                                      + AppStrings.ResourceStrings.adS());
                    }
                    else
                    {
                        resultData.Add(FilledToXNPGString(
                                       AppStrings.ResourceStrings.adq() + (nStructMemberCounter++) + AppStrings.ResourceStrings.Fe(),
                                      lineWidth)
                                      + AppStrings.ResourceStrings.ads());
                    }
                }

                if (placeInByte > 0)
                {
                    if (placeInByte > 1)
                    {
                        resultData.Add(FilledToXNPGString(
                                      AppStrings.ResourceStrings.adq() + (nStructMemberCounter++) + AppStrings.ResourceStrings.ado() + placeInByte + AppStrings.ResourceStrings.Fe(),
                                      lineWidth)
                                      + AppStrings.ResourceStrings.adR());
                    }
                    else
                    {
                        resultData.Add(FilledToXNPGString(
                                       AppStrings.ResourceStrings.adq() + (nStructMemberCounter++) + AppStrings.ResourceStrings.adP(),
                                      lineWidth)
                                      + AppStrings.ResourceStrings.adr());
                    }
                }
            }

            /// <summary>
            /// Finds the entry after predecessorInfo. ExportEntry does not override Equals, so
            /// IndexOf matches by reference. Returns null for the last entry or for one not in the
            /// list. Each call scans the list from the start.
            /// </summary>
            private ExportEntry GetSuccessorInfo(List<ExportEntry> variableInfos, ExportEntry predecessorInfo)
            {
                int indexOfPredecessor = variableInfos.IndexOf(predecessorInfo);
                if (indexOfPredecessor == -1)
                {
                    return null;
                }
                if ((indexOfPredecessor + 1) >= variableInfos.Count)
                {
                    return null;
                }
                return variableInfos[indexOfPredecessor + 1];
            }

            /// <summary>
            /// Turns a name into an identifier. Without hasDotSymbols, it keeps only the text
            /// before the first '.' and then the text before the first '('; in either case it cuts
            /// at the first '['. Every character other than an ASCII letter or digit becomes ts(),
            /// then adT() is replaced by ts(), and leading and trailing underscores are trimmed.
            /// For example, 'Term 1.Ch[2]' is first cut to 'Term 1'.
            /// </summary>
            private static string MakeValidMemberName(string name, bool hasDotSymbols = false)
            {
                string strTmp = name;

                if (!hasDotSymbols)
                {
                    if (strTmp.IndexOf('.') != -1)
                    {
                        strTmp = strTmp.Substring(0, strTmp.IndexOf('.'));
                    }
                    if (strTmp.IndexOf('(') != -1)
                    {
                        strTmp = strTmp.Substring(0, strTmp.IndexOf('('));
                    }
                }

                if (strTmp.IndexOf('[') != -1)
                {
                    strTmp = strTmp.Substring(0, strTmp.IndexOf('['));
                }

                string strRet = AppStrings.ResourceStrings.N();

                foreach (char arrChar in strTmp.ToCharArray())
                {
                    if ((arrChar >= 'A' && arrChar <= 'Z') || (arrChar >= 'a' && arrChar <= 'z') || (arrChar >= '0' && arrChar <= '9'))
                    {
                        strRet += arrChar.ToString();
                    }
                    else
                    {
                        strRet += AppStrings.ResourceStrings.ts();
                    }
                }

                return strRet.Replace(AppStrings.ResourceStrings.adT(),
                    AppStrings.ResourceStrings.ts()).Trim(new char[] { '_' });
            }

            /// <summary>
            /// Appends BV() until the length reaches lineWidth. A string already at or past the
            /// width is returned unchanged, so a long name pushes its trailer further right.
            /// </summary>
            private static string FilledToXNPGString(string s, int lineWidth)
            {
                while (s.Length < lineWidth)
                {
                    s += AppStrings.ResourceStrings.BV();
                }
                return s;
            }

            /// <summary>
            /// Cleans the name without cutting at '.' or '(' (hasDotSymbols is true) and
            /// upper-cases the first character when the name is longer than one character. It then
            /// prefixes a marker chosen by the member type. Some types share a prefix (aBK, aEa,
            /// aBL), and a type not listed gets no prefix.
            /// </summary>
            private static string MakeValidMemberName(string name, string memberTypeName)
            {
                string tmpMemberName = MakeValidMemberName(name, true);
                if (tmpMemberName.Length > 1)
                {
                    tmpMemberName = tmpMemberName.Substring(0, 1).ToUpper() + tmpMemberName.Substring(1);
                }

                if (memberTypeName.Equals(AppStrings.ResourceStrings.adn()))
                {
                    return AppStrings.ResourceStrings.adt() + tmpMemberName;
                }
                else if (memberTypeName.Equals(AppStrings.ResourceStrings.adO()))
                {
                    return AppStrings.ResourceStrings.adU() + tmpMemberName;
                }
                else if (memberTypeName.Equals(AppStrings.ResourceStrings.adu()))
                {
                    return AppStrings.ResourceStrings.aaC() + tmpMemberName;
                }
                else if (memberTypeName.Equals(AppStrings.ResourceStrings.adV()))
                {
                    return AppStrings.ResourceStrings.adv() + tmpMemberName;
                }
                else if (memberTypeName.Equals(AppStrings.ResourceStrings.adW()))
                {
                    return AppStrings.ResourceStrings.adw() + tmpMemberName;
                }
                else if (memberTypeName.Equals(AppStrings.ResourceStrings.adX()))
                {
                    return AppStrings.ResourceStrings.adx() + tmpMemberName;
                }
                else if (memberTypeName.Equals(AppStrings.ResourceStrings.adY()))
                {
                    return AppStrings.ResourceStrings.ady() + tmpMemberName;
                }
                else if (memberTypeName.Equals(AppStrings.ResourceStrings.adZ()))
                {
                    return AppStrings.ResourceStrings.aBK() + tmpMemberName;
                }
                else if (memberTypeName.Equals(AppStrings.ResourceStrings.adz()))
                {
                    return AppStrings.ResourceStrings.aBK() + tmpMemberName;
                }
                else if (memberTypeName.Equals(AppStrings.ResourceStrings.aEA()))
                {
                    return AppStrings.ResourceStrings.aEa() + tmpMemberName;
                }
                else if (memberTypeName.Equals(AppStrings.ResourceStrings.aEB()))
                {
                    return AppStrings.ResourceStrings.aEa() + tmpMemberName;
                }
                else if (memberTypeName.Equals(AppStrings.ResourceStrings.aEb()))
                {
                    return AppStrings.ResourceStrings.aBL() + tmpMemberName;
                }
                else if (memberTypeName.Equals(AppStrings.ResourceStrings.aEC()))
                {
                    return AppStrings.ResourceStrings.aBL() + tmpMemberName;
                }
                else if (memberTypeName.Equals(AppStrings.ResourceStrings.aEc()))
                {
                    return AppStrings.ResourceStrings.aED() + tmpMemberName;
                }

                return tmpMemberName;
            }

            /// <summary>
            /// Maps a data type name to the type used in the declaration. Exact names are checked
            /// first, then prefixes: eR-prefixed names get a count of size / 8, and ex-prefixed
            /// names get size / 8 or size / 16 depending on their suffix. A null, empty or unlisted
            /// name falls back to the size alone.
            /// </summary>
            private static string MapSubIndicesAndOffsetsToIEC(string name, uint size)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    if (name.Equals(AppStrings.ResourceStrings.eQ()))
                    {
                        return AppStrings.ResourceStrings.adn();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.nq()))
                    {
                        return AppStrings.ResourceStrings.adn();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.nR()))
                    {
                        return AppStrings.ResourceStrings.aEd();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.nr()))
                    {
                        return AppStrings.ResourceStrings.aEE();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.nS()))
                    {
                        return AppStrings.ResourceStrings.aEe();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.ns()))
                    {
                        return AppStrings.ResourceStrings.aEF();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.nT()))
                    {
                        return AppStrings.ResourceStrings.aEf();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.nt()))
                    {
                        return AppStrings.ResourceStrings.aEG();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.nU()))
                    {
                        return AppStrings.ResourceStrings.aEg();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.eu()))
                    {
                        return AppStrings.ResourceStrings.adW();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.eV()))
                    {
                        return AppStrings.ResourceStrings.adX();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.ev()))
                    {
                        return AppStrings.ResourceStrings.adY();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.eW()))
                    {
                        return AppStrings.ResourceStrings.aEB();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.er()))
                    {
                        return AppStrings.ResourceStrings.adO();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.et()))
                    {
                        return AppStrings.ResourceStrings.adu();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.eT()))
                    {
                        return AppStrings.ResourceStrings.adV();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.ew()))
                    {
                        return AppStrings.ResourceStrings.aEB();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.eY()))
                    {
                        return AppStrings.ResourceStrings.aEb();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.OA()))
                    {
                        return AppStrings.ResourceStrings.aEC();
                    }
                    else if (name.StartsWith(AppStrings.ResourceStrings.eR()))
                    {
                        return AppStrings.ResourceStrings.aEH() + (size / 8);
                    }
                    else if (name.StartsWith(AppStrings.ResourceStrings.ex()) && name.EndsWith(AppStrings.ResourceStrings.aEh()))
                    {
                        return AppStrings.ResourceStrings.aEI() + (size / 8);
                    }
                    else if (name.StartsWith(AppStrings.ResourceStrings.ex()) && name.EndsWith(AppStrings.ResourceStrings.aEi()))
                    {
                        return AppStrings.ResourceStrings.aEJ() + (size / 16);
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.eS()))
                    {
                        return AppStrings.ResourceStrings.adO();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.eU()))
                    {
                        return AppStrings.ResourceStrings.adu();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.nQ()))
                    {
                        return AppStrings.ResourceStrings.adV();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.nu()))
                    {
                        return AppStrings.ResourceStrings.adO();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.nV()))
                    {
                        return AppStrings.ResourceStrings.adu();
                    }
                    else if (name.Equals(AppStrings.ResourceStrings.nv()))
                    {
                        return AppStrings.ResourceStrings.adV();
                    }
                }

                // Fallback: a whole number of bytes, such as 48 bits, yields aEI() with 6; any
                // other size, such as 12 bits, yields aEj() with 12.
                if ((size % 8) == 0)
                {
                    // byte alignment
                    return AppStrings.ResourceStrings.aEI() + (size / 8);
                }
                else
                {
                    // bit alignment
                    return AppStrings.ResourceStrings.aEj() + size;
                }
            }
        }

        /// <summary>
        /// Writes the offline process variables, aliases included, as XML: a root element holding
        /// an input section and an output section, each with the image byte size and one element
        /// per variable.
        /// </summary>
        private class XmlExporter : ExporterBase
        {
            public override string FormatName()
            {
                return AppStrings.ResourceStrings.aEK();
            }

            /// <summary>
            /// Online export is refused with a logged error. FileMode.Create truncates an existing
            /// file. A failure while opening or generating is logged through LogExceptionInDebug
            /// and returns false, and the finally block closes the file in every case.
            /// </summary>
            public override bool ExportToFile(EcDevice device, string fileName, bool online)
            {
                if (online)
                {
                    EcResources.Logger.LogManager.GlobalLogger.LogMsg(EcResources.Logger.LogLevel.EError, AppStrings.ResourceStrings.aEk());
                    return false;
                }
                Stream outputFile = null;
                try
                {
                    outputFile = File.Open(fileName, FileMode.Create, FileAccess.Write);

                    this.Export_Internal(device, outputFile);
                }
                catch (Exception e)
                {
                    EcResources.Logger.LogManager.GlobalLogger.LogExceptionInDebug(AppStrings.ResourceStrings.aEL() + fileName + AppStrings.ResourceStrings.L(), e);
                    return false;
                }
                finally
                {
                    if (outputFile != null)
                    {
                        outputFile.Close();
                    }
                }

                return true;
            }

            /// <summary>
            /// Ignores online and returns the filled MemoryStream, which the caller then owns.
            /// </summary>
            public override object ExportToObject(EcDevice device, bool online)
            {
                MemoryStream memoryStream = new MemoryStream();
                this.Export_Internal(device, memoryStream);
                return memoryStream;
            }

            /// <summary>
            /// The document is built in a separate MemoryStream and copied to stream only at the
            /// end, so the target receives nothing if generation throws before the copy.
            /// </summary>
            private void Export_Internal(EcDevice device, Stream stream)
            {
                MemoryStream memoryStream = new MemoryStream();
                XmlTextWriter xmlWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);

                // The indentation count is the length of IndentCharsForXmlFiles and the indent
                // character is its first char, so that string must not be empty when indenting is
                // on.
                if (EcEniEngineDefaults.IndentXmlFiles)
                {
                    xmlWriter.Formatting = Formatting.Indented;
                    xmlWriter.Indentation = EcEniEngineDefaults.IndentCharsForXmlFiles.Length;
                    xmlWriter.IndentChar = EcEniEngineDefaults.IndentCharsForXmlFiles[0];
                }

                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement(AppStrings.ResourceStrings.Ne());

                EcEniEngine.EcEniDevice device2 = device.ProcessImage.GetDevice();
                // Inputs section first, then outputs.
                this.ExportProcessVariables(device2, xmlWriter, true);
                this.ExportProcessVariables(device2, xmlWriter, false);

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();
                // Rewinding after Flush makes the copy start at the beginning of the generated
                // document.
                memoryStream.Position = 0;
                EcXmlUtility.CopyStream(memoryStream, stream);
                // Closing the writer also closes its MemoryStream; the target stream is left open
                // for the caller.
                xmlWriter.Close();
            }

            /// <summary>
            /// Rebuilds the entries, aliases included, for each direction and keeps those whose
            /// IsInput matches. Alias entries take their direction from their variable, so they
            /// land in the same section.
            /// </summary>
            private void ExportProcessVariables(EcEniEngine.EcEniDevice device, XmlWriter xmlWriter, bool isInput)
            {
                uint processImageSize;
                if (isInput)
                {
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.jX());
                    processImageSize = device.ProcessImageInputByteSize;
                }
                else
                {
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.jw());
                    processImageSize = device.ProcessImageOutputByteSize;
                }

                // The size element is the device's image size in bytes, not a sum over the
                // exported variables.
                xmlWriter.WriteElementString(AppStrings.ResourceStrings.NE(), processImageSize.ToString());

                foreach (var variable in EniVariableEntry.FromVariables(device.GetProcessVariables(), true).Where(v => v.IsInput == isInput))
                {
                    ExportVariable(xmlWriter, variable);
                }

                xmlWriter.WriteEndElement();
            }

            /// <summary>
            /// Writes one variable element. The comment is omitted when null or empty, and the data
            /// type when null. PDO indexes and the export flag come from the underlying ENI
            /// variable for both plain and alias entries, so an alias repeats its variable's PDO
            /// data; other entry types get none. A missing EnabledForExport value is written as
            /// gf().
            /// </summary>
            private void ExportVariable(XmlWriter xmlWriter, ExportEntry variableInfo)
            {
                EcEniSlaveVariables.Variable eniVar = null;
                if (variableInfo is EniVariableEntry)
                {
                    eniVar = ((EniVariableEntry)variableInfo).Variable;
                }
                else if (variableInfo is AliasVariableEntry)
                {
                    eniVar = ((AliasVariableEntry)variableInfo).Variable;
                }

                xmlWriter.WriteStartElement(AppStrings.ResourceStrings.ND());

                xmlWriter.WriteElementString(AppStrings.ResourceStrings.Cb(), variableInfo.FullName);
                if (!string.IsNullOrEmpty(variableInfo.Comment))
                {
                    xmlWriter.WriteElementString(AppStrings.ResourceStrings.CI(), variableInfo.Comment);
                }

                if (variableInfo.DataType != null)
                {
                    xmlWriter.WriteElementString(AppStrings.ResourceStrings.CM(), variableInfo.DataType);
                }
                xmlWriter.WriteElementString(AppStrings.ResourceStrings.Cl(), variableInfo.Size.ToString());
                xmlWriter.WriteElementString(AppStrings.ResourceStrings.Nd(), variableInfo.Offset.ToString());

                // Variable specific attributes
                if (eniVar != null)
                {
                    xmlWriter.WriteElementString(AppStrings.ResourceStrings.Cp(), eniVar.PdoEntryIndex.ToString());
                    xmlWriter.WriteElementString(AppStrings.ResourceStrings.CW(), eniVar.PdoEntrySubIndex.ToString());
                    xmlWriter.WriteElementString(AppStrings.ResourceStrings.Cv(), eniVar.PdoIndex.ToString());
                    xmlWriter.WriteElementString(AppStrings.ResourceStrings.aCe(), (!eniVar.EnabledForExport.HasValue) ? AppStrings.ResourceStrings.gf() : eniVar.EnabledForExport.ToString());
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Sort order for online lists: inputs before outputs, then ascending bit offset. Entries
        /// with equal direction and offset compare as 0, and List.Sort is not stable, so such
        /// entries may appear in either order.
        /// </summary>
        private static int CompareByDirectionAndOffset(ExportEntry info1, ExportEntry info2)
        {
            bool xIsInput = info1.IsInput;
            bool yIsInput = info2.IsInput;

            if (xIsInput && !yIsInput)
            {
                return -1;
            }
            else if (!xIsInput && yIsInput)
            {
                return 1;
            }

            uint xValue = info1.Offset;
            uint yValue = info2.Offset;

            if (xValue == yValue)
            {
                return 0;
            }

            if (xValue > yValue)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }
}
