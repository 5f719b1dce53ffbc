/*
 * MasterSnapshot keeps a captured view of the EtherCAT bus. It holds a list of slave entries, each
 * with a station address, alias, flags, process variables and triggers. It also holds an input and
 * an output process-data byte image and a BusState2 of bus-wide values. Query methods find a slave
 * by station address and return its flags, or build a cache of slave information read from master
 * objects on first use. Mutators find a variable by index, subindex and direction, set a flag and
 * raise a variables-tab notification on the Master passed in. EvaluateTriggers compares enabled
 * triggers against supplied process images, and ObjectDictionary.HandleRequest sends keyed
 * requests to the current snapshot under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaLor;
using EcEniEngine;
using EcResources.Logger;
using EcWrapperDotNet;
using EniImport;

namespace EtherCatMaster
{
    internal partial class Master : IDisposable, IDeviceMonitor
    {
        public partial class MasterSnapshot
        {
            /// <summary>
            /// Returns isActive of the first slave entry whose stationAddress matches; for an
            /// unknown address FirstOrDefault yields false, the default of bool.
            /// </summary>
            public bool IsStationActive(uint stationAddress)
            {
                // Zero is treated as no station, so it never matches, even if a slave entry holds
                // zero as its address.
                if (stationAddress == 0u)
                {
                    return false;
                }

                // When several entries share an address, only the first in list order decides the
                // result.
                return slaves.Where((SlaveEntry slave) => slave.stationAddress == stationAddress).Select((SlaveEntry slave) => slave.isActive).FirstOrDefault();
            }

            /// <summary>
            /// Same lookup as IsStationActive, but reads isReady; zero and unknown addresses give
            /// false.
            /// </summary>
            public bool IsStationReady(uint stationAddress)
            {
                if (stationAddress == 0u)
                {
                    return false;
                }

                return slaves.Where((SlaveEntry slave) => slave.stationAddress == stationAddress).Select((SlaveEntry slave) => slave.isReady).FirstOrDefault();
            }

            /// <summary>
            /// True when any slave carries the given alias; alias zero always returns false, so
            /// entries with alias zero cannot be found this way.
            /// </summary>
            public bool HasSlaveWithAlias(uint aliasId)
            {
                if (aliasId == 0u)
                {
                    return false;
                }

                return slaves.Any((SlaveEntry slave) => slave.alias == aliasId);
            }

            /// <summary>
            /// Returns the Od0X3000 cached for a physical address, building the whole cache on the
            /// first call. The cache lives in BusState.slaveInfos, is keyed by wPhysAddr rather
            /// than by slave index, and stays in place until something sets it back to null, as
            /// BusState2.Reset does.
            /// </summary>
            public Od0X3000 GetSlaveInfo(Master master, uint physicalAddress)
            {
                if (physicalAddress == 0u)
                {
                    return null;
                }

                // Filled only once; later calls reuse the map even if the slave list has changed
                // since, until the cache is reset.
                if (BusState.slaveInfos == null)
                {
                    BusState.slaveInfos = new Dictionary<uint, Od0X3000>();
                    // Reads one master object per slave at index 12288 + i, which is 0x3000 + i:
                    // slave 0 reads 0x3000, slave 3 reads 0x3003.
                    for (uint index = 0u; index < slaves.Count; index++)
                    {
                        DN_EC_T_OBJ3XXX entry = (DN_EC_T_OBJ3XXX)master.ReadMasterObject((ushort)(12288 + index));
                        if (entry == null || !entry.bEntryValid)
                        {
                            // Stops at the first missing or invalid entry, so the slaves after it
                            // are left out of the map even if their objects are valid.
                            break;
                        }

                        // Mailbox flags are bits of wMbxSupportedProtocols: mask 1 sets AoE, mask
                        // 4 sets CoE and mask 8 sets FoE. For example, 0x0C sets CoE and FoE but
                        // not AoE. A repeated physical address overwrites the earlier entry.
                        // SlaveId records the loop index, not the address.
                        BusState.slaveInfos[entry.wPhysAddr] = new Od0X3000
                        {
                            SlaveId = index,
                            VendorId = entry.dwVendorID,
                            ProductCode = entry.dwProductCode,
                            RevisionNo = entry.dwRevisionNo,
                            MbxAoeSupport = (entry.wMbxSupportedProtocols & 1) != 0,
                            MbxCoeSupport = (entry.wMbxSupportedProtocols & 4) != 0,
                            MbxFoeSupport = (entry.wMbxSupportedProtocols & 8) != 0,
                            PortDescriptor = entry.byPortDescriptor,
                            DcSupport = entry.bDCSupport,
                            SyncPulseActive = entry.bSyncPulseActive,
                            DcSync0Period = entry.dwDCSync0Period,
                            DcSync1Period = entry.dwDCSync1Period,
                            SlaveIsPresent = entry.bSlaveIsPresent
                        };
                        // When IsVersionOlder reports the master name as older than the localized
                        // comparison text, the CoE and FoE flags are replaced by the single
                        // bMailboxSupport flag. This overrides the bit-derived values set just
                        // above.
                        if (IsVersionOlder(BusState.GetMasterName(), Localization.Messages.BO(), false))
                        {
                            BusState.slaveInfos[entry.wPhysAddr].MbxCoeSupport = entry.bMailboxSupport;
                            BusState.slaveInfos[entry.wPhysAddr].MbxFoeSupport = entry.bMailboxSupport;
                        }
                    }
                }

                // Addresses that are not in the map, including those of slaves after an invalid
                // entry, return null.
                return BusState.slaveInfos.ContainsKey(physicalAddress) ? BusState.slaveInfos[physicalAddress] : null;
            }

            /// <summary>
            /// Sizes both process images. The input side (inputSize, inputBuffer) uses dwPDInSize
            /// and the output side (entryCount, entryData) uses dwPDOutSize when register results
            /// exist and the size is nonzero. Otherwise it falls back to GetMaxObjectBytes with
            /// true for input and false for output.
            /// </summary>
            public void ResizeProcessImage(Master master)
            {
                inputSize = ((master.GetRegisterResults() != null && master.GetRegisterResults().dwPDInSize > 0u)
                    ? master.GetRegisterResults().dwPDInSize
                    : GetMaxObjectBytes(true));
                entryCount = ((master.GetRegisterResults() != null && master.GetRegisterResults().dwPDOutSize > 0u)
                    ? master.GetRegisterResults().dwPDOutSize
                    : GetMaxObjectBytes(false));
                // New arrays are zero-filled, so any process data held before the call is
                // discarded rather than resized.
                inputBuffer = new byte[inputSize];
                entryData = new byte[entryCount];
            }

            /// <summary>
            /// Takes only the four process-image fields and copies the array references, so both
            /// snapshots then share the same byte arrays and writes through one show in the other.
            /// </summary>
            public void CopyFrom(MasterSnapshot other)
            {
                inputSize = other.inputSize;
                inputBuffer = other.inputBuffer;
                entryCount = other.entryCount;
                entryData = other.entryData;
            }

            /// <summary>
            /// Sets IsPdo on the first variable of the matching station with this Index whose
            /// direction fits, then raises EOnVariablesTabChanged once and stops. The test
            /// IsReadable != isOutput means isOutput true selects variables with IsReadable false.
            /// SubIndex is not compared here, and no notification is raised when nothing matches.
            /// </summary>
            public void MarkVariableActive(Master master, uint stationAddress, bool isOutput, uint index)
            {
                foreach (SlaveEntry slave in slaves)
                {
                    // Entries for other stations or without variables are skipped; the search goes
                    // on through later entries with the same address.
                    if (slave.stationAddress != stationAddress || slave.variables == null)
                    {
                        continue;
                    }

                    foreach (ProcessVariable variable in slave.variables)
                    {
                        if (variable.Index == index && variable.IsReadable != isOutput)
                        {
                            variable.IsPdo = true;
                            master.RaiseNotification(NotificationCode.EOnVariablesTabChanged, null, null);
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// Mirror of MarkVariableActive with the same matching rules, but it clears IsPdo; it
            /// notifies only when a variable was found.
            /// </summary>
            public void ClearVariableActive(Master master, uint stationAddress, bool isOutput, uint index)
            {
                foreach (SlaveEntry slave in slaves)
                {
                    if (slave.stationAddress != stationAddress || slave.variables == null)
                    {
                        continue;
                    }

                    foreach (ProcessVariable variable in slave.variables)
                    {
                        if (variable.Index == index && variable.IsReadable != isOutput)
                        {
                            variable.IsPdo = false;
                            master.RaiseNotification(NotificationCode.EOnVariablesTabChanged, null, null);
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// Clears IsPdo on every variable of every slave and raises one notification at the
            /// end, even when no slave had any variables.
            /// </summary>
            public void ClearAllVariableFlags(Master master)
            {
                foreach (SlaveEntry slave in slaves)
                {
                    if (slave.variables != null)
                    {
                        ProcessVariable[] variables = slave.variables;
                        for (int i = 0; i < variables.Length; i++)
                        {
                            // The array reference is walked directly, so the flags change on the
                            // shared ProcessVariable objects.
                            variables[i].IsPdo = false;
                        }
                    }
                }

                master.RaiseNotification(NotificationCode.EOnVariablesTabChanged, null, null);
            }

            /// <summary>
            /// Sets IsMapped on the first variable matching index, subindex and direction.
            /// SynchronizeChangedVariables later copies this flag between snapshots.
            /// </summary>
            public void MarkVariableChanged(Master master, uint stationAddress, bool isOutput, uint index, uint subIndex)
            {
                foreach (SlaveEntry slave in slaves)
                {
                    if (slave.stationAddress != stationAddress || slave.variables == null)
                    {
                        continue;
                    }

                    foreach (ProcessVariable variable in slave.variables)
                    {
                        if (variable.Index == index && variable.SubIndex == subIndex && variable.IsReadable != isOutput)
                        {
                            variable.IsMapped = true;
                            master.RaiseNotification(NotificationCode.EOnVariablesTabChanged, null, null);
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// Builds a DeviceTrigger from a VariableTrigger configuration and appends it to the
            /// matching slave's trigger list; any other trigger object is ignored. Only the first
            /// variable with the given index and subindex and IsReadable != isOutput gets a
            /// trigger, and no notification is raised.
            /// </summary>
            public void AddVariableTrigger(Master master, uint stationAddress, bool isOutput, uint index, uint subIndex, object trigger)
            {
                if (!(trigger is EcDeviceCfgTrigger.VariableTrigger variableTrigger))
                {
                    return;
                }

                foreach (SlaveEntry slave in slaves)
                {
                    if (slave.stationAddress != stationAddress || slave.variables == null)
                    {
                        continue;
                    }

                    foreach (ProcessVariable variable in slave.variables)
                    {
                        if (variable.Index != index || variable.SubIndex != subIndex || variable.IsReadable == isOutput)
                        {
                            continue;
                        }

                        // Field meanings as EvaluateTriggers uses them. IsEnabled true means
                        // Description holds a constant (RightOperand); false means it holds
                        // another variable's name (RightVariable). IsInverted decides whether the
                        // trigger is evaluated at all, and IsLatched decides IsError in
                        // CreateTriggerEvent.
                        DeviceTrigger item = new DeviceTrigger
                        {
                            TriggerId = variableTrigger.Id,
                            Variable = variable,
                            IsEnabled = variableTrigger.CompareWithValue,
                            Description = (variableTrigger.CompareWithValue
                                ? variableTrigger.RightOperand
                                : variableTrigger.RightVariable),
                            Operator = variableTrigger.Operator,
                            IsInverted = variableTrigger.Enable,
                            IsLatched = variableTrigger.DoNotStop
                        };
                        // Appending keeps list order, which is the order EvaluateTriggers checks
                        // and numbers triggers in.
                        slave.triggers.Add(item);
                        return;
                    }
                }
            }

            /// <summary>
            /// Updates IsInverted and IsLatched on every trigger of the station whose TriggerId
            /// equals the configuration Id, without stopping at the first match. Operator, operands
            /// and variable stay as they were.
            /// </summary>
            public void UpdateVariableTrigger(Master master, uint stationAddress, object trigger)
            {
                if (!(trigger is EcDeviceCfgTrigger.VariableTrigger variableTrigger))
                {
                    return;
                }

                foreach (SlaveEntry slave in slaves)
                {
                    if (slave.stationAddress != stationAddress)
                    {
                        continue;
                    }

                    foreach (DeviceTrigger existing in slave.triggers)
                    {
                        if (existing.TriggerId == variableTrigger.Id)
                        {
                            existing.IsInverted = variableTrigger.Enable;
                            existing.IsLatched = variableTrigger.DoNotStop;
                        }
                    }
                }
            }

            /// <summary>
            /// Walks all triggers of all slaves in order and returns the first that fires, or null.
            /// The left value is read from the trigger's variable in a process image, and the right
            /// value is the constant or the named variable. ReadTypedValue turns both into strings,
            /// which are then parsed by data-type family.
            /// </summary>
            public TriggerEvent EvaluateTriggers(byte[] inputs, byte[] outputs)
            {
                int position = 0;
                byte[] data;
                foreach (SlaveEntry slave in slaves)
                {
                    // Slaves without a trigger list are skipped and add nothing to position.
                    if (slave.triggers == null)
                    {
                        continue;
                    }

                    foreach (DeviceTrigger item in slave.triggers)
                    {
                        // Counted before the enabled check, so position is the 1-based index over
                        // all visited triggers. For example, two triggers on the first slave and
                        // one on the second give that third trigger position 3, even if the first
                        // two are disabled.
                        position++;
                        // Only triggers with IsInverted set take part in the comparison.
                        if (!item.IsInverted)
                        {
                            continue;
                        }

                        string text = null;
                        string text2 = null;
                        // Variables with IsReadable false are read from inputs and readable ones
                        // from outputs. Index is passed as the bit offset and SubIndex as the bit
                        // length. If the needed image is null, text stays null.
                        if (!item.Variable.IsReadable && inputs != null)
                        {
                            CEcWrapperDotNet.ReadPdBitsFromBytes(inputs, (uint)item.Variable.Index, (uint)item.Variable.SubIndex, out data);
                            text = ReadTypedValue(data, 0u, 0u, (uint)item.Variable.SubIndex,
                                    EcEniCoeOdDataTypeHelper.GetName(item.Variable.DataType, 0), true).ToString();
                        }

                        if (item.Variable.IsReadable && outputs != null)
                        {
                            CEcWrapperDotNet.ReadPdBitsFromBytes(outputs, (uint)item.Variable.Index, (uint)item.Variable.SubIndex, out data);
                            text = ReadTypedValue(data, 0u, 0u, (uint)item.Variable.SubIndex,
                                    EcEniCoeOdDataTypeHelper.GetName(item.Variable.DataType, 0), true).ToString();
                        }

                        // For a variable comparison, the first variable across all slaves whose
                        // Name equals Description supplies the right value. If no name matches,
                        // text2 stays null.
                        if (!item.IsEnabled)
                        {
                            bool flag = false;
                            foreach (SlaveEntry other in slaves)
                            {
                                if (other.variables == null)
                                {
                                    continue;
                                }

                                foreach (ProcessVariable variable in other.variables)
                                {
                                    if (variable.Name == item.Description)
                                    {
                                        // The named variable's image is chosen by the same
                                        // direction rule as the trigger's own variable: outputs
                                        // when readable, inputs otherwise.
                                        CEcWrapperDotNet.ReadPdBitsFromBytes(variable.IsReadable ? outputs : inputs, (uint)variable.Index, (uint)variable.SubIndex, out data);
                                        text2 = ReadTypedValue(data, 0u, 0u, (uint)variable.SubIndex,
                                            EcEniCoeOdDataTypeHelper.GetName(variable.DataType, 0), true).ToString();
                                        flag = true;
                                        break;
                                    }
                                }

                                if (flag)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // The stored constant is used as text and parsed below together with
                            // the left value.
                            text2 = item.Description;
                        }

                        // The data-type name chooses the parse: boolean, plain string, UInt64,
                        // Int64, then double. A name matching none of the prefixes never fires.
                        // The exact-match test against Messages.eq() in the boolean branch runs
                        // before the same text appears as a prefix in the unsigned branch, so an
                        // exact match is treated as boolean.
                        string dataType = EcEniCoeOdDataTypeHelper.GetName(item.Variable.DataType, 0);
                        try
                        {
                            if (dataType.StartsWith(Localization.Messages.eQ()) || dataType.Equals(Localization.Messages.eq()))
                            {
                                bool value;
                                // A one-character right value such as "1" or "0" is parsed as a
                                // number and then converted, so any nonzero digit is true. Longer
                                // text such as "True" goes straight to Convert.ToBoolean.
                                if (text2.Length == 1)
                                {
                                    value = Convert.ToBoolean(Convert.ToUInt16(text2));
                                }
                                else
                                {
                                    value = Convert.ToBoolean(text2);
                                }

                                bool value2 = Convert.ToBoolean(text);
                                // Only equal and not-equal are handled for booleans; other
                                // operators never fire here.
                                if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.EEqual)
                                {
                                    if (value2 == value)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.ENotEqual)
                                {
                                    if (value2 != value)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                            }
                            else if (dataType.StartsWith(Localization.Messages.eR()))
                            {
                                // This family compares the formatted strings with the string
                                // equality operators, so only equal and not-equal apply.
                                if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.EEqual)
                                {
                                    if (text == text2)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.ENotEqual)
                                {
                                    if (text != text2)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                            }
                            else if (dataType.StartsWith(Localization.Messages.eS()) ||
                                     dataType.StartsWith(Localization.Messages.eq()) ||
                                     dataType.StartsWith(Localization.Messages.eU()) ||
                                     dataType.StartsWith(Localization.Messages.nQ()) ||
                                     dataType.StartsWith(Localization.Messages.er()) ||
                                     dataType.StartsWith(Localization.Messages.et()) ||
                                     dataType.StartsWith(Localization.Messages.ew()) ||
                                     dataType.StartsWith(Localization.Messages.eT()))
                            {
                                // Both sides are parsed as UInt64, so negative text throws and
                                // lands in the catch. EBinaryAnd fires when any bit is shared: 6 &
                                // 3 = 2 fires, 4 & 3 = 0 does not.
                                ulong num = Convert.ToUInt64(text);
                                ulong num2 = Convert.ToUInt64(text2);
                                if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.EEqual)
                                {
                                    if (num == num2)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.EGreater)
                                {
                                    if (num > num2)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.EGreaterOrEqual)
                                {
                                    if (num >= num2)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.ENotEqual)
                                {
                                    if (num != num2)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.ESmaller)
                                {
                                    if (num < num2)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.ESmallerOrEqual)
                                {
                                    if (num <= num2)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.EBinaryAnd &&
                                         (num & num2) != 0)
                                {
                                    return CreateTriggerEvent(position, item);
                                }
                            }
                            else if (dataType.StartsWith(Localization.Messages.eu()) ||
                                     dataType.StartsWith(Localization.Messages.eV()) ||
                                     dataType.StartsWith(Localization.Messages.eW()) ||
                                     dataType.StartsWith(Localization.Messages.ev()))
                            {
                                // Signed parse, so "-1" is accepted here and -1 < 0 fires
                                // ESmaller; EBinaryAnd works on the two's-complement bits.
                                long num3 = Convert.ToInt64(text);
                                long num4 = Convert.ToInt64(text2);
                                if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.EEqual)
                                {
                                    if (num3 == num4)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.EGreater)
                                {
                                    if (num3 > num4)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.EGreaterOrEqual)
                                {
                                    if (num3 >= num4)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.ENotEqual)
                                {
                                    if (num3 != num4)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.ESmaller)
                                {
                                    if (num3 < num4)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.ESmallerOrEqual)
                                {
                                    if (num3 <= num4)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.EBinaryAnd &&
                                         (num3 & num4) != 0)
                                {
                                    return CreateTriggerEvent(position, item);
                                }
                            }
                            else if (dataType.StartsWith(Localization.Messages.eY()) || dataType.StartsWith(Localization.Messages.OA()))
                            {
                                // Double comparison has no EBinaryAnd case, and equality is exact,
                                // so values differing in the last digit do not match.
                                double num5 = Convert.ToDouble(text);
                                double num6 = Convert.ToDouble(text2);
                                if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.EEqual)
                                {
                                    if (num5 == num6)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.EGreater)
                                {
                                    if (num5 > num6)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.EGreaterOrEqual)
                                {
                                    if (num5 >= num6)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.ENotEqual)
                                {
                                    if (num5 != num6)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.ESmaller)
                                {
                                    if (num5 < num6)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                                else if (item.Operator == EcDeviceCfgTrigger.ETriggerOperator.ESmallerOrEqual)
                                {
                                    if (num5 <= num6)
                                    {
                                        return CreateTriggerEvent(position, item);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any conversion failure, such as a null or unparsable value, logs the
                            // message and removes that trigger so it is not checked again. The
                            // call then ends with null. Returning right after Remove keeps the
                            // foreach from continuing over the changed list, and later triggers
                            // wait for the next call.
                            LogManager.GlobalLogger.LogMsg(LogLevel.EError, Localization.Messages.aEP() + ex.Message);
                            slave.triggers.Remove(item);
                            return null;
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Picks the operator text for the event message. An operator outside the seven listed
            /// keeps the text from Messages.N(). If the chosen text is null or empty, null is
            /// returned and the trigger counts as not fired.
            /// </summary>
            private TriggerEvent CreateTriggerEvent(int position, DeviceTrigger trigger)
            {
                string text = Localization.Messages.N();
                switch (trigger.Operator)
                {
                    case EcDeviceCfgTrigger.ETriggerOperator.EEqual:
                        text = Localization.Messages.aEp();
                        break;
                    case EcDeviceCfgTrigger.ETriggerOperator.ENotEqual:
                        text = Localization.Messages.aEQ();
                        break;
                    case EcDeviceCfgTrigger.ETriggerOperator.ESmaller:
                        text = Localization.Messages.aEq();
                        break;
                    case EcDeviceCfgTrigger.ETriggerOperator.ESmallerOrEqual:
                        text = Localization.Messages.aER();
                        break;
                    case EcDeviceCfgTrigger.ETriggerOperator.EGreater:
                        text = Localization.Messages.aEr();
                        break;
                    case EcDeviceCfgTrigger.ETriggerOperator.EGreaterOrEqual:
                        text = Localization.Messages.aES();
                        break;
                    case EcDeviceCfgTrigger.ETriggerOperator.EBinaryAnd:
                        text = Localization.Messages.aEs();
                        break;
                }

                if (string.IsNullOrEmpty(text))
                {
                    return null;
                }

                TriggerEvent triggerEvent = new TriggerEvent();
                // Level carries the 1-based trigger position computed in EvaluateTriggers.
                triggerEvent.Level = position;
                // Message is the variable name, then the operator text, then Description, which is
                // the constant or the other variable's name.
                triggerEvent.Message = trigger.Variable.Name + text + trigger.Description;
                // IsError is true exactly when the trigger's IsLatched flag, taken from DoNotStop,
                // is false.
                triggerEvent.IsError = !trigger.IsLatched;
                // Local time of evaluation, not of the process-data sample.
                triggerEvent.Timestamp = DateTime.Now;
                return triggerEvent;
            }

            /// <summary>
            /// Mirror of MarkVariableChanged with the same matching; clears IsMapped and notifies
            /// only when a variable was found.
            /// </summary>
            public void ClearVariableChanged(Master master, uint stationAddress, bool isOutput, uint index, uint subIndex)
            {
                foreach (SlaveEntry slave in slaves)
                {
                    if (slave.stationAddress != stationAddress || slave.variables == null)
                    {
                        continue;
                    }

                    foreach (ProcessVariable variable in slave.variables)
                    {
                        if (variable.Index == index && variable.SubIndex == subIndex && variable.IsReadable != isOutput)
                        {
                            variable.IsMapped = false;
                            master.RaiseNotification(NotificationCode.EOnVariablesTabChanged, null, null);
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// Empties the trigger lists of every slave with this address. The lists stay
            /// allocated, so AddVariableTrigger can append to them again.
            /// </summary>
            public void ClearStationTriggers(uint stationAddress)
            {
                foreach (SlaveEntry slave in slaves)
                {
                    if (slave.stationAddress == stationAddress && slave.triggers != null)
                    {
                        slave.triggers.Clear();
                    }
                }
            }

            /// <summary>
            /// Copies IsMapped flags from another snapshot. For each mapped variable there, the
            /// first variable here with the same Index and IsReadable gets IsMapped set. Station
            /// address and SubIndex are not compared, so mapped variables sharing index and
            /// direction land on the same target. Flags are only set, never cleared.
            /// </summary>
            public void SynchronizeChangedVariables(MasterSnapshot other)
            {
                List<ProcessVariable> list = new List<ProcessVariable>();
                foreach (SlaveEntry item in other.slaves)
                {
                    if (item.variables != null)
                    {
                        list.AddRange(item.variables.Where((ProcessVariable iv) => iv.IsMapped));
                    }
                }

                // Nothing mapped in the other snapshot means nothing to copy, so this snapshot's
                // variable list is never built.
                if (list.Count == 0)
                {
                    return;
                }

                List<ProcessVariable> list2 = new List<ProcessVariable>();
                foreach (SlaveEntry slave in slaves)
                {
                    if (slave.variables != null)
                    {
                        list2.AddRange(slave.variables);
                    }
                }

                foreach (ProcessVariable item2 in list)
                {
                    // Copied into a local so the lambda below captures this iteration's variable.
                    ProcessVariable target = item2;
                    ProcessVariable match = list2.FirstOrDefault((ProcessVariable iv) => iv.Index == target.Index && iv.IsReadable == target.IsReadable);
                    if (match != null)
                    {
                        match.IsMapped = true;
                    }
                }
            }

            /// <summary>
            /// Sends the output image (flag true with entryData) and then the input image (flag
            /// false with inputBuffer), using the stored sizes and the given timeout. A null or
            /// empty image is skipped, not sent. The result is true when either send returns
            /// EC_E_NOERROR.
            /// </summary>
            public bool TransmitProcessData(Master master, NativeMaster nativeMaster, uint timeout, bool store)
            {
                bool result = false;
                if (entryData != null && entryData.Length != 0 && nativeMaster.SendPayload(true, 0u, entryData, entryCount, timeout) == ECError.EC_E_NOERROR)
                {
                    result = true;
                }

                if (inputBuffer != null && inputBuffer.Length != 0 && nativeMaster.SendPayload(false, 0u, inputBuffer, inputSize, timeout) == ECError.EC_E_NOERROR)
                {
                    result = true;
                }

                // Storing is only tried after a successful send; a null result from
                // StoreProcessData turns that success into false.
                if (result && store && master.Statistics.StoreProcessData(inputBuffer, entryData) == null)
                {
                    return false;
                }

                return result;
            }

            /// <summary>
            /// Extracts bitLength bits starting at bitOffset from the output image when isOutput is
            /// true, or from the input image otherwise. It returns false only when that image is
            /// null, leaving data null.
            /// </summary>
            public bool ReadProcessBits(bool isOutput, uint bitOffset, out byte[] data, uint bitLength)
            {
                data = null;
                byte[] array = (isOutput ? entryData : inputBuffer);
                if (array != null)
                {
                    CEcWrapperDotNet.ReadPdBitsFromBytes(array, bitOffset, bitLength, out data);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Byte-level counterpart of ReadProcessBits. Offset plus length must lie inside the
            /// chosen image or Array.Copy throws, and length zero yields an empty array.
            /// </summary>
            public bool CopyProcessBytes(bool isOutput, uint offset, out byte[] data, uint length)
            {
                data = null;
                byte[] array = (isOutput ? entryData : inputBuffer);
                if (array != null)
                {
                    data = new byte[length];
                    Array.Copy(array, offset, data, 0L, length);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Sizes as last set by ResizeProcessImage or CopyFrom; they can differ from the array
            /// lengths after other assignments.
            /// </summary>
            public uint GetProcessSize(bool isOutput)
            {
                return isOutput ? entryCount : inputSize;
            }

            /// <summary>
            /// BusState2 holds bus-wide values: slave count, variable array, bus state, the lazily
            /// built slave-info cache, and master index, name, info and description behind getter
            /// and setter pairs.
            /// </summary>
            public class BusState2
            {
                public uint slaveCount;

                public ProcessVariable[] variables;

                public EcEtherCatState state;

                /// <summary>
                /// Null means not built yet; GetSlaveInfo fills it on first use and reuses it
                /// afterwards.
                /// </summary>
                public Dictionary<uint, Od0X3000> slaveInfos;

                private int masterIndex;

                private string masterName;

                private SeldaLor.MasterInfo masterInfo;

                private string masterDescription;

                public int GetMasterIndex()
                {
                    return masterIndex;
                }

                public void SetMasterIndex(int value)
                {
                    masterIndex = value;
                }

                public string GetMasterName()
                {
                    return masterName;
                }

                public void SetMasterName(string value)
                {
                    masterName = value;
                }

                public SeldaLor.MasterInfo GetMasterInfo()
                {
                    return masterInfo;
                }

                public void SetMasterInfo(SeldaLor.MasterInfo value)
                {
                    masterInfo = value;
                }

                public string GetMasterDescription()
                {
                    return masterDescription;
                }

                public void SetMasterDescription(string value)
                {
                    masterDescription = value;
                }

                /// <summary>
                /// Returns all fields to defaults; clearing slaveInfos makes the next GetSlaveInfo
                /// call rebuild the cache from master objects.
                /// </summary>
                public void Reset()
                {
                    slaveCount = 0u;
                    variables = null;
                    state = EcEtherCatState.EUnknown;
                    slaveInfos = null;
                    SetMasterIndex(0);
                    SetMasterName(null);
                    SetMasterInfo(null);
                    SetMasterDescription(null);
                }

                /// <summary>
                /// Copies references, so the variables array, slaveInfos dictionary and MasterInfo
                /// object are shared with the other instance afterwards, including later cache
                /// changes.
                /// </summary>
                public void CopyFrom(BusState2 other)
                {
                    slaveCount = other.slaveCount;
                    variables = other.variables;
                    state = other.state;
                    slaveInfos = other.slaveInfos;
                    SetMasterIndex(other.GetMasterIndex());
                    SetMasterName(other.GetMasterName());
                    SetMasterInfo(other.GetMasterInfo());
                    SetMasterDescription(other.GetMasterDescription());
                }
            }

            /// <summary>
            /// One slave in the snapshot. Lookups match on stationAddress, and HasSlaveWithAlias
            /// matches on alias.
            /// </summary>
            private class SlaveEntry
            {
                public uint stationAddress;

                public uint alias;

                public uint physicalAddress;

                public bool isActive;

                public ProcessVariable[] variables;

                /// <summary>
                /// Checked in list order by EvaluateTriggers; a null list is skipped there and by
                /// ClearStationTriggers.
                /// </summary>
                public List<DeviceTrigger> triggers;

                public SlaveErr slaveError;

                public EcEtherCatState currentState;

                public EcEtherCatState requestedState;

                public bool isReady;
            }
        }

        public partial class ObjectDictionary
        {
            private DateTime lastUpdated;

            public DateTime GetLastUpdated()
            {
                return lastUpdated;
            }

            private void SetLastUpdated(DateTime value)
            {
                lastUpdated = value;
            }

            /// <summary>
            /// Dispatches a DictionaryKey to a query on currentState while holding syncLock, so
            /// requests run one at a time with other code that takes the same lock. Arguments are
            /// positional and cast directly from args; a wrong type or count throws. What each key
            /// returns is set by its case body.
            /// </summary>
            public object HandleRequest(DictionaryKey key, params object[] args)
            {
                lock (syncLock)
                {
                    switch (key)
                    {
                        case DictionaryKey.ReadMasterState:
                            // Returns a clone rather than the live snapshot, so the caller does
                            // not hold a reference shared with later updates inside the lock.
                            return currentState.Clone();
                        case DictionaryKey.WriteMasterState:
                            return currentState.GetSlaveCount();
                        case DictionaryKey.ReadSlaveState:
                            return currentState.GetFirstSlaveIdByIndex((uint)args[0]);
                        case DictionaryKey.WriteSlaveState:
                            return currentState.GetFirstSlaveId((uint)args[0]);
                        case DictionaryKey.ReadCounter:
                            return currentState.IsStationActive((uint)args[0]);
                        // Both keys use the same lookup. args[0] must be a boxed ushort;
                        // WriteCounter returns the second state, ReadErrorCount the first, and
                        // EUnknown is returned when the lookup fails.
                        case DictionaryKey.WriteCounter:
                        case DictionaryKey.ReadErrorCount:
                            EcEtherCatState firstState;
                            EcEtherCatState secondState;
                            if (currentState.TryGetSlaveStates((ushort)args[0], out firstState, out secondState))
                            {
                                return key == DictionaryKey.WriteCounter ? secondState : firstState;
                            }

                            return EcEtherCatState.EUnknown;
                        case DictionaryKey.WriteErrorCount:
                            // args[0] is the physical address and args[1] the Master used to read
                            // objects if the slave-info cache is not built yet.
                            return currentState.GetSlaveInfo((Master)args[1], (uint)args[0]);
                        case DictionaryKey.ReadLinkState:
                            return currentState.BusState.state;
                        case DictionaryKey.WriteLinkState:
                            return currentState.BusState.GetMasterName();
                        case DictionaryKey.ReadBuffer:
                            return currentState.BusState.GetMasterInfo();
                        case DictionaryKey.WriteVersion:
                            return currentState.BusState.GetMasterDescription();
                        case DictionaryKey.WriteBuffer:
                            return currentState.BusState.GetMasterIndex();
                        case DictionaryKey.ReadTimeout:
                            SlaveErr slaveError;
                            // The slave error is returned boxed, or null when the lookup fails.
                            if (currentState.TryGetSlaveError((uint)args[0], out slaveError))
                            {
                                return slaveError;
                            }

                            return null;
                        case DictionaryKey.WriteTimeout:
                            ExtendedOdEntry[] entries;
                            if (currentState.GetObjectInfos(out entries))
                            {
                                return entries;
                            }

                            return null;
                        case DictionaryKey.ReadMode:
                            ProcessVariable[] variables;
                            if (currentState.TryGetObjects((ushort)args[0], out variables))
                            {
                                return variables;
                            }

                            return null;
                        case DictionaryKey.WriteMode:
                            byte[] bits;
                            // Expects args as bool isOutput, uint bit offset and uint bit length.
                            if (currentState.ReadProcessBits((bool)args[0], (uint)args[1], out bits, (uint)args[2]))
                            {
                                return bits;
                            }

                            return null;
                        case DictionaryKey.ReadFlags:
                            byte[] bytes;
                            // Same argument order as the bit read, but with a byte offset and byte
                            // length.
                            if (currentState.CopyProcessBytes((bool)args[0], (uint)args[1], out bytes, (uint)args[2]))
                            {
                                return bytes;
                            }

                            return null;
                        case DictionaryKey.WriteFlags:
                            return currentState.GetProcessSize((bool)args[0]);
                        case DictionaryKey.ReadVersion:
                            return currentState.IsStationReady((uint)args[0]);
                        case DictionaryKey.ReadLimit:
                            // args[0] is the input image and args[1] the output image; either may
                            // be null, which leaves that side's values unread.
                            return currentState.EvaluateTriggers((byte[])args[0], (byte[])args[1]);
                        // Unknown keys return null, the same as failed lookups, so a null result
                        // alone does not tell the two cases apart.
                        default:
                            return null;
                    }
                }
            }
        }
    }
}
