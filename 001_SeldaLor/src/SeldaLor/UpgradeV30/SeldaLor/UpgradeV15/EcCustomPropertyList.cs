using System;
using System.Collections.Generic;
using EcResources;
using EcResources.Logger;
using static SeldaLor.UpgradeV30.SeldaLor.UpgradeV15.EcConfiguration;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
    /// <summary>
    /// A container which has string as keys and holds strings as values.
    /// </summary>
    public class EcCustomPropertyList : IEcCustomPropertyList
    {
        #region Data holder

        /// <summary>
        /// Holds the data
        /// </summary>
        private readonly Dictionary<String, String> _listHolder = new Dictionary<string, string>();

        #endregion

        #region Support the IEcCustomPropertyList interface

        new public String this[String id]
        {
            get
            {
                // AssertArgument returning true means the check failed; a null id then reads as an
                // empty string instead of throwing.
                if (InternalError.AssertArgument(id != null, "id is null")) { return String.Empty; };
                
                // Reading a missing key adds it with an empty value, so a plain read grows the
                // list and the key is later written out by SerializeToXml.
                if (! ContainsKey(id))
                {
                    _listHolder.Add(id, String.Empty);
                }
                return _listHolder[id];
            }
            set
            {
                if (InternalError.AssertArgument(id != null, "id is null")) { return; };

                // The indexer setter overwrites or inserts, unlike Add, which throws on a
                // duplicate key.
                _listHolder[id] = value;
            }
        }

        public String[] Keys
        {
            get
            {
                // We must filter all keys with EcCustomPropertyList.NestedList.InternalKeyPrefix, those
                // are the keys which has been created for the nested lists
                Dictionary<string, string>.KeyCollection kc = _listHolder.Keys;
                List<String> resultingList = new List<string>();
                foreach (String key in kc)
                {
                    // Keys starting with "NL-" belong to nested lists and are hidden here, so Keys
                    // and Clear only see the list's own entries.
                    if (! key.StartsWith(EcCustomPropertyList.NestedList.InternalKeyPrefix))
                    {
                        resultingList.Add(key);
                    }
                }

                return resultingList.ToArray();
            }
        }

        #region Staic helpers

        /// <summary>
        /// Creates a new nested list based on process variables (PDOs)
        /// Helper to create the correct key name for nested list
        /// </summary>
        /// <param name="customPropertyList">The parent custom property list</param>
        /// <param name="processVariable">The process variable</param>
        /// <returns>The nested list</returns>
        public static IEcCustomPropertyList CreateVariablesHelper(EcCustomPropertyList customPropertyList, EcSlaveCfgVariables.Variable processVariable)
        {
            if (InternalError.AssertArgument(customPropertyList != null, "customPropertyList is null")) { return null; }
            if (InternalError.AssertArgument(processVariable != null, "processVariable is null")) { return null; }

            return new EcCustomPropertyList.NestedList(customPropertyList, CreateVariablesName(processVariable));
        }

        public static IEcCustomPropertyList CreateMdpSlavesHelper(EcCustomPropertyList customPropertyList, uint slotNr)
        {
            if (InternalError.AssertArgument(customPropertyList != null, "customPropertyList is null")) { return null; }

            return new EcCustomPropertyList.NestedList(customPropertyList, CreateMdpSlavesName(slotNr));
        }

        /// <summary>
        /// Helper to create the correct key name for nested list created for PDOs
        /// </summary>
        /// <param name="processVariable">The process variable</param>
        /// <returns>The key name</returns>
        public static String CreateVariablesName(EcSlaveCfgVariables.Variable processVariable)
        {
            if (InternalError.AssertArgument(processVariable != null, "processVariable is null")) { return null; }

            // Hex fields joined by "-", e.g. PdoIndex 0x1A00, entry 0x6000, subindex 1 give
            // "1A00-6000-1". The separator is the same as NestedList.InternalKeySeparator, which
            // does not stop the fields being split apart inside a full nested key.
            return String.Format("{0:X}-{1:X}-{2:X}", processVariable.PdoIndex, processVariable.PdoEntryIndex, processVariable.PdoEntrySubIndex);
        }

        public static String CreateMdpSlavesName(uint slotNr)
        {
            // The slot number in decimal, so slot 3 gives the root name "3" and nested keys like
            // "NL-3-id".
            return String.Format("{0}", slotNr);
        }

        #endregion

        #region Support the IEcCustomPropertyList interface

        new public bool ContainsKey(String id)
        {
            if (InternalError.AssertArgument(id != null, "id is null")) { return false; }

            return _listHolder.ContainsKey(id);
        }

        public void Add(string key, string value)
        {
            if (InternalError.AssertArgument(key != null, "key is null")) { return; }
            if (InternalError.AssertArgument(value != null, "value is null")) { return; }

            // Dictionary.Add throws on a duplicate key; use the indexer to overwrite.
            _listHolder.Add(key, value);
        }

        new public void Remove(String key)
        {
            if (InternalError.AssertArgument(key != null, "key is null")) { return; }

            if (_listHolder.ContainsKey(key))
            {
                _listHolder.Remove(key);
            }
        }

        public void Clear()
        {
            // We must filter all keys with EcCustomPropertyList.NestedList.InternalKeyPrefix, those
            // are the keys which has been created for the nested lists
            foreach (string key in Keys)
            {
                // Keys returns a new array, so removing while iterating is allowed; nested-list
                // entries stay, and ClearAll removes them too.
                Remove(key);
            }
        }

        /// <summary>
        /// This method will count all items including all that starts with EcCustomPropertyList.NestedList.InternalKeyPrefix
        /// </summary>
        public int CountAll()
        {
            return _listHolder.Count;
        }

        /// <summary>
        /// This method will clear all items including all that starts with EcCustomPropertyList.NestedList.InternalKeyPrefix
        /// </summary>
        public void ClearAll()
        {
            _listHolder.Clear();
        }

        #endregion

        /// <summary>
        /// Deserializes a custom property list (XML)
        /// All the content currently in the list is deleted !!
        /// </summary>
        /// <param name="customPropertyList">The data (XML) that should be deserialized</param>
        public void DeserializeXml(List<KeyValuePair<String, String>> customPropertyList)
        {
            if (InternalError.AssertListArgument(customPropertyList, "customPropertyList is null")) { return; }

            // The old content is cleared first; a duplicate key in the input makes Add throw
            // partway through, leaving the list only partly filled.
            _listHolder.Clear();
            foreach (KeyValuePair<string, string> kvp in customPropertyList)
            {
                _listHolder.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Deserializes a custom property list (XML)
        /// All the content currently in the list is deleted !!
        /// </summary>
        /// <param name="uniqueSlaveId">The list data of the correct slave (if the list contains several slaves)</param>
        /// <param name="customPropertyList">The data (XML) that should be deserialized</param>
        public void DeserializeXml(UInt32 uniqueSlaveId, List<KeyValue<UInt32, List<KeyValue<string, string>>>> customPropertyList)
        {
            if (InternalError.AssertListArgument(customPropertyList, "customPropertyList is null")) { return; }

            // If no block matches uniqueSlaveId, the list is left empty.
            _listHolder.Clear();
            foreach (KeyValue<UInt32, List<KeyValue<string, string>>> kvp in customPropertyList)
            {
                if (kvp.Key == uniqueSlaveId)
                {
                    foreach (KeyValue<string, string> kv in kvp.Value)
                    {
                        // Only one slave's block is used. Since the list was just cleared, this
                        // branch only fires when that block repeats a key, and then an empty value
                        // does not replace an earlier non-empty one.
                        if (_listHolder.ContainsKey(kv.Key))
                        {
                            if (kv.Value.Length > 0)
                            {
                                // This code is really a upgrade task, but does not know the previous version
                                // So if value is not set, do not overwrite the existing value
                                _listHolder[kv.Key] = kv.Value;
                            }
                        }
                        else
                        {
                            _listHolder.Add(kv.Key, kv.Value);
                        }
                    }
                    // Only the first block with a matching slave id is read; later blocks with the
                    // same id are ignored.
                    return;
                }
            }
        }

        /// <summary>
        /// Deserializes a custom property list (XML)
        /// All the content currently in the list is deleted !!
        /// </summary>
        /// <param name="customPropertyList">The data (XML) that should be deserialized</param>
        public void DeserializeXml(List<KeyValue<String, String>> customPropertyList)
        {
            if (InternalError.AssertListArgument(customPropertyList, "customPropertyList is null")) { return; }

            _listHolder.Clear();
            foreach (KeyValue<string, string> kvp in customPropertyList)
            {
                _listHolder.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Serializes a custom property list (XML)
        /// </summary>
        /// <param name="customPropertyList">The list where the data should be written</param>
        public void SerializeToXml(List<KeyValuePair<string, string>> customPropertyList)
        {
            if (InternalError.AssertArgument(customPropertyList != null, "customPropertyList is null")) { return; }

            // Nested-list entries ("NL-" keys) are written too, so they round-trip through the
            // flat key space.
            foreach (KeyValuePair<string, string> kvp in _listHolder)
            {
                customPropertyList.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
            }
        }

        /// <summary>
        /// Serializes a custom property list (XML)
        /// </summary>
        /// <param name="uniqueSlaveId">The unique slave id from the slave that has this custom property list</param>
        /// <param name="customPropertyList">The list where the data should be written</param>
        public void SerializeToXml(UInt32 uniqueSlaveId, List<KeyValue<UInt32, List<KeyValue<string, string>>>> customPropertyList)
        {
            if (InternalError.AssertArgument(customPropertyList != null, "customPropertyList is null")) { return; }
            
            // Serialize the content of the custom property list
            List<KeyValue<string, string>> kvlst = new List<KeyValue<string, string>>();
            foreach (KeyValuePair<string, string> kvp in _listHolder)
            {
                kvlst.Add(new KeyValue<string, string>(kvp.Key, kvp.Value));
            }

            // Add content to the custom property to the list!
            if (kvlst.Count > 0)
            {
                customPropertyList.Add(new KeyValue<UInt32, List<KeyValue<string, string>>>(uniqueSlaveId, kvlst));
            }
        }

        /// <summary>
        /// Serializes a custom property list (XML)
        /// </summary>
        /// <param name="customPropertyList">The list where the data should be written</param>
        public void SerializeToXml(List<KeyValue<string, string>> customPropertyList)
        {
            if (InternalError.AssertArgument(customPropertyList != null, "customPropertyList is null")) { return; }

            foreach (KeyValuePair<string, string> kvp in _listHolder)
            {
                customPropertyList.Add(new KeyValue<string, string>(kvp.Key, kvp.Value));
            }
        }

        #endregion

        #region Nested List

        /// <summary>
        /// The class is a "nested" EcCustomPropertyList which is stored within an ordinary EcCustomPropertyList
        /// The class is used when variables, PDOs, need their own EcCustomPropertyList
        /// </summary>
        public class NestedList : IEcCustomPropertyList
        {
            /// <summary>
            /// This is the owner of the whole nested list
            /// </summary>
            private readonly EcCustomPropertyList _origionalList;
            private readonly String _rootName;

            public static String InternalKeySeparator = "-";
            /// <summary>
            /// Every nested key has the form "NL-" + root name + "-" + id; the parent's Keys hides
            /// everything with this prefix.
            /// </summary>
            public static String InternalKeyPrefix = "NL" + InternalKeySeparator;

            public NestedList(EcCustomPropertyList customPropertyList, String rootName)
            {
                _origionalList = customPropertyList;
                _rootName = rootName;
            }

            public String this[String id]
            {
                get
                {
                    // Reading through the parent indexer also creates a missing key with an empty
                    // value in the parent dictionary.
                    return _origionalList[ CreateInternalKeyName(id)];
                }
                set
                {
                    _origionalList[ CreateInternalKeyName(id)] = value;
                }
            }

            public String[] Keys
            {
                get
                {
                    // We must return the key without prefix, all keys with not start with the correct prefix should 
                    // be filter out.
                    Dictionary<string, string>.KeyCollection kckc = _origionalList._listHolder.Keys;
                    List<String> resultingList = new List<string>();
                    // The search prefix is "NL-<root>-". A root name that is a leading part of
                    // another root, such as slot "1" against "1-...", can match the other list's
                    // keys.
                    String serachFor = CreateInternalKeyName(String.Empty);
                    foreach (String key in kckc)
                    {
                        if (key.StartsWith( serachFor ))
                        {
                            // Replace removes every occurrence of the prefix, not only the leading
                            // one, so an id that itself contains the prefix comes back shortened.
                            resultingList.Add(key.Replace(serachFor, String.Empty));
                        }
                    }

                    return resultingList.ToArray();
                }
            }

            public bool ContainsKey(String id)
            {
                return _origionalList.ContainsKey(CreateInternalKeyName(id));
            }

            new public void Remove(String key)
            {
                String sldi = CreateInternalKeyName(key);
                if (_origionalList.ContainsKey(sldi))
                {
                    _origionalList.Remove(sldi);
                }
            }

            public void Clear()
            {
                // Removes all keys which belong to this nested list
                foreach (string key in Keys)
                {
                    Remove(key);
                }
            }

            public void ClearAll()
            {
                // A nested list holds no further nested lists, so this removes all keys which
                // belong to this nested list.
                Clear();
            }

            private String CreateInternalKeyName(String id)
            {
                return InternalKeyPrefix + _rootName + InternalKeySeparator + id;
            }
        }

        #endregion
    }
}
