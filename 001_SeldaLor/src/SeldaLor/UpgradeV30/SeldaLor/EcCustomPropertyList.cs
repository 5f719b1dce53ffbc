namespace SeldaLor.UpgradeV30.SeldaLor
{

	using System.Collections.Generic;
	using System;

	/// <summary>
	/// Flat store of named properties. Nested views for slots and process variables share it by
	/// prefixing their keys, so the total count includes their entries.
	/// </summary>
	public class EcCustomPropertyList : IEcCustomPropertyList
	{
		private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

		public string this[string id]
		{
			get
			{
				// When the assertion reports a fault, the getter returns the empty-text result and
				// adds nothing.
				if (EcResources.Logger.InternalError.AssertArgument(id != null, za.aoq.Ra()))
				{
					return za.aoq.d();
				}
				// do NOT use TryGetValue(), we want to create the value 'on demand'
				// while enumerating the collection with foreach(), we will not enter 'set'
				if (false == ContainsKey(id))
				{
					// A missing key is stored on read, so a plain read also grows the collection
					// and ends up in the serialized output.
					this.properties.Add(id, za.aoq.d());
				}
				return this.properties[id];
			}
			set
			{
				if (EcResources.Logger.InternalError.AssertArgument(id != null, za.aoq.RB()))
				{
					return;
				}
				this.properties[id] = value;
			}
		}

		public string[] Keys
		{
			get
			{
				Dictionary<string, string>.KeyCollection keys = this.properties.Keys;
				List<string> keysFiltered = new List<string>();
				foreach (string key in keys)
				{
					// filter private keys
					if (key.StartsWith(EcCustomPropertyList.NestedList.InternalKeyPrefix))
					{
						continue;
					}
					keysFiltered.Add(key);
				}

				// always return a copy only
				// so no 'foreach(string id in Keys) { Remove(id) }' will happen
				return keysFiltered.ToArray();
			}
		}

		public static IEcCustomPropertyList CreateVariablesHelper(EcCustomPropertyList customPropertyList,
			EcSlaveCfgVariables.Variable processVariable)
		{
			if (EcResources.Logger.InternalError.AssertArgument(customPropertyList != null, za.aoq.Rb()))
			{
				return null;
			}
			if (EcResources.Logger.InternalError.AssertArgument(processVariable != null, za.aoq.RC()))
			{
				return null;
			}

			// The nested view writes through to the same dictionary, so changes through it are
			// seen in the parent and are saved with it.
			return new EcCustomPropertyList.NestedList(customPropertyList,
				CreateVariablesName(processVariable));
		}

		public static IEcCustomPropertyList CreateMdpSlavesHelper(EcCustomPropertyList customPropertyList,
			uint slotNr)
		{
			if (EcResources.Logger.InternalError.AssertArgument(customPropertyList != null, za.aoq.Rc()))
			{
				return null;
			}

			return new EcCustomPropertyList.NestedList(customPropertyList,
				CreateMdpSlavesName(slotNr));
		}

		/// <summary>
		/// Returns null when the assertion fails, and callers using the result as a key must be
		/// able to handle that.
		/// </summary>
		public static string CreateVariablesName(EcSlaveCfgVariables.Variable processVariable)
		{
			if (EcResources.Logger.InternalError.AssertArgument(processVariable != null, za.aoq.RD()))
			{
				return null;
			}

			// create a key, based upon the pdo infos.
			// these are 3 unique numbers, so no collisions will popup
			return string.Format(za.aoq.Rd(),
				processVariable.PdoIndex, processVariable.PdoEntryIndex, processVariable.PdoEntrySubIndex);
		}

		/// <summary>
		/// Each slot number gives its own root name, so each slot's properties stay apart.
		/// </summary>
		public static string CreateMdpSlavesName(uint slotNr)
		{
			return string.Format(za.aoq.RE(), slotNr);
		}

		public bool ContainsKey(string id)
		{
			// id = null doesn't make any sense, because this isn't a TryGetValue()
			// where 'null' can be used to return the value from another source
			if (EcResources.Logger.InternalError.AssertArgument(id != null, za.aoq.Re()))
			{
				return false;
			}
			return this.properties.ContainsKey(id);
		}

		public void Add(string key, string value)
		{
			if (EcResources.Logger.InternalError.AssertArgument(key != null, za.aoq.Lw()))
			{
				return;
			}
			if (EcResources.Logger.InternalError.AssertArgument(value != null, za.aoq.LX()))
			{
				return;
			}
			// Dictionary.Add throws on a duplicate key; the indexer setter overwrites instead.
			this.properties.Add(key, value);
		}

		public void Remove(string key)
		{
			if (EcResources.Logger.InternalError.AssertArgument(key != null, za.aoq.RF()))
			{
				return;
			}
			// Removing a missing key does nothing.
			if (this.properties.ContainsKey(key))
			{
				this.properties.Remove(key);
			}

		}

		public void Clear()
		{
			// always create a copy only
			string[] keys = Keys;
			// Works on a copy of the keys because removing while enumerating the live dictionary
			// would throw.
			foreach (string key in keys)
			{
				Remove(key);
			}
		}


		/// <summary>
		/// Includes hidden nested keys, unlike Keys.
		/// </summary>
		public int CountAll()
		{
			return this.properties.Count;
		}

		public void ClearAll()
		{
			this.properties.Clear();
		}

		/// <summary>
		/// A view over the parent's dictionary that sees only the keys beginning with the internal
		/// prefix, its own root name and the separator.
		/// </summary>
		public class NestedList : IEcCustomPropertyList
		{
			public static string InternalKeySeparator = za.aoq.Rk();
			public static string InternalKeyPrefix = za.aoq.vi() + InternalKeySeparator;

			private readonly EcCustomPropertyList customPropertyList;
			private readonly string rootName;

			public string this[string id]
			{
				get
				{
					return this.customPropertyList[Internal(id)];
				}
				set
				{
					this.customPropertyList[Internal(id)] = value;
				}
			}

			public string[] Keys
			{
				get
				{
					Dictionary<string, string>.KeyCollection keys = this.customPropertyList.properties.Keys;
					List<string> keysFiltered = new List<string>();
					// With an empty id, Internal gives exactly this view's key prefix.
					string filter = Internal(za.aoq.d());
					foreach (string key in keys)
					{
						if (key.StartsWith(filter))
						{
							// Replace removes every occurrence of the prefix, not only the leading
							// one, so an id that contains the prefix again is shortened further.
							keysFiltered.Add(key.Replace(filter, za.aoq.d()));
						}
					}

					// always return a copy only
					// so no 'foreach(string id in Keys) { Remove(id) }' will happen
					return keysFiltered.ToArray();
				}
			}

			#region Methods

			public NestedList(EcCustomPropertyList customPropertyList,
				string rootName)
			{
				this.customPropertyList = customPropertyList;
				this.rootName = rootName;
			}

			public bool ContainsKey(string id)
			{
				return this.customPropertyList.ContainsKey(Internal(id));
			}

			public void Remove(string key)
			{
				string internalKey = Internal(key);
				if (this.customPropertyList.ContainsKey(internalKey))
				{
					this.customPropertyList.Remove(internalKey);
				}

			}

			public void Clear()
			{
				// always create a copy only
				string[] keys = Keys;
				foreach (string key in keys)
				{
					this.Remove(key);
				}
			}


			/// <summary>
			/// Removes all of this view's own entries; the parent's other keys are kept.
			/// </summary>
			public void ClearAll()
			{
				this.Clear();
			}

			private string Internal(string id)
			{
				// The separator after rootName keeps root "1" from matching keys under root "10".
				return EcCustomPropertyList.NestedList.InternalKeyPrefix + rootName + EcCustomPropertyList.NestedList.InternalKeySeparator + id;
			}

			#endregion // Methods
		}



		#region Serializing

		public void DeserializeXml(List<KeyValuePair<string, string>> customPropertyList)
		{
			if (EcResources.Logger.InternalError.AssertListArgument(customPropertyList, za.aoq.Rf()))
			{
				return;
			}

			// Replaces all existing content, hidden nested keys included. A duplicate key in the
			// input makes Add throw after the clear, leaving the list partly filled.
			this.properties.Clear();
			foreach (KeyValuePair<string, string> prop in customPropertyList)
			{
				// the value in keyvalueprop can't contain a value
				// "<BusCfgCustomProperty ID=\"Description\" />"
				// "<BusCfgCustomProperty ID=\"Description\" Value=\"Test\" />"
				// so no 'if (prop.Value.Length > 0) checks ...
				this.properties.Add(prop.Key, prop.Value);
			}
		}

		public void DeserializeXml(uint uniqueSlaveId, List<EcConfiguration.KeyValue<uint, List<EcConfiguration.KeyValue<string, string>>>> customPropertyList)
		{
			if (EcResources.Logger.InternalError.AssertListArgument(customPropertyList, za.aoq.Rf()))
			{
				return;
			}

			this.properties.Clear();
			foreach (EcConfiguration.KeyValue<uint, List<EcConfiguration.KeyValue<string, string>>> prop in customPropertyList)
			{
				// is this slave config?
				if (prop.Key == uniqueSlaveId)
				{
					foreach (EcConfiguration.KeyValue<string, string> kv in prop.Value)
					{
						// prop.Value can contain kv.Key with kv.Value.Length = 0 (e.g. ID and Description)
						// if we get two kv.Key, the last one will win (e.g. last Description overwrites the previous)
						if (this.properties.ContainsKey(kv.Key))
						{
							// have kv.Key, last one overwrites if value pair isn't empty
							if (kv.Value.Length > 0)
							{
								this.properties[kv.Key] = kv.Value;
							}
						}
						else
						{
							// kv.Key not found
							this.properties.Add(kv.Key, kv.Value);
						}
					}
					break;
				}
			}
		}

		public void DeserializeXml(List<EcConfiguration.KeyValue<string, string>> customPropertyList)
		{
			if (EcResources.Logger.InternalError.AssertListArgument(customPropertyList, za.aoq.Rf()))
			{
				return;
			}

			this.properties.Clear();
			foreach (EcConfiguration.KeyValue<string, string> prop in customPropertyList)
			{
				// the value in keyvalueprop can't contain a value
				// "<BusCfgCustomProperty ID=\"Description\" />"
				// "<BusCfgCustomProperty ID=\"Description\" Value=\"Test\" />"
				// so no 'if (prop.Value.Length > 0) checks ...
				this.properties.Add(prop.Key, prop.Value);
			}
		}

		public void SerializeToXml(List<KeyValuePair<string, string>> customPropertyList)
		{
			if (EcResources.Logger.InternalError.AssertArgument(customPropertyList != null, za.aoq.RG()))
			{
				return;
			}

			foreach (KeyValuePair<string, string> prop in this.properties)
			{
				customPropertyList.Add(new KeyValuePair<string, string>(prop.Key, prop.Value));
			}
		}

		public void SerializeToXml(uint uniqueSlaveId, List<EcConfiguration.KeyValue<uint, List<EcConfiguration.KeyValue<string, string>>>> customPropertyList)
		{
			if (EcResources.Logger.InternalError.AssertArgument(customPropertyList != null, za.aoq.RG()))
			{
				return;
			}

			List<EcConfiguration.KeyValue<string, string>> listOfkv = new List<EcConfiguration.KeyValue<string, string>>();

			// consider an empty 'BusCfgCustomProperty' element always as a child node:
			//  in 'SlaveCfg' a 'BusCfgCustomProperty' element with an empty 'ID' value is created by the
			//  reading class (since this element must be always present in the xml file and is deserialized
			//  directly, not via a list)
			//  in 'MasterCfg' it doesn't matter how such a node is named, since it is always (becomes via
			//  this use case) a child node
			foreach (KeyValuePair<string, string> prop in this.properties)
			{
				// don't modify or replace the values or keys here ...
				listOfkv.Add(new EcConfiguration.KeyValue<string, string>(prop.Key, prop.Value));
			}

			// A slave with no properties writes no block, so reading it back finds no match and
			// leaves the list empty.
			if (listOfkv.Count > 0)
			{
				customPropertyList.Add(new EcConfiguration.KeyValue<uint, List<EcConfiguration.KeyValue<string, string>>>(
					uniqueSlaveId, listOfkv));
			}
		}

		public void SerializeToXml(List<EcConfiguration.KeyValue<string, string>> customPropertyList)
		{
			if (EcResources.Logger.InternalError.AssertArgument(customPropertyList != null, za.aoq.RG()))
			{
				return;
			}

			foreach (KeyValuePair<string, string> prop in this.properties)
			{
				// don't modify or replace the values or keys here ...
				customPropertyList.Add(new EcConfiguration.KeyValue<string, string>(prop.Key, prop.Value));
			}
		}

		#endregion // Serializing

	}
}
