using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EcEniEngine;
using EcResources;
using SeldaLor;
using Logger = EcResources.Logger;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
	/// <summary>
	/// MDP Slave configuration access class.
	/// </summary>
	/// <remarks>
	/// This class provides all available information about a slave with
	/// MDP feature and the configuration. There is also the possibility to
	/// change the configuration in this class.
	/// </remarks>
	public class EcSlaveCfgMdp
	{
		#region Member

		/// <summary>
		/// Slave access object.
		/// </summary>
		private readonly EcSlave slave;

		#endregion

		#region Public member functions

		/// <summary>
		/// A reference to the corresponding slave.
		/// </summary>
		public EcSlave Slave { get { return slave; } }

		/// <summary>
		/// A list containing all available mechanical slots of the slave.
		/// </summary>
		public ReadOnlyCollection<Slot> Slots { get; set; }

		/// <summary>
		/// A list containing all available modules of the slave.
		/// </summary>
		public ReadOnlyCollection<Module> Modules { get; set; }

		/// <summary>
		/// A list containing all slot module assignments.
		/// </summary>
		public ReadOnlyCollection<SlotModule> SlotModulePairs { get; set; }

		/// <summary>
		/// MDP settings.
		/// </summary>
		public MdpSettings Settings { get; set; }
		
		/// <summary>
		/// This class describes a slot of an MDP device
		/// with all necessary information.
		/// </summary>
		public class Slot
		{
			#region Member
		
			/// <summary>
			/// MDP configuration that the slot belongs to.
			/// </summary>
			private EcSlaveCfgMdp owner;

			/// <summary>
			/// Corresponding ENI slot.
			/// </summary>
			private EcEniSlaveMdp.Slot eniSlot;

			#endregion

			#region Internal member functions

			/// <summary>
			/// Returns the MDP configuration that the slot belongs to.
			/// </summary>
			internal EcSlaveCfgMdp GetOwner()
			{
				return owner;
			}

			/// <summary>
			/// Sets the MDP configuration that the slot belongs to.
			/// </summary>
			internal void SetOwner(EcSlaveCfgMdp value)
			{
				owner = value;
			}

			/// <summary>
			/// Returns the corresponding ENI slot.
			/// </summary>
			internal EcEniSlaveMdp.Slot GetEniSlot()
			{
				return eniSlot;
			}

			/// <summary>
			/// Sets the corresponding ENI slot.
			/// </summary>
			internal void SetEniSlot(EcEniSlaveMdp.Slot value)
			{
				eniSlot = value;
			}

			#endregion

			#region Public member functions

			#region Properties

			/// <summary>
			/// Slot number.
			/// </summary>
			public uint Nr { get; set; }
		
			/// <summary>
			/// Slot name.
			/// </summary>
			public string Name { get; set; }
		
			/// <summary>
			/// Image data of the slot.
			/// If no image data is available in the current
			/// configuration the property contain the null
			/// reference.
			/// </summary>
			public byte[] ImageData { get; set; }

			/// <summary>
			///	Signals if there a module assigned to the slot.
			/// </summary>
			public bool IsModuleAssigned	{ get { return ModuleEntry != null; } }
			
			/// <summary>
			/// The currently assigned module, null if no module is assigned.
			/// </summary>
			public ModuleEntry ModuleEntry
			{
				get
				{
					// A slot without an owner reports no module, so IsModuleAssigned is false for
					// it.
					if (GetOwner() == null)
					{
						return null;
					}
					return GetOwner().GetAssignedModuleOfSlot(this);
				}
			}

			#endregion
			
			#endregion

		}

		/// <summary>
		/// This class describes a module of an MDP device
		/// with all necessary information.
		/// </summary>
		public class Module
		{
			#region Member

			/// <summary>
			/// Corresponding MDP slave configuration instance.
			/// </summary>
			private EcSlaveCfgMdp owner;

			#endregion

			#region Internal member functions

			/// <summary>
			/// Returns the corresponding MDP slave configuration instance.
			/// </summary>
			internal EcSlaveCfgMdp GetOwner()
			{
				return owner;
			}

			/// <summary>
			/// Sets the corresponding MDP slave configuration instance.
			/// </summary>
			internal void SetOwner(EcSlaveCfgMdp value)
			{
				owner = value;
			}

			#endregion

			#region Public member functions

			#region Constructor / destructor

			/// <summary>
			/// Default constructor.
			/// </summary>
			public Module() 
			{
				ModuleEntries = new List<ModuleEntry>().AsReadOnly();
			}

			#endregion
			
			#region Properties

			/// <summary>
			/// Module name.
			/// </summary>
			public string Name { get; set; }
		
			/// <summary>
			/// Image data of the module.
			/// If no image data is available in the current
			/// configuration the property contain the null
			/// reference.
			/// </summary>
			public byte[] ImageData { get; set; }
		
			/// <summary>
			/// Contains the available module entries of the
			/// module.
			/// </summary>
			public ReadOnlyCollection<ModuleEntry> ModuleEntries { get; set; }

			#endregion

			#endregion
		}
		
		/// <summary>
		/// This class describes a module entry of an MDP device
		/// with all necessary information.
		/// </summary>
		public class ModuleEntry
		{
			#region Member
		
			/// <summary>
			/// Corresponding module entry.
			/// </summary>
			private EcEniSlaveMdp.ModuleEntry eniEntry;
		
			/// <summary>
			/// Associated module.
			/// </summary>
			private Module parentModule;

			#endregion

			#region Internal member functions

			/// <summary>
			/// Returns the corresponding ENI module entry.
			/// </summary>
			internal EcEniSlaveMdp.ModuleEntry GetEniEntry()
			{
				return eniEntry;
			}

			/// <summary>
			/// Sets the corresponding ENI module entry.
			/// </summary>
			internal void SetEniEntry(EcEniSlaveMdp.ModuleEntry value)
			{
				eniEntry = value;
			}

			/// <summary>
			/// Returns the associated module.
			/// </summary>
			internal Module GetParentModule()
			{
				return parentModule;
			}

			/// <summary>
			/// Sets the associated module.
			/// </summary>
			internal void SetParentModule(Module value)
			{
				parentModule = value;
			}

			#endregion

			#region Public member functions

			#region Constructor / destructor

			/// <summary>
			/// Default constructor.
			/// </summary>
			public ModuleEntry() 
			{
			}
			
			#endregion
			
			#region Properties

			/// <summary>
			/// Module entry name.
			/// </summary>
			public string Name { get; set; }

			/// <summary>
			/// Unique module identification number.
			/// </summary>
			public uint ModuleIdent { get; set; }

			/// <summary>
			/// Module name.
			/// </summary>
			public string ModuleName { get; set; }
			
			/// <summary>
			/// Module type.
			/// </summary>
			public string ModuleType { get; set; }
			
			/// <summary>
			/// Module class.
			/// </summary>
			public string ModuleClass { get; set; }
			
			/// <summary>
			/// Module description.
			/// </summary>
			public string Description { get; set; }
			
			/// <summary>
			/// Image data of the module variant.
			/// If no image data is available in the current configuration
			/// the property contains the null reference.
			/// </summary>
			public byte[] ImageData { get; set; }
			#endregion
			
			#endregion
		}
		
		/// <summary>
		/// This class describes an assignment of a
		/// module to a slot with all necessary information.
		/// </summary>
		public class SlotModule
		{
			#region Public member functions

			#region Constructor / destructor
			
			/// <summary>
			/// Default constructor.
			/// </summary>
			public SlotModule() 
			{
			}
			
			#endregion
			
			#region Properties

			/// <summary>
			/// Special name of the assigned module.
			/// </summary>
			public string Name { get; set; }
			
			/// <summary>
			/// Corresponding slot.
			/// </summary>
			public EcSlaveCfgMdp.Slot Slot { get; set; }
			
			/// <summary>
			/// Corresponding module entry.
			/// </summary>
			public EcSlaveCfgMdp.ModuleEntry ModuleEntry { get; set; }
			
			/// <summary>
			/// List of OD entries that are related to this module instace.
			/// </summary>
			public List<uint> RelatedOdEntries { get; set; }

			#endregion
			
			#endregion
		}
		
		/// <summary>
		/// Extra non standard MDP settings
		/// for the slave.
		/// </summary>
		public class MdpSettings
		{
			#region Public member functions

			#region Properties

			/// <summary>
			/// Controls whether the slot configuration
			/// should be automatically downloaded after
			/// slot assignment change.
			/// </summary>
			public bool DownloadSlotCfg { get; set; }

			#endregion
			#endregion
		}


		#endregion

		#region Private constructor

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="slave">Corresponding slave instance.</param>
		private EcSlaveCfgMdp(EcSlave slave)
		{
			this.slave = slave;
			// The collections start empty, never null, so lookups on an object that has not been
			// loaded return null or -1 without throwing.
			Slots = new List<Slot>().AsReadOnly();
			Modules = new List<Module>().AsReadOnly();
			SlotModulePairs = new List<SlotModule>().AsReadOnly();
			Settings = new MdpSettings();
		}
		
		#endregion

		#region Private static member functions

		/// <summary>
		/// Creates the object and loads the configuration for the given slave.
		/// The slave must support the MDP feature.
		/// </summary>
		/// <param name="slave">Slave to load configuration for.</param>
		/// <returns>Configuration object or null on failure.</returns>
		public static EcSlaveCfgMdp Create(EcSlave slave)
		{
			// AssertArgument returns true when the condition fails, so a null slave gives a null
			// result.
			if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.Jf()))
			{
				return null;
			}
			
			var retVal = new EcSlaveCfgMdp(slave);
			// A slave without an ENI slave or without MDP support still gets an object, with empty
			// Slots, Modules and pairs, so callers can iterate it without a null check.
			if (slave.GetEniSlave() == null || !slave.GetEniSlave().IsSupported(EcEniSlave.EFeature.EMdp))
			{
				return retVal;
			}
			
			var modules = new List<Module>();
			// Modules are built before slots and keep the ENI order. The FindModuleEntry overloads
			// return the first match, so this order decides which entry is found when types or
			// idents repeat.
			foreach (var eniModule in slave.GetEniSlave().MdpData.Modules)
			{
				var module = new Module() { ImageData = eniModule.ImageData, Name = eniModule.Name };
				module.SetOwner(retVal);
				
				var moduleEntries = new List<ModuleEntry>();
				foreach (var eniModuleEntry in eniModule.ModuleEntries)
				{
					var moduleEntry = new ModuleEntry()
					                         	{
					                         		ImageData = eniModuleEntry.ImageData,
					                         		Name = eniModuleEntry.Name,
					                         		ModuleIdent = eniModuleEntry.ModuleIdent,
					                         		ModuleName = eniModuleEntry.ModuleName,
					                         		ModuleType = eniModuleEntry.ModuleType,
					                         		ModuleClass = eniModuleEntry.ModuleClass,
					                         		Description = eniModuleEntry.Description,
					                         	};
					// The ENI entry link is what IsModuleAllowed and CreatePdoIndexList pass down,
					// so every entry must keep it.
					moduleEntry.SetEniEntry(eniModuleEntry);
					moduleEntry.SetParentModule(module);
					moduleEntries.Add(moduleEntry);
				}
				
				module.ModuleEntries = moduleEntries.AsReadOnly();
				
				modules.Add(module);
			}
			
			retVal.Modules = modules.AsReadOnly();

			var slots = new List<Slot>();
			foreach (var eniSlot in slave.GetEniSlave().MdpData.Slots)
			{
				var slot = new Slot() { ImageData = eniSlot.ImageData,
				                        Nr = eniSlot.Nr,
				                        Name = eniSlot.Name };
				slot.SetOwner(retVal);
				// The ENI slot link is needed by IsModuleAllowed and by building the PDO index
				// list.
				slot.SetEniSlot(eniSlot);
				
				slots.Add(slot);
			}
			retVal.Slots = slots.AsReadOnly();
			
			// SlotModulePairs is still empty here; Read must be called to load the assignments.
			return retVal;
		}
		#endregion
		
		#region Public member functions

		/// <summary>
		/// Reads the configuration from the slave.
		/// Call this function to refresh the configuration
		/// after changing the configuration on the slave.
		/// </summary>
		public void Read()
		{
			var slotModulePairs = new List<SlotModule>();
			// The assignments are rebuilt from the ENI slave on every call. Slots and module
			// entries are matched by slot number and module ident, not by reference, so Slots and
			// Modules must already be filled by Create.
			foreach(var assignment in slave.GetEniSlave().MdpData.SlotModulePairs)
			{
				var slot = FindSlot(assignment.Slot.Nr);
				// Pairs whose slot number or module ident has no match in this configuration are
				// dropped silently.
				if(slot != null)
				{
					// When several module entries share an ident, the first one in module order
					// wins.
					var module = FindModuleEntry(assignment.ModuleEntry.ModuleIdent);
					if(module != null)
					{
						slotModulePairs.Add(new SlotModule() { Slot = slot,
						                                       ModuleEntry = module,
						                                       Name = assignment.Name,
						                                       RelatedOdEntries = assignment.RelatedOdEntries });
					}
				}
			}

			// The collection is replaced, not changed in place. Slot.ModuleEntry and
			// IsModuleAssigned reflect the new state only after this assignment.
			SlotModulePairs = slotModulePairs.AsReadOnly();
			// Local changes to Settings that were not sent with UpdateSettings are overwritten
			// here.
			Settings.DownloadSlotCfg = slave.GetEniSlave().MdpData.DownloadSlotConfiguration;
		}
		
		/// <summary>
		/// Returns the first module entry of the type.
		/// </summary>
		/// <param name="moduleType">Module type to find.</param>
		/// <returns>Module entry or null on failure or not found.</returns>
		public ModuleEntry FindModuleEntry(string moduleType)
		{
			// ModuleType is compared with Equals on the entry, so an entry with a null ModuleType
			// throws. The comparison is ordinal and case-sensitive.
			return (from m in Modules from me in m.ModuleEntries where me.ModuleType.Equals(moduleType) select me).FirstOrDefault();
		}
		
		/// <summary>
		/// Returns the first module entry of the type.
		/// </summary>
		/// <param name="moduleIdent">Module ident to find.</param>
		/// <returns>Module entry or null on failure or not found.</returns>
		public ModuleEntry FindModuleEntry(uint moduleIdent)
		{
			return (from m in Modules from me in m.ModuleEntries where me.ModuleIdent == moduleIdent select me).FirstOrDefault();
		}

		/// <summary>
		/// Returns the first slot of the nr.
		/// </summary>
		/// <param name="slotNr">Slot nr to find.</param>
		/// <returns>Slot or null on failure or not found.</returns>
		public Slot FindSlot(uint slotNr)
		{
			return Slots.FirstOrDefault(s => s.Nr == slotNr);
		}

		/// <summary>
		/// Return the module on a given slot.
		/// </summary>
		/// <param name="slot">Slot to get module information for.</param>
		/// <returns>Module entry instance or null if the slot is empty.</returns>
		public ModuleEntry GetAssignedModuleOfSlot(Slot slot)
		{
			// there can be max one module assigned to a slot
			return (SlotModulePairs.Where(p => (p.Slot == slot)).Select(s => s.ModuleEntry)).FirstOrDefault();
		}

		/// <summary>
		/// Returns the module instance name.
		/// </summary>
		/// <param name="slot">Slot to get name for.</param>
		/// <returns>Name or a fallback text if no module is assigned to the slot.</returns>
		public string GetCustomModuleNameOfSlot(Slot slot)
		{
			// Slots are matched by reference. The fallback text is returned only when no pair
			// exists; a pair whose name is null returns null.
			foreach(SlotModule pair in SlotModulePairs)
			{
				if(pair.Slot == slot)
				{
					return pair.Name;
				}
			}
			
			return AppStrings.ResourceStrings.N();
		}

		/// <summary>
		/// Returns the index of the last slot with an assigned module.
		/// </summary>
		/// <returns>Slot index or -1 if no module is assigned.</returns>
		public int GetLastUsedSlotIdx()
		{
			// The result is the position in Slots, not the slot number Nr. It stays -1 when no
			// slot has a module.
			var index = 0;
			var lastUsedIndex = -1;
			foreach (var slot in Slots)
			{
				if (slot.IsModuleAssigned)
				{
					lastUsedIndex = index;
				}
				++index;
			}
			return lastUsedIndex;
		}

		/// <summary>
		/// Assign the given module to a slot of the slave.
		/// </summary>
		/// <param name="slot">Slot instance to assign module to.</param>
		/// <param name="moduleEntry">New module module entry instance to assign to slot.</param>
		/// <param name="skipUpdateDependencies">Specifies whether to update the dependencies. True, do not update dependencies, false - otherwise. </param>
		/// <returns>True on success, false on failure.</returns>
		public bool ApplySlot(Slot slot, ModuleEntry moduleEntry, bool skipUpdateDependencies = false)
		{
			// The command is sent by slot number and module ident, not by object. moduleEntry must
			// not be null. The result is always true whatever the command does.
			slave.Device.GetChangeLog().AddValues(global::Topology.ChangeLog.ChangeKind.Code130, new object[] { slave.UniqueSlaveId, slot.Nr, moduleEntry.ModuleIdent });
			// Batch callers pass true and must trigger the dependency update or document refresh
			// themselves afterwards.
			if (!skipUpdateDependencies) slave.Device.UpdateDependencies(false);
			return true;
		}
		
		/// <summary>
		/// Clear the assignment of the slot and move all subsequent module slot
		/// assignments if optional parameter is set to true.
		/// </summary>
		/// <param name="slot">Slot to clear.</param>
		/// <param name="moveSubsequentAssignments">Specifies if all
		/// assignment after the slot should be moved down after clearing the slot.</param>
		/// <returns>True on success, otherwise false.</returns>
		public bool ClearSlot(Slot slot, bool moveSubsequentAssignments = false)
		{
			// Dependencies are always updated here; this method has no skip option.
			slave.Device.GetChangeLog().AddValues(global::Topology.ChangeLog.ChangeKind.Code131, new object[] { slave.UniqueSlaveId, slot.Nr, moveSubsequentAssignments });
			slave.Device.UpdateDependencies(false);
			return true;
		}

		/// <summary>
		/// Clears all slots of the device.
		/// </summary>
		/// <param name="skipUpdateDependencies">Specifies whether to update the dependencies. True, do not update dependencies, false - otherwise. </param>
		/// <returns>True on success, otherwise false.</returns>
		public bool ClearAllSlots(bool skipUpdateDependencies = false)
		{
			slave.Device.GetChangeLog().AddValues(global::Topology.ChangeLog.ChangeKind.Code132, new object[] { slave.UniqueSlaveId });
			if (!skipUpdateDependencies) slave.Device.UpdateDependencies(false);
			return true;
		}

		/// <summary>
		/// Move the a module assignment of a source slot to a destination slot.
		/// The source slot gets cleared and the module is assigned to the
		/// destination slot.
		/// </summary>
		/// <param name="src">Slot to move module from.</param>
		/// <param name="dst">Slot to move module to.</param>
		/// <returns>True on success, false on failure.</returns>
		public bool MoveModule(Slot src, Slot dst)
		{
			// Slots are passed by number only. The local SlotModulePairs stays stale until Read is
			// called again.
			slave.Device.GetChangeLog().AddValues(global::Topology.ChangeLog.ChangeKind.Code133, new object[] { slave.UniqueSlaveId,
																									 src.Nr,
																									 dst.Nr });
			slave.Device.UpdateDependencies(false);
			return true;
		}

		/// <summary>
		/// Copies a module assignment of a source slot to a destination slot.
		/// The module is assigned to the destination slot.
		/// </summary>
		/// <param name="src">Slot to move module from.</param>
		/// <param name="dst">Slot to move module to.</param>
		/// <returns>True on success, false on failure.</returns>
		public bool CopyModule(Slot src, Slot dst)
		{
			slave.Device.GetChangeLog().AddValues(global::Topology.ChangeLog.ChangeKind.Code134, new object[] { slave.UniqueSlaveId,
																									 src.Nr,
																									 dst.Nr });
			slave.Device.UpdateDependencies(false);
			return true;
		}

		/// <summary>
		/// Checks whether the module is allowed to assign to the slot by
		/// checking the prerequisites for this operation.
		/// </summary>
		/// <param name="slot">Slot to check.</param>
		/// <param name="moduleEntry">Module to check.</param>
		/// <returns>True if module is allowed, false otherwise.</returns>
		public bool IsModuleAllowed(Slot slot, ModuleEntry moduleEntry)
		{
			// Both the slot and the module entry must carry their ENI links, which Create sets.
			return slave.GetEniSlave().MdpData.IsModuleAllowed(slot.GetEniSlot(), moduleEntry.GetEniEntry());
		}

		/// <summary>
		/// Sets the instance name of the module.
		/// </summary>
		/// <param name="slot">Slot to set name for.</param>
		/// <param name="name">Module name.</param>
		/// <param name="skipUpdateDependencies">Specifies whether to update the dependencies. True, do not update dependencies, false - otherwise. </param>
		public void SetCustomModuleName(Slot slot, string name, bool skipUpdateDependencies = false)
		{
			slave.Device.GetChangeLog().AddValues(global::Topology.ChangeLog.ChangeKind.Code135, new object[] { slave.UniqueSlaveId, slot.Nr, name });
			if (!skipUpdateDependencies) slave.Device.UpdateDependencies(false);
		}
		
		/// <summary>
		/// Updates the MDP settings.
		/// </summary>
		/// <returns>True on success, false on failure.</returns>
		public bool UpdateSettings()
		{
			// The current Settings object is passed as a whole, so change its properties before
			// this call.
			slave.Device.GetChangeLog().AddValues(global::Topology.ChangeLog.ChangeKind.Code136, new object[] { slave.UniqueSlaveId,
					 																				Settings });

			slave.Device.UpdateDependencies(false);
			return true;
		}

		/// <summary>
		/// Return module PDO variables corresponding to the given slot and module number.
		/// </summary>
		/// <param name="slot">Slot to get variables for.</param>
		/// <param name="online">Specifies if we want online variables. True, online variables, false - otherwise.</param>
		/// <returns>A list of PDO variables on success, otherwise null.</returns>
		public List<EcSlaveCfgVariables.Variable> GetProcessVariables(Slot slot, bool online)
		{
            // A null slot is not checked here; slot.ModuleEntry on the next line needs a non-null
            // slot.
            if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.JG())) return null;
			// An empty slot gives an empty list, not null. Null is returned only when the slave
			// check fails.
			if (slot.ModuleEntry == null) return new List<EcSlaveCfgVariables.Variable>();
			return GetProcessVariables(slave, slot, slot.ModuleEntry, online);
		}

		/// <summary>
		/// Returns the list of variables corresponding to the given slave slot and module instance.
		/// </summary>
		/// <param name="slave">Slave handle.</param>
		/// <param name="slot">Slot corresponding to given variables.</param>
		/// <param name="moduleEntry">Module instance corresponding to given variables.</param>
		/// <param name="online">Specifies if we want online variables. True, online variables, false - otherwise.</param>
		/// <returns>A list of selected variables.</returns>
		private static List<EcSlaveCfgVariables.Variable> GetProcessVariables(EcSlave slave, Slot slot, ModuleEntry moduleEntry, bool online)
		{
			if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.VC())) return null;
			if (Logger.InternalError.AssertArgument(slot != null, AppStrings.ResourceStrings.Vc())) return null;
			if (Logger.InternalError.AssertArgument(moduleEntry != null, AppStrings.ResourceStrings.VD())) return null;

             var foundVariables = new List<EcSlaveCfgVariables.Variable>();

            // The PDO index set depends on both the slot and the module entry. The same module in
            // two slots can therefore select different variables.
            var indexSet = EcEniSlaveMdp.CreatePdoIndexList(slot.GetEniSlot(), moduleEntry.GetEniEntry());

            // A variable is added once for each index in the set that equals its PdoIndex. If the
            // set holds duplicate indices, the variable is added more than once. The order of the
            // result follows the slave's variable list.
            foreach (var variable in slave.VariablesData.Variables)
            {
                foreach (var index in indexSet)
                {
                    if (variable.PdoIndex == index) foundVariables.Add(variable);
                }
            }

			return foundVariables;
		}

        /// <summary>
        /// Find module instance name based on ENI variables.
        /// </summary>
        /// <returns>Module instance name string or the null reference if ENI name is not
        /// supported.</returns>
        private string GetModuleName(Slot slot, ModuleEntry moduleEntry)
        {
            // Without a slave name no instance name is derived, and the caller then skips
            // renaming.
            if (string.IsNullOrEmpty(slave.Name)) return null;

            var moduleVariables = GetProcessVariables(slave, slot, moduleEntry, true);
            if (moduleVariables == null || moduleVariables.Count == 0) return null;
            foreach (var variable in moduleVariables)
            {
                if (variable.Name == null) continue;
                // Variables that belong to another slave are skipped, even when their PDO index
                // matches.
                if ((variable.Slave != slave)) continue;
                // Only a name with exactly four dot-separated parts is used, and its second part
                // is taken. For example "A.B.C.D" yields "B". Names with any other number of parts
                // are ignored and the search moves to the next variable.
                var portions = variable.Name.Split('.');
                if (portions.Length == 4)
                {
                    return portions[1];
                }
            }
            return null;
        }

        #region "Eni"-commands

        /// <summary>
        /// Assigns all unassigned modules in a given dictionary.
        /// </summary>
        /// <param name="moduleAssignments">Dictionary of (slot number, module ident number) pairs.</param>
        public void AssignModuleEntries(Dictionary<uint,uint> moduleAssignments)
        {
            // Every slot is cleared first, so the map replaces the whole assignment instead of
            // merging with it. Slots missing from the map end up empty. Dependencies are not
            // updated here, because each later step also skips them and the ENI document is
            // updated once at the end.
            ClearAllSlots(true);
            foreach (KeyValuePair<uint, uint> pair in moduleAssignments)
            {
                // A module ident of 0 in the map means the slot stays empty; it is skipped without
                // logging an error.
                if (pair.Value == 0) continue;
                
                Slot slot = FindSlot(pair.Key);
                var moduleEntry = FindModuleEntry(pair.Value);
                if (slot != null && moduleEntry != null)
                {
                    // The instance name is read before the slot is applied, from the variables
                    // that already exist on the slave for this slot and module. It is null when no
                    // such variable carries a four-part dotted name.
                    string instanceName = GetModuleName(slot, moduleEntry);
                    // The name is only set when the assignment call reports success and a name was
                    // found; otherwise the slot keeps whatever name ApplySlot leaves.
                    if (ApplySlot(slot, moduleEntry, true) && instanceName != null)
                    {
                        SetCustomModuleName(slot, instanceName, true);
                    }
                }
                else
                    slave.Device.GetDeviceSource().OnCallback(SeldaLorCode.EErrNoEsiModuleFoundInCache, new object[]{slave.Address, pair.Value});
            }
            // This is the single refresh for the whole batch, since ClearAllSlots, ApplySlot and
            // SetCustomModuleName were all called with dependency updates skipped.
            slave.GetEniSlave().GetEniDocument().Update();
        }

        /// <summary>
        /// Generates a list of pdo index numbers of a given module instance including slot base index.
        /// </summary>
        /// <param name="slot">Given slot instance.</param>
        /// <param name="module">Given module instance.</param>
        /// <returns>List of pdo indexes or null on failure.</returns>
        public static List<uint> CreatePdoIndexList(Slot slot, ModuleEntry module)
        {
            // AssertArgument returns true on failure, so a null argument yields null instead of an
            // exception.
            if (Logger.InternalError.AssertArgument(slot != null, AppStrings.ResourceStrings.Jg())) return null;
            if (Logger.InternalError.AssertArgument(module != null, AppStrings.ResourceStrings.JH())) return null;
            return EcEniSlaveMdp.CreatePdoIndexList(slot.GetEniSlot(), module.GetEniEntry());
        }

        #endregion

        #endregion
	}
}
