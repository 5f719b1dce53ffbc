/*
 * Lets up to 256 module slots, CoE objects 4096 to 4351, be bound to data types from the slave's
 * active description, and writes the chosen layout back as a binary category table plus a slot
 * string. IsSupported seeds placeholder PDO definitions for those slots. Prepare builds or reuses
 * a per-slave-type snapshot of slot objects and selectable data types, then restores the current
 * choices into CoeDictionary.ObjectValues. RequiresSync reads those ObjectValues to decide between
 * restoring the mapping from the choices and rebuilding it from the slave's own variables, so
 * Prepare must run first. Both paths end in WriteCategoryTable, which stores hex chunks, counters
 * and the slot string in named entries of the slave's XML source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Diagnostics;
using App.Engine;
using App.Engine.Codec;
using App.Engine.Models;
using EcEniEngine;
using Topology;

namespace App.Ethercat.Configuration
{
	/// <summary>
	/// Mode handler that works entirely through the SlaveConfiguration2 instance it is given,
	/// reading and writing its entries, description and CoE dictionary.
	/// </summary>
	class EniSlaveConfigurator : SlaveConfiguration2.SlaveModeHandler
	{
		/// <summary>
		/// Eight slot templates built by the static constructor; Prepare turns each one whose
		/// direction and type name match some data type into a selectable profile.
		/// </summary>
		private static readonly ObjectDefault[] objectDefaults;

		/// <summary>
		/// Configuration whose entries, active description and CoE dictionary every instance method
		/// reads and changes.
		/// </summary>
		private readonly SlaveConfiguration2 configuration;

		/// <summary>
		/// In-memory form of the binary category table; each entry is 48 bytes on the wire, 28
		/// bytes of fields followed by 20 zero bytes.
		/// </summary>
		private class EepromCategoryTable
		{
			private List<EepromCategoryEntry> entries;

			public List<EepromCategoryEntry> Entries
			{
				get { return this.entries; }
				private set { this.entries = value; }
			}

			public EepromCategoryTable()
			{
				this.Entries = new List<EepromCategoryEntry>();
			}

			/// <summary>
			/// Writes the fields in declaration order, so 4+2+2+4+4+4+4+2+2 = 28 bytes per entry,
			/// then pads to 48. Returns null when there are no entries, so callers that always add
			/// entries get a non-null array.
			/// </summary>
			public byte[] ToBytes()
			{
				if (this.Entries.Count == 0)
				{
					return null;
				}
				byte[] result;
				using (BinaryWriter binaryWriter = new BinaryWriter(new MemoryStream()))
				{
					foreach (EepromCategoryEntry current in this.Entries)
					{
						binaryWriter.Write(current.Header);
						binaryWriter.Write(current.Number);
						binaryWriter.Write(current.Kind);
						binaryWriter.Write(current.ObjectIndex);
						binaryWriter.Write(current.ObjectSubIndex);
						binaryWriter.Write(current.Flags);
						binaryWriter.Write(current.Offset);
						binaryWriter.Write(current.Count);
						binaryWriter.Write(current.Reserved);
						// The padding keeps every entry at 48 bytes, the stride LoadFromBytes and
						// WriteCategoryTable both assume.
						binaryWriter.Write(new byte[20]);
					}
					if (binaryWriter.BaseStream.Length == 0)
					{
						result = null;
					}
					else
					{
						result = ((MemoryStream)binaryWriter.BaseStream).ToArray();
					}
				}
				return result;
			}

			/// <summary>
			/// Text containing a space goes through HexToBytes, and text without one goes through
			/// HexToBytesSafe, before the same byte parse.
			/// </summary>
			public void LoadFromText(string text)
			{
				this.LoadFromBytes((text.IndexOf(' ') != -1) ? Topology.ValueConverter.HexToBytes(text) : Topology.ValueConverter.HexToBytesSafe(text));
			}

			/// <summary>
			/// Expects a 16-bit little-endian header holding entries × 15, as WriteCategoryTable
			/// writes it, followed by 48-byte entries. Existing entries are discarded first.
			/// </summary>
			public void LoadFromBytes(byte[] data)
			{
				using (BinaryReader binaryReader = new BinaryReader(new MemoryStream(data)))
				{
					this.Entries.Clear();
					// Example: a header of 210 gives 210 / 15 = 14 entries; any remainder of the
					// division is dropped.
					uint count = (uint)binaryReader.ReadUInt16() / 15u;
					for (int index = 0; index < count; index++)
					{
						// Stops early on truncated data, so a header that promises more entries
						// than the bytes hold yields only the complete ones.
						if (binaryReader.BaseStream.Position + 48L > binaryReader.BaseStream.Length)
						{
							break;
						}
						EepromCategoryEntry entry = new EepromCategoryEntry();
						entry.Header = binaryReader.ReadUInt32();
						entry.Number = binaryReader.ReadUInt16();
						entry.Kind = binaryReader.ReadUInt16();
						entry.ObjectIndex = binaryReader.ReadUInt32();
						entry.ObjectSubIndex = binaryReader.ReadUInt32();
						entry.Flags = binaryReader.ReadUInt32();
						entry.Offset = binaryReader.ReadUInt32();
						entry.Count = binaryReader.ReadUInt16();
						entry.Reserved = binaryReader.ReadUInt16();
						// Skips the 20 padding bytes so the next read starts at the next 48-byte
						// boundary.
						binaryReader.ReadBytes(20);
						this.Entries.Add(entry);
					}
				}
			}

			/// <summary>
			/// Equal only when both tables have the same count and the entries match field by field
			/// in the same order; entry order matters.
			/// </summary>
			public static bool AreEqual(EepromCategoryTable first, EepromCategoryTable second)
			{
				bool result;
				if (first.Entries.Count != second.Entries.Count)
				{
					result = false;
				}
				else
				{
					for (int index = 0; index < first.Entries.Count; index++)
					{
						if (!EepromCategoryEntry.AreEqual(first.Entries[index], second.Entries[index]))
						{
							result = false;
							return result;
						}
					}
					result = true;
				}
				return result;
			}

			/// <summary>
			/// One table row; the fields carry no meaning here beyond their width and their
			/// position in the serialized layout.
			/// </summary>
			public class EepromCategoryEntry
			{
				private uint header;

				private ushort number;

				private ushort kind;

				private uint objectIndex;

				private uint objectSubIndex;

				private uint flags;

				private uint offset;

				private ushort count;

				private ushort reserved;

				public uint Header
				{
					get { return this.header; }
					set { this.header = value; }
				}

				public ushort Number
				{
					get { return this.number; }
					set { this.number = value; }
				}

				public ushort Kind
				{
					get { return this.kind; }
					set { this.kind = value; }
				}

				public uint ObjectIndex
				{
					get { return this.objectIndex; }
					set { this.objectIndex = value; }
				}

				public uint ObjectSubIndex
				{
					get { return this.objectSubIndex; }
					set { this.objectSubIndex = value; }
				}

				public uint Flags
				{
					get { return this.flags; }
					set { this.flags = value; }
				}

				public uint Offset
				{
					get { return this.offset; }
					set { this.offset = value; }
				}

				public ushort Count
				{
					get { return this.count; }
					set { this.count = value; }
				}

				public ushort Reserved
				{
					get { return this.reserved; }
					set { this.reserved = value; }
				}

				/// <summary>
				/// Compares all nine fields and ignores the padding, which is never kept in memory.
				/// </summary>
				public static bool AreEqual(EepromCategoryEntry first, EepromCategoryEntry second)
				{
					bool result;
					if (first.Header != second.Header)
					{
						result = false;
					}
					else if (first.Number != second.Number)
					{
						result = false;
					}
					else if (first.Kind != second.Kind)
					{
						result = false;
					}
					else if (first.ObjectIndex != second.ObjectIndex)
					{
						result = false;
					}
					else if (first.ObjectSubIndex != second.ObjectSubIndex)
					{
						result = false;
					}
					else if (first.Flags != second.Flags)
					{
						result = false;
					}
					else if (first.Offset != second.Offset)
					{
						result = false;
					}
					else if (first.Count != second.Count)
					{
						result = false;
					}
					else if (first.Reserved != second.Reserved)
					{
						result = false;
					}
					else
					{
						result = true;
					}
					return result;
				}
			}
		}

		/// <summary>
		/// Template for one slot profile: its display name, whether it selects input or output data
		/// types, and the data type name it must match.
		/// </summary>
		private class ObjectDefault
		{
			private string name;

			private bool isInput;

			private string targetName;

			public string Name
			{
				get { return this.name; }
				set { this.name = value; }
			}

			public bool IsInput
			{
				get { return this.isInput; }
				set { this.isInput = value; }
			}

			public string TargetName
			{
				get { return this.targetName; }
				set { this.targetName = value; }
			}
		}

		public EniSlaveConfigurator(SlaveConfiguration2 configuration)
		{
			this.configuration = configuration;
		}

		/// <summary>
		/// True when entry (1,1) already holds the marker from Localization.Messages.T(). If not,
		/// but Prepare restored at least one slot choice, it writes that marker first and reports
		/// true; otherwise false. This call can therefore change the configuration.
		/// </summary>
		private bool HasAssignedModules()
		{
			string text = this.configuration.GetPdoEntryValue(1u, 1u);
			bool result;
			if (text != null && text.Equals(Localization.Messages.T()))
			{
				result = true;
			}
			else if (this.configuration.CoeDictionary.ObjectValues.Count > 0)
			{
				// Persisting the marker makes later calls take the first branch even if
				// ObjectValues is emptied afterwards.
				this.configuration.SetEntryValueByIndex(1u, 1u, Localization.Messages.T(), true);
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Ready only when entry (1,0), not (1,1), holds the same marker string.
		/// </summary>
		public override bool IsReady()
		{
			string text = this.configuration.GetPdoEntryValue(1u, 0u);
			return text != null && text.Equals(Localization.Messages.T());
		}

		/// <summary>
		/// Always reports support; its real work is the side effects on ValidationFlags and,
		/// possibly, on the description's PDO definitions.
		/// </summary>
		public override bool IsSupported()
		{
			this.configuration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Standard);
			this.configuration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Checked);
			this.configuration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Mapped);
			this.configuration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Unchecked);
			this.configuration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Sized);
			// Placeholders are added only when no definition has index 4096, so a second call, or
			// a description that already defines the slots, gets no duplicates. Each of the 256
			// added PDOs, 4096 + n, holds two disabled 32-bit entries.
			if (this.configuration.ActiveDescription.PdoDefinitions.All((SlaveConfiguration2.DeviceDescriptionLoader.PdoDefinition obj) => obj.Index != 4096u))
			{
				for (uint num = 0u; num < 256u; num += 1u)
				{
					SlaveConfiguration2.DeviceDescriptionLoader.PdoDefinition pdo = new SlaveConfiguration2.DeviceDescriptionLoader.PdoDefinition();
					pdo.Index = 4096u + num;
					pdo.Name = string.Format(Localization.Messages.aea(), num);
					pdo.IsMandatory = false;
					List<SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry> firstEntries = pdo.Entries;
					SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry entry = new SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry();
					entry.Pdo = pdo;
					entry.Name = Localization.Messages.aCb();
					entry.DataType = Localization.Messages.QD();
					entry.BitSize = 32u;
					entry.DisplayName = Localization.Messages.KA();
					entry.Description = Localization.Messages.S();
					entry.Unit = Localization.Messages.N();
					entry.IsEnabled = false;
					firstEntries.Add(entry);
					List<SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry> secondEntries = pdo.Entries;
					entry = new SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry();
					entry.Pdo = pdo;
					entry.Name = Localization.Messages.aCC();
					entry.DataType = Localization.Messages.QD();
					entry.BitSize = 32u;
					entry.DisplayName = Localization.Messages.KA();
					entry.Description = Localization.Messages.S();
					entry.Unit = Localization.Messages.N();
					entry.IsEnabled = false;
					secondEntries.Add(entry);
					this.configuration.ActiveDescription.PdoDefinitions.Add(pdo);
				}
			}
			return true;
		}

		public override void Prepare()
		{
			// The snapshot is cached per slave type, so every slave of one type shares the
			// objects, profiles and value map built by the first Prepare.
			SlaveConfiguration2.ConfigStore.CoeSnapshot snapshot = SlaveConfiguration2.ConfigStore.GetInstance().GetSection(this.configuration.Slave.Type);
			if (snapshot == null)
			{
				string text = this.configuration.Slave.Type;
				List<SlaveConfiguration2.CoeObject> list = new List<SlaveConfiguration2.CoeObject>();
				for (uint num = 0u; num < 256u; num += 1u)
				{
					// Tag holds the slot number 0–255 and Index its object, 4096 + slot; the
					// restore loop below looks objects up by Tag.
					SlaveConfiguration2.CoeObject coeObject = new SlaveConfiguration2.CoeObject();
					coeObject.Tag = num;
					coeObject.Index = 4096u + num;
					coeObject.Name = string.Format(Localization.Messages.aeb(), num);
					list.Add(coeObject);
				}
				Dictionary<uint, SlaveConfiguration2.CoeProperty> dictionary = new Dictionary<uint, SlaveConfiguration2.CoeProperty>();
				List<SlaveConfiguration2.CoeProfile> list2 = new List<SlaveConfiguration2.CoeProfile>();
				// Every template is tried against every data type in the description, so a data
				// type can appear under at most one input and one output template whose TargetName
				// equals its TypeName.
				ObjectDefault[] array = EniSlaveConfigurator.objectDefaults;
				foreach (ObjectDefault objectDefault in array)
				{
					SlaveConfiguration2.CoeProfile profile = new SlaveConfiguration2.CoeProfile();
					profile.Name = objectDefault.Name;
					List<SlaveConfiguration2.CoeProperty> list3 = new List<SlaveConfiguration2.CoeProperty>();
					foreach (SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition dataType in this.configuration.ActiveDescription.DataTypes)
					{
						// An input template accepts only input data types and an output template
						// only output ones, and the type names must also match exactly.
						if ((!objectDefault.IsInput || dataType.Direction == SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition.DataDirection.Input) && (objectDefault.IsInput || dataType.Direction == SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition.DataDirection.Output) && dataType.TypeName.Equals(objectDefault.TargetName))
						{
							string text2 = dataType.Name;
							// Four substrings are replaced by the Localization.Messages.N() string
							// before the template name is appended, forming the display text.
							text2 = text2.Replace(Localization.Messages.eS(), Localization.Messages.N());
							text2 = text2.Replace(Localization.Messages.nQ(), Localization.Messages.N());
							text2 = text2.Replace(Localization.Messages.eU(), Localization.Messages.N());
							text2 = text2.Replace(Localization.Messages.aeF(), Localization.Messages.N());
							text2 += objectDefault.Name;
							SlaveConfiguration2.CoeProperty value = new SlaveConfiguration2.CoeProperty();
							value.Tag = dataType;
							value.Text = text2;
							value.Segments = new string[]
							{
								dataType.Index.ToString(),
								dataType.SubIndex.ToString()
							};
							list3.Add(value);
							// Key packs index in the high 16 bits and sub-index in the low 16; for
							// example index 0x2000, sub-index 3 gives 0x20000003. Dictionary.Add
							// throws if two matching data types produce the same key.
							uint key = dataType.Index << 16 | dataType.SubIndex;
							dictionary.Add(key, value);
						}
					}
					// Templates that matched no data type produce no profile at all.
					if (list3.Count != 0)
					{
						profile.Properties = list3.AsReadOnly();
						list2.Add(profile);
					}
				}
				SlaveConfiguration2.ConfigStore.CoeSnapshot newSnapshot = new SlaveConfiguration2.ConfigStore.CoeSnapshot();
				newSnapshot.Objects = list;
				newSnapshot.Profiles = list2;
				newSnapshot.Values = dictionary;
				snapshot = newSnapshot;
				// Stored under the slave type read before building, so the next Prepare for that
				// type skips the whole block.
				SlaveConfiguration2.ConfigStore.GetInstance().Set(text, snapshot);
			}
			this.configuration.CoeDictionary.Objects = snapshot.Objects.AsReadOnly();
			this.configuration.CoeDictionary.Profiles = snapshot.Profiles.AsReadOnly();
			Dictionary<SlaveConfiguration2.CoeObject, SlaveConfiguration2.CoeProperty> dictionary2 = new Dictionary<SlaveConfiguration2.CoeObject, SlaveConfiguration2.CoeProperty>();
			// Restores each slot's saved choice from entries (4096 + slot, 0) and (4096 + slot,
			// 1), which hold the chosen index and sub-index as decimal text.
			for (uint index = 0u; index < 256u; index += 1u)
			{
				SlaveConfiguration2.CoeObject coeObject = this.configuration.CoeDictionary.Objects.FirstOrDefault((SlaveConfiguration2.CoeObject obj) => (uint)obj.Tag == index);
				if (coeObject != null)
				{
					string text3 = this.configuration.GetEntryValueByIndex(4096u + index, 0u);
					if (!string.IsNullOrEmpty(text3))
					{
						string text4 = this.configuration.GetEntryValueByIndex(4096u + index, 1u);
						if (!string.IsNullOrEmpty(text4))
						{
							// uint.Parse throws on text that is not a plain unsigned number; empty
							// or null values were already skipped above.
							uint num3 = uint.Parse(text3);
							uint num4 = uint.Parse(text4);
							uint key2 = num3 << 16 | num4;
							// Choices whose key is not in the snapshot are dropped silently, so a
							// slot pointing at a data type the description no longer offers ends
							// up unassigned.
							if (snapshot.Values.ContainsKey(key2))
							{
								dictionary2.Add(coeObject, snapshot.Values[key2]);
							}
						}
					}
				}
			}
			// Replaces the map outright, so slots without a valid saved choice have no entry here.
			this.configuration.CoeDictionary.ObjectValues = dictionary2;
		}

		/// <summary>
		/// Chooses the path by HasAssignedModules, which may itself write the marker entry; both
		/// paths return true.
		/// </summary>
		public override bool RequiresSync()
		{
			bool result;
			if (this.HasAssignedModules())
			{
				result = this.RestorePdoMapping();
			}
			else
			{
				result = this.RebuildPdoMapping();
			}
			return result;
		}

		/// <summary>
		/// Path used when no slot is assigned: it derives the data type list from the slave's
		/// existing variables and writes the category table without a slot string.
		/// </summary>
		public bool RebuildPdoMapping()
		{
			this.configuration.AddProcessVariables(this.configuration.ActiveDescription);
			List<SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition> list = new List<SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition>();
			// Only variables that resolve through an Rx mapping to a known data type are
			// collected; see CollectSlaveVariables.
			EniSlaveConfigurator.CollectSlaveVariables(this.configuration.Slave, list);
			EniSlaveConfigurator.WriteCategoryTable(this.configuration.Slave, list, null);
			this.configuration.ApplyDescription(this.configuration.ActiveDescription);
			return true;
		}

		/// <summary>
		/// Path used when slots are assigned: it rebuilds CoE init commands and process variables
		/// from the slot choices, keeping existing variable links where the slot layout only grew
		/// or shrank at the end.
		/// </summary>
		public bool RestorePdoMapping()
		{
			List<CoeCommand> list = new List<CoeCommand>();
			this.configuration.AddVariablesFromDescription(this.configuration.ActiveDescription, list);
			this.configuration.ApplyDescription(this.configuration.ActiveDescription);
			// Init commands are replaced only when they differ, so an unchanged configuration is
			// left as it is.
			if (!SlaveConfiguration2.ObjectsEqual(this.configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands, list))
			{
				this.configuration.RemoveObjects(this.configuration.ActiveDescription);
				this.configuration.AddObjects(list);
			}
			List<uint> list2 = new List<uint>();
			List<SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition> list3 = new List<SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition>();
			// Each restored choice is resolved back to the first data type in the description with
			// the same index and sub-index; choices that no longer resolve are left out of both
			// lists, so the two lists stay aligned.
			using (Dictionary<SlaveConfiguration2.CoeObject, SlaveConfiguration2.CoeProperty>.Enumerator enumerator = this.configuration.CoeDictionary.ObjectValues.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<SlaveConfiguration2.CoeObject, SlaveConfiguration2.CoeProperty> current = enumerator.Current;
					uint num = uint.Parse(current.Value.Segments[0]);
					uint num2 = uint.Parse(current.Value.Segments[1]);
					SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition dataType = null;
					foreach (SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition candidate in this.configuration.ActiveDescription.DataTypes)
					{
						if (candidate.Index == num && candidate.SubIndex == num2)
						{
							dataType = candidate;
							break;
						}
					}
					if (dataType != null)
					{
						list3.Add(dataType);
						// Slot number is the object index minus 4096, which puts it in 0–255 and
						// keeps it inside WriteCategoryTable's 256-byte array.
						list2.Add(current.Key.Index - 4096u);
					}
				}
			}
			// The slot string is read before and after WriteCategoryTable rewrites it, so the old
			// and new layouts can be compared below.
			string text = this.GetAssignedSlots();
			EniSlaveConfigurator.WriteCategoryTable(this.configuration.Slave, list3, list2);
			string text2 = this.GetAssignedSlots();
			List<ProcessVariable> list4 = new List<ProcessVariable>();
			this.configuration.BuildVariables(this.configuration.ActiveDescription, list4, true);
			this.configuration.AddDataTypeVariables(this.configuration.ActiveDescription, list3, list4, true);
			List<ProcessVariable> list5 = new List<ProcessVariable>();
			list5.AddRange(this.configuration.Slave.GetSlaveContext().Configuration.TxPdos);
			list5.AddRange(this.configuration.Slave.GetSlaveContext().Configuration.RxPdos);
			List<FileHeader> list6 = new List<FileHeader>();
			list6.AddRange(this.configuration.Slave.GetSlaveContext().Configuration.Headers);
			// Variables are rebuilt only when the freshly built list differs from the current Tx
			// and Rx PDOs together.
			if (!SlaveConfiguration2.ObjectsEqual(list5, list4))
			{
				this.configuration.Slave.GetSlaveContext().Configuration.TxPdos.Clear();
				this.configuration.Slave.GetSlaveContext().Configuration.RxPdos.Clear();
				this.configuration.Slave.GetSlaveContext().Configuration.Headers.Clear();
				bool flag;
				// Links are carried over when the new slot string extends the old one, or when the
				// old string, with its last three characters dropped, starts with the new one. Any
				// other change discards the old links.
				if (text2.StartsWith(text))
				{
					flag = true;
				}
				else if (text.Length > 3 && text.Substring(0, text.Length - 3).StartsWith(text2))
				{
					flag = true;
				}
				else
				{
					flag = false;
				}
				if (flag)
				{
					// Copies of the old variables and headers are taken before the clear, because
					// LinkVariables needs both old and new sets.
					SlaveConfiguration2.LinkVariables(list5, list4, list6, this.configuration.Slave.GetSlaveContext().Configuration.Headers);
				}
				// The new variables are added whether or not old links were carried over.
				this.configuration.AddVariablesFromDescription(this.configuration.ActiveDescription, list4);
			}
			return true;
		}

		/// <summary>
		/// Appends to dataTypes one data type for each slave variable whose PDO entry maps through
		/// an Rx mapping and is enabled or not listed in that mapping.
		/// </summary>
		public static void CollectSlaveVariables(EcEniSlave slave, List<SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition> dataTypes)
		{
			SlaveConfiguration2.DeviceDescriptionLoader.DeviceDescription description = slave.GetXmlSlaveSource().ActiveDescription;
			using (List<EcEniEngine.EcEniSlaveVariables.Variable>.Enumerator enumerator = slave.VariablesData.Variables.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					EcEniEngine.EcEniSlaveVariables.Variable var = enumerator.Current;
					// A PDO entry index of zero means the variable has no PDO entry, so it is
					// skipped.
					if (var.PdoEntryIndex != 0u)
					{
						// Only RxMappings are searched; variables whose PdoIndex matches none of
						// them are skipped without an error.
						SlaveConfiguration2.DeviceDescriptionLoader.PdoMapping mapping = description.RxMappings.Find((SlaveConfiguration2.DeviceDescriptionLoader.PdoMapping obj) => obj.Index == var.PdoIndex);
						if (mapping != null)
						{
							SlaveConfiguration2.DeviceDescriptionLoader.MappedEntry entry = mapping.Entries.Find((SlaveConfiguration2.DeviceDescriptionLoader.MappedEntry obj) => var.PdoEntryIndex == obj.Index && var.PdoEntrySubIndex == obj.SubIndex);
							// A missing entry counts as enabled; only an entry explicitly marked
							// disabled excludes the variable.
							if (entry == null || entry.IsEnabled)
							{
								SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition dataType = description.FindDataType(var);
								// An unresolved data type reports EErrSlaveCfgData with slave
								// name, data type and variable name, and processing continues with
								// the next variable.
								if (dataType == null)
								{
									slave.GetEniDocument().Master.Services.AddError(EcEniEngine.EcEniEngineCode.EErrSlaveCfgData, new object[]
									{
										slave.Name,
										var.DataType,
										var.Name
									});
								}
								else
								{
									dataTypes.Add(dataType);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the table as four fixed rows plus one row per data type, then stores the next row
		/// counters, the slot string and the table as hex chunks in the slave's XML source. A null
		/// slots list leaves the slot string as the Localization.Messages.N() value.
		/// </summary>
		private static void WriteCategoryTable(EcEniSlave slave, List<SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition> dataTypes, List<uint> slots = null)
		{
			EepromCategoryTable table = new EepromCategoryTable();
			table.Entries.Add(new EepromCategoryTable.EepromCategoryEntry
			{
				ObjectIndex = 4u,
				Count = 0,
				ObjectSubIndex = 32768u,
				Kind = 32768,
				Reserved = 2
			});
			table.Entries.Add(new EepromCategoryTable.EepromCategoryEntry
			{
				ObjectIndex = 4u,
				Count = 1,
				ObjectSubIndex = 32769u,
				Kind = 32769,
				Reserved = 4
			});
			table.Entries.Add(new EepromCategoryTable.EepromCategoryEntry
			{
				ObjectIndex = 4u,
				Count = 2,
				ObjectSubIndex = 32770u,
				Kind = 32770,
				Reserved = 4
			});
			table.Entries.Add(new EepromCategoryTable.EepromCategoryEntry
			{
				ObjectIndex = 4u,
				Count = 3,
				ObjectSubIndex = 1u,
				Kind = 1,
				Reserved = 8
			});
			// num numbers the data rows from 1 and num2 continues Count from 4 after the fixed
			// rows. With three data types the rows get 1–3 and 4–6, and the stored values are 4
			// and 7.
			ushort num = 1;
			ushort num2 = 4;
			foreach (SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition current in dataTypes)
			{
				// Output data types put their byte size in Flags and input ones in Offset; the
				// other field stays 0.
				table.Entries.Add(new EepromCategoryTable.EepromCategoryEntry
				{
					Flags = (current.Direction == SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition.DataDirection.Output) ? current.ByteSize : 0u,
					Offset = (current.Direction == SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition.DataDirection.Input) ? current.ByteSize : 0u,
					ObjectIndex = current.Index,
					Count = num2,
					Number = num,
					ObjectSubIndex = current.SubIndex,
					Kind = 1,
					Reserved = 8
				});
				num += 1;
				num2 += 1;
			}
			string text = Localization.Messages.N();
			if (slots != null)
			{
				// One byte per possible slot, set to 1 for each assigned slot; a slot value above
				// 255 would throw IndexOutOfRangeException.
				byte[] array = new byte[256];
				foreach (uint slot in slots)
				{
					array[(int)slot] = 1;
				}
				byte[] array2 = array;
				for (int index = 0; index < array2.Length; index++)
				{
					byte assigned = array2[index];
					text += string.Format(Localization.Messages.aef(), assigned);
				}
				// Trailing '0' and ' ' characters are trimmed, so the string ends after the last
				// assigned slot, and an empty selection trims down to an empty string.
				text = text.TrimEnd(new char[]
				{
					'0',
					' '
				});
			}
			// Each target entry is written only if the XML source has it; missing entries are
			// skipped without error.
			SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry entry = slave.GetXmlSlaveSource().FindEntry(Localization.Messages.aeG());
			if (entry != null)
			{
				slave.GetXmlSlaveSource().StoreEntryValue(entry, num.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
			entry = slave.GetXmlSlaveSource().FindEntry(Localization.Messages.aeg());
			if (entry != null)
			{
				slave.GetXmlSlaveSource().StoreEntryValue(entry, num2.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
			entry = slave.GetXmlSlaveSource().FindEntry(Localization.Messages.aeH());
			if (entry != null)
			{
				slave.GetXmlSlaveSource().StoreEntryValue(entry, text);
			}
			// Never null here, because the four fixed rows are always present: at least 4 × 48 =
			// 192 bytes.
			byte[] array3 = table.ToBytes();
			// 816 bytes is 17 rows of 48; num3 rounds up, so 24 rows (1152 bytes) need two chunks.
			int num3 = (array3.Length + 816 - 1) / 816;
			int num4 = array3.Length;
			// At least 14 chunk entries, numbered from 2, are visited, and those beyond the data
			// get the Localization.Messages.N() value, so leftovers from a longer earlier table
			// are overwritten.
			for (int chunk = 0; chunk < Math.Max(14, num3); chunk++)
			{
				entry = slave.GetXmlSlaveSource().FindEntry(string.Format(Localization.Messages.aeh(), 2 + chunk));
				if (entry != null)
				{
					string value = Localization.Messages.N();
					if (num3 > chunk)
					{
						// Each chunk is its data, up to 816 bytes, plus a 2-byte header. For 1152
						// bytes, chunk 0 is 818 bytes and chunk 1 is 336 + 2.
						byte[] array4 = new byte[(num4 <= 816) ? (num4 + 2) : 818];
						// The header holds rows × 15, the value LoadFromBytes divides by 15. A
						// full chunk gives 17 × 15 = 255, so the 255 cap is reached but never cuts
						// a value; 7 rows give 105.
						int num5 = (array4.Length - 2) / 48 * 15;
						array4[0] = (byte)((num5 > 255) ? 255 : num5);
						array4[1] = 0;
						Array.Copy(array3, 816 * chunk, array4, 2, array4.Length - 2);
						value = Topology.ValueConverter.ToHexString(array4);
						// num4 tracks the bytes still unwritten, so the last chunk gets only what
						// remains.
						num4 -= array4.Length - 2;
					}
					slave.GetXmlSlaveSource().StoreEntryValue(entry, value);
				}
			}
		}

		/// <summary>
		/// Returns the stored slot string, or the Localization.Messages.N() value when the XML
		/// source has no such entry.
		/// </summary>
		private string GetAssignedSlots()
		{
			SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry entry = this.configuration.Slave.GetXmlSlaveSource().FindEntry(Localization.Messages.aeH());
			string result;
			if (entry != null)
			{
				result = this.configuration.Slave.GetXmlSlaveSource().GetEntryValue(entry);
			}
			else
			{
				result = Localization.Messages.N();
			}
			return result;
		}

		/// <summary>
		/// Builds the eight templates: indices 0–3 select output data types and 4–7 input ones,
		/// with the same four target type names in the same order for each direction.
		/// </summary>
		static EniSlaveConfigurator()
		{
			ObjectDefault[] defaults = new ObjectDefault[8];
			defaults[0] = new ObjectDefault
			{
				Name = Localization.Messages.aeI(),
				IsInput = false,
				TargetName = Localization.Messages.eS()
			};
			defaults[1] = new ObjectDefault
			{
				Name = Localization.Messages.aei(),
				IsInput = false,
				TargetName = Localization.Messages.et()
			};
			defaults[2] = new ObjectDefault
			{
				Name = Localization.Messages.aeJ(),
				IsInput = false,
				TargetName = Localization.Messages.eT()
			};
			defaults[3] = new ObjectDefault
			{
				Name = Localization.Messages.aej(),
				IsInput = false,
				TargetName = Localization.Messages.eY()
			};
			defaults[4] = new ObjectDefault
			{
				Name = Localization.Messages.aeK(),
				IsInput = true,
				TargetName = Localization.Messages.eS()
			};
			defaults[5] = new ObjectDefault
			{
				Name = Localization.Messages.aek(),
				IsInput = true,
				TargetName = Localization.Messages.et()
			};
			defaults[6] = new ObjectDefault
			{
				Name = Localization.Messages.aeL(),
				IsInput = true,
				TargetName = Localization.Messages.eT()
			};
			defaults[7] = new ObjectDefault
			{
				Name = Localization.Messages.ael(),
				IsInput = true,
				TargetName = Localization.Messages.eY()
			};
			EniSlaveConfigurator.objectDefaults = defaults;
		}
	}
}
