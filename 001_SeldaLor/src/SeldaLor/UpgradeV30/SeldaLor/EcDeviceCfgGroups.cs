#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using EcResources;

using EcEniEngine;
using Logger = EcResources.Logger;

#endregion

namespace SeldaLor.UpgradeV30.SeldaLor
{
	/// <summary>
	/// DevGroups.
	/// </summary>
	public class EcDeviceCfgGroups
	{
		#region Class

		/// <summary>
		/// Group.
		/// </summary>
		public class Group
		{
			#region Values

			/// <summary>
			/// Slave members.
			/// </summary>
			private List<uint> _members;

			/// <summary>
			/// Pin Group.
			/// </summary>
			private bool _pinGroup = false;

			private uint _pdiInOffset = 0;

			/// <summary>
			/// Pdi output part begin.
			/// </summary>
			private uint _pdiOutOffset = 0;

			/// <summary>
			/// Identification value (Hot Connect).
			/// </summary>
			private ushort? _hcIden = null;

			/// <summary>
			/// Group name (Hot Connect).
			/// </summary>
			private string _hcGroupName = null;

			/// <summary>
			/// MsuId.
			/// </summary>
			private ushort _msuId = 0;

			/// <summary>
			/// TaskId.
			/// </summary>
			private ushort _taskId = 0;

			/// <summary>
			/// Name.
			/// </summary>
			private string _name;

			#endregion

			#region Getter / Setter

			/// <summary>
			/// Slave members.
			/// </summary>
			public List<uint> Members
			{
				get { return _members; }
				set { _members = value; }
			}

			/// <summary>
			/// Pin Group.
			/// </summary>
			public bool PinGroup
			{
				get { return _pinGroup; }
				set { _pinGroup = value; }
			}

			public uint PdiInOffset
			{
				get { return _pdiInOffset; }
				set { _pdiInOffset = value; }
			}

			/// <summary>
			/// Pdi output part begin.
			/// </summary>
			public uint PdiOutOffset
			{
				get { return _pdiOutOffset; }
				set { _pdiOutOffset = value; }
			}

			/// <summary>
			/// Identification value (Hot Connect).
			/// </summary>
			public ushort? HcIdentificationValue
			{
				// Null marks a plain group, and any value marks a hot-connect group.
				get { return _hcIden; }
				set { _hcIden = value; }
			}

			/// <summary>
			/// Group name (Hot Connect).
			/// </summary>
			public string HcGroupName
			{
				get { return _hcGroupName; }
				set { _hcGroupName = value; }
			}

			/// <summary>
			/// MsuId.
			/// </summary>
			public ushort MsuId
			{
				get { return _msuId; }
				set { _msuId = value; }
			}

			/// <summary>
			/// TaskId.
			/// </summary>
			public ushort TaskId
			{
				get { return _taskId; }
				set { _taskId = value; }
			}

			/// <summary>
			/// Name.
			/// </summary>
			public string Name
			{
				get { return _name; }
				set { _name = value; }
			}

			#endregion

			#region Methods

			/// <summary>
			/// CTOR
			/// </summary>
			public Group()
			{
				// Every new group starts with an empty member list and gets no head until members
				// are added.
				Members = new List<uint>();
			}

			#endregion

		} // Group

		#endregion

		#region Values

		/// <summary>
		/// Device.
		/// </summary>
		private readonly EcDevice _device;

		/// <summary>
		/// Groups.
		/// </summary>
		private List<Group> _groups;

		#endregion

		#region Getter / Setter

