/*
 * Builds the per-port process-data layout and the matching startup data for a slave configuration.
 * IsSupported sets ActiveDescription to a clone of BaseDescription and appends generated port,
 * parameter and counter PDO definitions, sized by counts read from the PDO config with index 4096.
 * Activate walks those definitions and builds a tree of ProcessDataGroup objects: a device group,
 * then port groups, each with settings, parameter and counter children. It stores the tree in
 * ProcessDataLayout.Inputs and entries it could not place in Outputs. RequiresSync rebuilds the
 * EsiInfo Markers and Shapes mappings and the per-port CoE init commands from that tree.
 * ParsedConfig decodes the hex text held in entry 8 of a port's settings PDO, and the result
 * supplies both names and binary payloads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using App.Engine;
using App.Engine.Codec;
using App.Engine.Models;
using Topology;
using DeviceDescription = App.Engine.SlaveConfiguration2.DeviceDescriptionLoader.DeviceDescription;
using PdoDefinition = App.Engine.SlaveConfiguration2.DeviceDescriptionLoader.PdoDefinition;
using ProcessDataEntry = App.Engine.SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry;
using PdoConfig = App.Engine.SlaveConfiguration2.PdoConfig;
using PdoEntryConfig = App.Engine.SlaveConfiguration2.PdoEntryConfig;
using ProcessDataGroup = App.Engine.SlaveConfiguration2.ProcessDataGroup;
using Messages = Localization.Messages;

namespace App.Ethercat.Configuration
{
	/// <summary>
	/// Handler whose three phases share state only through the configuration object. Activate reads
	/// the ActiveDescription that IsSupported sets, and RequiresSync reads the layout that Activate
	/// stores.
	/// </summary>
	internal class LayoutBuilder : SlaveConfiguration2.SlaveModeHandler
	{
		/// <summary>
		/// Shared configuration: every method reads and writes its descriptions, PDO configs,
		/// layout and slave context here.
		/// </summary>
		private readonly SlaveConfiguration2 configuration;

		public LayoutBuilder(SlaveConfiguration2 configuration)
		{
			this.configuration = configuration;
		}

		public override bool IsReady()
		{
			// A missing value (null) counts as not ready, so this returns true only when the value
			// at index 1, subindex 0 exists and equals Messages.T().
			string value = configuration.GetEntryValueByIndex(1u, 0u);
			return value != null && value.Equals(Messages.T());
		}

		public override bool IsSupported()
		{
			// Each call starts ActiveDescription again from a clone of BaseDescription, so
			// generated definitions are appended to a fresh copy. If the clone yields null, this
			// returns false before any flags are added.
			configuration.ActiveDescription = (DeviceDescription)configuration.BaseDescription.Clone();
			if (configuration.ActiveDescription == null)
			{
				return false;
			}
			configuration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Packed);
			configuration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Unchecked);
			// Each count stays 0 when PDO config 4096 or its named entry is absent, and then no
			// definitions of that kind are generated.
			uint portCount = 0u;
			uint parameterCount = 0u;
			uint counterCount = 0u;
			PdoConfig config = configuration.PdoConfigs.FirstOrDefault(c => c.Index == 4096u);
			if (config != null)
			{
				PdoEntryConfig entry = config.Entries.FirstOrDefault(e => e.Name.Equals(Messages.aGM()));
				if (entry != null)
				{
					// Convert.ToUInt32 accepts any convertible ValueObject and returns 0 for null.
					// A value it cannot convert throws out of IsSupported.
					portCount = Convert.ToUInt32(entry.ValueObject);
				}
				entry = config.Entries.FirstOrDefault(e => e.Name.Equals(Messages.aHt()));
				if (entry != null)
				{
					parameterCount = Convert.ToUInt32(entry.ValueObject);
				}
				entry = config.Entries.FirstOrDefault(e => e.Name.Equals(Messages.aHU()));
				if (entry != null)
				{
					counterCount = Convert.ToUInt32(entry.ValueObject);
				}
			}
			// Port definitions are generated only when the description has no PDO with index 4098
			// yet.
			if (configuration.ActiveDescription.PdoDefinitions.All(d => d.Index != 4098u))
			{
				// Ports are numbered from 2 to portCount + 1, giving indices 4097 + port. For
				// example, portCount 3 yields 4099, 4100 and 4101.
				for (uint port = 2u; port <= portCount + 1u; port++)
				{
					PdoDefinition pdo = new PdoDefinition { Index = 4097u + port, Name = Messages.aeM(), IsMandatory = true };
					// Entry order is a contract that later code relies on. It reads entry 0 as the
					// port number (set here from the loop variable), entry 6 as the state compared
					// with S() or T(), entry 7 as a display name and entry 8 as the hex config
					// text.
					pdo.Entries.Add(new ProcessDataEntry { Pdo = pdo, Name = Messages.aem(), DataType = Messages.Qc(), BitSize = 16u, DisplayName = Messages.KA(), Description = port.ToString() });
					pdo.Entries.Add(new ProcessDataEntry { Pdo = pdo, Name = Messages.aeN(), DataType = Messages.eR(), DisplayName = Messages.KA(), Description = Messages.N() });
					pdo.Entries.Add(new ProcessDataEntry { Pdo = pdo, Name = Messages.aen(), DataType = Messages.QD(), BitSize = 32u, DisplayName = Messages.KA(), Description = Messages.S() });
					pdo.Entries.Add(new ProcessDataEntry { Pdo = pdo, Name = Messages.aeO(), DataType = Messages.Qb(), BitSize = 8u, DisplayName = Messages.KA(), Description = Messages.S() });
					pdo.Entries.Add(new ProcessDataEntry { Pdo = pdo, Name = Messages.aeo(), DataType = Messages.Qb(), BitSize = 8u, DisplayName = Messages.KA(), Description = Messages.S() });
					pdo.Entries.Add(new ProcessDataEntry { Pdo = pdo, Name = Messages.aeP(), DataType = Messages.Qc(), BitSize = 16u, DisplayName = Messages.KA(), Description = Messages.S() });
					pdo.Entries.Add(new ProcessDataEntry { Pdo = pdo, Name = Messages.aep(), DataType = Messages.eQ(), DisplayName = Messages.KA(), Description = Messages.S(), Unit = Messages.aeQ() });
					pdo.Entries.Add(new ProcessDataEntry { Pdo = pdo, Name = Messages.Cb(), DataType = Messages.eR(), DisplayName = Messages.KA(), Description = Messages.N() });
					// This ninth entry, named aeq, is the one whose value Activate takes as the
					// port's config text.
					pdo.Entries.Add(new ProcessDataEntry { Pdo = pdo, Name = Messages.aeq(), DataType = Messages.eR(), DisplayName = Messages.KA(), Description = Messages.N(), IsEnabled = false });
					configuration.ActiveDescription.PdoDefinitions.Add(pdo);
				}
			}
			if (configuration.ActiveDescription.PdoDefinitions.All(d => d.Index != 8192u))
			{
				// Parameter definitions sit at 8192 + i for i below parameterCount. For example, a
				// count of 2 gives 8192 and 8193.
				for (uint parameter = 0u; parameter < parameterCount; parameter++)
				{
					PdoDefinition pdo = new PdoDefinition { Index = 8192u + parameter, Name = Messages.aeR(), IsMandatory = true };
					// Entry 0 is disabled here, but Activate unboxes its value as the index of the
					// port group that the parameter belongs to.
					pdo.Entries.Add(new ProcessDataEntry { Pdo = pdo, Name = Messages.aer(), DataType = Messages.QD(), BitSize = 32u, DisplayName = Messages.KA(), Description = Messages.S(), IsEnabled = false });
					pdo.Entries.Add(new ProcessDataEntry { Pdo = pdo, Name = Messages.aeS(), DataType = Messages.eQ(), DisplayName = Messages.KA(), Description = Messages.S(), Unit = Messages.aeQ() });
					configuration.ActiveDescription.PdoDefinitions.Add(pdo);
				}
			}
			if (configuration.ActiveDescription.PdoDefinitions.All(d => d.Index != 12288u))
			{
				for (uint counter = 0u; counter < counterCount; counter++)
				{
					// Counter definitions sit at 12288 + i. Their entry 0 links to a port group
					// the same way, and their entry 2 (named ib) is filled from the parsed section
					// slot rather than from stored values.
					PdoDefinition pdo = new PdoDefinition { Index = 12288u + counter, Name = Messages.aes(), IsMandatory = true };
					pdo.Entries.Add(new ProcessDataEntry { Pdo = pdo, Name = Messages.aer(), DataType = Messages.QD(), BitSize = 32u, DisplayName = Messages.KA(), Description = Messages.S(), IsEnabled = false });
					pdo.Entries.Add(new ProcessDataEntry { Pdo = pdo, Name = Messages.CC(), DataType = Messages.QC(), DisplayName = Messages.KA(), Description = Messages.S(), Unit = Messages.aeT() });
					pdo.Entries.Add(new ProcessDataEntry { Pdo = pdo, Name = Messages.ib(), DataType = Messages.Qb(), BitSize = 8u, DisplayName = Messages.KA(), Description = Messages.S(), IsEnabled = false });
					configuration.ActiveDescription.PdoDefinitions.Add(pdo);
				}
			}
			return true;
		}

		public override void Activate()
		{
			// groups becomes Inputs, so the device group is first and port groups follow.
			// unassigned becomes Outputs and holds parameter and counter entries whose port group
			// was not found.
			List<ProcessDataGroup> groups = new List<ProcessDataGroup>();
			List<ProcessDataGroup> unassigned = new List<ProcessDataGroup>();
			// Symbol and section totals accumulate over all ports and are rewritten into PDO 4096
			// after each port. The final values are therefore sums over every parsed port config.
			int symbolCount = 0;
			int sectionCount = 0;
			// These track which port's ParsedConfig is cached and the next symbol or section
			// position within it. They assume the parameter or counter definitions of one port
			// arrive consecutively.
			uint currentParameterGroup = 0u;
			uint currentCounterGroup = 0u;
			int symbolPosition = 0;
			int sectionPosition = 0;
			ParsedConfig parameterConfig = null;
			ParsedConfig counterConfig = null;
			foreach (PdoDefinition pdo in configuration.ActiveDescription.PdoDefinitions)
			{
				// The device group is created here with Index 1 and IsEnabled true. Its first
				// child holds the settings configs.
				if (pdo.Index == 1u)
				{
					ProcessDataGroup group = new ProcessDataGroup { Name = Messages.QA(), Index = 1u, IsEnabled = true };
					groups.Add(group);
					ProcessDataGroup settingsGroup = new ProcessDataGroup { Name = Messages.De() };
					group.Children.Add(settingsGroup);
					// The same copy pattern repeats for every kind: each entry's defaults come
					// from the definition, then the stored value from GetEntryValue replaces both
					// Value and the converted ValueObject.
					PdoConfig config = new PdoConfig { Name = pdo.Name, Index = pdo.Index };
					foreach (ProcessDataEntry entry in pdo.Entries)
					{
						PdoEntryConfig entryConfig = new PdoEntryConfig
						{
							BitSize = entry.BitSize,
							Name = entry.Name,
							ValueObject = entry.Description,
							CachedValue = entry,
							Options = SlaveConfiguration2.ParseKeyValueList(entry.Unit),
							IsSpecialType = entry.DisplayName.Equals(Messages.Ka()),
							DataType = entry.DataType,
							PdoConfig = config
						};
						string value = configuration.GetEntryValue(entry);
						entryConfig.ValueObject = SlaveConfiguration2.ConvertEntryValue(entry, value);
						entryConfig.Value = value;
						config.Entries.Add(entryConfig);
					}
					settingsGroup.PdoConfigs.Add(config);
				}
				if (pdo.Index == 4096u)
				{
					// groups[0] must already be the device group. This relies on definition 1
					// being listed before 4096, otherwise the indexing throws.
					ProcessDataGroup settingsGroup = groups[0].Children[0];
					PdoConfig config = new PdoConfig { Name = pdo.Name, Index = pdo.Index };
					foreach (ProcessDataEntry entry in pdo.Entries)
					{
						PdoEntryConfig entryConfig = new PdoEntryConfig
						{
							BitSize = entry.BitSize,
							Name = entry.Name,
							ValueObject = entry.Description,
							CachedValue = entry,
							Options = SlaveConfiguration2.ParseKeyValueList(entry.Unit),
							IsSpecialType = entry.DisplayName.Equals(Messages.Ka()),
							DataType = entry.DataType,
							PdoConfig = config,
							IsEnabled = entry.IsEnabled
						};
						string value = configuration.GetEntryValue(entry);
						entryConfig.ValueObject = SlaveConfiguration2.ConvertEntryValue(entry, value);
						entryConfig.Value = value;
						config.Entries.Add(entryConfig);
					}
					settingsGroup.PdoConfigs.Add(config);
				}
				// configText is reset per definition, so a port without an aeq entry value is not
				// parsed using another port's text.
				string configText = string.Empty;
				// Port definitions are 4098 through 8191. The group Index is pdo.Index - 4097 and
				// the name suffix is pdo.Index - 4098; for example, 4099 gives Index 2 and suffix
				// 1.
				if (pdo.Index > 4097u && pdo.Index < 8192u)
				{
					PdoConfig existing = configuration.PdoConfigs.FirstOrDefault(c => c.Index == pdo.Index);
					// A port whose stored entry 6 value differs from S() is skipped entirely. No
					// group is created for it, so its parameters and counters later land in
					// unassigned.
					if (existing != null && !existing.Entries[6].Value.Equals(Messages.S()))
					{
						continue;
					}
					ProcessDataGroup portGroup = new ProcessDataGroup { Name = Messages.aet() + (pdo.Index - 4098u).ToString(), Index = pdo.Index - 4097u };
					groups.Add(portGroup);
					ProcessDataGroup settingsGroup = new ProcessDataGroup { Name = Messages.De() };
					portGroup.Children.Add(settingsGroup);
					// Children order is fixed as 0 settings, 1 parameters, 2 counters. Every later
					// method indexes these positions.
					ProcessDataGroup parameterGroup = new ProcessDataGroup { Name = Messages.Ko() };
					portGroup.Children.Add(parameterGroup);
					ProcessDataGroup counterGroup = new ProcessDataGroup { Name = Messages.aeU() };
					portGroup.Children.Add(counterGroup);
					PdoConfig config = new PdoConfig { Name = pdo.Name, Index = pdo.Index };
					foreach (ProcessDataEntry entry in pdo.Entries)
					{
						PdoEntryConfig entryConfig = new PdoEntryConfig
						{
							BitSize = entry.BitSize,
							Name = entry.Name,
							ValueObject = entry.Description,
							CachedValue = entry,
							Options = SlaveConfiguration2.ParseKeyValueList(entry.Unit),
							IsSpecialType = entry.DisplayName.Equals(Messages.Ka()),
							DataType = entry.DataType,
							PdoConfig = config,
							IsEnabled = entry.IsEnabled
						};
						string value = configuration.GetEntryValue(entry);
						entryConfig.ValueObject = SlaveConfiguration2.ConvertEntryValue(entry, value);
						entryConfig.Value = value;
						config.Entries.Add(entryConfig);
						if (entryConfig.Name.Equals(Messages.aeq()))
						{
							configText = entryConfig.Value;
						}
					}
					// Parsed settings update subindices 2 to 5 of this port's PDO. The key aeu is
					// parsed as a number, and the other keys are stored as text.
					if (!configText.Equals(string.Empty))
					{
						ParsedConfig parsed = new ParsedConfig();
						parsed.Load(configText);
						foreach (KeyValuePair<string, string> setting in parsed.Settings)
						{
							if (setting.Key.Equals(Messages.aeu()))
							{
								uint number = EniFileWriter.ParseValue(setting.Value, null, null);
								configuration.SetEntryValueByIndex(pdo.Index, 2u, number, true);
							}
							else if (setting.Key.Equals(Messages.aeV()))
							{
								configuration.SetEntryValueByIndex(pdo.Index, 3u, setting.Value, true);
							}
							else if (setting.Key.Equals(Messages.aev()))
							{
								configuration.SetEntryValueByIndex(pdo.Index, 4u, setting.Value, true);
							}
							else if (setting.Key.Equals(Messages.aeW()))
							{
								configuration.SetEntryValueByIndex(pdo.Index, 5u, setting.Value, true);
							}
						}
						symbolCount += parsed.Symbols.Count;
						sectionCount += parsed.Sections.Count;
						// The running totals go to subindices 16 and 17 of PDO 4096. For example,
						// ports with 3 and 2 symbols leave 5 after the second port.
						configuration.SetEntryValueByIndex(4096u, 16u, symbolCount, true);
						configuration.SetEntryValueByIndex(4096u, 17u, sectionCount, true);
					}
					// A non-empty stored entry 7 replaces the default group name. Parameter and
					// counter code later matches symbols and sections against these names.
					if (existing != null && existing.Entries[7].ValueObject.ToString() != string.Empty)
					{
						portGroup.Name = existing.Entries[7].ValueObject.ToString();
					}
					settingsGroup.PdoConfigs.Add(config);
				}
				// Parameter definitions (8192 to 12287) are placed only when a stored config
				// exists. The unboxing cast of its entry 0 requires that value to be a boxed uint.
				if (pdo.Index >= 8192u && pdo.Index < 12288u)
				{
					PdoConfig existing = configuration.PdoConfigs.FirstOrDefault(c => c.Index == pdo.Index);
					if (existing != null)
					{
						ProcessDataGroup parameterEntry = new ProcessDataGroup { Index = pdo.Index - 8192u, BitOffset = (uint)existing.Entries[0].ValueObject };
						parameterEntry.Name = Messages.aew() + parameterEntry.Index;
						ProcessDataGroup settingsGroup = new ProcessDataGroup { Name = Messages.De() };
						parameterEntry.Children.Add(settingsGroup);
						PdoConfig config = new PdoConfig { Name = pdo.Name, Index = pdo.Index };
						// The port group is found by matching its Index against the stored link
						// value. For example, link 2 attaches the parameter to the group built
						// from PDO 4099.
						ProcessDataGroup portGroup = groups.FirstOrDefault(g => g.Index == parameterEntry.BitOffset);
						if (portGroup != null)
						{
							// Switching to a different port reloads its config text and restarts
							// at symbol 0. Symbol names are then handed out in the order the
							// parameter definitions appear, which requires at least as many
							// symbols as parameters for that port.
							if (currentParameterGroup != portGroup.Index)
							{
								currentParameterGroup = portGroup.Index;
								symbolPosition = 0;
								parameterConfig = new ParsedConfig();
								parameterConfig.Load(portGroup.Children[0].PdoConfigs[0].Entries[8].Value);
							}
							// Element 1 of a symbol is the name that ParsedConfig.Load pulled from
							// the quoted part of the block's first line.
							parameterEntry.Name = parameterConfig.Symbols[symbolPosition][1];
							symbolPosition++;
							portGroup.Children[1].Children.Add(parameterEntry);
						}
						else
						{
							unassigned.Add(parameterEntry);
						}
						foreach (ProcessDataEntry entry in pdo.Entries)
						{
							PdoEntryConfig entryConfig = new PdoEntryConfig
							{
								BitSize = entry.BitSize,
								Name = entry.Name,
								ValueObject = entry.Description,
								CachedValue = entry,
								Options = SlaveConfiguration2.ParseKeyValueList(entry.Unit),
								IsSpecialType = entry.DisplayName.Equals(Messages.Ka()),
								DataType = entry.DataType,
								PdoConfig = config,
								IsEnabled = entry.IsEnabled
							};
							string value = configuration.GetEntryValue(entry);
							entryConfig.ValueObject = SlaveConfiguration2.ConvertEntryValue(entry, value);
							entryConfig.Value = value;
							config.Entries.Add(entryConfig);
						}
						settingsGroup.PdoConfigs.Add(config);
					}
				}
				// Counter definitions (12288 and above) follow the parameter pattern, but take
				// names from Sections. The cached config is dropped whenever the port changes or
				// the counter is unassigned.
				if (pdo.Index >= 12288u)
				{
					PdoConfig existing = configuration.PdoConfigs.FirstOrDefault(c => c.Index == pdo.Index);
					if (existing != null)
					{
						ProcessDataGroup counterEntry = new ProcessDataGroup { Index = pdo.Index - 12288u, BitOffset = (uint)existing.Entries[0].ValueObject };
						counterEntry.Name = Messages.aeX() + counterEntry.Index;
						ProcessDataGroup settingsGroup = new ProcessDataGroup { Name = Messages.De() };
						counterEntry.Children.Add(settingsGroup);
						PdoConfig config = new PdoConfig { Name = pdo.Name, Index = pdo.Index };
						ProcessDataGroup portGroup = groups.FirstOrDefault(g => g.Index == counterEntry.BitOffset);
						if (portGroup != null)
						{
							if (currentCounterGroup != portGroup.Index)
							{
								currentCounterGroup = portGroup.Index;
								sectionPosition = 0;
								// Setting counterConfig to null forces the reload below. It also
								// tells the entry loop whether section data applies to this
								// counter.
								counterConfig = null;
							}
							if (counterConfig == null)
							{
								counterConfig = new ParsedConfig();
								counterConfig.Load(portGroup.Children[0].PdoConfigs[0].Entries[8].Value);
							}
							counterEntry.Name = counterConfig.Sections[sectionPosition].Name;
							portGroup.Children[2].Children.Add(counterEntry);
						}
						else
						{
							counterConfig = null;
							unassigned.Add(counterEntry);
						}
						foreach (ProcessDataEntry entry in pdo.Entries)
						{
							PdoEntryConfig entryConfig = new PdoEntryConfig
							{
								BitSize = entry.BitSize,
								Name = entry.Name,
								ValueObject = entry.Description,
								CachedValue = entry,
								Options = SlaveConfiguration2.ParseKeyValueList(entry.Unit),
								IsSpecialType = entry.DisplayName.Equals(Messages.Ka()),
								DataType = entry.DataType,
								PdoConfig = config,
								IsEnabled = entry.IsEnabled
							};
							if (counterConfig != null)
							{
								// Slot 0 removes the option list and forces the Qb data type. Any
								// other slot takes its options from the code blocks that carry
								// that slot number.
								if (counterConfig.Sections[sectionPosition].Slot == 0)
								{
									entryConfig.Options = null;
									entryConfig.DataType = Messages.Qb();
								}
								else
								{
									entryConfig.Options = SlaveConfiguration2.ParseKeyValueList(CollectCodeText(counterConfig, counterConfig.Sections[sectionPosition].Slot));
								}
							}
							// Entries other than ib keep their stored value. The ib entry instead
							// shows the section's slot, but only when section data was loaded.
							if (entryConfig.Name != Messages.ib())
							{
								string value = configuration.GetEntryValue(entry);
								entryConfig.ValueObject = SlaveConfiguration2.ConvertEntryValue(entry, value);
								entryConfig.Value = value;
							}
							else if (counterConfig != null)
							{
								entryConfig.ValueObject = counterConfig.Sections[sectionPosition].Slot;
								entryConfig.Value = counterConfig.Sections[sectionPosition].Slot.ToString();
							}
							config.Entries.Add(entryConfig);
						}
						settingsGroup.PdoConfigs.Add(config);
						// sectionPosition advances only for placed counters, so unassigned
						// counters do not consume a section name.
						if (portGroup != null)
						{
							sectionPosition++;
						}
					}
				}
			}
			// The whole layout is replaced on each call. Nothing from a previous Activate
			// survives.
			configuration.ProcessDataLayout.Inputs = groups;
			configuration.ProcessDataLayout.Outputs = unassigned;
		}

		/// <summary>
		/// Concatenates the body lines (from element 2 up to the line starting with aex()) of every
		/// code block whose number equals code, each followed by Fe(). For example, block
		/// ["k","3","a","b",end] with code 3 yields "a"+Fe()+"b"+Fe(). Blocks sharing a number are
		/// appended in order.
		/// </summary>
		private string CollectCodeText(ParsedConfig parsed, int code)
		{
			string text = string.Empty;
			foreach (List<string> codeBlock in parsed.Codes)
			{
				if (Convert.ToInt32(codeBlock[1]) == code)
				{
					for (int i = 2; !codeBlock[i].StartsWith(Messages.aex()); i++)
					{
						text = text + codeBlock[i] + Messages.Fe();
					}
				}
			}
			return text;
		}

		/// <summary>
		/// Markers and Shapes are cleared first, so every mapping is rebuilt from the current
		/// layout. The order matters: BuildStatusMapping only fills a Marker with sequence 6788
		/// that exists after the preceding steps. The three command builders then replace per-port
		/// init commands.
		/// </summary>
		public override bool RequiresSync()
		{
			configuration.Slave.GetSlaveContext().EsiInfo.Markers.Clear();
			configuration.Slave.GetSlaveContext().EsiInfo.Shapes.Clear();
			BuildPdoMappings();
			BuildDiagnosticMapping();
			configuration.AddProcessVariables(configuration.ActiveDescription);
			BuildStatusMapping();
			configuration.ApplyDescription(configuration.ActiveDescription);
			AddPortConfigCommands();
			AddPortMappingCommands();
			AddPdoLayoutCommands();
			return true;
		}

		/// <summary>
		/// txIndex counts tx symbols across all ports and rxIndex counts ports with output symbols.
		/// elementSize keeps the last width set, which the rx padding check below uses.
		/// </summary>
		private void BuildPdoMappings()
		{
			uint txIndex = 0u;
			uint rxIndex = 0u;
			uint elementSize = 0u;
			foreach (ProcessDataGroup group in configuration.ProcessDataLayout.Inputs)
			{
				// The outer test lets the device group or any port whose entry 6 differs from T()
				// through. The inner test then keeps only disabled ports that have a parameter
				// list; the device group is enabled, so it adds nothing.
				if (group.Name == Messages.QA() || !group.Children[0].PdoConfigs[0].Entries[6].Value.Equals(Messages.T()))
				{
					if (!group.IsEnabled && !group.Children[0].PdoConfigs[0].Entries[6].Value.Equals(Messages.T()) && group.Children[1].Children != null)
					{
						ParsedConfig parsed = new ParsedConfig();
						parsed.Load(group.Children[0].PdoConfigs[0].Entries[8].Value);
						// Symbols are gathered from the parameter groups and then reversed, so
						// they are laid out last-first. BuildLayoutData uses the same order, so
						// the mapping and the layout payload line up.
						List<List<string>> symbols = CollectSymbols(parsed, group.Children[1].Children);
						symbols.Reverse();
						uint position = 0u;
						foreach (List<string> symbol in symbols)
						{
							// The symbol's flags give the element count in the low 4 bits plus one
							// and a 16-bit width when bit 64 is set. Bits 48 equal to 32 mark the
							// rx path. For example, flags 67 give size 4, width 16, a BitLength of
							// 64, and 67 & 48 = 0 selects the tx path.
							uint flags = EniFileWriter.ParseNumber(symbol[3], null, null);
							uint size = (flags & 15u) + 1u;
							bool wide = (flags & 64u) == 64u;
							if ((flags & 48u) != 32u)
							{
								position++;
								List<ProcessVariable> txPdos = configuration.Slave.GetSlaveContext().EsiInfo.Markers;
								// Each tx symbol gets its own Marker at 6656 + txIndex, because
								// txIndex advances per symbol. The Marker is created only if
								// missing.
								ProcessVariable pdo = txPdos.FirstOrDefault(p => p.Sequence == 6656u + txIndex);
								if (pdo == null)
								{
									// A positive index from IndexOfUsage sets MinValue, and
									// FindRuleLimit may supply MaxValue. Zero or less leaves both
									// unset.
									int syncManager = IndexAllocator.IndexOfUsage(configuration.Slave.GetSlaveContext().EsiInfo.Groups, SourceKind.Source4);
									pdo = new ProcessVariable(Region.First) { Sequence = 6656u + txIndex, Text = group.Name + Messages.aeY(), IsEnabled = true, RequiredFlag = true };
									if (syncManager > 0)
									{
										pdo.MinValue = (uint)syncManager;
										uint? syncUnit = configuration.Slave.GetSlaveContext().EsiInfo.FindRuleLimit(pdo.MinValue.Value);
										if (syncUnit.HasValue)
										{
											pdo.MaxValue = syncUnit;
										}
									}
									txPdos.Add(pdo);
								}
								elementSize = wide ? 16u : 8u;
								VariableElement element = new VariableElement
								{
									BitLength = size * elementSize,
									Name = Messages.aey() + txIndex + Messages.aeZ(),
									DataType = Messages.OB() + (size - 1u).ToString() + Messages.aez(),
									Index = 24576u + 16u * txIndex,
									SubIndex = position
								};
								pdo.Items.Add(element);
								// When Weight divided by the element size is odd, one more element
								// of that size is appended. For example, Weight 24 with 8-bit
								// elements gives 3, so 8 bits of padding are added.
								ProcessVariable padded = configuration.Slave.GetSlaveContext().EsiInfo.Markers.FirstOrDefault(p => p.Sequence == 6656u + txIndex);
								if (padded != null && padded.Weight / elementSize % 2u != 0u)
								{
									AddPadding(padded, elementSize);
								}
								txIndex++;
							}
						}
						// The second pass collects every rx symbol of this port into one Shape at
						// 5632 + rxIndex. position continues from the tx pass, so subindices are
						// unique across both passes.
						foreach (List<string> symbol in symbols)
						{
							if (symbol != null)
							{
								uint flags = EniFileWriter.ParseNumber(symbol[3], null, null);
								uint size = (flags & 15u) + 1u;
								bool wide = (flags & 64u) == 64u;
								if ((flags & 48u) == 32u)
								{
									position++;
									List<ProcessVariable> rxPdos = configuration.Slave.GetSlaveContext().EsiInfo.Shapes;
									ProcessVariable pdo = rxPdos.FirstOrDefault(p => p.Sequence == 5632u + rxIndex);
									if (pdo == null)
									{
										int syncManager = IndexAllocator.IndexOfUsage(configuration.Slave.GetSlaveContext().EsiInfo.Groups, SourceKind.Source3);
										pdo = new ProcessVariable(Region.Second) { Sequence = 5632u + rxIndex, Text = group.Name + Messages.aFA(), IsEnabled = true, RequiredFlag = true };
										if (syncManager > 0)
										{
											pdo.MinValue = (uint)syncManager;
											uint? syncUnit = configuration.Slave.GetSlaveContext().EsiInfo.FindRuleLimit(pdo.MinValue.Value);
											if (syncUnit.HasValue)
											{
												pdo.MaxValue = syncUnit;
											}
										}
										rxPdos.Add(pdo);
									}
									elementSize = wide ? 16u : 8u;
									VariableElement element = new VariableElement
									{
										BitLength = size * elementSize,
										Name = Messages.aey() + rxIndex + Messages.aFa(),
										DataType = Messages.OB() + (size - 1u).ToString() + Messages.aez(),
										Index = 28672u + 16u * rxIndex,
										SubIndex = position
									};
									pdo.Items.Add(element);
								}
							}
						}
						// Parity padding for the port's Shape is checked once after all its rx
						// elements. rxIndex then advances once per processed port.
						ProcessVariable lastRx = configuration.Slave.GetSlaveContext().EsiInfo.Shapes.FirstOrDefault(p => p.Sequence == 5632u + rxIndex);
						if (lastRx != null && lastRx.Weight / elementSize % 2u != 0u)
						{
							AddPadding(lastRx, elementSize);
						}
						rxIndex++;
					}
				}
			}
		}

		/// <summary>
		/// Adds one 1-bit element per disabled port whose entry 6 differs from T() to the existing
		/// Marker 6788. The element is named from the port number in entry 0 and uses subindex 1 +
		/// count.
		/// </summary>
		private void BuildStatusMapping()
		{
			uint count = 0u;
			foreach (ProcessDataGroup group in configuration.ProcessDataLayout.Inputs)
			{
				if (!group.IsEnabled && !group.Children[0].PdoConfigs[0].Entries[6].Value.Equals(Messages.T()))
				{
					ProcessVariable status = configuration.Slave.GetSlaveContext().EsiInfo.Markers.FirstOrDefault(p => p.Sequence == 6788u);
					if (status == null)
					{
						// Without Marker 6788 the method returns immediately, skipping the padding
						// step too.
						return;
					}
					// The first qualifying port clears old items and adds one leading unnamed
					// 1-bit element, so the bits start after it.
					if (count == 0u)
					{
						status.Items.Clear();
						status.Items.Add(new VariableElement { BitLength = 1u });
					}
					VariableElement element = new VariableElement
					{
						BitLength = 1u,
						Name = Messages.aFB() + group.Children[0].PdoConfigs[0].Entries[0].ValueObject,
						DataType = Messages.eq(),
						Index = 61699u,
						SubIndex = 1u + count
					};
					status.Items.Add(element);
					status.RecomputeWeight();
					count++;
				}
			}
			uint padding = 0u;
			// Pads until count + 1 is a multiple of 16, which counts the leading bit. For example,
			// 3 ports give padding 12, for 1 + 3 + 12 = 16 bits; with no ports, padding stays 0.
			while ((count + 1u) % 16u != 0u && count != 0u)
			{
				count++;
				padding++;
			}
			ProcessVariable last = configuration.Slave.GetSlaveContext().EsiInfo.Markers.FirstOrDefault(p => p.Sequence == 6788u);
			AddPadding(last, padding);
		}

		/// <summary>
		/// Appends an unnamed, untyped element of bitLength bits at index 0. RecomputeWeight then
		/// refreshes the Weight that the parity checks read.
		/// </summary>
		private void AddPadding(ProcessVariable pdo, uint bitLength)
		{
			VariableElement padding = new VariableElement
			{
				Index = 0u,
				SubIndex = 0u,
				BitLength = bitLength,
				Name = null,
				DataType = null,
				BitOffset = 0u
			};
			pdo.Items.Add(padding);
			pdo.RecomputeWeight();
		}

		/// <summary>
		/// Adds one 8-bit element per qualifying port to Marker 6787, creating it with the same
		/// index rules as the tx Markers. The elements are named from the port number and use
		/// subindex 1 + count.
		/// </summary>
		private void BuildDiagnosticMapping()
		{
			uint count = 0u;
			foreach (ProcessDataGroup group in configuration.ProcessDataLayout.Inputs)
			{
				if (!group.IsEnabled && !group.Children[0].PdoConfigs[0].Entries[6].Value.Equals(Messages.T()))
				{
					List<ProcessVariable> txPdos = configuration.Slave.GetSlaveContext().EsiInfo.Markers;
					ProcessVariable pdo = txPdos.FirstOrDefault(p => p.Sequence == 6787u);
					if (pdo == null)
					{
						int syncManager = IndexAllocator.IndexOfUsage(configuration.Slave.GetSlaveContext().EsiInfo.Groups, SourceKind.Source4);
						pdo = new ProcessVariable(Region.First) { Sequence = 6787u, Text = Messages.aFb(), IsEnabled = true, RequiredFlag = true };
						if (syncManager > 0)
						{
							pdo.MinValue = (uint)syncManager;
							uint? syncUnit = configuration.Slave.GetSlaveContext().EsiInfo.FindRuleLimit(pdo.MinValue.Value);
							if (syncUnit.HasValue)
							{
								pdo.MaxValue = syncUnit;
							}
						}
						txPdos.Add(pdo);
					}
					VariableElement element = new VariableElement
					{
						BitLength = 8u,
						Name = Messages.aFB() + group.Children[0].PdoConfigs[0].Entries[0].ValueObject,
						DataType = Messages.er(),
						Index = 61698u,
						SubIndex = 1u + count
					};
					pdo.Items.Add(element);
					pdo.RecomputeWeight();
					count++;
				}
			}
			// An odd count gets 8 more bits, so the total is a whole number of 16-bit words. For
			// example, 3 ports give 24 + 8 = 32 bits.
			if (count % 2u != 0u && count != 0u)
			{
				ProcessVariable last = configuration.Slave.GetSlaveContext().EsiInfo.Markers.FirstOrDefault(p => p.Sequence == 6787u);
				AddPadding(last, 8u);
			}
		}

		/// <summary>
		/// Each non-device port owns a command keyed by length limit 32768 + 16 * (Index - 2) and
		/// offset 0. For example, Index 3 gives 32784. The mapping and layout commands use the same
		/// key plus 1 and plus 2.
		/// </summary>
		private void AddPortConfigCommands()
		{
			foreach (ProcessDataGroup group in configuration.ProcessDataLayout.Inputs)
			{
				if (!group.Name.Equals(Messages.QA()))
				{
					foreach (CoeCommand existing in configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands)
					{
						// Only the first matching command is removed. The break stops the
						// enumeration right after the list is modified.
						if (existing.GetLengthLimit() == 32768u + 16u * (group.Index - 2u) && existing.GetOffset() == 0u)
						{
							configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Remove(existing);
							break;
						}
					}
					// A replacement is added only for ports whose entry 6 differs from T(), and
					// only when the payload is non-empty. Other ports end up with no command of
					// this kind.
					if (!group.Children[0].PdoConfigs[0].Entries[6].Value.Equals(Messages.T()))
					{
						CoeCommand command = new CoeCommand();
						command.SetIsLocked(true);
						command.SetIsEnabled(true);
						command.SetSortOrder(1u);
						command.SetLabel(Messages.aFC() + (group.Index - 2u).ToString() + Messages.aFc());
						command.SetLengthLimit(32768u + 16u * (group.Index - 2u));
						command.SetOffset(0u);
						command.SetPages(new List<BlockKind> { BlockKind.Block2 });
						command.SetPayload(BuildPortConfigData(group.Children[0].PdoConfigs[0].Entries));
						if (command.GetData() != null && command.GetData().Length != 0)
						{
							configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Add(command);
						}
					}
				}
			}
		}

		private void AddPortMappingCommands()
		{
			foreach (ProcessDataGroup group in configuration.ProcessDataLayout.Inputs)
			{
				if (!group.Name.Equals(Messages.QA()))
				{
					ParsedConfig parsed = new ParsedConfig();
					parsed.Load(group.Children[0].PdoConfigs[0].Entries[8].Value);
					foreach (CoeCommand existing in configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands)
					{
						if (existing.GetLengthLimit() == 32769u + 16u * (group.Index - 2u) && existing.GetOffset() == 0u)
						{
							configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Remove(existing);
							break;
						}
					}
					if (!group.Children[0].PdoConfigs[0].Entries[6].Value.Equals(Messages.T()))
					{
						CoeCommand command = new CoeCommand();
						command.SetIsLocked(true);
						command.SetIsEnabled(true);
						command.SetSortOrder(1u);
						command.SetLabel(Messages.aFD() + (group.Index - 2u).ToString() + Messages.aFd());
						command.SetLengthLimit(32769u + 16u * (group.Index - 2u));
						command.SetOffset(0u);
						command.SetPages(new List<BlockKind> { BlockKind.Block2 });
						// The payload combines the port's parsed imports and exports with the
						// counter groups in Children[2].
						command.SetPayload(BuildParameterData(parsed, group.Children[0].PdoConfigs[0].Entries, group.Children[2].Children));
						if (command.GetData() != null && command.GetData().Length != 0)
						{
							configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Add(command);
						}
					}
				}
			}
		}

		private void AddPdoLayoutCommands()
		{
			foreach (ProcessDataGroup group in configuration.ProcessDataLayout.Inputs)
			{
				if (!group.Name.Equals(Messages.QA()))
				{
					ParsedConfig parsed = new ParsedConfig();
					parsed.Load(group.Children[0].PdoConfigs[0].Entries[8].Value);
					foreach (CoeCommand existing in configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands)
					{
						if (existing.GetLengthLimit() == 32770u + 16u * (group.Index - 2u) && existing.GetOffset() == 0u)
						{
							configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Remove(existing);
							break;
						}
					}
					if (!group.Children[0].PdoConfigs[0].Entries[6].Value.Equals(Messages.T()))
					{
						CoeCommand command = new CoeCommand();
						command.SetIsLocked(true);
						command.SetIsEnabled(true);
						command.SetSortOrder(1u);
						command.SetLabel(Messages.aFE() + (group.Index - 2u).ToString() + Messages.aFe());
						command.SetLengthLimit(32770u + 16u * (group.Index - 2u));
						command.SetOffset(0u);
						command.SetPages(new List<BlockKind> { BlockKind.Block2 });
						// The payload lists the flag bytes of the symbols chosen from the
						// parameter groups in Children[1]. Unlike the other two builders, this
						// command is added without a payload check.
						command.SetPayload(BuildLayoutData(parsed, group.Children[1].Children));
						configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands.Add(command);
					}
				}
			}
		}

		/// <summary>
		/// Writes a fixed 58-byte record, so the empty check never returns null here. The casts
		/// unbox ValueObject, so entries 0 and 5 must hold ushort, entry 2 uint, and entries 3 and
		/// 4 byte, or the cast throws.
		/// </summary>
		private byte[] BuildPortConfigData(List<PdoEntryConfig> entries)
		{
			using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
			{
				writer.Write((ushort)51);
				writer.Write((ushort)entries[0].ValueObject);
				writer.Write((uint)entries[2].ValueObject);
				writer.Write((ushort)0);
				writer.Write((ushort)0);
				writer.Write((byte)0);
				writer.Write((byte)0);
				writer.Write((byte)0);
				writer.Write((byte)0);
				writer.Write((byte)0);
				writer.Write((byte)0);
				writer.Write((byte)168);
				writer.Write((byte)0);
				writer.Write((byte)entries[3].ValueObject);
				writer.Write((byte)0);
				writer.Write((byte)entries[4].ValueObject);
				writer.Write((byte)0);
				writer.Write((byte)0);
				writer.Write((byte)1);
				writer.Write((ushort)entries[5].ValueObject);
				writer.Write((byte)0);
				writer.Write((byte)5);
				writer.Write((byte)0);
				writer.Write((byte)0);
				writer.Write((byte)0);
				writer.Write(0u);
				writer.Write(0u);
				writer.Write(0u);
				writer.Write(0u);
				writer.Write(0u);
				writer.Write(0u);
				writer.Write((byte)0);
				if (writer.BaseStream.Length == 0L)
				{
					return null;
				}
				return ((MemoryStream)writer.BaseStream).ToArray();
			}
		}

		private byte[] BuildParameterData(ParsedConfig parsed, List<PdoEntryConfig> entries, List<ProcessDataGroup> groups)
		{
			// Before writing, an import is inserted for each export whose number has no matching
			// import. It goes before the import whose number is exactly one higher. For example,
			// export 4 with imports 3 and 5 gets [aFF(), "4", S()] inserted before 5.
			// parsed.Imports is changed in place.
			foreach (List<string> export in parsed.Exports)
			{
				bool found = false;
				foreach (List<string> import in parsed.Imports)
				{
					if (export[1] == import[1])
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					foreach (List<string> import in parsed.Imports)
					{
						if (Convert.ToUInt32(import[1]) - 1u == Convert.ToUInt32(export[1]))
						{
							List<string> placeholder = new List<string> { Messages.aFF(), export[1], Messages.S() };
							parsed.Imports.Insert(parsed.Imports.IndexOf(import), placeholder);
							break;
						}
					}
				}
			}
			using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
			{
				// The header is four fixed bytes, then the port setting in entry 2 as a ushort,
				// then a zero byte.
				writer.Write((byte)136);
				writer.Write((byte)1);
				writer.Write((byte)20);
				writer.Write((byte)11);
				writer.Write(Convert.ToUInt16(entries[2].Value));
				writer.Write((byte)0);
				byte portValue = 0;
				if (parsed.Imports != null)
				{
					foreach (List<string> import in parsed.Imports)
					{
						// A value containing fr() is written raw as its comma-separated byte
						// values. Any other value becomes one byte, which may be combined with a
						// counter's value.
						if (!import[2].Contains(Messages.fr()))
						{
							byte data = (byte)EniFileWriter.ParseNumber(import[2], null, null);
							portValue = 0;
							// The import's export leads to a section by Id, and the section to the
							// counter group with the same name. Slot 0 takes the first such
							// counter; otherwise the counter's entry 2 must equal the slot. The
							// counter's entry 1 value is used.
							foreach (List<string> export in parsed.Exports)
							{
								if (export[1] == import[1])
								{
									foreach (SectionInfo section in parsed.Sections)
									{
										if (section.Id == Convert.ToInt32(export[2]))
										{
											foreach (ProcessDataGroup group in groups)
											{
												if (group.Name == section.Name)
												{
													if (section.Slot == 0)
													{
														portValue = Convert.ToByte(group.Children[0].PdoConfigs[0].Entries[1].Value);
														break;
													}
													if (group.Children[0].PdoConfigs[0].Entries[2].Value == section.Slot.ToString())
													{
														portValue = Convert.ToByte(group.Children[0].PdoConfigs[0].Entries[1].Value);
														break;
													}
												}
											}
											// A non-zero value is shifted left by the section's
											// Kind, a one-character number, and ORed in. For
											// example, value 3 with Kind "2" gives 12. Only the
											// first such section applies.
											if (portValue != 0)
											{
												portValue <<= Convert.ToByte(section.Kind);
												data |= portValue;
												break;
											}
										}
									}
								}
							}
							writer.Write(data);
						}
						else
						{
							foreach (string part in import[2].Split(','))
							{
								writer.Write((byte)EniFileWriter.ParseNumber(part, null, null));
							}
						}
					}
				}
				if (writer.BaseStream.Length == 0L)
				{
					return null;
				}
				return ((MemoryStream)writer.BaseStream).ToArray();
			}
		}

		/// <summary>
		/// Writes the low byte of each selected symbol's flags: tx kinds first, then kind 32, in
		/// the same reversed order that BuildPdoMappings uses.
		/// </summary>
		private byte[] BuildLayoutData(ParsedConfig parsed, IEnumerable<ProcessDataGroup> groups)
		{
			using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
			{
				List<List<string>> symbols = CollectSymbols(parsed, groups);
				symbols.Reverse();
				foreach (List<string> symbol in symbols)
				{
					uint flags = EniFileWriter.ParseNumber(symbol[3], null, null);
					if ((flags & 48u) != 32u)
					{
						writer.Write((byte)flags);
					}
				}
				foreach (List<string> symbol in symbols)
				{
					uint flags = EniFileWriter.ParseNumber(symbol[3], null, null);
					if ((flags & 48u) == 32u)
					{
						writer.Write((byte)flags);
					}
				}
				if (writer.BaseStream.Length == 0L)
				{
					return null;
				}
				return ((MemoryStream)writer.BaseStream).ToArray();
			}
		}

		/// <summary>
		/// Walking groups in order, a group whose entry 1 value equals T() sets the name to find.
		/// The first symbol with that name is added and the name cleared. An unmatched name stays
		/// pending for later groups until another T() group replaces it.
		/// </summary>
		private List<List<string>> CollectSymbols(ParsedConfig parsed, IEnumerable<ProcessDataGroup> groups)
		{
			List<List<string>> result = new List<List<string>>();
			string name = null;
			foreach (ProcessDataGroup group in groups)
			{
				if (group.Children[0].PdoConfigs[0].Entries[1].Value == Messages.T())
				{
					name = group.Name;
				}
				if (name != null)
				{
					foreach (List<string> symbol in parsed.Symbols)
					{
						if (symbol[1] == name)
						{
							result.Add(symbol);
							name = null;
							break;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// One section of the parsed config: Id and Name come from the block header, Slot is filled
		/// only for blocks of five or more lines, Size comes from the layout line, and Kind is the
		/// first character of a layout token.
		/// </summary>
		public class SectionInfo
		{
			public int Id;
			public string Name;
			public int Slot;
			public byte Size;
			public string Kind;
		}

		/// <summary>
		/// Holds the parsed contents of one config text. Settings are keyed by name, and symbol,
		/// code, import and export blocks are kept as raw string lists with fixed element
		/// positions.
		/// </summary>
		public class ParsedConfig
		{
			public Dictionary<string, string> Settings;
			public List<SectionInfo> Sections;
			public List<List<string>> Symbols;
			public List<List<string>> Codes;
			public List<List<string>> Imports;
			public List<List<string>> Exports;

			public ParsedConfig()
			{
				Settings = new Dictionary<string, string>();
				Sections = new List<SectionInfo>();
				Symbols = new List<List<string>>();
				Codes = new List<List<string>>();
				Imports = new List<List<string>>();
				Exports = new List<List<string>>();
			}

			/// <summary>
			/// Every call resets all collections first, so a reused instance never mixes configs.
			/// Null or empty text leaves them empty. Otherwise the hex text is decoded to bytes and
			/// read line by line.
			/// </summary>
			public void Load(string text)
			{
				List<string> block = null;
				Settings = new Dictionary<string, string>();
				Sections = new List<SectionInfo>();
				Symbols = new List<List<string>>();
				Codes = new List<List<string>>();
				Imports = new List<List<string>>();
				Exports = new List<List<string>>();
				if (string.IsNullOrEmpty(text))
				{
					return;
				}
				using (StreamReader reader = new StreamReader(new MemoryStream(Topology.ValueConverter.HexToBytes(text))))
				{
					int lineNumber = 0;
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						// While a block is open, each line is appended until one starting with
						// aex() closes it. That line is then checked below like any other line.
						if (block != null)
						{
							block.Add(line);
							if (line.StartsWith(Messages.aex()))
							{
								if (block[0].Equals(Messages.aHQ()))
								{
									if (block.Count >= 5)
									{
										SectionInfo section = new SectionInfo();
										string[] header = block[1].Split('"');
										section.Id = Convert.ToInt32(header[0].Trim());
										section.Name = header[1].Trim();
										string[] slot = block[3].Split('=');
										section.Slot = Convert.ToInt32(slot[1].Trim());
										string[] layout = block[2].Replace(Messages.aHq(), Messages.BV()).Replace(Messages.KM(), Messages.N()).Split(' ');
										layout = layout.Where(part => !string.IsNullOrEmpty(part)).ToArray();
										section.Size = Convert.ToByte(layout[2].Trim());
										section.Kind = layout[1].Trim();
										section.Kind = section.Kind[0].ToString();
										Sections.Add(section);
									}
									else
									{
										SectionInfo section = new SectionInfo();
										string[] header = block[1].Split('"');
										section.Id = Convert.ToInt32(header[0].Trim());
										section.Name = header[1].Trim();
										string[] size = block[2].Split(' ');
										section.Size = Convert.ToByte(size[1]);
										Sections.Add(section);
									}
								}
								else if (block[0].Equals(Messages.LA()))
								{
									// The quoted name replaces element 1, and the text after the
									// closing quote is moved before the terminator. The terminator
									// therefore stays last, and callers read element 3 as flags.
									string[] parts = block[1].Split('"');
									block[1] = parts[1];
									block.Remove(line);
									block.Add(parts[2].Trim());
									block.Add(line);
									Symbols.Add(block);
								}
								else if (block[0].Equals(Messages.aHR()))
								{
									// Body lines from element 2 up to the terminator have three
									// substrings replaced with N() before the block is stored for
									// CollectCodeText.
									for (int i = 2; !block[i].StartsWith(Messages.aex()); i++)
									{
										block[i] = block[i].Replace(Messages.aHr(), Messages.N()).Replace(Messages.KM(), Messages.N()).Replace(Messages.aHS(), Messages.N());
									}
									Codes.Add(block);
								}
								block = null;
							}
						}
						// lineNumber counts every line read. Duplicate setting keys get one extra
						// step, which makes their suffixed keys distinct.
						lineNumber++;
						if (line.Contains(Messages.bM()))
						{
							string[] tokens = line.Split('=');
							// Only lines that split into exactly two parts on '=' are used, so a
							// value that itself contains '=' is ignored.
							if (tokens.Length == 2)
							{
								// A block key opens a block that starts with the key and value.
								// The following lines fill it until the terminator.
								if (new string[] { Messages.aHQ(), Messages.LA(), Messages.aHR() }.Any(key => key.Equals(tokens[0].Trim())))
								{
									block = new List<string> { tokens[0].Trim(), tokens[1].Trim() };
								}
								else if (Settings.ContainsKey(tokens[0].Trim()))
								{
									// A repeated setting key is stored under the key plus BV()
									// plus the line count. The first occurrence keeps the plain
									// key that Activate compares against.
									lineNumber++;
									Settings.Add(tokens[0].Trim() + Messages.BV() + lineNumber, tokens[1].Trim());
								}
								else if (tokens[0].Trim().StartsWith(Messages.aHs()))
								{
									// The key is split on '(' after the KM() replacement, so
									// element 1 is the number that BuildParameterData compares.
									// The trimmed value is appended last.
									string[] keyParts = tokens[0].Trim().Replace(Messages.KM(), Messages.N()).Split('(');
									List<string> import = new List<string>();
									import.AddRange(keyParts);
									import.Add(tokens[1].Trim());
									Imports.Add(import);
								}
								else if (tokens[0].Trim().StartsWith(Messages.aHT()))
								{
									// Exports are split the same way, and BuildParameterData reads
									// element 2 as the section Id.
									string[] keyParts = tokens[0].Trim().Replace(Messages.KM(), Messages.N()).Split('(');
									List<string> export = new List<string>();
									export.AddRange(keyParts);
									export.Add(tokens[1].Trim());
									Exports.Add(export);
								}
								else
								{
									// Any other pair becomes a plain setting. Activate maps four
									// of these keys onto port subindices.
									Settings.Add(tokens[0].Trim(), tokens[1].Trim());
								}
							}
						}
					}
				}
			}
		}
	}
}
