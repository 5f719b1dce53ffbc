using System.Collections.Generic;
using static SeldaLor.EcConfiguration;
using SeldaLor;
using EcResources;
using EcResources.Logger;

namespace SeldaLor
{
    /// <summary>
    /// Holds free key/value properties of one owner in a single dictionary; nested lists store
    /// their entries in the same dictionary under prefixed keys, so both views share one store.
    /// </summary>
    public class EcCustomPropertyList : IEcCustomPropertyList
    {
        #region Member Variables

        /// <summary>
        /// Single backing store for own keys and all nested list keys; nested keys are told apart
        /// only by the prefix "nl/".
        /// </summary>
        private readonly Dictionary<string, string> m_Properties = new Dictionary<string, string>();

        /// <summary>
        /// Nested list for sub keys e.g. for device variables whose variables are a sub key.
        /// For example device variable key: "sl|11|1:1" | key: "device_variables"
        /// </summary>
        public class NestedList : IEcCustomPropertyList
        {
            #region Member Variables

            /// <summary>
            /// The parent list; every read and write of this nested view goes to the parent's
            /// dictionary.
            /// </summary>
            private readonly EcCustomPropertyList m_CustomPropertyList;
            private readonly string m_RootName = string.Empty;

            /// <summary>
            /// Static and writable; changing it at runtime changes the keys of all nested lists,
            /// and entries already stored become unreachable.
            /// </summary>
            public static string InternalKeySeparator = "/";
            /// <summary>
            /// Computed once from the separator when the type is first used, so changing
            /// InternalKeySeparator later leaves this prefix unchanged.
            /// </summary>
            public static string InternalKeyPrefix = "nl" + InternalKeySeparator;

            #endregion Member Variables

            #region IEcCustomPropertiesList

            /// <summary>
            /// Reading an unknown id goes through the parent indexer, which adds the internal key
            /// with an empty value as a side effect.
            /// </summary>
            public string this[string id]
            {
                get
                {
                    return m_CustomPropertyList[CreateInternalKey(id)];
                }
                set
                {
                    m_CustomPropertyList[CreateInternalKey(id)] = value;
                }
            }

            public string[] Keys
            {
                get
                {
                    Dictionary<string, string>.KeyCollection keys = m_CustomPropertyList.m_Properties.Keys;
                    List<string> subKeys = new List<string>();
                    // Prefix of every key in this view, e.g. root "mdp|2" gives "nl/mdp|2/".
                    string intKey = CreateInternalKey(string.Empty);
                    foreach ( string key in keys )
                    {

                        // A root that is itself a prefix of another root, such as "mdp|1" and
                        // "mdp|10", is kept apart by the trailing separator.
                        if ( key.StartsWith(intKey) )
                        {
                            // Replace removes every occurrence of the prefix in the key, not only
                            // the leading one.
                            subKeys.Add(key.Replace(intKey, string.Empty));
                        }
                    }
                    return subKeys.ToArray();
                }
            }

            #endregion

            #region Public Functions

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="customPropertyList">EcCustomPropertiesList</param>
            /// <param name="rootName">Root name string</param>
            public NestedList(EcCustomPropertyList customPropertyList, string rootName)
			{
                m_CustomPropertyList = customPropertyList;
				m_RootName = rootName;
			}

            public bool ContainsKey(string id)
            {
                return m_CustomPropertyList.ContainsKey(CreateInternalKey(id));
            }

            public void Remove(string key)
            {
                string intKey = CreateInternalKey(key);
                if ( m_CustomPropertyList.ContainsKey(intKey) )
                {
                    m_CustomPropertyList.Remove(intKey);
                }
            }

            public void Clear()
            {
                // Keys returns a new array, so removing entries during the loop does not change
                // the collection being enumerated.
                foreach ( var key in Keys )
				{
                    Remove(key);
				}
            }

            /// <summary>
            /// Clears the whole parent store, including own keys and every other nested list, not
            /// only this view.
            /// </summary>
            public void ClearAll()
            {
                m_CustomPropertyList.Clear();
            }
            #endregion

