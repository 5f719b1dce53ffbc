namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;

  using global::SeldaLor.UpgradeV30;
  using global::EcEniEngine;
  using global::Topology;

  using EcResources;
  using Logger = EcResources.Logger;

  /// <summary>
  /// Representation of an EtherCAT AoE slaves configuration.
  /// </summary>
  public class EcSlaveCfgAoe
  {
    private readonly EcSlave mSlave;
    private AoeSettings mSettings;
    private ReadOnlyCollection<InitCmd> mInitCmds;

    /// <summary>
    /// Gets the slaves AoE settings.
    /// </summary>
    /// <value>The slaves AoE settings.</value>
    public AoeSettings Settings
    {
      get { return this.mSettings; }
      private set { this.mSettings = value; }
    }

    /// <summary>
    /// Gets the list of slave specific AoE init commands sent when transitioning from PREOP to SAFEOP state.
    /// </summary>
    /// <value>The list of AoE slave init commands.</value>
    public ReadOnlyCollection<InitCmd> InitCmds
    {
      get { return this.mInitCmds; }
      set { this.mInitCmds = value; }
    }

    private EcSlaveCfgAoe(EcSlave slave)
    {
      this.mSlave = slave;
      var initCmdsList = new List<InitCmd>();
      this.mInitCmds = initCmdsList.AsReadOnly();
      this.mSettings = new AoeSettings();
    }

    /// <summary>
    /// Creates a AoE slave configuration object from the passed slave object.
    /// </summary>
    /// <param name="slave">EtherCAT slave where the configuration is read.</param>
    /// <returns></returns>
    public static EcSlaveCfgAoe Create(EcSlave slave)
    {
      // AssertArgument returns true when the check fails, so a null slave yields a null result
      // instead of an object that would fail on first use.
      if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.ie()))
      {
        return null;
      }

      return new EcSlaveCfgAoe(slave);
    }

    /// <summary>
    /// Reads the AoE slave configuration from the slave object passed in constructor.
    /// </summary>
    public void Read()
    {
      // Without an ENI slave nothing is read and the init commands stay empty and the settings
      // keep their defaults.
      if (this.mSlave.GetEniSlave() == null) return;

      //Init commands:
      var cmds = new List<InitCmd>();
      foreach (var eniCmd in this.mSlave.GetEniSlave().AoeData.InitCmds)
      {
        var cmd = new InitCmd { Data = eniCmd.Data, Comment = eniCmd.Comment, Fixed = eniCmd.Fixed };
        foreach (var trans in eniCmd.Transition)
        {
          // The transition enums are converted by cast, so both enum types must keep the same
          // underlying values for each transition.
          cmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)trans);
        }
        cmds.Add(cmd);
      }
      // The list is replaced as a whole rather than appended to, so calling Read twice does not
      // duplicate commands.
      this.InitCmds = cmds.AsReadOnly();

      // Only the fields of the existing settings object are overwritten, so callers holding
      // Settings see the new values.
      this.Settings.NetId = this.mSlave.GetEniSlave().AoeData.Settings.NetId;
      this.Settings.UserdefinedNetId = this.mSlave.GetEniSlave().AoeData.Settings.UserdefinedNetId;
    }

    /// <summary>
    /// Writes the AoE settings.
    /// </summary>
    /// <param name="settings">The settings.</param>
    /// <returns></returns>
    public bool Write(AoeSettings settings)
    {
      // The new settings are not stored here; the change goes only to the change log with the
      // slave id, and Settings keeps its old values until Read runs again.
      this.mSlave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code102, new object[] { this.mSlave.UniqueSlaveId, settings });
      // Dependencies are refreshed after every logged change so derived configuration follows the
      // edit.
      this.mSlave.Device.UpdateDependencies(false);
      return true;
    }

    /// <summary>
    /// Creates an init command that is wrapping the passed InitCmd.
    /// </summary>
    /// <param name="cmd">The init command to wrap.</param>
    /// <returns></returns>
    internal static EcEniSlaveAoe.InitCmd ToEniInitCmd(InitCmd cmd)
    {
      if (Logger.InternalError.AssertArgument(cmd != null, AppStrings.ResourceStrings.ig()))
      {
        return null;
      }
      var ret = new EcEniSlaveAoe.InitCmd { Fixed = cmd.Fixed, Data = cmd.Data, Comment = cmd.Comment };
      foreach (var trans in cmd.Transition)
      {
        ret.Transition.Add((EcEniSlaveInitCmd.ETransition)trans);
      }
      return ret;
    }

    /// <summary>
    /// Adds the passed AoE init command.
    /// </summary>
    /// <param name="initCmd">The init command.</param>
    /// <returns>
    ///   <c>true</c> if successful; otherwise, <c>false</c>.
    /// </returns>
    public bool AddInitCmd(InitCmd initCmd)
    {
      this.mSlave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code103, new object[] { this.mSlave.UniqueSlaveId, initCmd });
      this.mSlave.Device.UpdateDependencies(false);
      return true;
    }

    /// <summary>
    /// Edit an existing AoE init command and store it on slave.
    /// </summary>
    /// <param name="initCmd">The init command to edit.</param>
    /// <returns>
    ///   <c>true</c> if successful; otherwise, <c>false</c>.
    /// </returns>
    public bool EditInitCmd(InitCmd initCmd)
    {
      this.mSlave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code104, new object[] { this.mSlave.UniqueSlaveId, initCmd });
      this.mSlave.Device.UpdateDependencies(false);
      return true;
    }

    /// <summary>
    /// Finds the init command in Eni.
    /// </summary>
    /// <param name="eniEtherCATSlave">The eni ether cat slave.</param>
    /// <param name="initCmd">The init command.</param>
    /// <returns></returns>
    internal static EcEniSlaveAoe.InitCmd FindEniInitCmd(EcEniSlave eniEtherCATSlave, InitCmd initCmd)
    {
      if (Logger.InternalError.AssertArgument(eniEtherCATSlave != null, AppStrings.ResourceStrings.iH()))
      {
        return null;
      }
      if (Logger.InternalError.AssertArgument(initCmd != null, AppStrings.ResourceStrings.ih()))
      {
        return null;
      }

      // A command is matched by its comment, fixed flag and other properties; a null comment
      // matches only a null comment.
      return
        eniEtherCATSlave.AoeData.InitCmds.FirstOrDefault(
          c => string.Equals(c.Comment, initCmd.Comment) && c.Fixed == initCmd.Fixed &&
               EcListHelper.PropertiesEquals(c, initCmd, new [] {"InitCmd"}));
    }

    /// <summary>
    /// Moves an init command among the init commands.
    /// </summary>
    /// <param name="initCmd">The init command.</param>
    /// <param name="step">The step.</param>
    /// <param name="tryOnly">Set to true to check if operation is allowed etc.</param>
    /// <returns>
    ///   <c>true</c> if successful; otherwise, <c>false</c>.
    /// </returns>
    public bool MoveInitCmd(InitCmd initCmd, int step, bool tryOnly = false)
    {
      if (Logger.InternalError.AssertArgument(initCmd != null, AppStrings.ResourceStrings.vp()))
      {
        return false;
      }

      // The ENI lookup comes before the move check because CanMoveInitCmd needs the ENI command,
      // and an unmatched command cannot be moved.
      var eniInitCmd = FindEniInitCmd(this.mSlave.GetEniSlave(), initCmd);

      if (eniInitCmd == null)
      {
        return false;
      }

      if (!this.mSlave.GetEniSlave().AoeData.CanMoveInitCmd(eniInitCmd, step))
      {
        return false;
      }

      // With tryOnly the checks run but nothing is logged, so a caller can test whether a move is
      // allowed.
      if (tryOnly)
      {
        return true;
      }

      // The step goes to the change log with the command; the order held here is not changed until
      // it is read again.
      this.mSlave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code105, new object[] { this.mSlave.UniqueSlaveId, initCmd, step });
      this.mSlave.Device.UpdateDependencies(false);
      return true;
    }

    /// <summary>
    /// Removes an init command.
    /// </summary>
    /// <param name="initCmd">The init command.</param>
    /// <returns>
    ///   <c>true</c> if successful; otherwise, <c>false</c>.
    /// </returns>
    public bool RemoveInitCmd(InitCmd initCmd)
    {
      this.mSlave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code114, new object[] { this.mSlave.UniqueSlaveId, initCmd });
      this.mSlave.Device.UpdateDependencies(false);
      return true;
    }

    /// <summary>
    /// Determines whether [is generated only init command] [the specified init command].
    /// </summary>
    /// <param name="initCmd">The init command.</param>
    /// <returns>
    ///   <c>true</c> if [is generated only init command] [the specified init command]; otherwise, <c>false</c>.
    /// </returns>
    public bool IsGeneratedOnlyInitCmd(InitCmd initCmd)
    {
      var eniInitCmd = FindEniInitCmd(this.mSlave.GetEniSlave(), initCmd);
      // A command with no ENI match is treated as not generated-only.
      if (eniInitCmd == null) return false;
      return this.mSlave.GetEniSlave().AoeData.IsGeneratedOnlyInitCmd(eniInitCmd);
    }


    /// <summary>
    /// Represents an AoE init command.
    /// </summary>
    public class InitCmd : EcSlaveCfgInitCmd
    {
      private bool mFixed;

      /// <summary>
      /// Gets or sets a value indicating whether this instance is fixed and therefore can not be moved.
      /// </summary>
      /// <value>
      ///   <c>true</c> if fixed; otherwise, <c>false</c>.
      /// </value>
      public bool Fixed
      {
        get { return this.mFixed; }
        set { this.mFixed = value; }
      }
    }

    /// <summary>
    /// Represents the AoE settings.
    /// </summary>
    public class AoeSettings
    {
      private byte[] mNetId;
      private bool mUserdefinedNetId;

      /// <summary>
      /// Gets or sets the net id used in this configuration.
      /// </summary>
      /// <value>The net id.</value>
      public byte[] NetId
      {
        get { return this.mNetId; }
        set { this.mNetId = value; }
      }

      /// <summary>
      /// Gets or sets a value indicating whether user uses his own net id or the auto generated one based on the physical address.
      /// </summary>
      /// <value>
      ///   <c>true</c> if user is using specific ip; otherwise, <c>false</c>.
      /// </value>
      public bool UserdefinedNetId
      {
        get { return this.mUserdefinedNetId; }
        set { this.mUserdefinedNetId = value; }
      }
    }
  }
}
