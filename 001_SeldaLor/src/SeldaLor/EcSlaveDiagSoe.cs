#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EcEniEngine;
using EniImport;

#endregion

namespace SeldaLor
{
  /// <summary>
  /// Diagnostic access to an ECAT slave device
  /// </summary>
  public class EcSlaveDiagSoe
  {
    #region Members
    private readonly EcSlave m_Slave;
    private SortedDictionary<uint, DictionaryObject2> m_OdEntries;
    private SlaveDictionary m_OdEnties;
    #endregion Members

    #region Properties
    /// <summary>
    /// Collection of <see cref="OdEntry"/> entries
    /// </summary>
    public ReadOnlyCollection<OdEntry> OdEntries { get; set; }
    #endregion Properties

    #region Constructor

    private EcSlaveDiagSoe(EcSlave slave)
    {
      m_Slave = slave;
      // Starts with an empty collection so OdEntries is never null before the first read.
      this.OdEntries = new List<OdEntry>().AsReadOnly();
    }

    /// <summary>
    /// Creates new EcSlaveDiagSoe instance for a <see cref="EcSlave"/>
    /// </summary>
    /// <param name="slave">Slave instance</param>
    /// <returns>New instance or Null on error</returns>
    public static EcSlaveDiagSoe Create(EcSlave slave)
    {            
      // AssertArgument returns true when the check fails, so a null slave yields null instead of
      // an instance.
      if (EcResources.Logger.InternalError.AssertArgument(slave != null, AppStrings.ResourceStrings.Jm()))
      {
        return null;
      }

      return new EcSlaveDiagSoe(slave);
    }
    #endregion Constructor

    #region Public access