            #region Private Functions

            /// <summary>
            /// Builds "nl/" + root + "/" + key; for example root "gateway|3" and key "x" give
            /// "nl/gateway|3/x".
            /// </summary>
            private string CreateInternalKey(string key)
            {
                return InternalKeyPrefix + m_RootName + InternalKeySeparator + key;
            }
            #endregion

        }
        #endregion

        #region Public Functions

        #region IEcCustomPropertiesList

        /// <summary>
        /// Get or set the value of a property; an unknown id is added with an empty value when read
        /// </summary>
        /// <param name="id">id</param>
        public string this[string id]
        {
            // Reading has a side effect: a missing id is stored with an empty value, so reading
            // grows the dictionary and the entry is later serialized.
            get
            {
                if ( InternalError.AssertArgument(id != null, "Get property id string is null") )
                {
                    return string.Empty;
                }
                if ( !ContainsKey(id) )
                {
                    m_Properties.Add(id, string.Empty);
                }
                return m_Properties[id];
            }
            set
            {
                if ( InternalError.AssertArgument(id != null, "Set property id string is null") )
                {
                    return;
                }
                // Overwrites an existing value or adds a new one; unlike Add it never throws on a
                // duplicate key.
                m_Properties[id] = value;
            }
        }

        /// <summary>
        /// All keys which do not belong to a nested list
        /// </summary>
        public string[] Keys
        {
            get
            {
                Dictionary<string, string>.KeyCollection keys = m_Properties.Keys;
                List<string> ownKeys = new List<string>();
                foreach ( string key in keys )
                {
                    // Excludes nested list entries, so callers see only the list's own properties.
                    if ( !key.StartsWith(NestedList.InternalKeyPrefix) )
                    {
                        ownKeys.Add(key);
                    }
                }
                return ownKeys.ToArray();
            }
        }

        /// <summary>
        /// Check rather id is containted in the properties
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>true if contained; false otherwise</returns>
        public bool ContainsKey( string id )
        {
            if ( InternalError.AssertArgument(id != null, "Contains Key Id string is null") )
            {
                return false;
            }

            return m_Properties.ContainsKey(id);
        }

        /// <summary>
        /// Add a key value pair to the custom properties
        /// </summary>
        /// <param name="key">key string</param>
        /// <param name="value">value string</param>
        public void Add( string key, string value )
        {
            if ( InternalError.AssertArgument(key != null, "Key is null") )
            {
                return;
            }
            if ( InternalError.AssertArgument(value != null, "Value is null") )
            {
                return;
            }

            // Dictionary.Add throws on a duplicate key; use the indexer to overwrite.
            m_Properties.Add(key, value);
        }

        /// <summary>
        /// Remove the key value pair from the custom properties
        /// </summary>
        /// <param name="key">key string</param>
        public void Remove( string key )
        {
            if ( InternalError.AssertArgument(key != null, "Remove Key string is null") )
            {
                return;
            }

            if ( m_Properties.ContainsKey(key) )
            {
                m_Properties.Remove(key);
            }
        }

        /// <summary>
        /// Clear custom properties
        /// </summary>
        public void Clear()
        {
            // Removes only own keys; nested list entries remain. Use ClearAll to empty everything.
            foreach ( string key in Keys )
            {
                Remove(key);
            }
        }

        /// <summary>
        /// Get Count of all values
        /// </summary>
        /// <returns></returns>
        public int CountAll()
        {
            // Counts own and nested entries together, unlike Keys.
            return m_Properties.Count;
        }

        /// <summary>
        /// Clear all properties
        /// </summary>
        public void ClearAll()
        {
            m_Properties.Clear();
        }

        #endregion


        /// <summary>
        /// Create variables name
        /// </summary>
        /// <param name="customPropertyList"></param>
        /// <param name="processVariable"></param>
        /// <returns></returns>
        public static IEcCustomPropertyList CreateVariablesHelper(EcCustomPropertyList customPropertyList, EcSlaveCfgVariables.Variable processVariable)
        {
            if ( InternalError.AssertArgument(customPropertyList != null, "Properties is null" ) )
            {
                return null;
            }
            if ( InternalError.AssertArgument(processVariable != null, "Variables is null") )
            {
                return null;
            }
            return new NestedList(customPropertyList, CreateVariablesName(processVariable));
        }

