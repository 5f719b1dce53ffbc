/*
 * Holds a device's list of configured trace variables and keeps the owning device in step with it.
 * Every method that changes the list (add, edit, move, remove, clear) updates it, posts an
 * EOnTraceDataTabChanged notification and calls UpdateDependencies(false) on the device. Static
 * helpers relate these variables to the trace variables of the device's ENI description by bit
 * offset or by name, or copy their fields into a new ENI variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using EcEniEngine;
using Logger = EcResources.Logger;

namespace SeldaLor
{
  public class EcDeviceCfgTraceData
  {
    private readonly EcDevice m_device;
    public EcDevice Device
    {
      get { return m_device; }
    }

    [XmlType("TraceVariable")]
    public class Variable
    {
      public string Name { get; set; }
      public uint BitOffset { get; set; }
      public uint BitSize { get; set; }
      public string DataType { get; set; }
      public bool IsInput { get; set; }
    }

    public List<Variable> Variables { get; set; }

    private EcDeviceCfgTraceData(EcDevice device)
    {
      // AssertArgument returning true means the check failed; the early return then leaves
      // Variables null, so Create guards the same condition before constructing.
      if (Logger.InternalError.AssertArgument(device != null, "Device"))
        return;

      m_device = device;
      Variables = new List<Variable>();
    }

    public static EcDeviceCfgTraceData Create(EcDevice device)
    {
      if (Logger.InternalError.AssertArgument(device != null, "null pointer"))
        return null;

      return new EcDeviceCfgTraceData(device);
    }

    public static EcEniDeviceTraceData.Variable FindEniVariable(EcEniDevice eniDevice, Variable variable)
    {
      if (Logger.InternalError.AssertArgument(eniDevice != null, "Eni Device"))
        return null;
      if (Logger.InternalError.AssertArgument(variable != null, "Variable"))
        return null;

      // The IsInput test reads the given variable, so an input variable always gives null;
      // otherwise the result is the first ENI variable with the same BitOffset.
      return eniDevice.TraceData.Variables.FirstOrDefault(t => t.BitOffset == variable.BitOffset && variable.IsInput == false);
    }

    public static EcEniDeviceTraceData.Variable CreateEniVariable(Variable variable)
    {
      if (Logger.InternalError.AssertArgument(variable != null, "Variable"))
        return null;

      // IsInput is not carried over into the new ENI variable.
      return new EcEniDeviceTraceData.Variable()
      {
        Name = variable.Name,
        BitOffset = variable.BitOffset,
        BitSize = variable.BitSize,
        DataType = variable.DataType
      };
    }

    public bool AddVariable(Variable variable)
    {
      Variables.Add(variable);
      m_device.Notifier.Add(NotificationCode.EOnTraceDataTabChanged, null);
      m_device.UpdateDependencies(false);
      return true;
    }


    public bool EditVariable(Variable variable)
    {
      // The argument is not used: changes must already be on the object in the list, and this only
      // announces them and refreshes dependencies.
      m_device.Notifier.Add(NotificationCode.EOnTraceDataTabChanged, null);
      m_device.UpdateDependencies(false);
      return true;
    }

    public bool CanMoveVariable(Variable variable, int step)
    {
      return InternalMoveVariable(variable, step, true);
    }

    public void MoveVariable(Variable variable, int step)
    {
      // If the variable is not in the list, the test-only lookup returns false and the assert
      // fires; a step that leaves the list makes the swap throw, so check CanMoveVariable first.
      Logger.InternalError.Assert(InternalMoveVariable(variable, step), string.Format("Property {0} can't move one step require.", variable.Name));
    }

    private bool InternalMoveVariable(Variable variable, int step, bool doTestOnly = false)
    {
      int index = Variables.IndexOf(variable);
      if (index == -1)
      {
        return false;
      }
      return InternalMoveVariable(index, step, doTestOnly);
    }

    private bool InternalMoveVariable(int index, int step, bool doTestOnly = false)
    {
      if (doTestOnly)
      {
        // With 3 variables, index 2 and step 1 give 3, which is not below Count, so false; step -1
        // gives 1, so true.
        if (index + step >= 0 && index + step < Variables.Count)
          return true;
        else
          return false;
      }


      // Swaps two entries rather than shifting, so step 2 exchanges an item with the one two
      // places away and leaves the one between in place.
      Variable nSwapItem = Variables[index];

      Variables[index] = Variables[index + step];
      Variables[index + step] = nSwapItem;

      m_device.Notifier.Add(NotificationCode.EOnTraceDataTabChanged, null);
      m_device.UpdateDependencies(false);

      return true;
    }

    public bool RemoveVariable(Variable variable)
    {
      Variables.Remove(variable);
      m_device.Notifier.Add(NotificationCode.EOnTraceDataTabChanged, null);
      m_device.UpdateDependencies(false);

      return true;
    }

    public bool ClearVariables()
    {
      Variables.Clear();
      m_device.Notifier.Add(NotificationCode.EOnTraceDataTabChanged, null);
      m_device.UpdateDependencies(false);

      return true;
    }

    public static uint CalcAbsoluteBitOffsetOfVariable(EcDevice device, Variable variable)
    {
      if (Logger.InternalError.AssertArgument(variable != null, "Variable"))
        return 0;

      if (Logger.InternalError.AssertArgument(device != null, "Device"))
        return 0;

      // A missing ENI device, no name match or a real offset of 0 all return 0, which callers
      // cannot tell apart.
      EcEniDevice eniDevice = device.ProcessImage.GetDevice();
      if (eniDevice == null)
        return 0;

      EcEniDeviceTraceData.Variable eniVariable = eniDevice.TraceData.Variables.FirstOrDefault(t => t.Name.Equals(variable.Name));
      if (eniVariable == null)
        return 0;

      return eniVariable.BitOffset;
    }

  }

}