		/// <summary>
		/// Groups.
		/// </summary>
		public List<Group> Groups
		{
			get { return _groups; }
			set { _groups = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="device"></param>
		private EcDeviceCfgGroups(EcDevice device)
		{
			_device = device;
			Groups = new List<Group>();
		}

		/// <summary>
		/// Create.
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		public static EcDeviceCfgGroups Create(EcDevice device)
		{
			// AssertArgument returns true when the check fails, so a null device yields null
			// instead of an instance. Every later method relies on _device being set.
			if (Logger.InternalError.AssertArgument(device != null, "Missing parameter!")) { return null; }
			return new EcDeviceCfgGroups(device);
		}

		/// <summary>
		/// CanCreate.
		/// </summary>
		/// <param name="slaves"></param>
		/// <returns></returns>
		public bool CanCreate(List<EcSlave> slaves)
		{
			// A group cannot be created if any slave is disabled or already in a group, so a slave
			// belongs to at most one group.
			if (slaves.Any(s => s.IsDisabled)) { return false; }
			if (slaves.Any(IsMemberOfGroup)) { return false; }

			return true;
		}

		/// <summary>
		/// Create.
		/// </summary>
		/// <param name="slaves"></param>
		/// <param name="updateMsus"></param>
		/// <returns></returns>
		public bool Create(List<EcSlave> slaves, bool updateMsus = true)
		{
			Group group = new Group();
			// Member order is significant: the first slave in the list becomes the head
			// (Members[0]), which the head lookups and the hot-connect tree code use.
			foreach (EcSlave slave in slaves) { group.Members.Add(slave.UniqueId); }
			return Add(group, updateMsus);
		}

		/// <summary>
		/// Add
		/// </summary>
		/// <param name="group"></param>
		/// <param name="updateMsus"></param>
		/// <returns></returns>
		public bool Add(Group group, bool updateMsus = true)
		{
			// When updateMsus is false, the group keeps whatever MsuId and sync-unit pairs it
			// already has, which suits groups that already carry their configuration. Existing
			// pairs are removed before new ones are assigned so that re-adding a group never
			// duplicates them.
			if (updateMsus == true)
			{
				// Assign a name.
				if (string.IsNullOrEmpty(group.Name)) { group.Name = string.Format("{0}", Groups.Count); }

				// Assign an id if necessary.
				if (group.MsuId == 0) { group.MsuId = _device.CyclicTasksData.GenerateMsuId(); }

				// Remove all tasks.
				RemoveCyclicTasks(group);

				// Create tasks.
				AssignCyclicTasks(group);
			}

			// Add it.
			Groups.Add(group);

			// Show it.
			_device.GetEventNotifier().Notify(NotificationCode.EOnAddGroup, group);

			// Hot Connect.
			_device.UpdateDependencies(false);

			// Return.
			return true;
		}

		/// <summary>
		/// CanRemove
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public bool CanRemove(Group group)
		{
			// Removal is refused while any member is disabled or while the head heads a detached
			// hot-connect group. That group has to be attached again first.
			List<EcSlave> slaves = GroupToSlaves(group);

			// At least one slave is turned off.
			if (slaves.Any(s => s.IsDisabled)) { return false; }

			// Head slave is member of detached HC-Node.
			EcSlave headSlave = (group.Members.Count > 0) ? GetSlaveFromGroup(group.Members[0]) : null;
			if ((group.HcIdentificationValue != null) && (headSlave != null) && IsHeadOfDetachedHcGroup(headSlave)) { return false; }
			
			return true;
		}

		/// <summary>
		/// Remove
		/// </summary>
		/// <param name="group"></param>
		/// <param name="updateMsus"></param>
		/// <returns></returns>
		public bool Remove(Group group, bool updateMsus = true)
		{
			// Remove repeats the CanRemove check, so a caller that skips it still cannot remove a
			// blocked group. The result is false and nothing changes.
			if (CanRemove(group) == false) { return false; }

			if (updateMsus == true)
			{
				RemoveCyclicTasks(group);
				_device.CyclicTasksData.Write(_device.CyclicTasksData.MasterSyncUnits, _device.CyclicTasksData.SyncUnitPairs, true);
			}

			// Remove it.
			Groups.Remove(group);

			// Show it.
			_device.GetEventNotifier().Notify(NotificationCode.EOnRemoveGroup, group);

			// Hot Connect.
			_device.UpdateDependencies(false);

			// Update.
			return true;
		}

		/// <summary>
		/// Update
		/// </summary>
		/// <param name="group"></param>
		/// <param name="updateMsus"></param>
		/// <returns></returns>
		public bool Update(Group group, bool updateMsus = true)
		{
			// Rebuilding the tasks replaces every pair of the member slaves, so changes to
			// members, MsuId or sync units all take effect.
			if (updateMsus == true)
			{
				// Remove old cyclic tasks.
				RemoveCyclicTasks(group);

				// Assign new cyclic tasks.
				AssignCyclicTasks(group);
			}

			// Show it.
			_device.GetEventNotifier().Notify(NotificationCode.EOnEditGroup, group);

			// Hot Connect.
			_device.UpdateDependencies(false);

			// Update.
			return true;
		}

		/// <summary>
		/// RemoveCyclicTasks.
		/// </summary>
		/// <param name="group"></param>
		private void RemoveCyclicTasks(Group group)
		{
			// Remove cyclic tasks.
			foreach (EcDeviceCfgCyclicTasks.SyncUnitPair pair in GroupToSlaves(group).SelectMany(slave => _device.CyclicTasksData.SyncUnitPairs, (slave, pair) => new { Slave = slave, SyncUnitPair = pair }).Where(a => (a.SyncUnitPair.SlaveAddress == a.Slave.Address)).Select(a => a.SyncUnitPair).ToList()) { _device.CyclicTasksData.SyncUnitPairs.Remove(pair); }
		}

		/// <summary>
		/// AssignCyclicTasks.
		/// </summary>
		/// <param name="group"></param>
		private void AssignCyclicTasks(Group group)
		{
			// Each sync unit of each member gets one pair that maps its index in the slave's list
			// to the group's MsuId. For example, a slave with three sync units adds pairs with
			// SlaveSu 0, 1 and 2.
			foreach (EcSlave slave in GroupToSlaves(group))
			{
				foreach (var su in slave.PdosData.SyncUnits)
				{
					EcDeviceCfgCyclicTasks.SyncUnitPair pair = new EcDeviceCfgCyclicTasks.SyncUnitPair
																	{
																		SlaveAddress = slave.Address,
																		SlaveSu = slave.PdosData.SyncUnits.IndexOf(su),
																		SyncUnit = group.MsuId
																	};
					_device.CyclicTasksData.SyncUnitPairs.Add(pair);
				}
			}

			// The whole pair list is written back after all slaves are added, not once per pair.
			_device.CyclicTasksData.Write(_device.CyclicTasksData.MasterSyncUnits, _device.CyclicTasksData.SyncUnitPairs, false);
		}

		/// <summary>
		/// Returns a group of the slaves group or <null/>.
		/// </summary>
		/// <param name="slaves"></param>
		/// <returns></returns>
		public Group GetGroupBySlaves(List<EcSlave> slaves)
		{
			foreach (Group group in Groups)
			{
				int count = 0;
				// A member counts when any given slave has its id. Requiring both counts to match
				// makes this an order-independent exact-set match. A duplicate slave in the
				// argument list prevents a match.
				foreach (uint id in group.Members) { if (slaves.Any(s => (s.UniqueId == id)) == true) { count++; } }
				if ((count == group.Members.Count) && (count == slaves.Count)) { return group; }
			}

			return null;
		}

		/// <summary>
		/// Get group by head slave.
		/// </summary>
		/// <param name="headSlave"></param>
		/// <returns></returns>
		public Group GetGroupByHeadSlave(EcSlave headSlave)
		{
			foreach (Group group in Groups)
			{
				// Check contains.
				if (group.Members.Count == 0) { continue; }
				// A group is identified by its head, which is always Members[0]. Empty groups are
				// skipped here, so this lookup never throws on them.
				if (group.Members[0] != headSlave.UniqueId) { continue; }

				// Return.
				return group;
			}

			// Not found.
			return null;
		}

		/// <summary>
		/// Get the group to which the slave belongs to.
		/// </summary>
		/// <param name="memberSlave"></param>
		/// <returns></returns>
		public Group GetGroupByMemberSlave(EcSlave memberSlave)
		{
			foreach (Group group in Groups)
			{
				// Check contains.
				if (group.Members.Count == 0) { continue; }
				// This returns the first group that contains the slave. CanCreate keeps that
				// unique.
				if (group.Members.Any(m => (m == memberSlave.UniqueId)) == false) { continue; }

				// Return.
				return group;
			}

			// Not found.
			return null;
		}

		/// <summary>
		/// Returns a group of the slaves group or a group where the headslave is equals to given head slave.
		/// </summary>
		/// <param name="slaves"></param>
		/// <returns></returns>
		public Group GetGroupBySlavesOrHeadSlave(List<EcSlave> slaves)
		{
			// No search param?
			if (slaves.Count == 0) { return null; }

			// Search group by slaves.
			Group group = GetGroupBySlaves(slaves);
			// An exact member match wins. Otherwise the lookup falls back to the head slave, but
			// only when exactly one of the given slaves heads a group.
			if (group != null) { return group; }

			// Too much head slaves?
			if (slaves.Count(IsHeadOfGroup) != 1) { return null; }

			// Get group.
			return GetGroupByHeadSlave(slaves.First(IsHeadOfGroup));
		}

		/// <summary>
		/// Returns a list of member slaves of the given group.
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public List<EcSlave> GroupToSlaves(Group group)
		{
			// Collect all slaves of the group and return them.
			return group.Members.Select(GetSlaveFromGroup).Where(s => s != null).ToList();
		}

		/// <summary>
		/// Get head slave from the given group.
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public EcSlave GetHeadSlaveOfGroup(Group group)
		{
			// Members must not be empty here, because Members[0] is read without a count check.
			return _device.Slaves.FirstOrDefault(slave => (slave.UniqueId == group.Members[0]));
		}

		/// <summary>
		/// Get the slave of the given id.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		private EcSlave GetSlaveFromGroup(uint id)
		{
			// Ids with no matching slave give null. GroupToSlaves filters those out, so its result
			// can be shorter than Members and its first entry need not be the head.
			return _device.Slaves.FirstOrDefault(s => (s.UniqueId == id));
		}

		/// <summary>
		/// IsFloatingHcGroup.
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public bool IsFloatingHcGroup(Group group)
		{
			// Loop through all mounting points.
			foreach (EcTree.Entry entry in (from e in _device.Tree.Entries where ((e.Type == EcTree.EntryType.EHcSlave)) select e).ToList())
			{
				// Head?
				if (entry.Src.UniqueId != group.Members[0]) { continue; }

				// Return.
				return true;
			}

			// It isn't floating.
			return false;
		}

		/// <summary>
		/// Is the given group a HotConnect-Group?
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public bool IsHcGroup(Group group)
		{
			// An identification value of 0 counts as non-hot-connect here, while most other checks
			// only test for null.
			return ((group.HcIdentificationValue != null) && (group.HcIdentificationValue != 0));
		}

		/// <summary>
		/// Move Hot Connect Group to end of topology.
		/// </summary>
		/// <param name="headSlave"></param>
		/// <param name="detachHcNode"></param>
		[Obsolete("MoveHcGroupToEnd is deprecated, please use DetachHcGroup instead.")]
		public void MoveHcGroupToEnd(EcSlave headSlave, bool detachHcNode)
		{
			// Get eni-slave.
			EcEniSlave slave = headSlave.Device.GetEniManager().FindEniSlave(headSlave);
			// Without an ENI slave, nothing is notified or moved.
			if (slave == null) { return; }

			// Notify BEFORE.
			_device.GetEventNotifier().Notify(NotificationCode.EOnEditGroup, GetGroupByHeadSlave(headSlave));

			// Move hc group.
			slave.MoveHcGroupToEnd(detachHcNode);

			// CommitAll.
			_device.GetEniManager().BuildTreeFromConfig();
		}

		/// <summary>
		/// RemoveHcGroup.
		/// </summary>
		/// <param name="headSlave"></param>
		/// <param name="tryOnly"></param>
		/// <returns></returns>
		[Obsolete("RemoveHcGroup is deprecated, please use AttachHcGroup instead.")]
		public bool RemoveHcGroup(EcSlave headSlave, bool tryOnly)
		{
			// Get eni-slave.
			EcEniSlave slave = headSlave.Device.GetEniManager().FindEniSlave(headSlave);
			// With tryOnly, only the ENI slave's test result is returned, and no notification or
			// commit happens.
			if (slave == null) { return false; }

			// Try only?
			if (tryOnly == true)
			{
				// Test only.
				return slave.RemoveHcGroup(true);
			}

			// Notify.
			_device.GetEventNotifier().Notify(NotificationCode.EOnEditGroup, GetGroupByHeadSlave(headSlave));

			// Remove it.
			slave.RemoveHcGroup(false);

			// CommitAll.
			return _device.GetEniManager().BuildTreeFromConfig();
		}

		/// <summary>
		/// Can detach hc group?
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public bool CanDetachHcGroup(Group group)
		{
			// Is it a hc group?
			if (group.HcIdentificationValue == null) { return false; }

			// Get head slave.
			EcSlave headSlave = _device.Slaves.FirstOrDefault(s => (s.UniqueId == group.Members[0]));
			// A group whose head slave no longer exists cannot be detached.
			if (headSlave == null) { return false; }

			// Check tree entry type.
			EcTree.Entry entry = _device.Tree.Entries.FirstOrDefault(e => (e.Src == headSlave));
			if (entry == null) { return false; }
			// An entry of type EHcSlave means the group is already detached.
			if (entry.Type == EcTree.EntryType.EHcSlave) { return false; }

			// Success.
			return true;
		}

		/// <summary>
		/// Detach group.
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public bool DetachHcGroup(Group group)
		{
			// Is it a hc group?
			if (group.HcIdentificationValue == null) { return false; }
			// Detaching is refused while a slave outside any hot-connect group hangs behind a
			// member, since that slave would go along with the group.
			if (HasSlavesInTreeBehind(group) == true) { return false; }

			// Get head slave.
			EcSlave headSlave = _device.Slaves.FirstOrDefault(s => (s.UniqueId == group.Members[0]));
			if (headSlave == null) { return false; }

			// Check tree entry type.
			EcTree.Entry entry = _device.Tree.Entries.FirstOrDefault(e => (e.Src == headSlave));
			if (entry == null) { return false; }
			if (entry.Type == EcTree.EntryType.EHcSlave) { return false; }

			// Not in hotconnect mode.
			entry.TypeDataAsUintArray = new uint[]
			{
				_device.Tree.GenNextGroupId(EcTree.EntryType.EHcSlave),
				entry.Dst.UniqueId,
				entry.TypeDataAsUint
			};
			entry.Type = EcTree.EntryType.EHcSlave;
			// A detached head is hung directly under the device.
			entry.Dst = _device;

			// Notifications.
			_device.GetEventNotifier().Notify(NotificationCode.EOnEditGroup, group);

			// Hot Connect.
			_device.UpdateDependencies(false);

			// Success.
			return true;
		}

		/// <summary>
		/// Can attach hc group?
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public bool CanAttachHcGroup(Group group)
		{
			// Is it a hc group?
			if (group.HcIdentificationValue == null) { return false; }

			// Get head slave.
			EcSlave headSlave = _device.Slaves.FirstOrDefault(s => (s.UniqueId == group.Members[0]));
			if (headSlave == null) { return false; }

			// Check tree entry type.
			EcTree.Entry entry = _device.Tree.Entries.FirstOrDefault(e => (e.Src == headSlave));
			if (entry == null) { return false; }
			// Only a detached group, one whose head entry is EHcSlave, can be attached.
			if (entry.Type != EcTree.EntryType.EHcSlave) { return false; }

			// Success.
			return true;
		}

		/// <summary>
		/// AttachHcGroup.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="parentSlave"></param>
		/// <param name="parentPort"></param>
		/// <param name="parentSlave2"></param>
		/// <param name="parentPort2"></param>
		/// <returns></returns>
		public bool AttachHcGroup(Group group, EcTreeDevice parentSlave, EcSlave.SlavePort.PortName parentPort, EcTreeDevice parentSlave2, EcSlave.SlavePort.PortName parentPort2)
		{
			// Is it a hc group?
			if (group.HcIdentificationValue == null) { return false; }
			// The same rule as for detaching applies: foreign slaves behind the group block the
			// move.
			if (HasSlavesInTreeBehind(group) == true) { return false; }

			// Get head slave.
			EcSlave headSlave = _device.Slaves.FirstOrDefault(s => (s.UniqueId == group.Members[0]));
			if (headSlave == null) { return false; }

			// Check tree entry type.
			EcTree.Entry entry = _device.Tree.Entries.FirstOrDefault(e => (e.Src == headSlave));
			if (entry == null) { return false; }
			if (entry.Type != EcTree.EntryType.EHcSlave) { return false; }

			// Move tree.
			List<EcSlave> slaves = group.Members.Select(GetSlaveFromGroup).Where(s => s != null).ToList();
			// The tree is cloned first because DisconnectSlaves and ConnectSubTree change it. Any
			// failure restores the clone so that no half-moved state stays behind.
			EcTree backup = _device.Tree.Clone() as EcTree;
			if (backup == null) { return false; }
			EcTree subTree = _device.Tree.DisconnectSlaves(slaves, false, EcSlave.SlavePort.PortName.EPortUndef, EcTree.EntryType.EUnknown);
			if (subTree == null) { _device.Tree = backup; return false; }
			// With no parent given, the disconnected slaves are not connected to anything else,
			// and the call still reports success.
			if (parentSlave != null)
			{
				if (_device.Tree.ConnectSubTree(parentSlave, subTree, parentPort, parentSlave2, parentPort2) == false)
				{
					_device.Tree = backup;
					return false;
				}
			}

			// Notifications.
			_device.GetEventNotifier().Notify(NotificationCode.EOnEditGroup, group);

			// Hot Connect.
			_device.UpdateDependencies(false);

			// Success.
			return true;
		}

		/// <summary>
		/// HasSlavesInTreeBehind.
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		private bool HasSlavesInTreeBehind(Group group)
		{
			// Validate.
			if (IsHcGroup(group) == false) { return false; }

			// Cache.
			List<EcSlave> slaves = GroupToSlaves(group);

			// Check all slaves.
			foreach (EcSlave slave in _device.Slaves.Where(s => (IsMemberOfHcGroup(s) == false)).ToList())
			{
				// Assign.
				EcTreeDevice parent = _device.Tree.GetParentSlave(slave);

				// Valid parent?
				if (parent == null) { continue; }

				// Member of hc-group?
				if (slaves.Any(s => ((object)s == (object)parent)) == false) { continue; }

				// Success.
				return true;
			}
			
			// None found.
			return false;
		}

		/// <summary>
		/// Is _only_ a head slave of a detached hc group?
		/// </summary>
		/// <param name="headSlave"></param>
		/// <returns></returns>
		public bool IsHeadOfDetachedHcGroup(EcSlave headSlave)
		{
			// Validate.
			if (Logger.InternalError.AssertArgument(headSlave != null, "Missing argument headSlave!") == true) { return false; }

			// Get group.
			Group group = GetGroupByHeadSlave(headSlave);
			if (group == null) { return false; }
			if (group.HcIdentificationValue == null) { return false; }

			// Check type.
			EcTree.Entry entry = _device.Tree.Entries.FirstOrDefault(e => (e.Src == headSlave));
			if (entry == null) { return false; }
			return (entry.Type == EcTree.EntryType.EHcSlave);
		}

		/// <summary>
		/// Returns true if the given slave can be exchanged with HotConnect.
		/// </summary>
		/// <param name="slave"></param>
		/// <returns></returns>
		[Obsolete("IsHotConnectChangable is deprecated, please do not use it.")]
		public static bool IsHotConnectChangable(EcSlave slave)
		{
			if (Logger.InternalError.AssertArgument(slave != null, "Missing argument slave!") == true) { return false; }
			return slave.IsHotConnectChangable();
		}

		/// <summary>
		/// Returns true if the given slave is the head of a floating group.
		/// </summary>
		/// <param name="slave"></param>
		/// <returns></returns>
		[Obsolete("IsHeadOfFloatingHcGroup is deprecated, please use IsHeadOfDetachedHcGroup instead.")]
		public static bool IsHeadOfFloatingHcGroup(EcSlave slave)
		{
			if (Logger.InternalError.AssertArgument(slave != null, "Missing argument slave!") == true) { return false; }
			EcEniSlave eniSlave = slave.Device.GetEniManager().FindEniSlave(slave);
			if (eniSlave == null) { return false; }
			return eniSlave.IsHeadOfFloatingHcGroup();
		}

		/// <summary>
		/// Returns true if the given slave belongs to a group.
		/// </summary>
		/// <param name="slave"></param>
		/// <returns></returns>
		public static bool IsMemberOfGroup(EcSlave slave)
		{
			if (Logger.InternalError.AssertArgument(slave != null, "Missing argument slave!") == true) { return false; }
			foreach (Group group in slave.Device.GroupsData.Groups)
			{
				if (group.Members.Any(m => (m == slave.UniqueId)) == false) { continue; }
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true if the given slave belongs to a HotConnect-Group.
		/// </summary>
		/// <param name="slave"></param>
		/// <returns></returns>
		public static bool IsMemberOfHcGroup(EcSlave slave)
		{
			if (Logger.InternalError.AssertArgument(slave != null, "Missing argument slave!") == true) { return false; }
			foreach (Group group in slave.Device.GroupsData.Groups)
			{
				// A member counts as hot-connect whenever the identification value is non-null,
				// including 0.
				if ((group.Members.Any(m => (m == slave.UniqueId)) == true) &&(group.HcIdentificationValue != null)) { return true; }
			}
			return false;
		}

		/// <summary>
		/// Returns true if the given slave is the head slave of a group.
		/// </summary>
		/// <param name="slave"></param>
		/// <returns></returns>
		public static bool IsHeadOfGroup(EcSlave slave)
		{
			if (Logger.InternalError.AssertArgument(slave != null, "Missing argument slave!") == true) { return false; }
			// Every group must have at least one member, because Members[0] is read for each group
			// and an empty one throws.
			return (slave.Device.GroupsData.Groups.FirstOrDefault(g => (g.Members[0] == slave.UniqueId)) != null);
		}

		/// <summary>
		/// Returns true if the given slave is the head slave of a HC group.
		/// </summary>
		/// <param name="slave"></param>
		/// <returns></returns>
		public static bool IsHeadOfHcGroup(EcSlave slave)
		{
			if (Logger.InternalError.AssertArgument(slave != null, "Missing argument slave!") == true) { return false; }
			Group group = slave.Device.GroupsData.Groups.FirstOrDefault(g => (g.Members[0] == slave.UniqueId));
			// If a head has no group, or its group has no identification value, the result is
			// false.
			if (group != null) { return (group.HcIdentificationValue != null); }
			return false;
		}

		/// <summary>
		/// Returns true if the given slave is the head slave of a single group.
		/// </summary>
		/// <param name="slave"></param>
		/// <returns></returns>
		public static bool IsHeadOfSingleGroup(EcSlave slave)
		{
			if (Logger.InternalError.AssertArgument(slave != null, "Missing argument slave!") == true) { return false; }
			Group group = slave.Device.GroupsData.Groups.FirstOrDefault(g => (g.Members[0] == slave.UniqueId));
			// A single group is a group whose only member is its head.
			return ((group != null) && (group.Members.Count == 1));
		}

		/// <summary>
		/// Is group tail slave.
		/// </summary>
		/// <param name="slave"></param>
		/// <returns></returns>
		public static bool IsLastOfGroup(EcSlave slave)
		{
			// Validate.
			if (Logger.InternalError.AssertArgument(slave != null, "Missing argument slave!") == true) { return false; }

			// Search over all groups.
			foreach (Group group in slave.Device.GroupsData.Groups)
			{
				// Only slave.
				if ((group.Members.Count == 1) && (group.Members[0] == slave.UniqueId)) { return true; }

				// Last slave.
				if ((group.Members.Count > 1) && (group.Members[group.Members.Count - 1] == slave.UniqueId)) { return true; }
			}
			
			// None found.
			return false;
		}

		/// <summary>
		/// Returns the head slave of the group the given slave belongs to or <c>null</c> if it doesn't belong to a group.
		/// </summary>
		/// <param name="slave"></param>
		/// <returns></returns>
		public static EcSlave GetHeadOfGroup(EcSlave slave)
		{
			// Validate.
			if (Logger.InternalError.AssertArgument(slave != null, "Missing argument slave!") == true) { return null; }

			// Check all slaves.
			foreach (Group group in slave.Device.GroupsData.Groups)
			{
				// The head is resolved through the device's slave list. If the head id no longer
				// matches a slave, the result is null even though the slave is a member.
				if (group.Members.Any(m => (m == slave.UniqueId)) == false) { continue; }
				return slave.Device.Slaves.FirstOrDefault(s => (s.UniqueId == group.Members[0]));
			}

			// Not found.
			return null;
		}
		#endregion
	} // EcDeviceCfgGroups
} // SeldaLor