        /// <summary>
        /// Create mdp slaves name
        /// </summary>
        /// <param name="customPropertyList"></param>
        /// <param name="slotNr"></param>
        /// <returns></returns>
        public static IEcCustomPropertyList CreateMdpSlavesHelper(EcCustomPropertyList customPropertyList, uint slotNr)
        {
            if ( InternalError.AssertArgument(customPropertyList != null, "Properties is null") )
            {
                return null;
            }
            return new NestedList(customPropertyList, CreateMdpSlavesName(slotNr));
        }

        /// <summary>
        /// Create gateway slaves name
        /// </summary>
        /// <param name="customPropertyList"></param>
        /// <param name="id">unique id for gateway slaves</param>
        /// <returns></returns>
        public static IEcCustomPropertyList CreateGatewaySlavesHelper(EcCustomPropertyList customPropertyList, uint id)
        {
            if ( InternalError.AssertArgument(customPropertyList != null, "Properties is null") )
            {
                return null;
            }
            return new NestedList(customPropertyList, CreateGatewaySlavesName(id));
        }

        /// <summary>
        /// Static function to create variables names
        /// </summary>
        /// <param name="processVariable"></param>
        /// <returns></returns>
        public static string CreateVariablesName(EcSlaveCfgVariables.Variable processVariable)
        {
            if ( InternalError.AssertArgument(processVariable != null, "Variables is null") )
            {
                return null;
            }
            // Key format "sl|PdoIndex|EntryIndex|SubIndex"; for example 6000, 1 and 2 give
            // "sl|6000|1|2".
            return string.Format("sl|{0}|{1}|{2}", processVariable.PdoIndex, processVariable.PdoEntryIndex, processVariable.PdoEntrySubIndex);
        }

        /// <summary>
        /// Static function to create mdp slave names
        /// </summary>
        /// <param name="slotNr"></param>
        /// <returns></returns>
        public static string CreateMdpSlavesName(uint slotNr)
        {
            return string.Format("mdp|{0}", slotNr);
        }

        /// <summary>
        /// Static function to create gateway slave names
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string CreateGatewaySlavesName(uint id)
        {
            return string.Format("gateway|{0}", id);
        }

        /// <summary>
        /// Deserialize a custom property list object from the xml file.
        /// </summary>
        /// <param name="customPropertyList">Custom property list obtained from the xml file</param>
        public void DeserializeXml(List<KeyValue<string, string>> customPropertyList)
        {
            if ( InternalError.AssertListArgument(customPropertyList, "Custom properties list is invalid") )
            {
                return;
            }
            // Replaces the whole content; nothing from before the load is kept.
            m_Properties.Clear();
            foreach ( KeyValue<string, string> keyValue in customPropertyList )
            {
                // Entries with a null key are skipped. A duplicate key keeps its first value and
                // drops the later ones.
                if ( keyValue.Key != null && !m_Properties.ContainsKey(keyValue.Key) )
                {
                    m_Properties.Add(keyValue.Key, keyValue.Value);
                }
            }
        }

        /// <summary>
        /// Serialize current custom property list object to a xml configuration structure.
        /// </summary>
        /// <param name="customPropertyList">Custom property list which contains a list of key value pairs for the device, group, variables and gateway slaves; see EcConfiguration</param>
        public void SerializeToXml(List<KeyValue<string, string>> customPropertyList)
        {
            if ( InternalError.AssertArgument(customPropertyList != null, "Custom properties list is null") )
            {
                return;
            }
            // Appends to the caller's list without clearing it; own and nested entries are both
            // written with their internal keys, so DeserializeXml restores the nested lists.
            foreach ( KeyValuePair<string, string> keyValue in m_Properties )
            {
                customPropertyList.Add(new KeyValue<string, string>(keyValue.Key, keyValue.Value));
            }
        }
        #endregion
    }
}
