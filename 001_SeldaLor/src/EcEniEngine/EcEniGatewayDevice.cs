using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// Base of every engine object of a gateway: the gateway itself and the devices behind it
    /// (slaves, modules, PDOs ...). The parameters of a device are shown as an object dictionary
    /// (OdEntry/OdSubEntry) built from its OD fields; writing the entries back sets the fields.
    /// The devices are tree devices, so the gateway keeps its topology in an EcTree.
    /// </summary>
    public class EcEniGatewayDevice : SeldaLor.EcTreeDevice
    {
        #region Types

        public enum EGatewayFeature
        {
            Actions,
            AccelerateProcessImageUpdates,
            ConfigurableSlaveAddress,
            ConfigurableSlaveNameSelection,
            CopyModule,
            EFilterScan,
            EGatewayProperties,
            EGatewaySlaveEnumeration,
            EGatewaySlavePdoMapping,
            EOdCfg,
            ESmf,
            MCore_Master1,
            MCore_Master2,
            MCore_ReadOnlyApply,
            MoveModule,
            MultipleGatewaySlave,
            OdActions,
            PdoAssignment,
            PreDefinedTopologyAvailable,
            SlotModuleScan,
            Supports_FixedPdos
        }

        public enum EGatewayAction
        {
            CanopenScanGateway,
            EScanModules,
            ImportModuleConfiguration,
            Initialize,
            LoadModuleFile,
            ScanModules
        }

        public enum OdDataType
        {
            String,
            Bool,
            Int,
            UInt
        }

        public class OdEnumEntry
        {
            public string Name { get; set; }

            public string Value { get; set; }
        }

        public class OdSubEntry
        {
            public OdEntry Parent { get; set; }

            public string Name { get; set; }

            public string Value { get; set; }

            public OdDataType DataType { get; set; }

            public List<OdEnumEntry> EnumValues { get; set; }

            public string MinValue { get; set; }

            public string MaxValue { get; set; }

            public string Unit { get; set; }

            public bool ReadOnly { get; set; }

            public bool Visible { get; set; }

            public OdSubEntry()
            {
                Visible = true;
            }
        }

        public class OdEntry
        {
            public uint Index { get; set; }

            public string Name { get; set; }

            public bool Visible { get; set; }

            /// <summary>
            /// The object the entry stands for, where it is not the device itself.
            /// </summary>
            public object Data { get; set; }

            public List<OdSubEntry> SubEntries { get; private set; }

            public OdEntry()
            {
                Visible = true;
                SubEntries = new List<OdSubEntry>();
            }
        }

        /// <summary>
        /// An action the user can start on a device; it writes its argument into the given sub
        /// entry of the object dictionary.
        /// </summary>
        public class OdAction
        {
            public EGatewayAction Name { get; set; }

            public uint OdIndex { get; set; }

            public int OdSubIndex { get; set; }

            public Dictionary<string, string> AddInfo { get; private set; }

            public OdAction()
            {
                AddInfo = new Dictionary<string, string>();
            }
        }

        public class GatewayFilter
        {
            public string Name { get; set; }

            public bool ReadOnly { get; set; }

            public List<GatewayFilter> FilterChildrenCollection { get; private set; }

            public List<OdEntry> FilterSettings { get; private set; }

            public GatewayFilter()
            {
                FilterChildrenCollection = new List<GatewayFilter>();
                FilterSettings = new List<OdEntry>();
            }
        }

        public class GatewayFilterData
        {
            public List<GatewayFilter> FilterCollection { get; set; }

            /// <summary>
            /// The entry currently edited, if any.
            /// </summary>
            public object Data { get; set; }

            public GatewayFilterData()
            {
                FilterCollection = new List<GatewayFilter>();
            }
        }

        public class GatewaySlot
        {
            public uint Index { get; set; }

            public string Name { get; set; }
        }

        public class GatewayModuleEntry
        {
            public string Name { get; set; }
        }

        public class GatewayModule
        {
            public string Name { get; set; }

            public List<GatewayModuleEntry> ModuleEntries { get; set; }

            public GatewayModule()
            {
                ModuleEntries = new List<GatewayModuleEntry>();
            }
        }

        /// <summary>
        /// The slots of a device, the modules that can be plugged and the module plugged into
        /// each slot.
        /// </summary>
        public class GatewaySlotModuleData
        {
            public List<GatewaySlot> Slots { get; private set; }

            public List<GatewayModule> Modules { get; private set; }

            public Dictionary<GatewaySlot, GatewayModuleEntry> Pairs { get; private set; }

            public GatewaySlotModuleData()
            {
                Slots = new List<GatewaySlot>();
                Modules = new List<GatewayModule>();
                Pairs = new Dictionary<GatewaySlot, GatewayModuleEntry>();
            }
        }

        /// <summary>
        /// One parameter of a device as it appears in its object dictionary.
        /// </summary>
        protected class OdField
        {
            public uint Index { get; set; }

            public string EntryName { get; set; }

            public string Name { get; set; }

            public OdDataType DataType { get; set; }

            public Func<string> Get { get; set; }

            public Action<string> Set { get; set; }

            public List<OdEnumEntry> EnumValues { get; set; }
        }

        #endregion

        public string Name { get; set; }

        public EcEniGateway.CatalogDevice CatalogDevice { get; set; }

        /// <summary>
        /// The gateway the device belongs to; a gateway is its own.
        /// </summary>
        public EcEniGateway Gateway { get; protected set; }

        protected EcEniGatewayDevice()
        {
        }

        protected EcEniGatewayDevice(EcEniGateway gateway)
        {
            Gateway = gateway;
        }

        public override string ToString()
        {
            return Name;
        }

        #region Features and actions

        /// <summary>
        /// The features the device offers; derived devices add theirs.
        /// </summary>
        protected virtual IEnumerable<EGatewayFeature> GetFeatures()
        {
            if (GetOdFields().Any())
            {
                yield return EGatewayFeature.EOdCfg;
                yield return EGatewayFeature.EGatewayProperties;
            }
            if (GetOdActions().Length > 0)
            {
                yield return EGatewayFeature.Actions;
                yield return EGatewayFeature.OdActions;
            }
        }

        public virtual bool GatewayIsSupported(EGatewayFeature feature)
        {
            return GetFeatures().Contains(feature);
        }

        public virtual OdAction[] GetOdActions()
        {
            return new OdAction[0];
        }

        #endregion

        #region Object dictionary

        protected virtual IEnumerable<OdField> GetOdFields()
        {
            yield break;
        }

        /// <summary>
        /// The parameters of the device, one entry per index in the order of the fields.
        /// </summary>
        public virtual List<OdEntry> ReadOdEntries()
        {
            var entries = new List<OdEntry>();
            foreach (OdField field in GetOdFields())
            {
                OdEntry entry = entries.FirstOrDefault(e => e.Index == field.Index);
                if (entry == null)
                {
                    entry = new OdEntry { Index = field.Index, Name = field.EntryName, Data = this };
                    entries.Add(entry);
                }
                entry.SubEntries.Add(new OdSubEntry
                {
                    Parent = entry,
                    Name = field.Name,
                    Value = field.Get(),
                    DataType = field.DataType,
                    EnumValues = field.EnumValues,
                    ReadOnly = field.Set == null
                });
            }
            return entries;
        }

        /// <summary>
        /// Takes the values of the given entries over into the parameters of the device; entries
        /// missing from the list leave their parameter as it is.
        /// </summary>
        public virtual bool WriteOdEntries(List<OdEntry> entries, bool skipUpdateDependencies = false)
        {
            if (EcResources.Logger.InternalError.AssertArgument(entries != null, "entries is null"))
            {
                return false;
            }
            foreach (var group in GetOdFields().GroupBy(f => f.Index))
            {
                uint subIndex = 0;
                foreach (OdField field in group)
                {
                    string value = EcEniGateway.GetOdValue(entries, field.Index, subIndex++, null);
                    if (value == null || field.Set == null)
                    {
                        continue;
                    }
                    if (!ValidateOdSubEntryValue(field.DataType, value))
                    {
                        return false;
                    }
                    field.Set(value);
                }
            }
            OnOdEntriesWritten(skipUpdateDependencies);
            return true;
        }

        public bool WriteOdEntries(List<OdEntry> entries)
        {
            return WriteOdEntries(entries, false);
        }

        /// <summary>
        /// Applies the written parameters.
        /// </summary>
        protected virtual void OnOdEntriesWritten(bool skipUpdateDependencies)
        {
            if (Gateway != null && !ReferenceEquals(Gateway, this))
            {
                Gateway.UpdateGatewaySlaveDependencies(this, skipUpdateDependencies);
            }
        }

        protected static OdField Field(uint index, string entryName, string name, OdDataType dataType, Func<string> get, Action<string> set)
        {
            return new OdField { Index = index, EntryName = entryName, Name = name, DataType = dataType, Get = get, Set = set };
        }

        protected static string ToOd(bool value)
        {
            return value ? "1" : "0";
        }

        protected static string ToOd(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        protected static bool FromOdBool(string value)
        {
            return value == "1" || string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase);
        }

        protected static ulong FromOdUInt(string value)
        {
            return ulong.Parse(value, CultureInfo.InvariantCulture);
        }

        protected static long FromOdInt(string value)
        {
            return long.Parse(value, CultureInfo.InvariantCulture);
        }

        public static string OdDatatypeToString(OdDataType dataType)
        {
            return dataType.ToString();
        }

        /// <summary>
        /// Whether the text is a valid value of the data type.
        /// </summary>
        public static bool ValidateOdSubEntryValue(OdDataType dataType, string value)
        {
            switch (dataType)
            {
                case OdDataType.Bool:
                    return value == "0" || value == "1";
                case OdDataType.UInt:
                    ulong u;
                    return ulong.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out u);
                case OdDataType.Int:
                    long l;
                    return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l);
                default:
                    return value != null;
            }
        }

        /// <summary>
        /// Whether the value fits the sub entry; errorMessage names the expected type and the
        /// value when it does not.
        /// </summary>
        public static bool ValidateOdSubEntryValue(OdSubEntry subEntry, object value, out string errorMessage)
        {
            string text = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (ValidateOdSubEntryValue(subEntry, text))
            {
                errorMessage = null;
                return true;
            }
            errorMessage = string.Format("{0}: {1}", subEntry == null ? string.Empty : OdDatatypeToString(subEntry.DataType), text);
            return false;
        }

        public static bool ValidateOdSubEntryValue(OdSubEntry subEntry, string value)
        {
            if (subEntry == null)
            {
                return false;
            }
            if (subEntry.EnumValues != null && subEntry.EnumValues.Count > 0)
            {
                return subEntry.EnumValues.Any(e => e.Value == value);
            }
            return ValidateOdSubEntryValue(subEntry.DataType, value);
        }

        #endregion

        #region Slots and modules

        /// <summary>
        /// The module entry of the given name; input selects among the input modules (the module
        /// name starts the same way) when several entries share the name.
        /// </summary>
        public static GatewayModuleEntry FindModuleEntry(GatewaySlotModuleData data, string name, bool input)
        {
            if (data == null || name == null)
            {
                return null;
            }
            return data.Modules.SelectMany(m => m.ModuleEntries).FirstOrDefault(e => e.Name == name);
        }

        #endregion
    }

    /// <summary>
    /// A device behind a gateway that has its own part of the process image.
    /// </summary>
    public class EcEniGatewaySlave : EcEniGatewayDevice
    {
        /// <summary>
        /// The PDOs of the gateway's process image that carry this device's data.
        /// </summary>
        public List<EcEniSlavePdo.Pdo> ProcessImagePdos { get; protected set; }

        public EcEniGatewaySlave(EcEniGateway gateway)
            : base(gateway)
        {
            ProcessImagePdos = new List<EcEniSlavePdo.Pdo>();
        }
    }
}
