/*
 * Reads the master unit's process variables into read-only trace-variable records and reads or
 * writes their live values. Read replaces Variables only on success. ReadValue and WriteValue
 * choose cached process data or register access from the device's UseProcessDataBuffer setting,
 * and pass the inverse of IsInput as the direction flag. WriteValue reads the current bytes first
 * and hands them to the text encoder before writing the result back.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Logger = EcResources.Logger;
using EtherCatMaster;

namespace SeldaLor
{
  public class EcDeviceDiagTraceData
  {
    private readonly EcDevice m_device;
    public EcDevice Device
    {
      get { return m_device; }
    }

    public ReadOnlyCollection<EcDeviceCfgTraceData.Variable> Variables { get; set; }

    private EcDeviceDiagTraceData(EcDevice device)
    {
      m_device = device;

      Variables = new List<EcDeviceCfgTraceData.Variable>().AsReadOnly();
    }

    public static ReadOnlyCollection<EcDeviceCfgTraceData.Variable> CreateVariables(EcDevice device)
    {
      if (Logger.InternalError.AssertArgument(device != null, "Device"))
        return null;

      EcDeviceDiagTraceData diagVariables = new EcDeviceDiagTraceData(device);
      // The result of Read is ignored, so a failed read gives the empty collection set by the
      // constructor, not null.
      diagVariables.Read();

      return diagVariables.Variables;
    }

    public static EcDeviceDiagTraceData Create(EcDevice device)
    {
      if (Logger.InternalError.AssertArgument(device != null, "Device"))
        return null;

      return new EcDeviceDiagTraceData(device);
    }

    public bool Read()
    {
      List<EcDeviceCfgTraceData.Variable> vars = new List<EcDeviceCfgTraceData.Variable>();

      Master.ProcessVariable[] stringVars;
      // On failure Variables keeps its previous contents.
      if (m_device.GetMasterUnit() == null || !m_device.GetMasterUnit().GetProcessVariables((ushort) 0, out stringVars))
      {
        return false;
      }

      if (stringVars != null && stringVars.Length > 0)
      {
        foreach (Master.ProcessVariable stringVar in stringVars)
        {
          if (stringVar == null)
            continue;

          // Index becomes BitOffset and SubIndex becomes BitSize; null entries are skipped above.
          EcDeviceCfgTraceData.Variable evar = new EcDeviceCfgTraceData.Variable()
          {
            Name = stringVar.Name,
            BitOffset = (uint) stringVar.Index,
            BitSize = (uint) stringVar.SubIndex,
            DataType = EcEniEngine.EcEniCoeOdDataTypeHelper.GetName(stringVar.DataType, 0),
            IsInput = stringVar.IsReadable
          };
          vars.Add(evar);
        }
      }

      Variables = vars.AsReadOnly();
      return true;
    }

    public object ReadValue(EcDeviceCfgTraceData.Variable variable)
    {
      byte[] varSrc;
      if (m_device.UseProcessDataBuffer())
      {
        // The bytes are decoded from bit 0 of the returned buffer using the variable's size and
        // type name.
        if (m_device.GetMasterUnit().ReadCachedData(!variable.IsInput, variable.BitOffset, out varSrc,
          variable.BitSize))
          return Master.ReadTypedValue(varSrc, 0, 0, variable.BitSize, variable.DataType,
            true);
      }
      else
      {
        if (m_device.GetMasterUnit().ReadRegisters(!variable.IsInput, variable.BitOffset, out varSrc, variable.BitSize))
          return Master.ReadTypedValue(varSrc, 0, 0, variable.BitSize, variable.DataType,
            true);
      }

      // Failure returns the string "N/A" rather than null, so callers get either a typed value or
      // this text.
      return "N/A";
    }

    public bool WriteValue(EcDeviceCfgTraceData.Variable variable, object newObject)
    {
      // newObject must not be null, since ToString is called on it; booleans become "1" or "0"
      // because the encoder takes the value as text.
      string newObjectvalue = newObject.ToString();

      if (newObject is bool)
        newObjectvalue = ((bool) newObject ? "1" : "0");

      byte[] varSrc;
      bool result;
      if (m_device.UseProcessDataBuffer())
      {
        result = m_device.GetMasterUnit().ReadCachedData(!variable.IsInput, variable.BitOffset, out varSrc,
          variable.BitSize);
      }
      else
      {
        result = m_device.GetMasterUnit().ReadRegisters(!variable.IsInput, variable.BitOffset, out varSrc, variable.BitSize);
      }

      if (result)
      {
        // Nothing is written if the read fails or the encoder returns null; both lead to false.
        byte[] varDest = Master.EncodeTextValue(varSrc, 0, 0, variable.BitSize,
          variable.DataType, newObjectvalue);
        if (varDest != null)
        {
          if (m_device.GetMasterUnit() != null &&
              m_device.GetMasterUnit().WriteProcessData(!variable.IsInput, variable.BitOffset, varDest, variable.BitSize))
            return true;
        }
      }

      return false;
    }
  }
}
