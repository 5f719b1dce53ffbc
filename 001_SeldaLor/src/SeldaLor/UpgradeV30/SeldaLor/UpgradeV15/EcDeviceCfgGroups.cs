/*
 * Mirrors the device's engine-side groups as plain Group records that identify members by slave
 * id, and turns group edits into change-log entries. Create checks the device, and Read rebuilds
 * Groups from the engine slave locator through BuildGroup, which maps each engine slave back to an
 * EcSlave by comparing GetEniSlave references. Add, Remove, Update, MoveHcGroupToEnd and the
 * non-try path of RemoveHcGroup leave Groups untouched: they append a change-log entry and then
 * call UpdateDependencies(false). GetGroupData searches only what the last Read stored, while the
 * static queries ask the slave's engine object directly.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using App.Outline;
using EcEniEngine;
using EcResources;
using Topology;
using Logger = EcResources.Logger;

namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
  public class EcDeviceCfgGroups
  {
    /// <summary>
    /// Device whose slave locator, slave list and change log every instance method uses; fixed at
    /// construction.
    /// </summary>
    private readonly EcDevice mDevice;

    /// <summary>
    /// Replaced as a whole by Read rather than edited in place.
    /// </summary>
    public ReadOnlyCollection<Group> Groups { get; set; }

    #region Public class

    /// <summary>
    /// Members holds UniqueSlaveId values; BuildGroup puts the group's interface slave, when found,
    /// before the other members.
    /// </summary>
    public class Group
    {
      public Group()
      {
        Members = new List<uint>();
      }

      public List<uint> Members { get; set; }

      public bool PinGroup { get; set; }

      public uint PdiInOffset { get; set; }

      public uint PdiOutOffset { get; set; }

      public ushort? HcIdentificationValue { get; set; }

      public string HcGroupName { get; set; }
    }

    #endregion

    #region Private functions

    private EcDeviceCfgGroups(EcDevice device)
    {
      mDevice = device;
      // Starts empty so GetGroupData finds nothing before the first Read.
      Groups = new List<Group>().AsReadOnly();
    }

    #endregion

    #region Public functions

    /// <summary>
    /// The constructor is private, so this is the only way to get an instance; a null device is
    /// logged and yields null.
    /// </summary>
    public static EcDeviceCfgGroups Create(EcDevice device)
    {
      if (Logger.InternalError.AssertArgument(device != null, "SeldaLor.UpgradeV15.EcDeviceCfgGroups.Create.Device has invalid value: device is null"))
      {
        return null;
      }

      return new EcDeviceCfgGroups(device);
    }

    public void Read()
    {
      // With no locator, Read keeps the current Groups, which is the empty list right after
      // Create.
      if (mDevice.GetEniSlaveLocator() == null)
      {
        return;
      }

      // Collected into a new list and assigned at the end, so the previously published collection
      // is never modified.
      List<Group> list = new List<Group>();

      foreach (ConfigHandle.EniGroup group in mDevice.GetEniSlaveLocator().GetGroups())
      {
        list.Add(BuildGroup(mDevice, group));
      }

      Groups = list.AsReadOnly();
    }

    internal static Group BuildGroup(EcDevice device, ConfigHandle.EniGroup engineGroup)
    {
      if (Logger.InternalError.AssertArgument(device != null, "SeldaLor.UpgradeV15.EcDeviceCfgGroups.ReadGroup.device has invalid value: device is null"))
      {
        return null;
      }

      if (Logger.InternalError.AssertArgument(engineGroup != null, "SeldaLor.UpgradeV15.EcDeviceCfgGroups.ReadGroup.engineGroup has invalid value: engineGroup is null"))
      {
        return null;
      }

      Group group = new Group {PinGroup = engineGroup.IsHandOver()};
      // Hot-connect groups use the nullable offset, with 0 when it is missing; other groups take
      // GetPdi0InOffset.
      group.PdiInOffset = engineGroup.IsHcGroup() ? engineGroup.GetPdiInOffset() ?? 0 : engineGroup.GetPdi0InOffset();
      group.PdiOutOffset = engineGroup.IsHcGroup() ? engineGroup.GetPdiOutOffset() ?? 0 : engineGroup.GetPdi0InOffset();
      group.HcIdentificationValue = engineGroup.GetGroupIdentification();
      group.HcGroupName = engineGroup.GetHotConnectGroupName();
      Group setGroup = group;

      // Engine slaves are matched by reference; those with no EcSlave in device.Slaves are
      // skipped. Example: interface slave id 7 and members 8 and 9 give Members [7, 8, 9].
      EcSlave firstOrDefault = device.Slaves.FirstOrDefault(p => p.GetEniSlave() == engineGroup.GetInterface());
      if (firstOrDefault != null)
      {
        setGroup.Members.Add((firstOrDefault).UniqueSlaveId);
      }
      foreach (EcEniSlave engineSlave in engineGroup.GetMembers())
      {
        EcSlave findSlave = device.Slaves.FirstOrDefault(p => p.GetEniSlave() == engineSlave);
        if (findSlave != null)
        {
          setGroup.Members.Add(findSlave.UniqueSlaveId);
        }
      }
      return setGroup;
    }

    /// <summary>
    /// Add, Remove and Update only log the group under kinds Code3, Code4 and Code5 and refresh
    /// dependencies; all three always return true, and Groups changes only on a later Read.
    /// </summary>
    public bool Add(Group group)
    {
      mDevice.GetChangeLog().AddValue(ChangeLog.ChangeKind.Code3, group);

      mDevice.UpdateDependencies(false);

      return true;
    }

    public bool Remove(Group group)
    {
      mDevice.GetChangeLog().AddValue(ChangeLog.ChangeKind.Code4, group);

      mDevice.UpdateDependencies(false);

      return true;
    }

    public bool Update(Group group)
    {
      mDevice.GetChangeLog().AddValue(ChangeLog.ChangeKind.Code5, group);

      mDevice.UpdateDependencies(false);

      return true;
    }

    public void MoveHcGroupToEnd(EcSlave headSlave, bool detachHcNode)
    {
      // The head slave id and the detach flag are logged together in this order.
      mDevice.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code6, new object[] { headSlave.UniqueSlaveId, detachHcNode });

      mDevice.UpdateDependencies(false);
    }

    public bool RemoveHcGroup(EcSlave headSlave, bool tryOnly)
    {
      // The try path asks the engine with RemoveHcGroup(true) and logs nothing; a slave with no
      // engine object returns false.
      if (tryOnly)
      {
        if (headSlave.GetEniSlave() == null)
        {
          return false;
        }

        return headSlave.GetEniSlave().RemoveHcGroup(true);
      }

      mDevice.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code7, new object[] { headSlave.UniqueSlaveId });

      mDevice.UpdateDependencies(false);

      return true;
    }

    public static bool IsHotConnectChangable(EcSlave slave)
    {
      if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.IsHotConnectChangable.Has invalid value: slave is null"))
      {
        return false;
      }
      
      if(slave.GetEniSlave() == null)
      {
        return false;
      }

      return slave.GetEniSlave().IsHotConnectChangable();
    }

    public static bool IsHeadOfFloatingHcGroup(EcSlave slave)
    {
      if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.IsHeadOfFloatingHcGroup.Has invalid value: slave is null"))
      {
        return false;
      }
      
      if(slave.GetEniSlave() == null)
      {
        return false;
      }

      return slave.GetEniSlave().IsHeadOfFloatingHcGroup();
    }

    public Group GetGroupData(EcSlave slave, bool headSlaveOnly = true)
    {
      if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.GetGroupData.Has invalid value: slave is null"))
      {
        return null;
      }

      // With headSlaveOnly true, the loop compares only the first member of each group, so it
      // matches only a head. Example: groups [7, 8, 9] and [12, 13]: slave 8 gives null by
      // default, or the first group when headSlaveOnly is false.
      foreach (EcDeviceCfgGroups.Group group in Groups)
      {
        foreach (uint memberSlaveId in group.Members)
        {
          if (memberSlaveId == slave.UniqueSlaveId)
          {
            return group;
          }
          if(headSlaveOnly)
          {
            break;
          }
        }
      }

      return null;
    }

    public static bool IsSlaveConnectedWithMii(EcSlave slave1, EcSlave slave2)
    {
      if (Logger.InternalError.AssertArgument(slave1 != null, "EcDeviceCfgGroups.IsSlaveConnectedWithMii.slave1 has invalid value: slave1 is null"))
      {
        return false;
      }

      if (Logger.InternalError.AssertArgument(slave2 != null, "EcDeviceCfgGroups.IsSlaveConnectedWithMii.slave2 has invalid value: slave2 is null"))
      {
        return false;
      }
      // The answer comes from slave1's engine object, given slave2's engine object.
      return slave1.GetEniSlave().IsSlaveConnectedWithMii(slave2.GetEniSlave());
    }

    // Checks if slave is member of group
    public static bool IsMemberOfGroup(EcSlave slave)
    {
      if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.IsMemberOfGroup.slave has invalid value: slave is null"))
      {
        return false;
      }

      return slave.GetEniSlave().IsMemberOfGroup();
    }

    // Checks if slave is head of group
    public static bool IsHeadOfGroup(EcSlave slave)
    {
      if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.IsHeadOfGroup.slave has invalid value: slave is null"))
      {
        return false;
      }

      return slave.GetEniSlave().IsHeadOfGroup();
    }

    // Checks if slave is head of hot connect group
    public static bool IsHeadOfHcGroup(EcSlave slave)
    {
      if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.IsHeadOfHcGroup.slave has invalid value: slave is null"))
      {
        return false;
      }

      return slave.GetEniSlave().IsHeadOfHcGroup();
    }

    // Checks if slave is head of a single group
    public static bool IsHeadOfSingleGroup(EcSlave slave)
    {
      if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.IsHeadOfSingleGroup.slave has invalid value: slave is null"))
      {
        return false;
      }

      return slave.GetEniSlave().IsHeadOfSingleGroup();
    }

    // Checks if slave is last of group
    public static bool IsLastOfGroup(EcSlave slave)
    {
      if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.IsLastOfGroup.slave has invalid value: slave is null"))
      {
        return false;
      }

      return slave.GetEniSlave().IsLastOfGroup();
    }

    // Returns head of group
    public static EcSlave GetHeadOfGroup(EcSlave slave)
    {
      if (Logger.InternalError.AssertArgument(slave != null, "EcDeviceCfgGroups.GetHeadOfGroup.slave has invalid value: slave is null"))
      {
        return null;
      }

      // The engine's head is mapped back to an EcSlave in the same device; the result is null when
      // the engine reports no head or no EcSlave wraps it.
      EcEniSlave engineSlave = slave.GetEniSlave().GetHeadOfGroup();

      if(engineSlave == null)
      {
        return null;
      }

      return slave.Device.Slaves.FirstOrDefault(p => p.GetEniSlave() == engineSlave);
    }
    #endregion
  }
}