    /// <summary>
    /// Read data from the ECAT slave device
    /// </summary>
    /// <param name="chn">Channel for the ECAT mailbox communication</param>
    /// <param name="idn">Identification number of the data to read</param>
    /// <param name="size">Size of the receiving buffer</param>
    /// <param name="data">Received data</param>
    /// <returns>true on success, false on error</returns>
    public bool Read(byte chn, uint idn, uint size, out byte[] data)
    {
      // The idn is cast to ushort, so only its low 16 bits are sent; 0x10005 becomes 0x0005.
      if (m_Slave.Device.GetMasterUnit().TryReadEepromBlock(m_Slave.Address, chn, (ushort)idn, size, out data))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Write data to the ECAT slave device
    /// </summary>
    /// <param name="chn">Channel for the ECAT mailbox communication</param>
    /// <param name="idn">Identification number of the data to write</param>
    /// <param name="data">Data to write</param>
    /// <returns>true on success, false on error</returns>
    public bool Write(byte chn, uint idn, byte[] data)
    {
      // Same 16-bit truncation of idn as in Read.
      if (m_Slave.Device.GetMasterUnit().WriteEepromBlock(m_Slave.Address, chn, (ushort)idn, data))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Read the object dictionary from the ECAT slave device
    /// </summary>
    /// <param name="chn">Channel for the ECAT mailbox communication</param>
    /// <param name="loadIndicesOnly">Load only object indicies</param>
    /// <param name="index">Specify wich index has to be loaded</param>
    /// <returns>true on success, false on error</returns>
    public bool ReadOdEnties(byte chn, bool loadIndicesOnly = false, int index = -1)
    {
      // A state value of 1 or lower means the slave is not ready for mailbox traffic, so nothing
      // is loaded and OdEntries keeps its previous content.
      if (m_Slave != null && (int)m_Slave.Device.GetMasterUnit().GetSlaveState((ushort)m_Slave.Address) <= 1)
        return false;

      //retrieve od entries and transform to our own entries
      var entries = GetOdEntries(chn, m_Slave, loadIndicesOnly, index);
      var odEntries = new List<OdEntry>();
      foreach (var entry in entries)
      {
        //create od entry
        var newOdEntry = new OdEntry() { Name = entry.Value.Name, Index = entry.Value.Index };
        // Keeps the link to the source entry so later writes can reach the device object.
        newOdEntry.SetSourceEntry(entry.Value);

        //create all sub entries
        foreach (var subEntry in entry.Value.Entries)
        {
          //add subentries
          var ecSubEntry = subEntry.Value;
          // Every converted form of the value is computed here, once, at load time, and is not
          // refreshed until the dictionary is read again.
          var newSubOdEntry = new OdSubEntry() { Parent = newOdEntry, Name = ecSubEntry.Name, SubIndex = ecSubEntry.SubIndex, Value = EcTypeConverter.ConvertCoeOdEntry(ecSubEntry), EnumValues = EcTypeConverter.ConvertEnumConstants(ecSubEntry), ValueAsString = EcTypeConverter.ConvertCoeOdEntryToString(ecSubEntry), TypeAsString = EcTypeConverter.ConvertCoeOdEntryToType(ecSubEntry) };
          // WriteOdEntry uses this link to find the parameter to download.
          newSubOdEntry.SetSourceEntry(ecSubEntry);
          newOdEntry.SubEntries.Add(newSubOdEntry);
        }

        //add entry
        odEntries.Add(newOdEntry);
      }

      // OdEntries is replaced only after the full list is built, so readers never see a
      // half-filled collection.
      OdEntries = odEntries.AsReadOnly();
      return true;
    }

    private SortedDictionary<uint, DictionaryObject2> GetOdEntries(byte chn, EcSlave eniSlave, bool loadIndicesOnly = false, int index = -1)
    {
      // The dictionary object is built once and cached; loadIndicesOnly only takes effect on this
      // first call and is ignored on later calls.
      if (m_OdEntries == null)
      {
        //create object dictionary access for the slave
        if (eniSlave != null)
        {
          this.m_OdEnties = SlaveDictionary.Create(eniSlave, loadIndicesOnly);
        }

        if (m_OdEnties != null)
        {
          m_OdEntries = m_OdEnties.Objects();
        }
      }
      // If no dictionary access could be created, an empty dictionary is returned so the caller's
      // loop simply adds nothing.
      if (m_OdEnties == null || m_OdEntries == null)
      {
        //empty OD, but we don't have any
        return new SortedDictionary<uint, DictionaryObject2>();
      }

      if (index != -1)
      {
        // Only the one index is reloaded, but the whole cached dictionary is still returned, so
        // callers get every entry and only this one is refreshed.
        m_OdEnties.WriteEntry(chn, (uint)index);
      }
      else
      {
        m_OdEnties.WriteAll(chn);
      }
      return m_OdEntries;
    }

    /// <summary>
    /// Write a OD entry to the ECAT slave device
    /// </summary>
    /// <param name="chn">Channel for the ECAT mailbox communication</param>
    /// <param name="subEntry">Entry to write</param>
    /// <param name="valueToWrite">Value to write</param>
    /// <param name="errorCode">ErrorCode</param>
    /// <param name="errorText">Error text</param>
    /// <returns>true on success, false on error</returns>
    public bool WriteOdEntry(byte chn, OdSubEntry subEntry, object valueToWrite, out uint errorCode, out string errorText)
    {    
      // The out parameters are set first so every early return leaves them defined.
      errorCode = 0;
      errorText = AppStrings.ResourceStrings.N(); 
      // AssertArgument returns true when the check fails, so a null subEntry ends the call.
      if (EcResources.Logger.InternalError.AssertArgument(subEntry != null, AppStrings.ResourceStrings.iv()))
      {
        return false;
      }
      var eniSdoParam = subEntry.GetSourceEntry() as DictionaryEntry2;
      // Only entries backed by a DictionaryEntry2 can be downloaded; any other source entry is rejected
      // here.
      if (eniSdoParam == null)
      { //only write params for now
        return false;
      }
      // A null result means the value could not be converted for this entry's type, and nothing is
      // changed on the device or in the entry.
      var data = EcTypeConverter.CreateNewCoeOdValue(subEntry.GetSourceEntry(), valueToWrite);
      if (data != null)
      {
        // The new raw value is stored on the source entry before the download, and it stays there
        // even if the download fails.
        subEntry.GetSourceEntry().Value.RawValue = data.RawValue;
        return eniSdoParam.Read(chn, out errorCode, out errorText);
      }
      return false;
    }

    #endregion Public access

    #region internal types

    /// <summary>
    /// Describes one ECAT slave device object dictionary entry (without SubEntries)
    /// </summary>
    public class OdEntry
    {
      /// <summary>
      /// The source group entry, set after construction, not in the constructor.
      /// </summary>
      private DictionaryObject2 m_Grp;
      /// <summary>
      /// Name of the object dictionary entry
      /// </summary>
      public string Name { get; set; }

      /// <summary>
      /// Index of the object dictionary entry
      /// </summary>
      public uint Index { get; set; }
      /// <summary>
      /// Child nodes
      /// </summary>
      public List<OdSubEntry> SubEntries { get; set; }

      internal DictionaryObject2 GetSourceEntry()
      {
        return m_Grp;
      }

      internal void SetSourceEntry(DictionaryObject2 value)
      {
        m_Grp = value;
      }

      /// <summary>
      /// Default construtor
      /// </summary>
      public OdEntry()
      {
        this.SubEntries = new List<OdSubEntry>();
      }

      /// <summary>
      /// ToString Override
      /// </summary>
      /// <returns>Text representation of the entry</returns>
      public override string ToString()
      {
        return String.Format(AppStrings.ResourceStrings.aAW(), Index, Name, SubEntries.Count);
      }
    }

    /// <summary>
    /// Describes one ECAT device object dictionary entry (one row)
    /// </summary>
    public class OdSubEntry
    {
      /// <summary>
      /// The source row entry, and the target that WriteOdEntry writes into.
      /// </summary>
      private EcEniCoeOdEntry m_Param;
      /// <summary>
      /// Parent node
      /// </summary>
      public OdEntry Parent { get; set; }

      /// <summary>
      /// Name of the object dictionary entry
      /// </summary>
      public string Name { get; set; }

      /// <summary>
      /// Sub-Index of the object dictionary entry
      /// </summary>
      public uint SubIndex { get; set; }

      /// <summary>
      /// Strongly typed Value 
      /// </summary>
      public object Value { get; set; }
      /// <summary>
      /// Value as a string
      /// </summary>
      public string ValueAsString { get; set; }
      /// <summary>
      /// Type as a srtring
      /// </summary>
      public string TypeAsString { get; set; }
      /// <summary>
      /// Values of enumeration
      /// </summary>
      public IEnumerable<EcEniCoeOdEnumConstant> EnumValues { get; set; }

      internal EcEniCoeOdEntry GetSourceEntry()
      {
        return m_Param;
      }

      internal void SetSourceEntry(EcEniCoeOdEntry value)
      {
        m_Param = value;
      }

      /// <summary>
      /// ToString Override
      /// </summary>
      /// <returns>Text representation of the entry</returns>
      public override string ToString()
      {
        return String.Format(AppStrings.ResourceStrings.aAw(), this.SubIndex, this.Name, this.TypeAsString);
      }
    }
    #endregion internal types
  }
}
