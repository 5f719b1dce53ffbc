/*
 * Wraps a NativeMaster so that, when the loopback count is above one, the bus looks as if every
 * real slave appeared that many times in a row. Most calls are forwarded unchanged. Calls that
 * name a slave by ID or address first turn the virtual ID or address into the real slave's through
 * MapSlaveId and MapSlaveAddress. Several readers then rewrite the real master's answer with the
 * virtual copy's address, name, index or scaled counts. The virtual layout lives in _slaves, which
 * RebuildSlaveList fills only when GetBusSlaveInfo is called with topology address 0, so before
 * that most lookups find nothing. With a loopback count of 0 or 1 every lookup returns null and
 * the class only forwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SeldaLor;
using EcEniEngine;
using EcWrapperDotNet;
using EniImport;
using EtherCatMaster;
using Localization;

namespace App.EtherCat.Wrapper
{
    /// <summary>
    /// This class is a wrapper for EtherCAT functions to support loopback mode
    /// </summary>
    internal class MultiInstanceMaster : NativeMaster, IDisposable
    {
        /// <summary>
        /// Real master that receives every forwarded call; this class owns it, because Dispose
        /// disposes it and sets it to null.
        /// </summary>
        private NativeMaster _wrapper;
        /// <summary>
        /// Number of times the real slave list is repeated on the virtual bus; values of 0 or 1
        /// turn off all translation, because FindSlaveById and FindSlaveByAddress return null for
        /// them.
        /// </summary>
        private readonly uint _loopbackCount;

        /// <summary>
        /// Virtual bus in chain order: entry n has Instance.SlaveId n and holds the real slave it
        /// was copied from in Original; emptied and refilled only by RebuildSlaveList.
        /// </summary>
        private readonly List<SlavePair> _slaves = new List<SlavePair>();

        /// <summary>
        /// Stores the master and count only; no slave list is built here, so translation starts
        /// only after the first GetBusSlaveInfo call with topology address 0.
        /// </summary>
        internal MultiInstanceMaster(NativeMaster wrapper, uint loopbackCount)
        {
            _wrapper = wrapper;
            _loopbackCount = loopbackCount;
        }

        /// <summary>
        /// Disposes the wrapped master and drops the reference; most members dereference _wrapper
        /// directly, so they must not be called after this.
        /// </summary>
        public void Dispose()
        {
            _wrapper.Dispose();
            _wrapper = null;
        }

        /// <summary>
        /// Forwarded unchanged: setup, version, error text and tracing calls do not depend on the
        /// virtual slave layout.
        /// </summary>
        public ECError Initialize(uint instanceId, DN_EC_T_INIT_MASTER_PARMS masterParms, DN_EC_T_INITRASPARAMS rasParms, DN_EC_T_INIT_MBXGATEWAY_PARMS gatewayParms, bool simulate, DN_EC_T_SIMULATOR_INIT_PARMS simulatorParms, DN_EC_T_MONITOR_INIT_PARMS monitorParms, DN_EC_T_DAQ_INIT_PARMS daqParms)
        {
            return _wrapper.Initialize(instanceId, masterParms, rasParms, gatewayParms, simulate, simulatorParms, monitorParms, daqParms);
        }

        public ECError Shutdown()
        {
            return _wrapper.Shutdown();
        }

        public void SetDataBuffers(CycleTask[] tasks)
        {
            _wrapper.SetDataBuffers(tasks);
        }

        public ECError GetVersion(out uint first, out uint second)
        {
            return _wrapper.GetVersion(out first, out second);
        }

        public string DescribeError(ECError error)
        {
            return _wrapper.DescribeError(error);
        }

        /// <summary>
        /// The mailbox exchange is forwarded with the caller's slave ID as given, without
        /// MapSlaveId.
        /// </summary>
        public ECError ExchangeMailbox(uint slaveId, byte[] data, uint length, out byte[] response, uint responseLength, out uint received)
        {
            return _wrapper.ExchangeMailbox(slaveId, data, length, out response, responseLength, out received);
        }

        public string DecodeText(byte[] data, int offset, int length)
        {
            return _wrapper.DecodeText(data, offset, length);
        }

        public void SetEnabled(bool enabled)
        {
            _wrapper.SetEnabled(enabled);
        }

        public void SetRecording(bool enabled)
        {
            _wrapper.SetRecording(enabled);
        }

        public void SetTracing(bool enabled)
        {
            _wrapper.SetTracing(enabled);
        }

        public void TryGetFlag(bool request, out bool enabled)
        {
            _wrapper.TryGetFlag(request, out enabled);
        }

        /// <summary>
        /// Reads an object from the real master through the patched index, then rewrites the fields
        /// that differ between the real bus and the virtual copies before returning it.
        /// </summary>
        public ECError ReadObject(ushort index, uint timeout, out object data)
        {
            // With loopback off, PatchObjectIndex finds no slave and returns the index unchanged,
            // so the result passes straight through.
            if (_loopbackCount <= 1)
            {
                return _wrapper.ReadObject(PatchObjectIndex(index), timeout, out data);
            }
            // The read uses the real slave's index, while the checks below test the caller's
            // unpatched index, so the lookups use the virtual slave number from that index.
            ECError result = _wrapper.ReadObject(PatchObjectIndex(index), timeout, out data);
            // A failed read or an empty result is returned as the real master gave it, without
            // patching.
            if (result != ECError.EC_NOERROR || data == null)
            {
                return result;
            }
            // bus diagnosis: scale slave counters by number of instances
            DN_EC_T_OBJ2002 busDiagnosis = data as DN_EC_T_OBJ2002;
            // Bus diagnosis counts are multiplied by the number of copies; e.g. 4 slaves found
            // with a loopback count of 3 is reported as 12.
            if (busDiagnosis != null && index == 0x2002)
            {
                busDiagnosis.dwNumCfgSlaves *= _loopbackCount;
                busDiagnosis.dwNumDCSlavesFound *= _loopbackCount;
                busDiagnosis.dwNumMbxSlaves *= _loopbackCount;
                busDiagnosis.dwNumSlavesFound *= _loopbackCount;
            }
            // Both general fields report the size of the virtual list, which is 0 until
            // RebuildSlaveList has run.
            DN_EC_T_OBJF000 general = data as DN_EC_T_OBJF000;
            if (general != null && index == 0xF000)
            {
                general.dwGeneralCfg = (uint)_slaves.Count;
                general.dwGeneralInfo = (uint)_slaves.Count;
            }
            // Each of the three slave ranges subtracts its base to get the virtual slave number:
            // e.g. 0x3005 looks up virtual slave 5, and that copy's address, name and port
            // descriptor replace the real slave's.
            DN_EC_T_OBJ3XXX slaveObject = data as DN_EC_T_OBJ3XXX;
            if (slaveObject != null && index >= 0x3000 && index <= 0x3FFF)
            {
                SlavePair slave = FindSlaveById(index - 0x3000u);
                if (slave != null)
                {
                    slaveObject.wPhysAddr = slave.Instance.FixedStationAddress;
                    slaveObject.szDeviceName = slave.Instance.DeviceName;
                    slaveObject.byPortDescriptor = slave.Instance.PortDescriptor;
                }
            }
            DN_EC_T_OBJ9XXX slaveInfo = data as DN_EC_T_OBJ9XXX;
            // Only the fixed station address is replaced here; the rest of the real slave's data
            // is kept.
            if (slaveInfo != null && index >= 0x9000 && index <= 0x9FFF)
            {
                SlavePair slave = FindSlaveById(index - 0x9000u);
                if (slave != null)
                {
                    slaveInfo.wFixedStationAddr = slave.Instance.FixedStationAddress;
                }
            }
            // The address and name are replaced with the copy's values, so each copy shows its own
            // address, e.g. 2006 for virtual slave 5.
            DN_EC_T_OBJ8XXX slaveConfig = data as DN_EC_T_OBJ8XXX;
            if (slaveConfig != null && index >= 0x8000 && index <= 0x8FFF)
            {
                SlavePair slave = FindSlaveById(index - 0x8000u);
                if (slave != null)
                {
                    slaveConfig.wFixedStationAddr = slave.Instance.FixedStationAddress;
                    slaveConfig.szName = slave.Instance.DeviceName;
                }
            }
            // Only reached after a successful read, so success is reported even when no copy
            // matched and nothing was patched.
            return ECError.EC_NOERROR;
        }

        /// <summary>
        /// SDO access goes to the real slave behind the virtual ID; an ID with no matching copy, or
        /// any ID while loopback is off, is passed unchanged.
        /// </summary>
        public ECError TransferSdo(uint slaveId, ushort index, byte subIndex, byte[] data, uint length, out uint outLength, uint timeout, uint flags)
        {
            return _wrapper.TransferSdo(MapSlaveId(slaveId), index, subIndex, data, length, out outLength, timeout, flags);
        }

        public ECError WriteSdoSegment(uint slaveId, ushort index, byte subIndex, byte[] data, uint length, uint timeout, uint flags)
        {
            return _wrapper.WriteSdoSegment(MapSlaveId(slaveId), index, subIndex, data, length, timeout, flags);
        }

        /// <summary>
        /// The object dictionary list is read from the real slave behind the virtual ID, so all
        /// copies of one slave return the same list.
        /// </summary>
        public ECError ReadOdList(uint slaveId, DN_EC_T_COE_ODLIST_TYPE listType, out ushort[] list, uint length, out uint outLength, uint timeout)
        {
            return _wrapper.ReadOdList(MapSlaveId(slaveId), listType, out list, length, out outLength, timeout);
        }

        /// <summary>
        /// Handle, frame and attach calls are not tied to a slave, so no translation is applied.
        /// </summary>
        public ECError GetHandle(uint id, out IntPtr handle)
        {
            return _wrapper.GetHandle(id, out handle);
        }

        public ECError SendFrame(IntPtr handle, byte[] data, uint length)
        {
            return _wrapper.SendFrame(handle, data, length);
        }

        public ECError ReceiveFrame(IntPtr handle, byte[] data, uint length, out uint outLength)
        {
            return _wrapper.ReceiveFrame(handle, data, length, out outLength);
        }

        public ECError Attach(IntPtr handle)
        {
            return _wrapper.Attach(handle);
        }

        public ECError Detach(IntPtr handle)
        {
            return _wrapper.Detach(handle);
        }

        public void Unregister(IntPtr handle)
        {
            _wrapper.Unregister(handle);
        }

        /// <summary>
        /// Only the slave ID is translated; the handle and object index are forwarded as given.
        /// </summary>
        public ECError GetObjectDescription(IntPtr handle, uint slaveId, ushort index, out DN_EC_T_COE_OBDESC description, uint timeout)
        {
            return _wrapper.GetObjectDescription(handle, MapSlaveId(slaveId), index, out description, timeout);
        }

        public ECError GetEntryDescription(IntPtr handle, uint slaveId, ushort index, byte subIndex, byte valueInfo, out DN_EC_T_COE_ENTRYDESC description, uint timeout)
        {
            return _wrapper.GetEntryDescription(handle, MapSlaveId(slaveId), index, subIndex, valueInfo, out description, timeout);
        }

        /// <summary>
        /// File transfers go to the real slave behind the virtual ID, via the same MapSlaveId
        /// lookup as the SDO calls.
        /// </summary>
        public ECError WriteFoeFile(uint slaveId, byte drive, byte[] idn, ushort element, byte[] data, uint length, uint timeout)
        {
            return _wrapper.WriteFoeFile(MapSlaveId(slaveId), drive, idn, element, data, length, timeout);
        }

        public ECError ReadFoeFile(uint slaveId, byte drive, byte[] idn, ushort element, byte[] data, uint length, out uint outLength, uint timeout)
        {
            return _wrapper.ReadFoeFile(MapSlaveId(slaveId), drive, idn, element, data, length, out outLength, timeout);
        }

        /// <summary>
        /// Configuration loading, saving, state changes and capture calls act on the whole real
        /// master and are forwarded as given.
        /// </summary>
        public ECError LoadConfiguration(DN_EC_T_CNF_TYPE type, Stream stream)
        {
            return _wrapper.LoadConfiguration(type, stream);
        }

        public ECError LoadConfigurationBytes(DN_EC_T_CNF_TYPE type, byte[] data, uint length)
        {
            return _wrapper.LoadConfigurationBytes(type, data, length);
        }

        public ECError SaveConfigurationBytes(DN_EC_T_CNF_TYPE type, byte[] data, uint length)
        {
            return _wrapper.SaveConfigurationBytes(type, data, length);
        }

        public ECError SelectSlave(ushort value)
        {
            return _wrapper.SelectSlave(value);
        }

        public ECError Start()
        {
            return _wrapper.Start();
        }

        public ECError StartPacketCapture(DN_EC_T_PACKETCAPTURE_PARMS parms)
        {
            return _wrapper.StartPacketCapture(parms);
        }

        public ECError StopPacketCapture()
        {
            return _wrapper.StopPacketCapture();
        }

        public ECError GetPacketCaptureInfo(out DN_EC_T_PACKETCAPTURE_INFO info)
        {
            return _wrapper.GetPacketCaptureInfo(out info);
        }

        public ECError GetMonitorStatus(out DN_EC_T_MONITOR_STATUS status)
        {
            return _wrapper.GetMonitorStatus(out status);
        }

        public ECError ConfigurePacketCapture(DN_EC_T_PACKETCAPTURE_PARMS parms)
        {
            return _wrapper.ConfigurePacketCapture(parms);
        }

        public ECError ClearPacketCapture()
        {
            return _wrapper.ClearPacketCapture();
        }

        public ECError ApplyPacketCapture(DN_EC_T_PACKETCAPTURE_PARMS parms)
        {
            return _wrapper.ApplyPacketCapture(parms);
        }

        public ECError ConfigureDcm(ref DN_EC_T_DCM_CONFIG config, uint timeout)
        {
            return _wrapper.ConfigureDcm(ref config, timeout);
        }

        public ECError GetCyclicConfigs(out DN_EC_T_CYC_CONFIG_DESC[] configs)
        {
            return _wrapper.GetCyclicConfigs(out configs);
        }

        public ECError GetRegisterResults(out DN_EC_T_REGISTERRESULTS results)
        {
            return _wrapper.GetRegisterResults(out results);
        }

        public ECError Stop()
        {
            return _wrapper.Stop();
        }

        /// <summary>
        /// The addresses returned come from the real slave; unlike GetSlaveInfo they are not
        /// replaced with the copy's.
        /// </summary>
        public ECError GetSlaveAddresses(uint slaveId, out ushort first, out ushort second)
        {
            return _wrapper.GetSlaveAddresses(MapSlaveId(slaveId), out first, out second);
        }

        public ECError SetSlaveTimeout(uint slaveId, ushort index, uint value)
        {
            return _wrapper.SetSlaveTimeout(MapSlaveId(slaveId), index, value);
        }

        public DN_EC_T_STATE GetState()
        {
            return _wrapper.GetState();
        }

        public ECError RequestState(uint timeout, DN_EC_T_STATE state)
        {
            return _wrapper.RequestState(timeout, state);
        }

        public bool IsOperational()
        {
            return _wrapper.IsOperational();
        }

        public ECError SetNetworkAddress(bool enabled, string path, string name)
        {
            return _wrapper.SetNetworkAddress(enabled, path, name);
        }

        public ECError Reset()
        {
            return _wrapper.Reset();
        }

        public ECError SendPayload(bool fixedAddressing, uint command, byte[] data, uint length, uint timeout)
        {
            return _wrapper.SendPayload(fixedAddressing, command, data, length, timeout);
        }

        public ECError SendPayloadRaw(bool fixedAddressing, uint command, byte[] data, uint length, uint timeout)
        {
            return _wrapper.SendPayloadRaw(fixedAddressing, command, data, length, timeout);
        }

        /// <summary>
        /// The slave ID and all other arguments are forwarded as given, without MapSlaveId.
        /// </summary>
        public ECError ReadSlaveRegister(uint slaveId, bool flag, uint command, ushort offset, byte[] data, uint length)
        {
            return _wrapper.ReadSlaveRegister(slaveId, flag, command, offset, data, length);
        }

        public ECError ReadSlaveRegisterCount(uint slaveId, bool flag, uint command, ushort offset, uint length)
        {
            return _wrapper.ReadSlaveRegisterCount(slaveId, flag, command, offset, length);
        }

        public ECError SetCycleTime(uint id, uint timeout)
        {
            return _wrapper.SetCycleTime(id, timeout);
        }

        public ECError WriteMailbox(byte channel, uint flags, byte[] data, ushort length, uint timeout)
        {
            return _wrapper.WriteMailbox(channel, flags, data, length, timeout);
        }

        public ECError Enable()
        {
            return _wrapper.Enable();
        }

        /// <summary>
        /// Statistics come from the real slave behind the virtual ID, so all copies of one slave
        /// report the same counters.
        /// </summary>
        public ECError GetSlaveStatistics(uint slaveId, out DN_EC_T_SLVSTATISTICS_DESC statistics)
        {
            return _wrapper.GetSlaveStatistics(MapSlaveId(slaveId), out statistics);
        }

        public ECError GetSlaveExtendedInfo(uint slaveId, out EcSlaveInfoDesc info)
        {
            return _wrapper.GetSlaveExtendedInfo(MapSlaveId(slaveId), out info);
        }

        /// <summary>
        /// The address is translated to the real one in the same addressing mode: a virtual fixed
        /// address maps to the real fixed address, a topology address to the real topology address.
        /// </summary>
        public ECError WriteSlaveData(bool fixedAddressing, ushort address, ushort offset, byte[] data, ushort length, uint timeout)
        {
            return _wrapper.WriteSlaveData(fixedAddressing, MapSlaveAddress(fixedAddressing, address), offset, data, length, timeout);
        }

        public ECError ReadSlaveWord(bool fixedAddressing, ushort address, ushort offset, out ushort value, uint timeout)
        {
            return _wrapper.ReadSlaveWord(fixedAddressing, MapSlaveAddress(fixedAddressing, address), offset, out value, timeout);
        }

        public ECError WriteSlaveDataFast(bool fixedAddressing, ushort address, ushort offset, byte[] data, ushort length, uint timeout)
        {
            return _wrapper.WriteSlaveDataFast(fixedAddressing, MapSlaveAddress(fixedAddressing, address), offset, data, length, timeout);
        }

        public ECError ReadSlaveData(bool fixedAddressing, ushort address, ushort offset, byte[] data, uint length, out uint outLength, uint timeout)
        {
            return _wrapper.ReadSlaveData(fixedAddressing, MapSlaveAddress(fixedAddressing, address), offset, data, length, out outLength, timeout);
        }

        public ECError WriteSlaveDataAsync(bool fixedAddressing, ushort address, ushort offset, byte[] data, uint length, uint timeout)
        {
            return _wrapper.WriteSlaveDataAsync(fixedAddressing, MapSlaveAddress(fixedAddressing, address), offset, data, length, timeout);
        }

        /// <summary>
        /// Named data calls translate only the slave ID; name, password and flags are forwarded as
        /// given.
        /// </summary>
        public ECError ExchangeNamedData(uint slaveId, string name, uint password, byte[] data, uint length, out uint outLength, uint timeout, uint flags)
        {
            return _wrapper.ExchangeNamedData(MapSlaveId(slaveId), name, password, data, length, out outLength, timeout, flags);
        }

        public ECError SetNamedValue(IntPtr handle, uint slaveId, string name, uint password, uint length, uint timeout)
        {
            return _wrapper.SetNamedValue(handle, MapSlaveId(slaveId), name, password, length, timeout);
        }

        public ECError WriteNamedData(uint slaveId, string name, uint password, byte[] data, uint length, uint timeout, uint flags)
        {
            return _wrapper.WriteNamedData(MapSlaveId(slaveId), name, password, data, length, timeout, flags);
        }

        public ECError SetNamedValueAsync(IntPtr handle, uint slaveId, string name, uint password, uint length, uint timeout)
        {
            return _wrapper.SetNamedValueAsync(handle, MapSlaveId(slaveId), name, password, length, timeout);
        }

        public ECError WriteSiiRegister(DN_ESC_SII_REG register, uint timeout)
        {
            return _wrapper.WriteSiiRegister(register, timeout);
        }

        public ECError SelectDevice(uint value)
        {
            return _wrapper.SelectDevice(value);
        }

        public ECError StartSelfTestScan(DN_EC_T_SELFTESTSCAN_PARMS parms)
        {
            return _wrapper.StartSelfTestScan(parms);
        }

        public ECError CancelSelfTest(uint value)
        {
            return _wrapper.CancelSelfTest(value);
        }

        public ECError SetOption(bool flag, uint value)
        {
            return _wrapper.SetOption(flag, value);
        }

        /// <summary>
        /// Replaces the slave count in the real notification with the size of the virtual list.
        /// </summary>
        public ECError GetStatusNotification(out DN_EC_T_SB_STATUS_NTFY_DESC status)
        {
            if (_loopbackCount <= 1)
            {
                return _wrapper.GetStatusNotification(out status);
            }
            ECError result = _wrapper.GetStatusNotification(out status);
            if (result != ECError.EC_NOERROR)
            {
                return result;
            }
            // Before RebuildSlaveList has run, _slaves is empty and the reported count is 0.
            status.dwSlaveCount = (uint)_slaves.Count;
            return ECError.EC_NOERROR;
        }

        /// <summary>
        /// With loopback on, the state code is not read from the master at all: the virtual slave
        /// with this fixed address supplies its SlaveIndex instead.
        /// </summary>
        public uint GetSlaveStateCode(ushort address)
        {
            if (_loopbackCount <= 1)
            {
                return _wrapper.GetSlaveStateCode(address);
            }
            SlavePair slave = FindSlaveByAddress(true, address);
            if (slave == null)
            {
                // An address with no copy gives 0, not an error.
                return 0;
            }
            return slave.Instance.SlaveIndex;
        }

        /// <summary>
        /// With loopback on, this resolves a virtual slave ID to the copy's fixed station address
        /// without asking the master, e.g. virtual ID 5 gives 2006.
        /// </summary>
        public ECError GetSlaveCount(uint slaveId, out ushort address)
        {
            if (_loopbackCount <= 1)
            {
                return _wrapper.GetSlaveCount(slaveId, out address);
            }
            // The out value must be set before the early return, so it is 0 whenever the ID is not
            // found.
            address = 0;
            SlavePair slave = FindSlaveById(slaveId);
            if (slave == null)
            {
                // Unlike the translating forwarders, an unknown ID is an error here rather than
                // being passed to the real master.
                return ECError.EC_NOTFOUND;
            }
            address = slave.Instance.FixedStationAddress;
            return ECError.EC_NOERROR;
        }

        /// <summary>
        /// Fetches the real slave's info through the translated address, then overwrites the
        /// address and port links with those of the copy.
        /// </summary>
        public ECError GetSlaveInfo(bool fixedAddressing, ushort address, out DN_EC_T_GET_SLAVE_INFO info)
        {
            if (_loopbackCount <= 1)
            {
                return _wrapper.GetSlaveInfo(fixedAddressing, address, out info);
            }
            ECError result = _wrapper.GetSlaveInfo(fixedAddressing, MapSlaveAddress(fixedAddressing, address), out info);
            if (result != ECError.EC_NOERROR)
            {
                return result;
            }
            // The lookup uses the caller's virtual address, not the translated one.
            SlavePair slave = FindSlaveByAddress(fixedAddressing, address);
            if (slave == null)
            {
                // No copy matched, so the real master's answer is returned unpatched.
                return ECError.EC_NOERROR;
            }
            info.wPhysAddress = slave.Instance.FixedStationAddress;
            // The copy's port array is assigned by reference, so the caller receives the same
            // array the virtual list holds.
            info.aPortSlaveIds = slave.Instance.PortSlaveIds;
            return ECError.EC_NOERROR;
        }

        /// <summary>
        /// Same pattern as GetSlaveInfo: real data through the translated address, then the station
        /// address, name and port descriptor of the copy replace the real ones.
        /// </summary>
        public ECError GetConfiguredSlaveInfo(bool fixedAddressing, ushort address, out DN_EC_T_CFG_SLAVE_INFO info)
        {
            if (_loopbackCount <= 1)
            {
                return _wrapper.GetConfiguredSlaveInfo(fixedAddressing, address, out info);
            }
            ECError result = _wrapper.GetConfiguredSlaveInfo(fixedAddressing, MapSlaveAddress(fixedAddressing, address), out info);
            if (result != ECError.EC_NOERROR)
            {
                return result;
            }
            SlavePair slave = FindSlaveByAddress(fixedAddressing, address);
            if (slave == null)
            {
                return ECError.EC_NOERROR;
            }
            info.wStationAddress = slave.Instance.FixedStationAddress;
            info.abyDeviceName = slave.Instance.DeviceName;
            info.byPortDescriptor = slave.Instance.PortDescriptor;
            return ECError.EC_NOERROR;
        }

        /// <summary>
        /// Besides translating like GetSlaveInfo, this is where the virtual list is rebuilt, so a
        /// scan that starts at topology address 0 always sees a fresh list.
        /// </summary>
        public ECError GetBusSlaveInfo(bool fixedAddressing, ushort address, out DN_EC_T_BUS_SLAVE_INFO info)
        {
            if (_loopbackCount <= 1)
            {
                return _wrapper.GetBusSlaveInfo(fixedAddressing, address, out info);
            }
            // first slave queried: rebuild loopback slaves list
            if (!fixedAddressing && address == 0)
            {
                RebuildSlaveList();
            }
            // The rebuild must come before the translation, because MapSlaveAddress and
            // FindSlaveByAddress read the list it rebuilds.
            ECError result = _wrapper.GetBusSlaveInfo(fixedAddressing, MapSlaveAddress(fixedAddressing, address), out info);
            if (result != ECError.EC_NOERROR)
            {
                return result;
            }
            SlavePair slave = FindSlaveByAddress(fixedAddressing, address);
            if (slave == null)
            {
                return ECError.EC_NOERROR;
            }
            // dwSlaveId receives the shifted SlaveIndex of the copy, e.g. real index 2 becomes 5
            // in the second copy of a 3-slave bus.
            info.dwSlaveId = slave.Instance.SlaveIndex;
            info.wStationAddress = slave.Instance.FixedStationAddress;
            info.adwPortSlaveIds = slave.Instance.PortSlaveIds;
            return ECError.EC_NOERROR;
        }

        /// <summary>
        /// Scales the real counter by the copy count, e.g. 5 becomes 15 with a loopback count of 3.
        /// </summary>
        public uint GetCycleCounter()
        {
            if (_loopbackCount <= 1)
            {
                return _wrapper.GetCycleCounter();
            }
            uint count = _wrapper.GetCycleCounter();
            // RebuildSlaveList reads the unscaled value from _wrapper directly, so this scaling
            // does not feed back into the size of the list.
            return count * _loopbackCount;
        }

        /// <summary>
        /// Scaled the same way as GetCycleCounter; RebuildSlaveList also reads the unscaled value
        /// from the wrapped master.
        /// </summary>
        public uint GetWorkingCounter()
        {
            if (_loopbackCount <= 1)
            {
                return _wrapper.GetWorkingCounter();
            }
            uint count = _wrapper.GetWorkingCounter();
            return count * _loopbackCount;
        }

        /// <summary>
        /// AL status is read from the real slave behind the virtual address, so all copies of one
        /// slave report the same status.
        /// </summary>
        public ECError GetSlaveAlStatus(bool fixedAddressing, ushort address, out ushort result)
        {
            return _wrapper.GetSlaveAlStatus(fixedAddressing, MapSlaveAddress(fixedAddressing, address), out result);
        }

        public ECError GetSlaveAlStatusCode(bool fixedAddressing, ushort address, out ushort result)
        {
            return _wrapper.GetSlaveAlStatusCode(fixedAddressing, MapSlaveAddress(fixedAddressing, address), out result);
        }

        /// <summary>
        /// Process variables are listed for the real slave behind the virtual address; the returned
        /// entries are not rewritten for the copy.
        /// </summary>
        public ECError GetProcessVarsEx(bool fixedAddressing, ushort address, ushort maxCount, out DN_EC_T_PROCESS_VAR_INFO_EX[] infos, out ushort count)
        {
            return _wrapper.GetProcessVarsEx(fixedAddressing, MapSlaveAddress(fixedAddressing, address), maxCount, out infos, out count);
        }

        public ECError GetProcessVarsExAsync(bool fixedAddressing, ushort address, ushort maxCount, out DN_EC_T_PROCESS_VAR_INFO_EX[] infos, out ushort count)
        {
            return _wrapper.GetProcessVarsExAsync(fixedAddressing, MapSlaveAddress(fixedAddressing, address), maxCount, out infos, out count);
        }

        public ECError GetProcessVars(bool fixedAddressing, ushort address, ushort maxCount, out DN_EC_T_PROCESS_VAR_INFO[] infos, out ushort count)
        {
            return _wrapper.GetProcessVars(fixedAddressing, MapSlaveAddress(fixedAddressing, address), maxCount, out infos, out count);
        }

        public ECError GetProcessVarsAsync(bool fixedAddressing, ushort address, ushort maxCount, out DN_EC_T_PROCESS_VAR_INFO[] infos, out ushort count)
        {
            return _wrapper.GetProcessVarsAsync(fixedAddressing, MapSlaveAddress(fixedAddressing, address), maxCount, out infos, out count);
        }

        /// <summary>
        /// AoE calls translate only the slave ID; net ID, port and index group are forwarded as
        /// given.
        /// </summary>
        public ECError GetAoeNetId(uint slaveId, out DN_EC_T_AOE_NETID netId)
        {
            return _wrapper.GetAoeNetId(MapSlaveId(slaveId), out netId);
        }

        public ECError ExchangeAoeRequest(uint slaveId, ref DN_EC_T_AOE_NETID netId, ushort port, uint indexGroup, uint indexOffset, uint length, byte[] data, out uint outLength, out uint errorCode, out uint commandResult, uint timeout)
        {
            return _wrapper.ExchangeAoeRequest(MapSlaveId(slaveId), ref netId, port, indexGroup, indexOffset, length, data, out outLength, out errorCode, out commandResult, timeout);
        }

        public ECError SendAoeRequest(uint slaveId, DN_EC_T_AOE_NETID netId, ushort port, uint indexGroup, uint indexOffset, uint length, byte[] data, out uint errorCode, out uint commandResult, uint timeout)
        {
            return _wrapper.SendAoeRequest(MapSlaveId(slaveId), netId, port, indexGroup, indexOffset, length, data, out errorCode, out commandResult, timeout);
        }

        public ECError SendAoeCommand(uint slaveId, DN_EC_T_AOE_NETID netId, ushort port, uint indexGroup, uint indexOffset, uint readLength, uint writeLength, byte[] data, out uint outLength, out uint errorCode, out uint commandResult, uint timeout)
        {
            return _wrapper.SendAoeCommand(MapSlaveId(slaveId), netId, port, indexGroup, indexOffset, readLength, writeLength, data, out outLength, out errorCode, out commandResult, timeout);
        }

        /// <summary>
        /// Master-wide queries are not affected by loopback and are forwarded as given.
        /// </summary>
        public ECError GetMacAddress(out DN_ETHERNET_ADDRESS address)
        {
            return _wrapper.GetMacAddress(out address);
        }

        public ECError GetMasterInfo(out DN_EC_T_MASTER_INFO info)
        {
            return _wrapper.GetMasterInfo(out info);
        }

        /// <summary>
        /// The device argument is forwarded as given, without MapSlaveAddress.
        /// </summary>
        public ECError SetSlaveFlag(ushort device, bool flag)
        {
            return _wrapper.SetSlaveFlag(device, flag);
        }

        public ECError SetSlaveByte(ushort device, byte value)
        {
            return _wrapper.SetSlaveByte(device, value);
        }

        public ECError SetSlaveRegister(ushort device, byte port, ushort register, byte value)
        {
            return _wrapper.SetSlaveRegister(device, port, register, value);
        }

        public ECError SetSlaveBitFlag(ushort device, byte port, bool enabled)
        {
            return _wrapper.SetSlaveBitFlag(device, port, enabled);
        }

        public ECError ConfigureSlaveAccess(ushort device, byte port, bool enabled, uint first, uint second, uint third)
        {
            return _wrapper.ConfigureSlaveAccess(device, port, enabled, first, second, third);
        }

        public ECError ResetSlave(ushort device)
        {
            return _wrapper.ResetSlave(device);
        }

        public ECError SetSlaveTimeoutFlag(ushort device, byte port, bool enabled, uint value)
        {
            return _wrapper.SetSlaveTimeoutFlag(device, port, enabled, value);
        }

        public ECError SetSlaveCounters(ushort device, byte port, uint first, uint second, uint third)
        {
            return _wrapper.SetSlaveCounters(device, port, first, second, third);
        }

        public ECError ClearSlaveErrors(ushort device)
        {
            return _wrapper.ClearSlaveErrors(device);
        }

        /// <summary>
        /// The slave ID is forwarded as given, without MapSlaveId.
        /// </summary>
        public ECError ExchangeSlaveData(uint slaveId, byte[] data, ushort length, out byte[] response, ushort responseLength, out uint received)
        {
            return _wrapper.ExchangeSlaveData(slaveId, data, length, out response, responseLength, out received);
        }

        public ECError WriteSlaveBuffer(byte[] data, ushort length)
        {
            return _wrapper.WriteSlaveBuffer(data, length);
        }

        public ECError Connect()
        {
            return _wrapper.Connect();
        }

        /// <summary>
        /// DAQ, performance and timestamp calls are forwarded as given.
        /// </summary>
        public ECError GetDaqRecordStatistics(out DN_EC_T_DAQ_REC_STATISTIC statistics)
        {
            return _wrapper.GetDaqRecordStatistics(out statistics);
        }

        public ECError StartDaq(uint recorderId)
        {
            return _wrapper.StartDaq(recorderId);
        }

        public ECError StopDaq(uint recorderId)
        {
            return _wrapper.StopDaq(recorderId);
        }

        public ECError Flush()
        {
            return _wrapper.Flush();
        }

        public ECError GetDaqMemoryInfo(out DN_EC_T_DAQ_MEMORY_INFO info)
        {
            return _wrapper.GetDaqMemoryInfo(out info);
        }

        public ECError GetDaqMemoryVariables(out DN_EC_T_DAQ_MEMORY_VARIABLE[] variables, uint count)
        {
            return _wrapper.GetDaqMemoryVariables(out variables, count);
        }

        public ECError ReadDaqMemory(uint offset, byte[] data, uint length)
        {
            return _wrapper.ReadDaqMemory(offset, data, length);
        }

        public ECError WriteDaqVariable(DN_EC_T_DAQ_MEMORY_VARIABLE variable, byte[] data, out string value, uint length)
        {
            return _wrapper.WriteDaqVariable(variable, data, out value, length);
        }

        public ECError SetDaqSampling(uint first, uint second)
        {
            return _wrapper.SetDaqSampling(first, second);
        }

        public ECError GetPerfMeasurements(uint startIndex, uint count, DN_EC_T_PERF_MEAS_VAL[] values, DN_EC_T_PERF_MEAS_HISTOGRAM[] histograms, uint length)
        {
            return _wrapper.GetPerfMeasurements(startIndex, count, values, histograms, length);
        }

        public ECError GetPerfMeasurementInfo(uint startIndex, uint count, out DN_EC_T_PERF_MEAS_INFO[] infos, uint length)
        {
            return _wrapper.GetPerfMeasurementInfo(startIndex, count, out infos, length);
        }

        public ECError GetPerfCounter(uint slaveId, out uint counter)
        {
            return _wrapper.GetPerfCounter(slaveId, out counter);
        }

        public ECError GetTimestamps(out uint first, out uint second)
        {
            return _wrapper.GetTimestamps(out first, out second);
        }

        /// <summary>
        /// Turns an object index aimed at a virtual slave into the index of the real slave in the
        /// same range: e.g. if virtual slave 5 is a copy of real slave 2, 0x3005 becomes 0x3002.
        /// </summary>
        private ushort PatchObjectIndex(ushort index)
        {
            // identify object range and slave ID for slave related objects
            ushort range = 0;
            // The three ranges do not overlap, so at most one of the checks below sets range and
            // slaveId.
            ushort slaveId = index;
            // The high nibble gives the range base and the low 12 bits give the slave number.
            if (index >= 0x3000 && index <= 0x3FFF)
            {
                range = (ushort)(index & 0xF000);
                slaveId = (ushort)(index & 0x0FFF);
            }
            if (index >= 0x9000 && index <= 0x9FFF)
            {
                range = (ushort)(index & 0xF000);
                slaveId = (ushort)(index & 0x0FFF);
            }
            if (index >= 0x8000 && index <= 0x8FFF)
            {
                range = (ushort)(index & 0xF000);
                slaveId = (ushort)(index & 0x0FFF);
            }
            // get slave from look-up list
            SlavePair slave = FindSlaveById(slaveId);
            // nothing to patch?
            if (slave == null)
            {
                // Without a matching copy, including whenever loopback is off, the index is used
                // unchanged.
                return index;
            }
            // build patched index
            return (ushort)(range | slave.Original.SlaveId);
        }

        /// <summary>
        /// Finds the virtual slave whose chain position equals the ID; SlaveId equals the position
        /// in _slaves, so at most one entry matches.
        /// </summary>
        private SlavePair FindSlaveById(uint slaveId)
        {
            SlaveIdMatcher matcher = new SlaveIdMatcher();
            matcher.m_wNodeId = slaveId;
            // check if there are any loopback slaves to patch
            if (_loopbackCount <= 1)
            {
                // This returns null for a loopback count of 0 or 1, so callers treat those cases
                // as having no virtual slaves.
                return null;
            }
            // search loopback list
            return _slaves.FirstOrDefault(matcher.Matches);
        }

        /// <summary>
        /// Finds the virtual slave at an address, matching the topology address when
        /// fixedAddressing is false and the fixed station address when it is true.
        /// </summary>
        private SlavePair FindSlaveByAddress(bool fixedAddressing, ushort address)
        {
            // create instance for query
            SlaveAddressMatcher matcher = new SlaveAddressMatcher();
            matcher.m_bTopology = fixedAddressing;
            matcher.m_wPhysAddr = address;
            // check if there are any loopback slaves to patch
            if (_loopbackCount <= 1)
            {
                return null;
            }
            // search loopback list
            return _slaves.FirstOrDefault(matcher.Matches);
        }

        /// <summary>
        /// Turns a virtual slave ID into the chain position of the real slave, e.g. 5 becomes 2
        /// when slave 5 is the second copy on a 3-slave bus.
        /// </summary>
        private uint MapSlaveId(uint slaveId)
        {
            // lookup slave
            SlavePair slave = FindSlaveById(slaveId);
            // return queried or unmodified ID
            if (slave == null)
            {
                // Unknown IDs pass through, so an ID beyond the virtual list reaches the real
                // master unchanged.
                return slaveId;
            }
            // return real ID
            return slave.Original.SlaveId;
        }

        /// <summary>
        /// Turns a virtual address into the real slave's address in the same addressing mode;
        /// unknown addresses pass through.
        /// </summary>
        private ushort MapSlaveAddress(bool fixedAddressing, ushort address)
        {
            // lookup slave
            SlavePair slave = FindSlaveByAddress(fixedAddressing, address);
            // nothing to patch ?
            if (slave == null)
            {
                return address;
            }
            // patch address
            if (!fixedAddressing)
            {
                // Topology addresses map back to the real position, e.g. 0xFFFC (virtual position
                // 4) on a 3-slave bus maps to 0xFFFF (real position 1).
                return slave.Original.StationAddress;
            }
            else
            {
                return slave.Original.FixedStationAddress;
            }
        }

        /// <summary>
        /// Reads object 0x100A straight from the wrapped master, bypassing ReadObject, and returns
        /// it as text for the version test in RebuildSlaveList.
        /// </summary>
        private string GetModuleParameter()
        {
            object data;
            if (_wrapper.ReadObject((ushort)0x100A, EcDefaultSettings.MasterUnitMailboxTimeout, out data) != ECError.EC_NOERROR)
            {
                // A failed read gives a fixed fallback text instead of null.
                return Messages.N();
            }
            // return parameter
            return data as string;
        }

        /// <summary>
        /// Scans the real bus and then builds _slaves as loopback-count copies of it, giving each
        /// copy new positions, addresses, indices, port links and names, and chaining each copy to
        /// the one before it.
        /// </summary>
        private void RebuildSlaveList()
        {
            // Each slave query is retried this many times while the master answers busy.
            const int cNumRetrieveTries = 10;

            // create loopback slaves list
            List<SlaveRecord> loopSlaves = new List<SlaveRecord>();
            // The version text picks which of two info queries is used for every slave in the scan
            // below.
            string strModuleParm = GetModuleParameter();

            // maximum number of slaves
            uint maxNumSlaves = Math.Max(
                _wrapper.GetCycleCounter(),
                _wrapper.GetWorkingCounter());
            // A count of 0 or 0xffffffff skips the scan, leaving loopSlaves empty, so the rebuilt
            // _slaves is empty too.
            if ((maxNumSlaves > 0) && (maxNumSlaves != 0xffffffff))
            {
                // retrieve slaves
                for (uint i = 0; i < maxNumSlaves; i++)
                {
                    // Topology address of position i, counting down from 0 with ushort wrap: i = 0
                    // gives 0, i = 1 gives 0xFFFF, i = 2 gives 0xFFFE.
                    ushort nodeId = (ushort)(0 - i);
                    ushort staAddr = 0;
                    uint[] portSlaveIds = null;
                    ushort dlStatus = 0;
                    // These defaults stay in place when every query fails, and the slave is still
                    // added to the list with them.
                    uint slaveId = 0;

                    // first lets retrieve all slave data
                    for (int c0 = 0; c0 < cNumRetrieveTries; c0++)
                    {
                        // get topology-based slave / interface
                        if (Master.MasterSnapshot.IsVersionOlder(strModuleParm, Messages.BO(), true))
                        {
                            DN_EC_T_GET_SLAVE_INFO sControlSlaveInfo;
                            // Older versions use the general slave info query, which has no DL
                            // status, so dlStatus stays 0 on this path.
                            ECError EcReturn = _wrapper.GetSlaveInfo(false, (ushort)(0 - i), out sControlSlaveInfo);
                            if (EcReturn == ECError.EC_NOERROR)
                            {
                                staAddr = sControlSlaveInfo.wPhysAddress;
                                portSlaveIds = sControlSlaveInfo.aPortSlaveIds;
                                dlStatus = 0;
                                slaveId = sControlSlaveInfo.dwSlaveId;
                                break;
                            }
                            // Only a busy answer leads to a retry after 300 ms; any other error
                            // ends the attempts for this slave.
                            if (EcReturn != ECError.EC_BUSY)
                            {
                                break;
                            }
                            // sleep before retrying
                            Thread.Sleep(300);
                        }
                        else
                        {
                            // interface-based slave info
                            DN_EC_T_BUS_SLAVE_INFO sBusSlaveInfo;
                            // Newer versions use the bus slave info query, which also supplies the
                            // DL status.
                            ECError EcReturn = _wrapper.GetBusSlaveInfo(false, nodeId, out sBusSlaveInfo);
                            if (EcReturn == ECError.EC_NOERROR)
                            {
                                staAddr = sBusSlaveInfo.wStationAddress;
                                portSlaveIds = sBusSlaveInfo.adwPortSlaveIds;
                                dlStatus = sBusSlaveInfo.wDlStatus;
                                slaveId = sBusSlaveInfo.dwSlaveId;
                                break;
                            }
                            if (EcReturn != ECError.EC_BUSY)
                            {
                                break;
                            }
                            // sleep before retrying
                            Thread.Sleep(300);
                        }
                    }

                    // Record of the real slave: its chain position i as SlaveId and the master's
                    // own slave ID as SlaveIndex.
                    SlaveRecord patchedSlave = new SlaveRecord
                    {
                        StationAddress = nodeId,
                        FixedStationAddress = staAddr,
                        SlaveId = i,
                        SlaveIndex = slaveId,
                        PortSlaveIds = portSlaveIds,
                        DlStatus = dlStatus,
                    };

                    // retrieve meta data
                    DN_EC_T_CFG_SLAVE_INFO sCfgSlaveInfo;
                    // Name and port descriptor are optional; if this query fails they stay null
                    // and 0.
                    if (_wrapper.GetConfiguredSlaveInfo(false, nodeId, out sCfgSlaveInfo)
                        == ECError.EC_NOERROR)
                    {
                        patchedSlave.DeviceName = sCfgSlaveInfo.abyDeviceName;
                        patchedSlave.PortDescriptor = sCfgSlaveInfo.byPortDescriptor;
                    }
                    loopSlaves.Add(patchedSlave);
                }
            }

            // The list is cleared only after the scan, so lookups made during the scan still see
            // the previous list.
            _slaves.Clear();

            // Maps each copy number to the chain position of its first slave, e.g. copies 0, 1, 2
            // of a 3-slave bus start at 0, 3 and 6.
            Dictionary<int, int> dicSlaveOffsets = new Dictionary<int, int>();

            // setup loopback slaves
            for (int c0 = 0; c0 < _loopbackCount; c0++)
            {
                // store slave offset
                dicSlaveOffsets[c0] = _slaves.Count;

                // add all slaves of original list
                for (int c1 = 0; c1 < loopSlaves.Count; c1++)
                {
                    // Chain position of the new virtual slave; it becomes its SlaveId and the
                    // source of its addresses.
                    uint dwPosInChain = (uint)_slaves.Count;

                    // Separate record for the real side so the copy's fields can change without
                    // touching loopSlaves; the port array is still the same array instance.
                    SlaveRecord cfg = new SlaveRecord
                    {
                        StationAddress = loopSlaves[c1].StationAddress,
                        FixedStationAddress = loopSlaves[c1].FixedStationAddress,
                        SlaveId = loopSlaves[c1].SlaveId,
                        SlaveIndex = loopSlaves[c1].SlaveIndex,
                        PortSlaveIds = loopSlaves[c1].PortSlaveIds,
                        DlStatus = loopSlaves[c1].DlStatus,
                        DeviceName = loopSlaves[c1].DeviceName,
                        PortDescriptor = loopSlaves[c1].PortDescriptor,
                    };

                    // Virtual identity of the copy: e.g. position 5 gets topology address 0xFFFB,
                    // fixed address 2006, SlaveId 5, and SlaveIndex of the real slave plus that
                    // copy's offset.
                    SlaveRecord info = new SlaveRecord
                    {
                        StationAddress = (ushort)(0 - dwPosInChain),
                        FixedStationAddress = (ushort)(2001 + dwPosInChain),
                        SlaveId = dwPosInChain,
                        SlaveIndex = loopSlaves[c1].SlaveIndex + (uint)dicSlaveOffsets[c0],
                        PortSlaveIds = null,
                        PortDescriptor = loopSlaves[c1].PortDescriptor,
                        DlStatus = loopSlaves[c1].DlStatus,

                        // generate loopback name
                        DeviceName = string.Format(Messages.dH(), EcEniEngineDefaults.DefaultSlaveName,
                                                   (ushort)(2001 + dwPosInChain))
                    };

                    // Pairs the copy with its real slave; every translation in this class resolves
                    // through this pair.
                    SlavePair slave = new SlavePair();
                    slave.Original = cfg;
                    slave.Instance = info;

                    // copy slave references if slave is present
                    if (loopSlaves[c1].PortSlaveIds != null)
                    {
                        // Gives the copy its own port array so the offsets below change neither
                        // the real record nor another copy; the source array must have at least
                        // four entries.
                        slave.Instance.PortSlaveIds = new uint[]
                        {
                            loopSlaves[c1].PortSlaveIds[0],
                            loopSlaves[c1].PortSlaveIds[1],
                            loopSlaves[c1].PortSlaveIds[2],
                            loopSlaves[c1].PortSlaveIds[3]
                        };
                        // patch port links according to offset
                        for (int c2 = 0; c2 < 4; c2++)
                        {
                            // Entries equal to 0x10000 or 0xffffffff are left alone; the others
                            // get the copy's offset added, in step with the shifted SlaveIndex.
                            if (slave.Instance.PortSlaveIds[c2] != 0x10000
                                && slave.Instance.PortSlaveIds[c2] != 0xffffffff)
                            {
                                slave.Instance.PortSlaveIds[c2] += (uint)dicSlaveOffsets[c0];
                            }
                        }
                    }

                    // adapt ENI bus name if it was using an uninitialized name
                    string eniSlaveName = string.Format(Messages.dH(), EcEniEngineDefaults.DefaultSlaveName, loopSlaves[c1].FixedStationAddress);
                    // Only names that start with the default name built from the real fixed
                    // address are renamed. The default prefix is swapped for one built from the
                    // copy's fixed address and any suffix is kept. A null
                    // Original.DeviceName, which happens when the configured-info query
                    // failed, keeps the generated name.
                    if (slave.Original.DeviceName != null && slave.Original.DeviceName.StartsWith(eniSlaveName))
                    {
                        slave.Instance.DeviceName = string.Format(Messages.dH(), EcEniEngineDefaults.DefaultSlaveName, slave.Instance.FixedStationAddress) +
                                                    slave.Original.DeviceName.Substring(eniSlaveName.Length);
                    }

                    // Appending here makes the list index equal to dwPosInChain, which
                    // FindSlaveById and the cross-connection code rely on.
                    _slaves.Add(slave);
                }
                // add cross-connections
                if (c0 > 0 && loopSlaves.Count > 0)
                {
                    // First slave of the current copy; the first copy has no predecessor and is
                    // never linked.
                    SlavePair firstSlave = _slaves[loopSlaves.Count * c0];
                    // distinguish devices ?
                    if (EcEniSlave.BuildPortPhysicsString(firstSlave.Original.PortDescriptor).StartsWith(Messages.YX()))
                    {
                        // search for last distinguish device
                        for (int c1 = loopSlaves.Count * (c0 - 1),
                                 wSlvIdx = (loopSlaves.Count * c0 - 1); wSlvIdx >= c1; wSlvIdx--)
                        {
                            // Walks the previous copy from its last slave back to its first, e.g.
                            // positions 5 down to 3 when linking copy 2 of a 3-slave bus.
                            SlavePair candidate = _slaves[wSlvIdx];
                            // One character per port, read from the real slave's port descriptor.
                            char[] phys =
                                EcEniSlave.BuildPortPhysicsString(candidate.Original.PortDescriptor)
                                          .ToCharArray();
                            // Port 0 is never chosen because the scan below starts at 1; -1 means
                            // no free port was found on this candidate.
                            int wMyPortSlaveId = -1;
                            for (int c2 = 1; c2 < phys.Length; c2++)
                            {
                                // A port qualifies when its character is 'Y' and its link is still
                                // 0xffffffff in the copy.
                                if (phys[c2] == 'Y'
                                    && candidate.Instance.PortSlaveIds[c2] == 0xffffffff)
                                {
                                    wMyPortSlaveId = c2;
                                    break;
                                }
                            }
                            // found some D/C capable device ?
                            if (wMyPortSlaveId != -1)
                            {
                                // link both devices together
                                firstSlave.Instance.PortSlaveIds[0]
                                    = candidate.Instance.SlaveId;
                                // The link is made in both directions: the new copy's port 0
                                // points at the candidate's position and the candidate's free port
                                // points back; only the first match is linked.
                                candidate.Instance.PortSlaveIds[wMyPortSlaveId]
                                    = firstSlave.Instance.SlaveId;
                                // done
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fields of one slave as reported by the master; used both for the real side and for a
        /// virtual copy.
        /// </summary>
        private class SlaveRecord
        {
            /// <summary>
            /// Topology address; for copies it is 0 minus the chain position, as a ushort.
            /// </summary>
            public ushort StationAddress { get; set; }
            /// <summary>
            /// Fixed station address; for copies it is 2001 plus the chain position.
            /// </summary>
            public ushort FixedStationAddress { get; set; }
            /// <summary>
            /// Chain position used by MapSlaveId and PatchObjectIndex; the real position for
            /// Original, the virtual one for Instance.
            /// </summary>
            public uint SlaveId { get; set; }
            /// <summary>
            /// Slave ID reported by the master; for copies it is shifted by the copy's offset.
            /// </summary>
            public uint SlaveIndex { get; set; }
            /// <summary>
            /// Per-port links; null when the info query failed, otherwise read at indices 0 to 3.
            /// </summary>
            public uint[] PortSlaveIds { get; set; }
            public ushort DlStatus { get; set; }
            public string DeviceName { get; set; }
            public byte PortDescriptor { get; set; }

            /// <summary>
            /// Shows only the fixed station address.
            /// </summary>
            public override string ToString()
            {
                return string.Format(Messages.yB(), FixedStationAddress);
            }
        }

        /// <summary>
        /// Links one virtual slave to the real slave it copies.
        /// </summary>
        private class SlavePair
        {
            /// <summary>
            /// The copy's identity, which callers see and which the matchers search.
            /// </summary>
            public SlaveRecord Instance { get; set; }
            /// <summary>
            /// The real slave's data, used to build real IDs, addresses and object indices.
            /// </summary>
            public SlaveRecord Original { get; set; }

            // return string representation
            public override string ToString()
            {
                // check first if slave is present
                if (Original == null || Instance == null)
                {
                    // A pair missing either side gets a fixed text instead of a formatted name.
                    return Messages.fP();
                }
                // return name
                return string.Format(Messages.aDJ(), Instance.FixedStationAddress, Original.FixedStationAddress);
            }
        }

        /// <summary>
        /// Predicate for FindSlaveById; compares the virtual chain position only.
        /// </summary>
        private sealed class SlaveIdMatcher
        {
            /// <summary>
            /// Virtual ID to search for, set before Matches is used.
            /// </summary>
            public uint m_wNodeId;

            /// <summary>
            /// Reads Instance without a null check, so every pair in _slaves needs Instance set,
            /// which RebuildSlaveList does.
            /// </summary>
            internal bool Matches(SlavePair slave)
            {
                return slave.Instance.SlaveId == m_wNodeId;
            }
        }

        /// <summary>
        /// Predicate for FindSlaveByAddress; the flag picks which virtual address is compared.
        /// </summary>
        private sealed class SlaveAddressMatcher
        {
            /// <summary>
            /// False compares the topology address, true the fixed station address.
            /// </summary>
            public bool m_bTopology;
            public ushort m_wPhysAddr;

            /// <summary>
            /// Compares against the copy's addresses, never the real ones, so callers always search
            /// by virtual address.
            /// </summary>
            internal bool Matches(SlavePair slave)
            {
                if (!m_bTopology)
                {
                    return slave.Instance.StationAddress == m_wPhysAddr;
                }
                else
                {
                    return slave.Instance.FixedStationAddress == m_wPhysAddr;
                }
            }
        }
    }
}
