/*
 * Builds and keeps in step a slot-based process-data mapping for one EtherCAT slave, all through
 * the shared SlaveConfiguration2 instance passed to the constructor. IsSupported adds 256 slot PDO
 * definitions (0x1000 to 0x10FF) to the active description when they are missing. Prepare builds,
 * or takes from the ConfigStore cache keyed by slave type, the slot objects, the selectable
 * profiles and a lookup of candidate data types, then reads each slot's stored index and sub-index
 * back into ObjectValues. RequiresSync relies on that ObjectValues map and takes one of two paths:
 * ReconcileConfiguration rebuilds CoE init commands, mapping text, slot mask and process variables
 * from the slot choices, while ConfigureFromDefaults derives the mapping from the slave's existing
 * sorted variables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Engine;
using Messages = global::Localization.Messages;

namespace App.Ethercat.Configuration
{
   internal class SlaveConfigurator2 : SlaveConfiguration2.SlaveModeHandler
   {
      /// <summary>
      /// Four profile templates read by Prepare: IsEnabled true picks data types with Input
      /// direction and false picks Output, Label must equal the data type's TypeName, and Name
      /// becomes the profile name and the suffix of each property's text.
      /// </summary>
      private static readonly SettingDefinition[] settingDefinitions = new []
      {
         new SettingDefinition { Name = Messages.InputPrimarySettingName, IsEnabled = true, Label = Messages.PrimaryTypeName },
         new SettingDefinition { Name = Messages.InputSecondarySettingName, IsEnabled = true, Label = Messages.SecondaryTypeName },
         new SettingDefinition { Name = Messages.OutputPrimarySettingName, IsEnabled = false, Label = Messages.PrimaryTypeName },
         new SettingDefinition { Name = Messages.OutputSecondarySettingName, IsEnabled = false, Label = Messages.SecondaryTypeName }
      };

      private readonly SlaveConfiguration2 configuration;

      public SlaveConfigurator2(SlaveConfiguration2 configuration)
      {
         this.configuration = configuration;
      }

      /// <summary>
      /// Reports whether slot mapping is in use. When the flag entry (1, 1) is not yet set but
      /// ObjectValues already holds mappings, it writes the enabled value to that entry, so later
      /// calls take the first branch.
      /// </summary>
      private bool IsMappingModeEnabled()
      {
         string value = this.configuration.GetPdoEntryValue(1U, 1U);

         if (value != null
            && value.Equals(Messages.EnabledValue))
         {
            return true;
         }
         else if (this.configuration.CoeDictionary.ObjectValues.Count > 0)
         {
            this.configuration.SetEntryValueByIndex(1U, 1U, Messages.EnabledValue, true);
            return true;
         }
         else
         {
            return false;
         }
      }

      /// <summary>
      /// Ready only when PDO entry (1, 0) holds exactly the enabled value; a missing entry counts
      /// as not ready.
      /// </summary>
      public override bool IsReady()
      {
         string value = this.configuration.GetPdoEntryValue(1U, 0U);

         return value != null && value.Equals(Messages.EnabledValue);
      }

      /// <summary>
      /// Always returns true; its work is the side effects on ValidationFlags and on the active
      /// description's PDO definitions.
      /// </summary>
      public override bool IsSupported()
      {
         this.configuration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Standard);
         this.configuration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Checked);
         this.configuration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Mapped);
         this.configuration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Unchecked);
         this.configuration.ValidationFlags.Add(SlaveConfiguration2.ConfigFlag.Sized);

         // 4096 is 0x1000, the index of slot 0, so the 256 slot PDOs are added only when slot 0's
         // PDO is not already defined.
         if (this.configuration.ActiveDescription.PdoDefinitions.All(pdoDefinition => pdoDefinition.Index != 4096U))
         {
            // Slot n gets PDO index 0x1000 + n, e.g. slot 5 gives 0x1005 and slot 255 gives
            // 0x10FF.
            for (uint slot = 0U; slot < 0x100; ++slot)
            {
               SlaveConfiguration2.DeviceDescriptionLoader.PdoDefinition pdo = new SlaveConfiguration2.DeviceDescriptionLoader.PdoDefinition();
               pdo.Index = 0x1000 + slot;
               pdo.Name = string.Format(Messages.PdoNameFormat(), slot);
               pdo.IsMandatory = false;

               // indexEntries and subIndexEntries both refer to pdo.Entries, so each slot PDO ends
               // up holding the index entry followed by the sub-index entry.
               List<SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry> indexEntries = pdo.Entries;
               SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry indexEntry = new SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry();
               indexEntry.Pdo = pdo;
               indexEntry.Name = Messages.IndexEntryName;
               indexEntry.DataType = Messages.EntryDataType();
               // Both entries are 32 bits wide and created disabled.
               indexEntry.BitSize = 0x20;
               indexEntry.DisplayName = Messages.EntryDisplayName();
               indexEntry.Description = Messages.EntryDescription();
               indexEntry.Unit = Messages.EmptyText();
               indexEntry.IsEnabled = false;

               indexEntries.Add(indexEntry);

               List<SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry> subIndexEntries = pdo.Entries;
               SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry subIndexEntry = new SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry();
               subIndexEntry.Pdo = pdo;
               subIndexEntry.Name = Messages.SubIndexEntryName;
               subIndexEntry.DataType = Messages.EntryDataType();
               subIndexEntry.BitSize = 0x20;
               subIndexEntry.DisplayName = Messages.EntryDisplayName();
               subIndexEntry.Description = Messages.EntryDescription();
               subIndexEntry.Unit = Messages.EmptyText();
               subIndexEntry.IsEnabled = false;

               subIndexEntries.Add(subIndexEntry);

               this.configuration.ActiveDescription.PdoDefinitions.Add(pdo);
            }
         }

         return true;
      }

      public override void Prepare()
      {
         // Snapshots are cached per slave type, so slaves of the same type share one set of
         // objects, profiles and values lists.
         SlaveConfiguration2.ConfigStore.CoeSnapshot snapshot = SlaveConfiguration2.ConfigStore.GetInstance().GetSection(this.configuration.Slave.Type);

         if (snapshot == null)
         {
            string slaveType = this.configuration.Slave.Type;

            List<SlaveConfiguration2.CoeObject> objects = new List<SlaveConfiguration2.CoeObject>();

            for (uint slot = 0U; slot < 0x100; ++slot)
            {
               SlaveConfiguration2.CoeObject coeObject = new SlaveConfiguration2.CoeObject();
               // Tag holds the slot number as a uint; the lookup loop further down casts it back
               // with (uint) to find each slot's object.
               coeObject.Tag = slot;
               coeObject.Index = 0x1000 + slot;
               coeObject.Name = string.Format(Messages.ObjectNameFormat, slot);
               objects.Add(coeObject);
            }

            Dictionary<uint, SlaveConfiguration2.CoeProperty> values = new Dictionary<uint, SlaveConfiguration2.CoeProperty>();
            List<SlaveConfiguration2.CoeProfile> profiles = new List<SlaveConfiguration2.CoeProfile>();

            foreach (SettingDefinition setting in settingDefinitions)
            {
               SlaveConfiguration2.CoeProfile profile = new SlaveConfiguration2.CoeProfile();
               profile.Name = setting.Name;

               List<SlaveConfiguration2.CoeProperty> properties = new List<SlaveConfiguration2.CoeProperty>();

               foreach (SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition definition in this.configuration.ActiveDescription.DataTypes)
               {
                  // Enabled settings keep only Input data types and disabled settings keep only
                  // Output data types; these two checks together enforce that split.
                  if (setting.IsEnabled && definition.Direction != SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition.DataDirection.Input)
                  {
                     continue;
                  }
                  if (!setting.IsEnabled && definition.Direction != SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition.DataDirection.Output)
                  {
                     continue;
                  }
                  if (!definition.TypeName.Equals(setting.Label))
                  {
                     continue;
                  }

                  SlaveConfiguration2.CoeProperty property = new SlaveConfiguration2.CoeProperty();
                  property.Tag = definition;
                  // Display text is the data type name with the primary type name and the
                  // type-name suffix removed, followed by the setting name.
                  property.Text = definition.Name.Replace(Messages.PrimaryTypeName, Messages.EmptyText()).Replace(Messages.TypeNameSuffix, Messages.EmptyText()) + setting.Name;
                  // Index and sub-index are kept as decimal strings; ReconcileConfiguration parses
                  // them back with uint.Parse.
                  property.Segments = new string[]
                        {
                           definition.Index.ToString(),
                           definition.SubIndex.ToString()
                        };
                  properties.Add(property);

                  // Packs index into the high 16 bits and sub-index into the low bits, e.g. index
                  // 0x6000 with sub-index 2 gives key 0x60000002. Dictionary.Add throws if two
                  // matched data types share the same index and sub-index.
                  uint key = ((uint)definition.Index << 16) | definition.SubIndex;
                  values.Add(key, property);
               }

               // Settings that matched no data type produce no profile.
               if (properties.Count == 0)
               {
                  continue;
               }

               profile.Properties = properties.AsReadOnly();
               profiles.Add(profile);
            }

            SlaveConfiguration2.ConfigStore.CoeSnapshot newSnapshot = new SlaveConfiguration2.ConfigStore.CoeSnapshot();
            newSnapshot.Objects = objects;
            newSnapshot.Profiles = profiles;
            newSnapshot.Values = values;
            snapshot = newSnapshot;

            SlaveConfiguration2.ConfigStore.GetInstance().Set(slaveType, snapshot);
         }

         // These are read-only views over the cached snapshot lists, not copies.
         this.configuration.CoeDictionary.Objects = snapshot.Objects.AsReadOnly();
         this.configuration.CoeDictionary.Profiles = snapshot.Profiles.AsReadOnly();

         Dictionary<SlaveConfiguration2.CoeObject, SlaveConfiguration2.CoeProperty> mappings = new Dictionary<SlaveConfiguration2.CoeObject, SlaveConfiguration2.CoeProperty>();

         // Rebuilds the slot-to-property map from the values stored in each slot's PDO. A slot
         // stays unmapped if it has no object, either stored text is empty, or its key is not
         // among the snapshot's values.
         for (uint slot = 0U; slot < 0x100; ++slot)
         {
            SlaveConfiguration2.CoeObject coeObject = this.configuration.CoeDictionary.Objects.FirstOrDefault(candidate => (uint)candidate.Tag == slot);
            if (coeObject != null)
            {
               // Sub-index 0 holds the mapped object's index and sub-index 1 its sub-index, both
               // as decimal text; uint.Parse throws on text that is not a number.
               string indexText = this.configuration.GetEntryValueByIndex(0x1000 + slot, 0U);
               if (!string.IsNullOrEmpty(indexText))
               {
                  string subIndexText = this.configuration.GetEntryValueByIndex(0x1000 + slot, 1U);
                  if (!string.IsNullOrEmpty(subIndexText))
                  {
                     uint index = uint.Parse(indexText);
                     uint subIndex = uint.Parse(subIndexText);

                     uint key = (index << 16) | subIndex;
                     if (snapshot.Values.ContainsKey(key))
                     {
                        mappings.Add(coeObject, snapshot.Values[key]);
                     }
                  }
               }
            }
         }

         // Replaced wholesale on each Prepare; IsMappingModeEnabled and ReconcileConfiguration
         // both read this map.
         this.configuration.CoeDictionary.ObjectValues = mappings;
      }

      /// <summary>
      /// Both branches return true as written, so the result does not depend on which path ran.
      /// </summary>
      public override bool RequiresSync()
      {
         var mappingModeEnabled = this.IsMappingModeEnabled();
         if (mappingModeEnabled)
         {
            return this.ReconcileConfiguration();
         }
         else
         {
            return this.ConfigureFromDefaults();
         }
      }

      /// <summary>
      /// Used when slot mapping is off: process variables come straight from the description, and
      /// the mapping list is derived from the slave's current sorted variables and stored on the
      /// configuration.
      /// </summary>
      public bool ConfigureFromDefaults()
      {
         this.configuration.AddProcessVariables(this.configuration.ActiveDescription);

         List<SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition> definitions = new List<SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition>();

         CollectMappedEntries(this.configuration.Slave, definitions);

         this.StoreMappingList(definitions);

         this.configuration.ApplyDescription(this.configuration.ActiveDescription);

         return true;
      }

      /// <summary>
      /// Used when slot mapping is on: the slot choices in ObjectValues decide which data types are
      /// mapped, and process variables are rebuilt only when they differ from the slave's current
      /// ones.
      /// </summary>
      public bool ReconcileConfiguration()
      {
         List<App.Engine.Models.CoeCommand> commands = new List<App.Engine.Models.CoeCommand>();

         this.configuration.AddVariablesFromDescription(this.configuration.ActiveDescription, commands);
         this.configuration.ApplyDescription(this.configuration.ActiveDescription);

         // Objects are removed and re-added only when the generated init commands differ from the
         // slave's current CoE init commands.
         if (!SlaveConfiguration2.ObjectsEqual(this.configuration.Slave.GetSlaveContext().EsiInfo.Header.Coe.InitCommands, commands))
         {
            this.configuration.RemoveObjects(this.configuration.ActiveDescription);
            this.configuration.AddObjects(commands);
         }

         List<uint> slots = new List<uint>();
         List<SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition> definitions = new List<SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition>();

         foreach (KeyValuePair<SlaveConfiguration2.CoeObject, SlaveConfiguration2.CoeProperty> mapping in this.configuration.CoeDictionary.ObjectValues)
         {
            uint index = uint.Parse(mapping.Value.Segments[0]);
            uint subIndex = uint.Parse(mapping.Value.Segments[1]);

            SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition match = null;
            // Takes only the first data type with the matching index and sub-index; a mapping with
            // no such data type is skipped, along with its slot.
            foreach (SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition definition in this.configuration.ActiveDescription.DataTypes
               .Where(candidate => candidate.Index == index && candidate.SubIndex == subIndex))
            {
               match = definition;
               break;
            }

            if (match != null)
            {
               definitions.Add(match);
               // Turns the slot object's index back into a slot number, e.g. 0x1005 gives slot 5;
               // WriteSlaveMapping uses it to index a 256-entry array.
               slots.Add((uint)mapping.Key.Index - 0x1000);
            }
         }

         // The slot mask is read before and after WriteSlaveMapping so the two can be compared
         // when deciding whether old variable links can be kept.
         string previousSlotMask = this.GetSlotMask();
         WriteSlaveMapping(this.configuration.Slave, definitions, slots);
         string currentSlotMask = this.GetSlotMask();

         List<App.Engine.Codec.ProcessVariable> variables = new List<App.Engine.Codec.ProcessVariable>();
         this.configuration.BuildVariables(this.configuration.ActiveDescription, variables, true);
         this.configuration.AddDataTypeVariables(this.configuration.ActiveDescription, definitions, variables, false);
         // Variables with zero weight are dropped before the comparison, so they never count as a
         // difference.
         variables.RemoveAll(variable => variable.Weight == 0U);

         // Existing PDO variables and headers are copied into new lists before the clears below,
         // so LinkVariables still sees the old entries.
         List<App.Engine.Codec.ProcessVariable> existingVariables = new List<App.Engine.Codec.ProcessVariable>();
         existingVariables.AddRange(this.configuration.Slave.GetSlaveContext().Configuration.TxPdos);
         existingVariables.AddRange(this.configuration.Slave.GetSlaveContext().Configuration.RxPdos);

         List<App.Diagnostics.FileHeader> existingHeaders = new List<App.Diagnostics.FileHeader>();
         existingHeaders.AddRange(this.configuration.Slave.GetSlaveContext().Configuration.Headers);

         if (!SlaveConfiguration2.ObjectsEqual(existingVariables, variables))
         {
            this.configuration.Slave.GetSlaveContext().Configuration.TxPdos.Clear();
            this.configuration.Slave.GetSlaveContext().Configuration.RxPdos.Clear();
            this.configuration.Slave.GetSlaveContext().Configuration.Headers.Clear();

            bool keepLinks = false;

            // Links are kept when the new mask extends the old one, or when the old mask minus its
            // last three characters starts with the new mask. The Length check keeps Substring
            // from getting a negative length.
            if (currentSlotMask.StartsWith(previousSlotMask))
            {
               keepLinks = true;
            }
            else if (previousSlotMask.Length > 3 && previousSlotMask.Substring(0, previousSlotMask.Length - 3).StartsWith(currentSlotMask))
            {
               keepLinks = true;
            }

            if (keepLinks)
            {
               SlaveConfiguration2.LinkVariables(existingVariables, variables, existingHeaders, this.configuration.Slave.GetSlaveContext().Configuration.Headers);
            }

            // Runs only when the variables changed; otherwise the slave's PDO lists and headers
            // stay as they were.
            this.configuration.AddVariablesFromDescription(this.configuration.ActiveDescription, variables);
         }

         return true;
      }

      /// <summary>
      /// Writes two entries into the slave's XML source: the mapping text, written only when it
      /// changed, and the slot mask, written every time.
      /// </summary>
      private static void WriteSlaveMapping(EcEniEngine.EcEniSlave slave, List<SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition> definitions, List<uint> slots = null)
      {
         string mappingText = string.Empty;

         foreach (SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition definition in definitions)
         {
            // A definition with sub-index 0 is written as its index alone, any other as index plus
            // sub-index, each followed by the list separator; Trim only removes whitespace at the
            // ends.
            mappingText += (definition.SubIndex == 0 ? string.Format(Messages.IndexFormat, definition.Index) : string.Format(Messages.IndexSubIndexFormat, definition.Index, definition.SubIndex)) + Messages.ListSeparator;
         }
         mappingText = mappingText.Trim();

         string slotMask = Messages.EmptyText();

         // One flag per possible slot, 0 to 255; a slot number of 256 or more would throw
         // IndexOutOfRangeException.
         byte[] slotFlags = new byte[0x100];

         foreach (uint slot in slots)
         {
            slotFlags[slot] = 1;
         }

         foreach (byte flag in slotFlags)
         {
            slotMask += string.Format(Messages.ByteFormat, flag);
         }
         // Trailing zeros and spaces are trimmed, so unmapped slots after the last mapped one
         // leave no text; with no mapped slots the mask ends up empty.
         slotMask = slotMask.TrimEnd(new char[] { '0', ' ' });

         SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry entry = slave.GetXmlSlaveSource().FindEntry(Messages.MappingEntryKey);
         if (entry != null)
         {
            if (!slave.GetXmlSlaveSource().GetEntryValue(entry).Equals(mappingText))
            {
               slave.GetXmlSlaveSource().StoreEntryValue(entry, mappingText);
            }
         }

         entry = slave.GetXmlSlaveSource().FindEntry(Messages.SlotMaskEntryKey);
         if (entry != null)
         {
            slave.GetXmlSlaveSource().StoreEntryValue(entry, slotMask);
         }
      }

      /// <summary>
      /// Gives every unsorted variable of one PDO that has a root variable name the next free
      /// sorting orders after the current maximum. For example, existing orders 3 and 7 with two
      /// pending variables give those variables 8 and 9.
      /// </summary>
      private static void AssignSortingOrder(EcEniEngine.EcEniSlave slave, uint pdoIndex)
      {
         // ToList fixes the pending set once, so Count and the later loop see the same variables
         // even as their SortingOrder changes.
         IEnumerable<EcEniEngine.EcEniSlaveVariables.Variable> pending = slave.VariablesData.Variables.Where(variable => variable.PdoIndex == pdoIndex && variable.SortingOrder == 0 && variable.PdoEntry != null && variable.PdoEntry.RootVarName != null).ToList();
         if (pending.Count() > 0)
         {
            uint maxSortingOrder = 0U;
            // The filter reads maxSortingOrder as it changes, so it yields only ever-larger values
            // and the loop ends on the overall maximum.
            foreach (EcEniEngine.EcEniSlaveVariables.Variable ordered in slave.VariablesData.Variables.Where(variable => maxSortingOrder < variable.SortingOrder))
            {
               maxSortingOrder = ordered.SortingOrder;
            }

            ++maxSortingOrder;
            foreach (EcEniEngine.EcEniSlaveVariables.Variable variable in pending)
            {
               variable.SortingOrder = maxSortingOrder++;
            }
         }
      }

      /// <summary>
      /// Builds the same mapping text as WriteSlaveMapping but stores it through the configuration,
      /// without comparing it to the current value first.
      /// </summary>
      private void StoreMappingList(List<SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition> definitions)
      {
         string mappingText = string.Empty;

         foreach (SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition definition in definitions)
         {
            mappingText += (definition.SubIndex == 0 ? string.Format(Messages.IndexFormat, definition.Index) : string.Format(Messages.IndexSubIndexFormat, definition.Index, definition.SubIndex)) + Messages.ListSeparator;
         }
         mappingText = mappingText.Trim();

         SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry entry = this.configuration.FindEntry(Messages.MappingEntryKey);
         if (entry != null)
         {
            this.configuration.StoreEntryValue(entry, mappingText);
         }
      }

      /// <summary>
      /// Fills definitions with the data types of the slave's variables in sorting order. Unsorted
      /// variables in PDOs 0x1600 and 0x1A00 get an order first, and afterwards only variables with
      /// a non-zero order are considered.
      /// </summary>
      public static void CollectMappedEntries(EcEniEngine.EcEniSlave slave, List<SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition> definitions)
      {
         SlaveConfiguration2.DeviceDescriptionLoader.DeviceDescription description = slave.GetXmlSlaveSource().ActiveDescription;

         AssignSortingOrder(slave, 0x1600U);
         AssignSortingOrder(slave, 0x1A00U);

         List<EcEniEngine.EcEniSlaveVariables.Variable> sortedVariables = slave.VariablesData.Variables.Where(variable => variable.SortingOrder != 0).ToList();
         sortedVariables.Sort((first, second) => first.SortingOrder.CompareTo(second.SortingOrder));

         foreach (EcEniEngine.EcEniSlaveVariables.Variable variable in sortedVariables)
         {
            // Variables with a PDO entry index of 0 are skipped.
            if (variable.PdoEntryIndex == 0U)
            {
               continue;
            }

            // The PDO index is looked up only in RxMappings, and the variable is kept only if that
            // mapping exists and is fixed.
            SlaveConfiguration2.DeviceDescriptionLoader.PdoMapping mapping = description.RxMappings.Find(candidate => candidate.Index == variable.PdoIndex);
            if (mapping == null || !mapping.IsFixed)
            {
               continue;
            }

            SlaveConfiguration2.DeviceDescriptionLoader.DataTypeDefinition definition = description.FindDataType(variable);
            if (definition == null)
            {
               // A variable with no matching data type is reported as a slave configuration error
               // with the slave name, data type and variable name, then left out.
               slave.GetEniDocument().Master.Services.AddError(EcEniEngine.EcEniEngineCode.EErrSlaveCfgData, new object[] { slave.Name, variable.DataType, variable.Name });
               continue;
            }

            definitions.Add(definition);
         }
      }

      /// <summary>
      /// Returns the slot mask stored by WriteSlaveMapping, or empty text when the slave source has
      /// no slot mask entry.
      /// </summary>
      private string GetSlotMask()
      {
         SlaveConfiguration2.DeviceDescriptionLoader.ProcessDataEntry entry = this.configuration.Slave.GetXmlSlaveSource().FindEntry(Messages.SlotMaskEntryKey);
         if (entry != null)
         {
            return this.configuration.Slave.GetXmlSlaveSource().GetEntryValue(entry);
         }
         else
         {
            return Messages.EmptyText();
         }
      }

      /// <summary>
      /// Plain holder for one profile template in settingDefinitions.
      /// </summary>
      private class SettingDefinition
      {
         private string name;
         private bool isEnabled;
         private string label;

         public string Name
         {
            get { return this.name; }
            set { this.name = value; }
         }

         public bool IsEnabled
         {
            get { return this.isEnabled; }
            set { this.isEnabled = value; }
         }

         public string Label
         {
            get { return this.label; }
            set { this.label = value; }
         }
      }
   }
}
