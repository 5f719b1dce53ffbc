namespace App.SlaveConfiguration
{
    using System.Collections.Generic;
    using global::SeldaLor.UpgradeV30.SeldaLor;
    using Localization;
    using Topology;

    /// <summary>
    /// Store of configuration variables, kept as name / value pairs.
    /// Prefixed views give access to the variables of a single process data
    /// variable or a single index.
    /// </summary>
    internal class ConfigStore : IStringTable
    {
        #region Class-related members (public)

        #region Construction/Deconstruction

        /// <summary>
        /// Creates an empty store.
        /// </summary>
        public ConfigStore()
        {
        }

        #endregion Construction/Deconstruction

        #endregion Class-related members (public)

        #region Class-related members (private)

        #region Fields

        /// <summary>
        /// Datastructure containing the variables.
        /// </summary>
        private readonly Dictionary<string, string> m_workstructure = new Dictionary<string, string>();

        #endregion Fields

        #endregion Class-related members (private)

        #region Entries

        /// <summary>
        /// Gets single variable. An unknown variable is added with an empty value.
        /// </summary>
        /// <param name="name"> Name of variable. </param>
        /// <returns> Value of given variable. </returns>
        public string GetEntry(string name)
        {
            // AssertArgument returns true when the check fails. The assert branch is the error
            // path, and here it returns an empty value without touching the store.
            if (EcResources.Logger.InternalError.AssertArgument(name != null
                                                             , Messages.IEC_ARG_VARIABLE_NAME()))
            {
                return Messages.EMPTY_STRING();
            }
            else
            {
                // Reading an unknown name adds it with an empty value. Calling GetEntry therefore
                // changes the store: HasEntry becomes true afterwards and GetCount goes up.
                if (!(this.HasEntry(name)))
                {
                    this.m_workstructure.Add(name, Messages.EMPTY_STRING());
                }

                return this.m_workstructure[name];
            }
        }

        /// <summary>
        /// Sets single variable.
        /// </summary>
        /// <param name="name"> Name of variable. </param>
        /// <param name="value"> Value of variable. </param>
        public void SetEntry(string name, string value)
        {
            if (EcResources.Logger.InternalError.AssertArgument(name != null
                                                             , Messages.IEC_ARG_VARIABLE_KEY()))
            {
                return;
            }
            // The indexer adds the name when it is missing and overwrites it when present. A null
            // value is accepted here, unlike in AddEntry.
            this.m_workstructure[name] = value;
        }

        #endregion Entries

        #region Properties

        /// <summary>
        /// Gets the names of all variables that don't belong to a prefixed view.
        /// </summary>
        /// <returns>Array of variable names.</returns>
        public string[] GetKeys()
        {
            Dictionary<string, string>.KeyCollection l_keys = this.m_workstructure.Keys;
            List<string> l_names = new List<string>();

            foreach (string l_name in l_keys)
            {
                // Names of prefixed views are skipped, so this lists only the plain variables of
                // the store.
                if (!(l_name.StartsWith(PrefixedConfigView.RootPrefix)))
                {
                    l_names.Add(l_name);
                }
            }

            return l_names.ToArray();
        }

        /// <summary>
        /// Returns a prefixed view on <paramref name="store"/> for a process data variable.
        /// </summary>
        /// <param name="store">The configuration variable store.</param>
        /// <param name="variable">The process data variable.</param>
        /// <returns>
        /// New <see cref="IStringTable"/> instance working on <paramref name="store"/>.
        /// </returns>
        public static IStringTable CreateView(
            ConfigStore store,
            EcSlaveCfgVariables.Variable variable)
        {
            if (EcResources.Logger.InternalError.AssertArgument(
                store != null, Messages.CFG_ARG_MASTER()))
            {
                return null;
            }

            if (EcResources.Logger.InternalError.AssertArgument(
                variable != null, Messages.CFG_ARG_SLAVE()))
            {
                return null;
            }

            // The view keeps a reference to the store and copies nothing, so changes made through
            // the view show up in the store at once.
            return new PrefixedConfigView(
                store, FormatVariableKey(variable));
        }

        /// <summary>
        /// Returns a prefixed view on <paramref name="store"/> for an index.
        /// </summary>
        /// <param name="store">The configuration variable store.</param>
        /// <param name="index">The index.</param>
        /// <returns><see cref="IStringTable"/> instance.</returns>
        public static IStringTable CreateViewByIndex(
            ConfigStore store,
            uint index)
        {
            if (EcResources.Logger.InternalError.AssertArgument(
                store != null, Messages.CFG_ARG_STORE()))
            {
                return null;
            }

            return new PrefixedConfigView(store, FormatIndexKey(index));
        }

        /// <summary>
        /// Creates variable suffix string.
        /// </summary>
        /// <param name="variable">Variable.</param>
        /// <returns>Suffix string.</returns>
        public static string FormatVariableKey(EcSlaveCfgVariables.Variable variable)
        {
            if (EcResources.Logger.InternalError.AssertArgument(
                variable != null, Messages.CFG_ARG_VARIABLE()))
            {
                // A null variable yields a null suffix. A view built from it would still produce
                // keys, with an empty part in the middle.
                return null;
            }

            return string.Format(
                Messages.SUFFIX_PROCESS_DATA_MAPPING_FORMAT(),
                variable.PdoIndex,
                variable.PdoEntryIndex,
                variable.PdoEntrySubIndex);
        }

        /// <summary>
        /// Creates index suffix string.
        /// </summary>
        /// <param name="command">Index.</param>
        /// <returns>Suffix string.</returns>
        public static string FormatIndexKey(uint command)
        {
            return string.Format(
                Messages.SUFFIX_MASTER_COMMAND_MAPPING_FORMAT(),
                command);
        }

        /// <summary>
        /// Check if variable is one of the known variables.
        /// </summary>
        /// <param name="name">Variable name.</param>
        /// <returns>Boolean value, true if variable is in list.</returns>
        public bool HasEntry(string name)
        {
            if (EcResources.Logger.InternalError.AssertArgument(
                name != null, Messages.CFG_ARG_VARIABLE_NAME()))
            {
                return false;
            }

            return this.m_workstructure.ContainsKey(name);
        }

        /// <summary>
        /// Adds a new variable to the list of known variables with an initial value.
        /// </summary>
        /// <param name="name"> Variable name. </param>
        /// <param name="value"> Variable initial value. </param>
        public void AddEntry(string name, string value)
        {
            if (EcResources.Logger.InternalError.AssertArgument(
                name != null, Messages.IEC_ARG_ADD_VARIABLE_NAME()))
            {
                return;
            }

            if (EcResources.Logger.InternalError.AssertArgument(
                value != null, Messages.IEC_ARG_VARIABLE_VALUE()))
            {
                return;
            }

            // Dictionary.Add throws when the name already exists. Use SetEntry to overwrite an
            // existing value.
            this.m_workstructure.Add(name, value);
        }

        /// <summary>
        /// Removes variable from list of known variables.
        /// </summary>
        /// <param name="name"> Variable name. </param>
        public void RemoveEntry(string name)
        {
            if (EcResources.Logger.InternalError.AssertArgument(
                name != null, Messages.CFG_ARG_ID()))
            {
                return;
            }

            if (this.m_workstructure.ContainsKey(name))
            {
                this.m_workstructure.Remove(name);
            }
        }

        /// <summary>
        /// Removes all variables that don't belong to a prefixed view. Simply removes each individual
        /// variable in turn.
        /// </summary>
        public void Clear()
        {
            // GetKeys returns a new array, so removing entries inside this loop does not change
            // the collection being walked. Prefixed keys are not in that array, so view variables
            // survive.
            foreach (string name in this.GetKeys())
            {
                this.RemoveEntry(name);
            }
        }

        /// <summary>
        /// Returns number of defined variables.
        /// </summary>
        /// <returns> Number of units, 0 or larger. </returns>
        public int GetCount()
        {
            // This counts every variable, prefixed ones included, so it can differ from the length
            // of GetKeys.
            return this.m_workstructure.Count;
        }

        /// <summary>
        /// Removes all variables.
        /// </summary>
        public void Flush()
        {
            // Unlike Clear, this removes the variables of all views as well.
            this.m_workstructure.Clear();
        }

        /// <summary>
        /// Reads all variables from configuration file to runtime list.
        /// </summary>
        /// <param name="variables"> List of variable value pairs. </param>
        public void LoadFromKeyValues(List<System.Collections.Generic.KeyValuePair<string, string>> variables)
        {
            if (EcResources.Logger.InternalError.AssertListArgument(variables
                                                                 , Messages.IEC_ARG_VARIABLES()))
            {
                return;
            }

            // Clearing first makes the list replace the whole store, prefixed view variables
            // included, instead of merging into it.
            this.m_workstructure.Clear();

            foreach (System.Collections.Generic.KeyValuePair<string, string> variable in variables)
            {
                // Dictionary.Add throws on a duplicate key. A list that repeats a name fails part
                // way through, after the old content has already been cleared.
                this.m_workstructure.Add(variable.Key, variable.Value);
            }
        }

        /// <summary>
        /// Reads the variables of one section from configuration file to runtime list.
        /// </summary>
        /// <param name="pdoIndex">The section index.</param>
        /// <param name="variables"> List of sections. </param>
        public void LoadSection(uint pdoIndex, List<EcConfiguration.KeyValue<uint, List<EcConfiguration.KeyValue<string, string>>>> variables)
        {
            if (EcResources.Logger.InternalError.AssertListArgument(
                variables, Messages.IEC_ARG_VARIABLES()))
            {
                return;
            }

            // The store is cleared before the lookup. When no section matches pdoIndex, the store
            // ends up empty.
            this.m_workstructure.Clear();

            foreach (EcConfiguration.KeyValue<uint, List<EcConfiguration.KeyValue<string, string>>> pdo in variables)
            {
                if (pdo.Key == pdoIndex)
                {
                    foreach (
                        EcConfiguration.KeyValue<string, string> variable in
                            pdo.Value)
                    {
                        // A key given more than once in the section keeps its first value. A later
                        // entry replaces it only when its value is not empty.
                        if (this.m_workstructure.ContainsKey(variable.Key))
                        {
                            if (variable.Value.Length > 0)
                            {
                                this.m_workstructure[variable.Key] = variable.Value;
                            }
                        }
                        else
                        {
                            this.m_workstructure.Add(variable.Key, variable.Value);
                        }
                    }

                    // Only the first section whose key equals pdoIndex is read. Later sections
                    // with the same index are ignored.
                    break;
                }
            }
        }

        /// <summary>
        /// Reads all variables from configuration list to runtime list.
        /// </summary>
        /// <param name="variables"> List of variable value pairs. </param>
        public void LoadFromKeyValues(List<EcConfiguration.KeyValue<string, string>> variables)
        {
            if (EcResources.Logger.InternalError.AssertListArgument(variables
                                                                 , Messages.IEC_ARG_VARIABLES()))
            {
                return;
            }

            this.m_workstructure.Clear();

            foreach (EcConfiguration.KeyValue<string, string> variable in variables)
            {
                this.m_workstructure.Add(variable.Key, variable.Value);
            }
        }

        /// <summary>
        /// Writes all variables from runtime list to configuration file.
        /// </summary>
        /// <param name="variables"> List of variable value pairs. </param>
        public void ExportKeyValues(List<System.Collections.Generic.KeyValuePair<string, string>> variables)
        {
            if (EcResources.Logger.InternalError.AssertArgument(variables != null
                                                             , Messages.IEC_ARG_VARIABLE_LIST()))
            {
                return;
            }

            // Every variable is exported, prefixed ones included, so export followed by load
            // restores the views too. The list is appended to, not cleared first.
            foreach (System.Collections.Generic.KeyValuePair<string, string> variable in this.m_workstructure)
            {
                variables.Add(new System.Collections.Generic.KeyValuePair<string, string>(variable.Key, variable.Value));
            }
        }

        /// <summary>
        /// Writes all variables from runtime list as one section to configuration file.
        /// </summary>
        /// <param name="pdoIndex">The section index.</param>
        /// <param name="variables"> List of sections. </param>
        public void ExportSection(uint pdoIndex, List<EcConfiguration.KeyValue<uint, List<EcConfiguration.KeyValue<string, string>>>> variables)
        {
            if (EcResources.Logger.InternalError.AssertArgument(
                variables != null, Messages.IEC_ARG_VARIABLE_LIST()))
            {
                return;
            }

            List<EcConfiguration.KeyValue<string, string>> l_variables =
                new List<EcConfiguration.KeyValue<string, string>>();

            foreach (System.Collections.Generic.KeyValuePair<string, string> variable in this.m_workstructure)
            {
                l_variables.Add(
                    new EcConfiguration.KeyValue<string, string>(variable.Key, variable.Value));
            }

            // An empty store adds no section at all. A later LoadSection for this index then finds
            // nothing and leaves the store empty.
            if (l_variables.Count > 0)
            {
                variables.Add(
                    new EcConfiguration.KeyValue<uint, List<EcConfiguration.KeyValue<string, string>>>(
                        pdoIndex, l_variables));
            }
        }

        /// <summary>
        /// Writes all variables from runtime list to configuration file.
        /// </summary>
        /// <param name="variables"> List of variable value pairs. </param>
        public void ExportKeyValues(List<EcConfiguration.KeyValue<string, string>> variables)
        {
            if (EcResources.Logger.InternalError.AssertArgument(variables != null
                                                             , Messages.IEC_ARG_VARIABLE_LIST()))
            {
                return;
            }

            foreach (System.Collections.Generic.KeyValuePair<string, string> variable in this.m_workstructure)
            {
                variables.Add(new EcConfiguration.KeyValue<string, string>(variable.Key, variable.Value));
            }
        }

        #endregion Properties

        /// <summary>
        /// View on a <see cref="ConfigStore"/> that prefixes every variable name.
        /// </summary>
        public class PrefixedConfigView : IStringTable
        {
            /// <summary>
            /// Separator between the parts of a variable name.
            /// </summary>
            public static string Separator = Messages.CFG_KEY_SEPARATOR();

            /// <summary>
            /// Prefix shared by all variables of prefixed views.
            /// </summary>
            public static string RootPrefix = string.Concat(Messages.CFG_ROOT_PREFIX(), Separator);

            private readonly ConfigStore m_store;

            private readonly string m_prefix;

            /// <summary>
            /// Creates a view on <paramref name="store"/> with the given prefix.
            /// </summary>
            /// <param name="store">The underlying store.</param>
            /// <param name="prefix">The prefix of this view.</param>
            public PrefixedConfigView(ConfigStore store, string prefix)
            {
                this.m_store = store;
                this.m_prefix = prefix;
            }

            /// <summary>
            /// Gets single variable.
            /// </summary>
            /// <param name="name"> Name of variable. </param>
            /// <returns> Value of given variable. </returns>
            public string GetEntry(string name)
            {
                return this.m_store.GetEntry(this.BuildKey(name));
            }

            /// <summary>
            /// Sets single variable.
            /// </summary>
            /// <param name="name"> Name of variable. </param>
            /// <param name="value"> Value of variable. </param>
            public void SetEntry(string name, string value)
            {
                this.m_store.SetEntry(this.BuildKey(name), value);
            }

            /// <summary>
            /// Gets the names of all variables of this view, without prefix.
            /// </summary>
            /// <returns>Array of variable names.</returns>
            public string[] GetKeys()
            {
                // Reads the store's private dictionary directly. This works only because the view
                // is nested in ConfigStore, and it is why GetKeys here can see the prefixed names
                // that ConfigStore.GetKeys leaves out.
                Dictionary<string, string>.KeyCollection l_keys = this.m_store.m_workstructure.Keys;
                List<string> l_names = new List<string>();
                // Building the key for an empty name gives the full prefix of this view, root
                // prefix plus view prefix plus separator. Every matching key starts with this
                // string.
                string l_prefix = this.BuildKey(Messages.EMPTY_STRING());

                foreach (string l_name in l_keys)
                {
                    if (l_name.StartsWith(l_prefix))
                    {
                        // Replace removes every occurrence of the prefix, not only the leading
                        // one. A name that holds the prefix text again later on comes back
                        // shortened.
                        l_names.Add(l_name.Replace(l_prefix, Messages.EMPTY_STRING()));
                    }
                }

                return l_names.ToArray();
            }

            /// <summary>
            /// Check if variable is one of the known variables.
            /// </summary>
            /// <param name="name">Variable name.</param>
            /// <returns>Boolean value, true if variable is in list.</returns>
            public bool HasEntry(string name)
            {
                return this.m_store.HasEntry(this.BuildKey(name));
            }

            /// <summary>
            /// Removes variable from list of known variables.
            /// </summary>
            /// <param name="name"> Variable name. </param>
            public void RemoveEntry(string name)
            {
                string l_key = this.BuildKey(name);
                // The check avoids the null assert in the store, because the built key is never
                // null. The store's RemoveEntry tolerates missing names anyway.
                if (this.m_store.HasEntry(l_key))
                {
                    this.m_store.RemoveEntry(l_key);
                }
            }

            /// <summary>
            /// Removes all variables of this view.
            /// </summary>
            public void Clear()
            {
                foreach (string name in this.GetKeys())
                {
                    this.RemoveEntry(name);
                }
            }

            /// <summary>
            /// Clears the underlying store.
            /// </summary>
            public void Flush()
            {
                // This calls ConfigStore.Clear, which removes only the unprefixed variables. The
                // variables of this view and of every other view stay in the store.
                this.m_store.Clear();
            }

            private string BuildKey(string name)
            {
                // Keys have the shape root prefix, view prefix, separator, name.
                // ConfigStore.GetKeys relies on the root prefix at the start to tell view
                // variables from plain ones.
                return RootPrefix + this.m_prefix + Separator + name;
            }
        }
    }
}
