namespace SeldaLor.UpgradeV30.SeldaLor.UpgradeV15
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;

  using global::App.Outline;
  using global::SeldaLor.UpgradeV30;
  using global::EcEniEngine;
  using global::Topology;

  using EcResources;
  using Logger = EcResources.Logger;

  /// <summary>
  /// Represents an EtherCAT slaves CoE specific configuration.
  /// </summary>
  public class EcSlaveCfgCoe
  {
    private readonly EcSlave mSlave;
    private List<InitCmd> mInitCmds;
    private List<OdEntry> mOdEntries;

    /// <summary>
    /// Gets the list of slave specific COE init commands sent when transitioning from PREOP to SAFEOP state.
    /// </summary>
    /// <value>The list of COE slave init commands.</value>
    public ReadOnlyCollection<InitCmd> InitCmds
    {
      get
      {
        // The commands are built from the ENI slave on first access only and cached; later changes
        // in the ENI data do not show until a new object is created, since Read does nothing.
        if (this.mInitCmds == null)
        {
          this.mInitCmds = new List<InitCmd>();
          // GetEniSlave is not checked for null here, unlike AoE Read, so this getter needs an ENI
          // slave to exist.
          foreach (var eniInitCmd in this.mSlave.GetEniSlave().CoeData.InitCmds)
          {
            var cmd = new InitCmd { Fixed = eniInitCmd.Fixed, CompleteAccess = eniInitCmd.CompleteAccess, Ccs = eniInitCmd.Ccs, Index = eniInitCmd.Index, SubIndex = eniInitCmd.SubIndex, Data = eniInitCmd.Data, Comment = eniInitCmd.Comment };
            foreach (var t in eniInitCmd.Transition)
            {
              // The cast relies on both transition enums sharing values, as in the AoE conversion.
              cmd.Transition.Add((EcSlaveCfgInitCmd.ETransition)t);
            }
            this.mInitCmds.Add(cmd);
          }
        }
        // Each call returns a new read-only wrapper over the same cached list.
        return this.mInitCmds.AsReadOnly();
      }
    }

    /// <summary>
    /// Gets the list of OD entries.
    /// </summary>
    /// <value>
    /// The list of OD entries.
    /// </value>
    public ReadOnlyCollection<OdEntry> OdEntries
    {
      get
      {
        // The OD tree is built lazily once, like the init commands, and shares their need for an
        // ENI slave.
        if (this.mOdEntries == null)
        {
          this.mOdEntries = new List<OdEntry>();
          foreach (var eniParent in this.mSlave.GetEniSlave().CoeData.OdEntries)
          {
            var parent = new OdEntry { Name = eniParent.Name, Index = eniParent.Index };
            foreach (var eniChild in eniParent.SubEntries)
            {
              // The ENI sub entry is kept so the value conversions below can use its type
              // information.
              var child = new OdSubEntry(eniChild)
              {
                Parent = parent,
                Name = eniChild.Name,
                SubIndex = eniChild.SubIndex,
                Value = eniChild.Value,
                Unit = eniChild.Unit,
                EnumValues = eniChild.GetEnumValues(),
                ValueAsString = eniChild.ValueAsString,
                TypeAsString = eniChild.TypeAsString,
                FlagsAsString = eniChild.FlagsAsString
              };
              // Data type and flags are set through internal methods, so only this assembly can
              // change them.
              child.SetDataType(eniChild.GetDataType());
              child.SetFlags(eniChild.Flags);
              parent.SubEntries.Add(child);
            }
            this.mOdEntries.Add(parent);
          }
        }
        return this.mOdEntries.AsReadOnly();
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EcSlaveCfgCoe"/> class.
    /// </summary>
    /// <param name="slave">The slave.</param>
    private EcSlaveCfgCoe(EcSlave slave)
    {
      this.mSlave = slave;
    }

    /// <summary>
    /// Creates a COE slave configuration object from the passed slave object.
    /// </summary>
    /// <param name="slave">EtherCAT slave.</param>
    /// <returns></returns>
    public static EcSlaveCfgCoe Create(EcSlave slave)
    {
      if (Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.iJ()))
      {
        return null;
      }

      return new EcSlaveCfgCoe(slave);
    }


    /// <summary>
    /// Reads the COE slave confguration from the slave object passed in constructor.
    /// </summary>
    public void Read()
    {
    }

    /// <summary>
    /// Gets the cooresponding eni slave init cmd for the command passed as parameter.
    /// </summary>
    /// <param name="eniEtherCATSlave">EtherCAT eni slave.</param>
    /// <param name="initCmd">COE init cmd to search for in eni.</param>
    /// <returns></returns>
    internal static EcEniSlaveCoe.InitCmd FindEniCoeInitCmd(EcEniSlave eniEtherCATSlave, InitCmd initCmd)
    {
      if (Logger.InternalError.AssertArgument(eniEtherCATSlave != null, AppStrings.ResourceStrings.il()))
      {
        return null;
      }
      if (Logger.InternalError.AssertArgument(initCmd != null, AppStrings.ResourceStrings.iM()))
      {
        return null;
      }

      // CoE commands are matched by index and sub index only, so two commands on the same object
      // entry resolve to the first one in ENI order.
      return
        eniEtherCATSlave.CoeData.InitCmds.FirstOrDefault(c => c.Index == initCmd.Index && c.SubIndex == initCmd.SubIndex);
    }

    /// <summary>
    /// Creates an init command that is wrapping the passed InitCmd.
    /// </summary>
    /// <param name="cmd">Init cmd.</param>
    /// <returns></returns>
    internal static EcEniSlaveCoe.InitCmd ToCfgInitCmd(InitCmd cmd)
    {
      if (Logger.InternalError.AssertArgument(cmd != null, AppStrings.ResourceStrings.im()))
      {
        return null;
      }
      var ret = new EcEniSlaveCoe.InitCmd { Fixed = cmd.Fixed, CompleteAccess = cmd.CompleteAccess, Ccs = cmd.Ccs, Index = cmd.Index, SubIndex = cmd.SubIndex, Data = cmd.Data, Comment = cmd.Comment };
      foreach (var trans in cmd.Transition)
      {
        ret.Transition.Add((EcEniSlaveInitCmd.ETransition)trans);
      }
      return ret;
    }

    /// <summary>
    /// Creates an init command for a COE slave.
    /// </summary>
    /// <param name="cmd">The init command read from the slave.</param>
    /// <returns></returns>
    internal static InitCmd ToCfgInitCmd(EcEniSlaveCoe.InitCmd cmd)
    {
      if (Logger.InternalError.AssertArgument(cmd != null, AppStrings.ResourceStrings.im()))
      {
        return null;
      }
      // Ccs is assigned after the constructor default of 1, so the value from the ENI command
      // always wins.
      var ret = new InitCmd { Fixed = cmd.Fixed, CompleteAccess = cmd.CompleteAccess, Ccs = cmd.Ccs, Index = cmd.Index, SubIndex = cmd.SubIndex, Data = cmd.Data, Comment = cmd.Comment };
      foreach (var trans in cmd.Transition)
      {
        ret.Transition.Add((EcSlaveCfgInitCmd.ETransition)trans);
      }
      return ret;
    }

    /// <summary>
    /// Adds the passed COE init command.
    /// </summary>
    /// <param name="initCmd">The init command.</param>
    /// <returns>
    ///   <c>true</c> if successful; otherwise, <c>false</c>.
    /// </returns>
    public bool AddInitCmd(InitCmd initCmd)
    {
      // This logs a change kind different from the plain add kind; the command is not added to the
      // cached list, which keeps its old contents.
      this.mSlave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code115, new object[] { this.mSlave.UniqueSlaveId, initCmd });
      this.mSlave.Device.UpdateDependencies(false);
      return true;
    }

    /// <summary>
    /// Edit an existing COE init command and store it on slave.
    /// </summary>
    /// <param name="initCmd">The init command to edit.</param>
    /// <returns>
    ///   <c>true</c> if successful; otherwise, <c>false</c>.
    /// </returns>
    public bool EditInitCmd(InitCmd initCmd)
    {
      this.mSlave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code116, new object[] { this.mSlave.UniqueSlaveId, initCmd });
      this.mSlave.Device.UpdateDependencies(false);
      return true;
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
      // No null check on initCmd here; the lookup asserts and returns null, so the move reports
      // false.
      var eniInitCmd = FindEniCoeInitCmd(this.mSlave.GetEniSlave(), initCmd);

      if (eniInitCmd == null)
      {
        return false;
      }

      if (!this.mSlave.GetEniSlave().CoeData.CanMoveInitCmd(eniInitCmd, step))
      {
        return false;
      }

      // With tryOnly the move is only checked and nothing is logged.
      if (tryOnly)
      {
        return true;
      }

      // Neither the cached list nor the ENI order is changed here; the move is only recorded in
      // the change log.
      this.mSlave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code117, new object[] { this.mSlave.UniqueSlaveId, initCmd, step });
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
      this.mSlave.Device.GetChangeLog().AddValues(ChangeLog.ChangeKind.Code118, new object[] { this.mSlave.UniqueSlaveId, initCmd });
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
      // A command with no ENI match is treated as not generated-only.
      var eniInitCmd = FindEniCoeInitCmd(this.mSlave.GetEniSlave(), initCmd);
      if (eniInitCmd == null) return false;
      return this.mSlave.GetEniSlave().CoeData.IsGeneratedOnlyInitCmd(eniInitCmd);
    }



    /// <summary>
    /// Represents an COE init command.
    /// </summary>
    public class InitCmd : EcSlaveCfgInitCmd
    {
      private bool mFixed;
      private bool mCompleteAccess;
      private uint mCcs;
      private uint mIndex;
      private uint mSubIndex;

      /// <summary>
      /// Gets or sets a value indicating whether this instance is fixed and therefore cannot be moved. 
      /// </summary>
      /// <value>
      ///   <c>true</c> if fixed; otherwise, <c>false</c>.
      /// </value>
      public bool Fixed
      {
        get { return this.mFixed; }
        set { this.mFixed = value; }
      }

      /// <summary>
      /// Gets or sets a value indicating whether [complete access].
      /// </summary>
      /// <value>
      ///   <c>true</c> if [complete access]; otherwise, <c>false</c>.
      /// </value>
      public bool CompleteAccess
      {
        get { return this.mCompleteAccess; }
        set { this.mCompleteAccess = value; }
      }

      /// <summary>
      /// Gets or sets the client command specifier.
      /// </summary>
      /// <value>The CCS.</value>
      public UInt32 Ccs
      {
        get { return this.mCcs; }
        set { this.mCcs = value; }
      }

      /// <summary>
      /// Gets or sets the index.
      /// </summary>
      /// <value>The index.</value>
      public UInt32 Index
      {
        get { return this.mIndex; }
        set { this.mIndex = value; }
      }

      /// <summary>
      /// Gets or sets the sub index.
      /// </summary>
      /// <value>The sub index.</value>
      public UInt32 SubIndex
      {
        get { return this.mSubIndex; }
        set { this.mSubIndex = value; }
      }

      ///<summary>
      /// A new InitCmd instance.
      ///</summary>
      public InitCmd()
      {
        // Commands built with the default constructor start with a client command specifier of 1
        // until a caller sets another.
        this.Ccs = 1; // Ccs Defualt Value
      }

      public override string GenerateName()
      {
        // The name is built from index and sub index, so commands on the same entry get the same
        // name.
        return string.Format(AppStrings.ResourceStrings.aAV(), this.Index, this.SubIndex);
      }
    }

    /// <summary>
    /// Represents an OD entry.
    /// </summary>
    public class OdEntry
    {
      private string mName;
      private UInt32 mIndex;
      private List<OdSubEntry> mSubEntries; 

      /// <summary>
      /// Gets or sets the name.
      /// </summary>
      /// <value>
      /// The name.
      /// </value>
      public string Name { get { return this.mName; } set { this.mName = value; } }

      /// <summary>
      /// Gets or sets the index.
      /// </summary>
      /// <value>
      /// The index.
      /// </value>
      public UInt32 Index { get { return this.mIndex; } set { this.mIndex = value; } }

      /// <summary>
      /// Gets or sets the sub entries.
      /// </summary>
      /// <value>
      /// The sub entries.
      /// </value>
      public List<OdSubEntry> SubEntries { get { return this.mSubEntries; } set { this.mSubEntries = value; } }

      /// <summary>
      /// Initializes a new instance of the <see cref="OdEntry"/> class.
      /// </summary>
      public OdEntry()
      {
        // Sub entries start as an empty list so the OD builder can add children without a null
        // check.
        this.SubEntries = new List<OdSubEntry>();
      }
    }


    /// <summary>
    /// Represents an OD sub entry.
    /// </summary>
    public class OdSubEntry
    {
      private readonly EcEniSlaveCoe.CoeOdSubEntry mEni;
      private OdEntry mParent;
      private string mName;
      private UInt32 mSubIndex;
      private object mValue;
      private string mUnit;
      private string mValueAsString;
      private DataKind mValueType;
      private string mTypeAsString;
      private List<EcEniSlaveCoe.ECoeOdFlags> mFlags;
      private string mFlagsAsString;
      private System.Collections.IEnumerable mEnumValues;

      /// <summary>
      /// Gets or sets the parent.
      /// </summary>
      /// <value>
      /// The parent.
      /// </value>
      public OdEntry Parent { get { return this.mParent; } set { this.mParent = value; } }

      /// <summary>
      /// Gets or sets the name.
      /// </summary>
      /// <value>
      /// The name.
      /// </value>
      public string Name { get { return this.mName; } set { this.mName = value; } }

      /// <summary>
      /// Gets or sets the sub entry index.
      /// </summary>
      /// <value>
      /// The sub index.
      /// </value>
      public UInt32 SubIndex { get { return this.mSubIndex; } set { this.mSubIndex = value; } }

      /// <summary>
      /// Gets or sets the value.
      /// </summary>
      /// <value>
      /// The value.
      /// </value>
      public object Value { get { return this.mValue; } set { this.mValue = value; } }

      /// <summary>
      /// Gets or sets the unit.
      /// </summary>
      /// <value>
      /// The unit.
      /// </value>
      public string Unit { get { return this.mUnit; } set { this.mUnit = value; } }

      /// <summary>
      /// Gets or sets the value as string.
      /// </summary>
      /// <value>
      /// The value as string.
      /// </value>
      public string ValueAsString { get { return this.mValueAsString; } set { this.mValueAsString = value; } }

      /// <summary>
      /// Gets or sets the type of the value.
      /// </summary>
      /// <value>
      /// The type of the value.
      /// </value>
      internal DataKind GetDataType() { return this.mValueType; }
      internal void SetDataType(DataKind value) { this.mValueType = value; }

      /// <summary>
      /// Gets or sets the type as string.
      /// </summary>
      /// <value>
      /// The type as string.
      /// </value>
      public string TypeAsString { get { return this.mTypeAsString; } set { this.mTypeAsString = value; } }

      /// <summary>
      /// Gets or sets the flags.
      /// </summary>
      /// <value>
      /// The flags.
      /// </value>
      internal List<EcEniSlaveCoe.ECoeOdFlags> GetFlags() { return this.mFlags; }
      internal void SetFlags(List<EcEniSlaveCoe.ECoeOdFlags> value) { this.mFlags = value; }

      /// <summary>
      /// Gets or sets the flags as string.
      /// </summary>
      /// <value>
      /// The flags as string.
      /// </value>
      public string FlagsAsString { get { return this.mFlagsAsString; } set { this.mFlagsAsString = value; } }

      /// <summary>
      /// Gets or sets the enum values.
      /// </summary>
      /// <value>
      /// The enum values.
      /// </value>
      public System.Collections.IEnumerable EnumValues { get { return this.mEnumValues; } set { this.mEnumValues = value; } }

      /// <summary>
      /// Initializes a new instance of the <see cref="OdSubEntry"/> class.
      /// </summary>
      /// <param name="eni">The eni.</param>
      internal OdSubEntry(EcEniSlaveCoe.CoeOdSubEntry eni)
      {
        // The ENI sub entry is required for the conversion methods below; a null one makes them
        // throw.
        this.mEni = eni;
      }

      /// <summary>
      /// Calculates the byte array string from a given value.
      /// </summary>
      /// <param name="newValue">The new value.</param>
      /// <returns></returns>
      public string ValueToByteArrayString(object newValue)
      {
        // All conversions are handed to the ENI sub entry, so its data type decides the format.
        return this.mEni.ValueToByteArrayString(newValue);
      }

      /// <summary>
      /// Calculates the value from a given byte array string.
      /// </summary>
      /// <param name="newValue">New value.</param>
      /// <returns></returns>
      public object ByteArrayStringToValue(string newValue)
      {
        return this.mEni.ByteArrayStringToValue(newValue);
      }


      /// <summary>
      /// Calculates the string from a given value.
      /// </summary>
      /// <param name="newValue">The new value.</param>
      /// <returns></returns>
      public string ValueToString(object newValue)
      {
        return this.mEni.ValueToString(newValue);
      }

      /// <summary>
      /// Calculates the formatted string from a given value.
      /// </summary>
      /// <param name="newValue">The new value.</param>
      /// <returns></returns>
      public string ValueToFormattedString(object newValue)
      {
        return this.mEni.ValueToFormattedString(newValue);
      }
    }


  }
}
