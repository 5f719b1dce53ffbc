/*
 * Builds the master's list of slaves by reading slave identities from the live bus and from the
 * loaded configuration, merging them, and then linking slaves to each other's ports. The rest of
 * the partial class is made of thin wrappers over BusService, objectDictionary, Statistics and the
 * recorder Channels. Many wrappers share one pattern: call ResetErrorState, make one wrapper call,
 * and on any result other than EC_E_NOERROR pass it to ReportError and return false, null or zero.
 * Process-image values are decoded by ReadTypedValue and encoded by EncodeValue, which parse a
 * data type name and fall back to raw byte text when that fails. Long loops poll
 * EcProgressBar.WasCancelPressed and stop with false when it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EcWrapperDotNet;
using EcEniEngine;
using SeldaLor;
using EniImport;

namespace EtherCatMaster
{
	internal partial class Master : IDisposable, IDeviceMonitor
	{
		/// <summary>
		/// Appends one SlaveInfo to the caller's list for each index below configSlaveCount when
		/// useConfiguration is true, or below busSlaveCount otherwise. It returns false on cancel,
		/// on a failed general-info or identity read, or when BuildTopology fails, and any entries
		/// already appended stay in the list.
		/// </summary>
		private bool BuildSlaveList(List<SlaveInfo> slaves, bool useConfiguration)
		{
			if (EcProgressBar.WasCancelPressed())
			{
				return false;
			}
			int busSlaveCount,
				configSlaveCount;
			if (!TryGetGeneralInfo(out busSlaveCount, out configSlaveCount))
			{
				return false;
			}
			// An empty bus is accepted only when the configuration can supply the slaves;
			// otherwise the fixed error code is reported and nothing is built.
			if (busSlaveCount == 0 && !useConfiguration)
			{
				ReportError(unchecked((ECError)0x9811010E), null);
				return false;
			}
			// ScanBus runs after the counts were read, so the loops below still use the counts
			// from before the scan.
			ScanBus();
			List<CyclicTimingInfo> busSlaves = new List<CyclicTimingInfo>();
			List<ExtendedTimingInfo> configSlaves;
			List<DN_EC_T_OBJ3XXX> hotConnectEntries;
			int count;
			// A null identity for any single bus index aborts the whole build rather than skipping
			// that slave.
			for (int busIndex = 0; busIndex < busSlaveCount; busIndex++)
			{
				if (EcProgressBar.WasCancelPressed())
				{
					return false;
				}
				CyclicTimingInfo busSlave = ReadSlaveIdentity(busIndex);
				if (busSlave == null)
				{
					return false;
				}
				busSlaves.Add(busSlave);
			}
			configSlaves = new List<ExtendedTimingInfo>();
			for (int configIndex = 0; configIndex < configSlaveCount; configIndex++)
			{
				if (EcProgressBar.WasCancelPressed())
				{
					return false;
				}
				ExtendedTimingInfo configSlave = ReadSlaveIdentityExtended(configIndex);
				if (configSlave == null)
				{
					return false;
				}
				configSlaves.Add(configSlave);
			}
			hotConnectEntries = new List<DN_EC_T_OBJ3XXX>();
			// Reads one master object per configured slave at 12288 plus the index, so index 3
			// reads object 12291. Null or invalid entries are skipped, so this list can be shorter
			// than configSlaveCount.
			for (int entryIndex = 0; entryIndex < configSlaveCount; entryIndex++)
			{
				if (EcProgressBar.WasCancelPressed())
				{
					return false;
				}
				DN_EC_T_OBJ3XXX entry = (DN_EC_T_OBJ3XXX)ReadMasterObject((ushort)(12288 + entryIndex));
				if ((entry != null) && (entry.bEntryValid))
				{
					hotConnectEntries.Add(entry);
				}
			}
			// When offline and the master name matches eK, the master is set online if every bus
			// slave reports AvgTicks of 1. With no bus slaves both counts are 0, so the master is
			// also set online.
			if ((!GetIsOnline()) && (MatchMasterName(Localization.Messages.eK(), true)))
			{
				if (busSlaves.Count == busSlaves.Count(timing => timing.AvgTicks == 1u))
				{
					SetIsOnline(true);
				}
			}
			{
				// In bus mode count equals busSlaves.Count, so target is always a bus slave. In
				// configuration mode target is replaced by configSlaves[index] and isOnBus is
				// forced true, so IsRedundant is true for every slave built from configuration.
				count = (useConfiguration) ? (configSlaveCount) : (busSlaveCount);
				for (int index = 0; index < count; index++)
				{
					bool isOnBus = false;
					bool isConfigured = false;
					CyclicTimingInfo target = (index < busSlaves.Count) ? busSlaves[index] : null;
					if (target != null)
					{
						isOnBus = true;
					}
					else
					{
						target = configSlaves[index];
					}
					if (useConfiguration)
					{
						target = configSlaves[index];
						isOnBus = true;
					}
					// A configured entry matches when both CurrTicks and MinTicks are equal, and
					// the first match wins. In configuration mode target itself comes from
					// configSlaves, so a match is always found, though it may be an earlier entry
					// with the same pair.
					ExtendedTimingInfo config = configSlaves.FirstOrDefault(entry => entry.CurrTicks == target.CurrTicks && entry.MinTicks == target.MinTicks);
					if (config != null)
					{
						isConfigured = true;
					}
					if ((useConfiguration) || (isOnBus))
					{
						SlaveInfo slave = new SlaveInfo();
						// BinCount seeds both PhysicalAddress and AliasAddress. A hot-connect
						// entry found below can replace them.
						slave.ReceiveOffset = target.CurrTicks;
						slave.SendOffset = target.MinTicks;
						slave.MailboxSize = target.MaxTicks;
						slave.ConfiguredStation = target.Version;
						slave.PhysicalAddress = (uint)target.BinCount;
						slave.AliasAddress = (uint)target.BinCount;
						slave.IsRedundant = isOnBus;
						slave.IsOptional = isConfigured;
						// A hot-connect entry is matched on wConfigPhysAddr equal to BinCount. For
						// BinCount 1001 and an entry with wPhysAddr 1005, PhysicalAddress becomes
						// 1005 while AliasAddress keeps the value 1001.
						DN_EC_T_OBJ3XXX hotConnectEntry = hotConnectEntries.FirstOrDefault(entry => entry.wConfigPhysAddr == target.BinCount);
						if (hotConnectEntry != null)
						{
							slave.PhysicalAddress = (uint)hotConnectEntry.wPhysAddr;
							slave.AliasAddress = (uint)hotConnectEntry.wConfigPhysAddr;
						}
						// AddressIndex is the position in the loop, not an address, and it is set
						// only for masters whose name matches zJ.
						if (MatchMasterName(Localization.Messages.zJ(), true))
						{
							slave.AddressIndex = (ushort)index;
						}
						if (GetIsOnline())
						{
							byte[] eepromData;
							// While online, a MailboxSize of 0 is first filled from 4 EEPROM bytes
							// at offset 12 of the slave's BinCount address. Those bytes are
							// decoded as a 32-bit value of type eT.
							if (slave.MailboxSize == 0u && TryReadEeprom((uint)target.BinCount, (ushort)12, 4u, out eepromData))
							{
								slave.MailboxSize = (uint)ReadTypedValue(eepromData, 0u, 0u, 32u, Localization.Messages.eT(), false);
							}
							// Falls back to the configured MaxTicks only if the EEPROM read failed
							// or gave 0. The pair check always holds once config was found,
							// because config was matched on the same pair.
							if (slave.MailboxSize == 0u && config != null && target.CurrTicks == config.CurrTicks && target.MinTicks == config.MinTicks)
							{
								slave.MailboxSize = config.MaxTicks;
							}
						}
						if (config != null)
						{
							// Only slaves with a configuration match get a Name; slaves found only
							// on the bus keep the default.
							slave.Name = ConvertNameToUtf8(config.Label);
						}
						slaves.Add(slave);
					}
				}
			}
			// The passes below read SyncTimes and PortLinks, so they run only after BuildTopology
			// has succeeded.
			if (!BuildTopology(slaves, useConfiguration))
			{
				return false;
			}
			foreach (SlaveInfo slave in slaves)
			{
				if (EcProgressBar.WasCancelPressed())
				{
					return false;
				}
				// A first SyncTimes entry of uint.MaxValue marks the slave as one that takes part
				// in the linking pass further down.
				if (slave.SyncTimes != null && slave.SyncTimes.Length != 0 && slave.SyncTimes[0] == uint.MaxValue)
				{
					slave.HasLinks = true;
				}
			}
			ResolveLinks(slaves);
			// For each slave whose IsEnabled is false, every port with an owner makes that owner a
			// child of this slave through the owner's ParentSlave and SecondaryPort.
			foreach (SlaveInfo slave in slaves)
			{
				if (!slave.IsEnabled)
				{
					foreach (SlaveInfo.PortLink link in slave.PortLinks)
					{
						if (link.Owner != null)
						{
							link.Owner.ParentSlave = slave;
							link.Owner.SecondaryPort = link.Port;
						}
					}
				}
			}
			// Linked slaves are attached in list order, starting at the second one, so
			// linkedSlaves[0] is never attached here. For each one, the parent is the first slave
			// whose SyncTimes[0] equals its PhysicalAddress, and it takes that parent's first port
			// with no owner. Without a parent or a free port the slave stays unlinked.
			List<SlaveInfo> linkedSlaves = slaves.Where(slave => slave.HasLinks).ToList();
			if (linkedSlaves.Count > 1)
			{
				int linkIndex = 1;
				while (linkIndex < linkedSlaves.Count)
				{
					SlaveInfo previous = slaves.FirstOrDefault(candidate => candidate.SyncTimes != null && candidate.SyncTimes.Length > 0 && candidate.SyncTimes[0] == linkedSlaves[linkIndex].PhysicalAddress);
					SlaveInfo.PortLink freePort;
					if (previous != null)
					{
						freePort = previous.PortLinks.FirstOrDefault(port => port.Owner == null);
						if (freePort != null && freePort.Owner == null)
						{
							freePort.Owner = linkedSlaves[linkIndex];
							linkedSlaves[linkIndex].ParentSlave = previous;
							linkedSlaves[linkIndex].SecondaryPort = freePort.Port;
						}
					}
					linkIndex++;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the MAC address bytes from BusService, or null after reporting the error.
		/// </summary>
		public byte[] GetEthernetAddress()
		{
			ResetErrorState();
			DN_ETHERNET_ADDRESS address;
			ECError result = BusService.GetMacAddress(out address);
			if (result != ECError.EC_E_NOERROR)
			{
				ReportError(result, null);
				return null;
			}
			return address.b;
		}

		/// <summary>
		/// Passes the request straight to ExchangeSlaveData. The response and resultLength out
		/// values are whatever the wrapper call sets, even when the method returns false.
		/// </summary>
		public bool SendRawCommand(uint slaveId, byte[] request, ushort requestLength, out byte[] response, ushort responseLength, out uint resultLength)
		{
			ResetErrorState();
			ECError result = BusService.ExchangeSlaveData(slaveId, request, requestLength, out response, responseLength, out resultLength);
			if (result != ECError.EC_E_NOERROR)
			{
				ReportError(result, null);
				return false;
			}
			return true;
		}

		/// <summary>
		/// For each slave with IsRedundant set, SyncTimes entries from index 1 onward hold
		/// neighbour addresses, and entry i belongs to port i-1. With SyncTimes {x, 1002,
		/// uint.MaxValue}, port 0 gets the slave whose PhysicalAddress is 1002 as its owner and
		/// port 1 gets none. Redundant slaves must have a non-null SyncTimes.
		/// </summary>
		private static void ResolveLinks(List<SlaveInfo> slaves)
		{
			if (slaves.Count == 0) return;
			foreach (SlaveInfo slave in slaves)
			{
				if (slave.IsRedundant)
				{
					for (int portIndex = 1; portIndex < slave.SyncTimes.Length; portIndex++)
					{
						uint address;
						address = slave.SyncTimes[portIndex];
						SlaveInfo neighbour = null;
						if (address != uint.MaxValue)
						{
							neighbour = slaves.FirstOrDefault(candidate => candidate.PhysicalAddress == address);
							if (neighbour != null)
							{
								SlaveInfo.PortLink link = slave.PortLinks.FirstOrDefault(port => (int)port.Port == portIndex - 1);
								if (link != null)
								{
									link.Owner = neighbour;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the same bus and configuration identities as BuildSlaveList, but into arrays and
		/// without merging them. On cancel or a failed read it returns false with busSlaves
		/// possibly partly filled and configSlaves possibly still null. It does not call
		/// ResetErrorState.
		/// </summary>
		public bool GetSlaveConfigs(out CyclicTimingInfo[] busSlaves, out ExtendedTimingInfo[] configSlaves)
		{
			busSlaves = null;
			configSlaves = null;
			int busSlaveCount, configSlaveCount;
			if (TryGetGeneralInfo(out busSlaveCount, out configSlaveCount))
			{
				busSlaves = new CyclicTimingInfo[busSlaveCount];
				for (int busIndex = 0; busIndex < busSlaveCount; busIndex++)
				{
					if (EcProgressBar.WasCancelPressed())
					{
						return false;
					}
					CyclicTimingInfo busSlave = ReadSlaveIdentity(busIndex);
					if (busSlave == null)
					{
						return false;
					}
					busSlaves[busIndex] = busSlave;
				}
				configSlaves = new ExtendedTimingInfo[configSlaveCount];
				for (int configIndex = 0; configIndex < configSlaveCount; configIndex++)
				{
					if (EcProgressBar.WasCancelPressed())
					{
						return false;
					}
					ExtendedTimingInfo configSlave = ReadSlaveIdentityExtended(configIndex);
					if (configSlave == null)
					{
						return false;
					}
					configSlaves[configIndex] = configSlave;
				}
				if ((!GetIsOnline()) && (MatchMasterName(Localization.Messages.eK(), true)))
				{
					if (busSlaves.Length == busSlaves.Count(timing => timing.AvgTicks == 1u))
					{
						SetIsOnline(true);
					}
				}
				if (GetIsOnline())
				{
					foreach (CyclicTimingInfo busSlave in busSlaves)
					{
						byte[] eepromData;
						// On an unsigned value `<= 0u` matches only 0, so only an empty MaxTicks
						// is replaced by the EEPROM value.
						if (busSlave.MaxTicks <= 0u && TryReadEeprom((uint)busSlave.BinCount, (ushort)12, 4u, out eepromData))
						{
							busSlave.MaxTicks = (uint)ReadTypedValue(eepromData, 0u, 0u, 32u, Localization.Messages.eT(), false);
						}
					}
				}
				return true;
			}
			return false;
		}

		public List<SlaveInfo> GetSlaveEntries()
		{
			return m_apiSlaveList;
		}

		/// <summary>
		/// Scans master objects from 12288 up to the larger of the two slave counts. With 3 bus
		/// slaves and 5 configured ones, objects 12288 to 12292 are read. Each valid entry becomes
		/// a group whose Start is its group id and whose End is its configured physical address.
		/// </summary>
		public bool GetHotConnectGroups(out List<HotConnectGroup> groups)
		{
			ResetErrorState();
			groups = null;
			if (BusService == null)
			{
				return false;
			}
			int busSlaveCount, configSlaveCount;
			if (!TryGetGeneralInfo(out busSlaveCount, out configSlaveCount))
			{
				return false;
			}
			groups = new List<HotConnectGroup>();
			int count = Math.Max(busSlaveCount, configSlaveCount);
			for (int index = 0; index < count; index++)
			{
				if (EcProgressBar.WasCancelPressed())
				{
					return false;
				}
				DN_EC_T_OBJ3XXX entry = (DN_EC_T_OBJ3XXX)ReadMasterObject((ushort)(12288 + index));
				if ((entry != null) && (entry.bEntryValid))
				{
					groups.Add(new HotConnectGroup() { Start = entry.dwHotConnectGroupId, End = entry.wConfigPhysAddr });
				}
			}
			return true;
		}

		public bool GetAvailableDevices(out ExtendedOdEntry[] devices)
		{
			devices = null;
			// The object dictionary is queried only while linked; otherwise devices stays null and
			// the method returns false.
			if (!this.GetIsLinkConnected())
			{
				return false;
			}
			// The handler's result is cast to the array type, so a different return type from
			// HandleRequest throws InvalidCastException here.
			devices = (ExtendedOdEntry[])objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.WriteTimeout, new object[0]);
			return true;
		}

		/// <summary>
		/// Like GetAvailableDevices, returns false with a null array while unlinked. Otherwise the
		/// station address is the only request argument.
		/// </summary>
		public bool GetProcessVariables(ushort stationAddress, out ProcessVariable[] variables)
		{
			variables = null;
			if (!this.GetIsLinkConnected())
			{
				return false;
			}
			variables = (ProcessVariable[])objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadMode, new object[] { stationAddress });
			return true;
		}

		/// <summary>
		/// Collects the input variables first and then the outputs into one list. When both are
		/// empty, variables stays null but the method still returns true.
		/// </summary>
		private bool ReadProcessVariables(MasterSnapshot snapshot, ushort stationAddress, out ProcessVariable[] variables)
		{
			ResetErrorState();
			variables = null;
			List<ProcessVariable> collected = new List<ProcessVariable>();
			if (!CollectProcessVariables(snapshot, stationAddress, true, collected))
			{
				return false;
			}
			if (!CollectProcessVariables(snapshot, stationAddress, false, collected))
			{
				return false;
			}
			if (collected.Count > 0)
			{
				variables = collected.ToArray();
			}
			return true;
		}

		/// <summary>
		/// The first call only gives the number of variables; a count of 0 returns true without
		/// adding anything. The second call fills the list, and only the first `read` entries it
		/// returns are used, which may be fewer than the count.
		/// </summary>
		private bool CollectProcessVariables(MasterSnapshot snapshot, ushort stationAddress, bool inputs, List<ProcessVariable> collected)
		{
			ResetErrorState();
			ushort count;
			ECError result = (inputs) ? (BusService.GetSlaveAlStatus(true, stationAddress, out count)) : (BusService.GetSlaveAlStatusCode(true, stationAddress, out count));
			if (result != ECError.EC_E_NOERROR)
			{
				ReportError(result, null);
				return false;
			}
			if (count == 0) return true;
			ushort extendedRead;
			DN_EC_T_PROCESS_VAR_INFO_EX[] extendedInfos;
			// When IsVersionOlder reports the master name as older than BY, the basic query is
			// used. Its results carry no PDO index, entry index or sub-index, so BitLength, Flags
			// and Offset stay at their defaults.
			if (MasterSnapshot.IsVersionOlder(snapshot.BusState.GetMasterName(), Localization.Messages.BY(), true))
			{
				ushort read;
				DN_EC_T_PROCESS_VAR_INFO[] infos;
				result = (inputs) ? (BusService.GetProcessVars(true, stationAddress, count, out infos, out read)) : (BusService.GetProcessVarsAsync(true, stationAddress, count, out infos, out read));
				if (result != ECError.EC_E_NOERROR)
				{
					ReportError(result, null);
					return false;
				}
				for (int index = 0; index < read; index++)
				{
					// The bit offset is stored in Index and the bit size in SubIndex, matching the
					// extended branch below.
					collected.Add(new ProcessVariable()
					{
						IsReadable = infos[index].bIsInputData,
						Index = infos[index].nBitOffs,
						SubIndex = infos[index].nBitSize,
						Name = ConvertNameToUtf8(infos[index].szName),
						DataType = DataTypeMapper.ToOdDataType((DN_EC_T_DEFTYPE)infos[index].wDataType)
					});
				}
				return true;
			}
			result = (inputs) ? (BusService.GetProcessVarsEx(true, stationAddress, count, out extendedInfos, out extendedRead)) : (BusService.GetProcessVarsExAsync(true, stationAddress, count, out extendedInfos, out extendedRead));
			if (result != ECError.EC_E_NOERROR)
			{
				ReportError(result, null);
				return false;
			}
			for (int index = 0; index < extendedRead; index++)
			{
				// The extended branch also maps wPdoIndex to BitLength, wIndex to Flags and
				// wSubIndex to Offset. Readers of ProcessVariable depend on this mapping as
				// written.
				collected.Add(new ProcessVariable()
				{
					IsReadable = extendedInfos[index].bIsInputData,
					Index = extendedInfos[index].nBitOffs,
					SubIndex = extendedInfos[index].nBitSize,
					Name = ConvertNameToUtf8(extendedInfos[index].szName),
					DataType = DataTypeMapper.ToOdDataType((DN_EC_T_DEFTYPE)extendedInfos[index].wDataType),
					BitLength = extendedInfos[index].wPdoIndex,
					Flags = extendedInfos[index].wIndex,
					Offset = extendedInfos[index].wSubIndex
				});
			}
			return true;
		}

		/// <summary>
		/// Returns the name unchanged when it is null or empty, or when EnhancedUtf8Support is off.
		/// Otherwise it encodes the name with the system default encoding, passes the bytes through
		/// Encoding.Convert, and decodes them as UTF-8.
		/// </summary>
		private static string ConvertNameToUtf8(string name)
		{
			if (string.IsNullOrEmpty(name)) return name;
			if (!EcEniEngineDefaults.EnhancedUtf8Support) return name;
			System.Text.Encoding source = System.Text.Encoding.Default;
			System.Text.Encoding target = System.Text.Encoding.UTF8;
			byte[] sourceBytes = source.GetBytes(name);
			byte[] targetBytes = System.Text.Encoding.Convert(System.Text.Encoding.UTF8, target, sourceBytes);
			return target.GetString(targetBytes);
		}

		public static string FormatValue(byte[] data, uint byteOffset, uint bitOffset, uint bitLength, string dataType)
		{
			// Decodes the value first and then turns it into text sized by bitLength, so any
			// fallback from ReadTypedValue also reaches the converter.
			return EcTypeConverter.ConvertNumericValueToString(ReadTypedValue(data, byteOffset, bitOffset, bitLength, dataType, false), bitLength);
		}

		/// <summary>
		/// Copies whole bytes that cover the field and renders them as text. For byteOffset 2,
		/// bitOffset 10 and bitLength 12, start is 3 and length is 2, so bytes 3 and 4 are copied
		/// and the leftover bit position inside byte 3 is ignored. Array.Copy throws if the range
		/// runs past data.
		/// </summary>
		private static object ReadRawValue(byte[] data, uint byteOffset, uint bitOffset, uint bitLength)
		{
			uint start = byteOffset + bitOffset / 8u;
			uint length = (bitLength + 7u) / 8u;
			byte[] bytes = new byte[(int)length];
			Array.Copy(data, (long)start, bytes, 0L, (long)length);
			return EcTypeConverter.ConvertByteArrayToString(bytes);
		}

		/// <summary>
		/// Returns false for every type number from 2 through 22 and from 26 through 46, and true
		/// for all others, including 0, 1 and 23 through 25. A true result makes the read and
		/// encode paths convert values through strings.
		/// </summary>
		private static bool IsPrimitiveType(EcEniCoeOdDataType dataType)
		{
			if ((int)dataType == 2) return false;
			if ((int)dataType >= 3 && (int)dataType <= 6) return false;
			if ((int)dataType >= 7 && (int)dataType <= 22) return false;
			if ((int)dataType >= 26 && (int)dataType <= 33) return false;
			if ((int)dataType >= 34 && (int)dataType <= 43) return false;
			if ((int)dataType >= 44 && (int)dataType <= 45) return false;
			if ((int)dataType == 46) return false;
			return true;
		}

		/// <summary>
		/// A parsed type of 0 and a failed native decode both fall back to the raw byte text from
		/// ReadRawValue. The native decode takes an absolute bit position, so byteOffset 3 with
		/// bitOffset 5 reads from bit 29.
		/// </summary>
		public static object ReadTypedValue(byte[] data, uint byteOffset, uint bitOffset, uint bitLength, string dataType, bool keepBoolean)
		{
			EcEniCoeOdDataType odType = EcEniCoeOdDataTypeHelper.Parse(EcEniCoeOdDataType.ENoEntry, dataType);
			if ((int)odType == 0)
			{
				return ReadRawValue(data, byteOffset, bitOffset, bitLength);
			}
			object value;
			DN_EC_T_DEFTYPE defType = DataTypeMapper.ToDefType(odType);
			if (CEcWrapperDotNet.ReadValueFromBytes(data, byteOffset * 8u + bitOffset, bitLength, defType, out value) != ECError.EC_E_NOERROR)
			{
				return ReadRawValue(data, byteOffset, bitOffset, bitLength);
			}
			// A single-bit field of type eQ comes back as the integer 1 or 0 unless keepBoolean
			// asks for the bool itself.
			if ((bitLength == 1u) && (dataType.Equals(Localization.Messages.eQ())) && (!keepBoolean))
			{
				return (bool)value ? 1 : 0;
			}
			// For types that IsPrimitiveType accepts, the caller receives a string, not the
			// decoded number.
			if (IsPrimitiveType(odType))
			{
				return CEcWrapperDotNet.ConvValueToString(defType, value);
			}
			return value;
		}

		public static byte[] EncodeTextValue(byte[] data, uint byteOffset, uint bitOffset, uint bitLength, string dataType, string value)
		{
			return EncodeValue(data, byteOffset, bitOffset, bitLength, dataType, (object)value);
		}

		/// <summary>
		/// Returns bytes to write for the field. Unaligned or partial-byte fields come back as
		/// copies of the affected bytes of data with the value merged in, while data itself is not
		/// modified. A parsed type of 0, or a failed native conversion, yields the string bytes of
		/// value. A value that cannot be parsed from its string returns null.
		/// </summary>
		public static byte[] EncodeValue(byte[] data, uint byteOffset, uint bitOffset, uint bitLength, string dataType, object value)
		{
			EcEniCoeOdDataType odType = EcEniCoeOdDataTypeHelper.Parse(EcEniCoeOdDataType.ENoEntry, dataType);
			if ((int)odType == 0) return EcTypeConverter.ConvertStringToByteArray(value.ToString());
			DN_EC_T_DEFTYPE defType = DataTypeMapper.ToDefType(odType);
			if (IsPrimitiveType(odType))
			{
				value = CEcWrapperDotNet.ConvValueFromString(defType, value.ToString());
				if (value == null) return null;
			}
			ECError result;
			byte[] bytes;
			// Whole bytes are moved out of bitOffset into byteOffset, so byteOffset 4 with
			// bitOffset 19 becomes byteOffset 6 with bitOffset 3.
			if (bitOffset >= 8u)
			{
				uint wholeBytes = bitOffset / 8u;
				byteOffset += wholeBytes;
				bitOffset -= wholeBytes * 8u;
			}
			result = ECError.EC_E_NOERROR;
			bytes = null;
			if (bitOffset > 0u || bitLength % 8u > 0u)
			{
				// For a partial-byte field, one source byte is copied when bitLength is at most 8
				// and two are copied when it is at most 16. These copies keep the neighbouring
				// bits that share the byte.
				if (bitLength <= 8u)
				{
					byte[] singleByte = new byte[] { data[(int)byteOffset] };
					result = CEcWrapperDotNet.WriteValueToBytes(singleByte, bitOffset, bitLength, defType, value);
					bytes = singleByte;
				}
				else if (bitLength <= 16u)
				{
					byte[] twoBytes = new byte[] { data[(int)byteOffset], data[(int)byteOffset + 1] };
					result = CEcWrapperDotNet.WriteValueToBytes(twoBytes, bitOffset, bitLength, defType, value);
					bytes = twoBytes;
				}
			}
			else
			{
				// Byte-aligned fields that fill whole bytes are converted on their own, without
				// reading data.
				result = CEcWrapperDotNet.ConvValueToBytes(defType, value, out bytes);
			}
			if (result == ECError.EC_E_NOERROR)
			{
				return bytes;
			}
			return EcTypeConverter.ConvertStringToByteArray(value.ToString());
		}

		public uint GetWorkingCounter(bool inputs)
		{
			// The cast unboxes the handler's result, so the handler must return a boxed uint or
			// this throws InvalidCastException.
			return (uint)objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.WriteFlags, new object[0]);
		}

		public bool ReadMemory(bool inputs, uint offset, out byte[] data, uint length)
		{
			// Always returns true; data is whatever the handler returns for the inputs, offset and
			// length arguments.
			data = (byte[])objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.ReadFlags, new object[] { inputs, offset, length });
			return true;
		}

		public bool ReadRegisters(bool inputs, uint offset, out byte[] data, uint length)
		{
			data = (byte[])objectDictionary.HandleRequest(ObjectDictionary.DictionaryKey.WriteMode, new object[] { inputs, offset, length });
			return true;
		}

		public bool ReadMailboxData(bool inputs, uint offset, out List<byte[]> frames, uint length)
		{
			// Both overloads return the buffered frames from Statistics and report success
			// regardless of whether any frames were found.
			frames = Statistics.GetBufferedFrames(inputs, offset, length);
			return true;
		}

		public bool ReadMailboxData(bool inputs, uint offset, out List<KeyValuePair<string, byte[]>> frames, uint length)
		{
			frames = Statistics.GetBufferedFramesWithNames(inputs, offset, length);
			return true;
		}

		public bool ReadCachedData(bool inputs, uint offset, out byte[] data, uint length)
		{
			// The only failure case is a null result from GetLatestFrame, meaning no cached frame
			// for this range.
			data = Statistics.GetLatestFrame(inputs, offset, length);
			if (data == null) return false;
			return true;
		}

		public bool WriteProcessData(bool inputs, uint offset, byte[] data, uint length)
		{
			ResetErrorState();
			// After a successful send, ProcessData runs straight away unless a data buffer is
			// available or process-data buffering is in use, which handles the data elsewhere.
			ECError result = BusService.SendPayloadRaw(inputs, offset, data, length, GetMailboxTimeout(EcDefaultSettings.MasterUnitProcessDataTimeout));
			if (result == ECError.EC_E_NOERROR)
			{
				if (IsDataBufferAvailable() || UsesProcessDataBuffer()) return true;
				ProcessData();
				return true;
			}
			ReportError(result, null);
			return false;
		}

		public bool SendMailboxData(uint slaveId, bool inputs, uint offset, ushort length, byte[] data)
		{
			ResetErrorState();
			// Needs registered client results for dwClntId. When the master name matches aAl, the
			// method returns false without sending anything and without reporting an error.
			if (GetRegisterResults() == null) return false;
			if (!MatchMasterName(Localization.Messages.aAl(), true))
			{
				ECError result = BusService.ReadSlaveRegister(GetRegisterResults().dwClntId, inputs, offset, length, data, GetMailboxTimeout(EcDefaultSettings.MasterUnitProcessDataTimeout));
				if (result == ECError.EC_E_NOERROR)
				{
					// Notifies the object dictionary with the slave, direction and offset only
					// after the bus call succeeded, and before processing the data.
					objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.ReadFrame, new object[] { slaveId, inputs, offset });
					if (IsDataBufferAvailable() || UsesProcessDataBuffer()) return true;
					ProcessData();
					return true;
				}
				ReportError(result, null);
				return false;
			}
			return false;
		}

		public bool SendMailboxRequest(uint slaveId, bool inputs, uint offset, ushort length)
		{
			ResetErrorState();
			if (GetRegisterResults() == null) return false;
			if (!MatchMasterName(Localization.Messages.aAl(), true))
			{
				// Same flow as SendMailboxData, but no payload is passed and the WriteFrame
				// notification is sent on success.
				ECError result = BusService.ReadSlaveRegisterCount(GetRegisterResults().dwClntId, inputs, offset, length, GetMailboxTimeout(EcDefaultSettings.MasterUnitProcessDataTimeout));
				if (result == ECError.EC_E_NOERROR)
				{
					objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.WriteFrame, new object[] { slaveId, inputs, offset });
					if (IsDataBufferAvailable() || UsesProcessDataBuffer()) return true;
					ProcessData();
					return true;
				}
				ReportError(result, null);
				return false;
			}
			return false;
		}

		public void RunCycle()
		{
			ResetErrorState();
			if (GetRegisterResults() == null) return;
			if (!MatchMasterName(Localization.Messages.aAl(), true))
			{
				// Uses the same registered client id and aAl name check. A failure is reported but
				// not returned, because the method is void.
				ECError result = BusService.SetCycleTime(GetRegisterResults().dwClntId, GetMailboxTimeout(EcDefaultSettings.MasterUnitProcessDataTimeout));
				if (result == ECError.EC_E_NOERROR)
				{
					objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.Flush, new object[0]);
					if (IsDataBufferAvailable() || UsesProcessDataBuffer()) return;
					ProcessData();
					return;
				}
				ReportError(result, null);
			}
		}

		public bool SetDeviceState(uint slaveId, bool inputs, uint offset, uint length)
		{
			ResetErrorState();
			if (GetRegisterResults() == null) return false;
			// Only queues a command on the object dictionary. It returns true once a client is
			// registered, whatever later happens to the command.
			objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.ReadFrameExtended, new object[] { slaveId, inputs, offset, length });
			return true;
		}

		public bool SetVariableTrigger(uint slaveId, bool inputs, uint offset, uint length, EcDeviceCfgTrigger.VariableTrigger trigger)
		{
			ResetErrorState();
			if (GetRegisterResults() == null) return false;
			objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.ReadFrameWithPayload, new object[] { slaveId, inputs, offset, length, trigger });
			return true;
		}

		public bool SetTrigger(uint slaveId, EcDeviceCfgTrigger.VariableTrigger trigger)
		{
			ResetErrorState();
			if (GetRegisterResults() == null) return false;
			// Unlike the other Set methods, no direction, offset or length is passed with the
			// trigger.
			objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.ReadEntry, new object[] { slaveId, trigger });
			return true;
		}

		public bool SetOutput(uint slaveId, bool inputs, uint offset, uint length)
		{
			ResetErrorState();
			if (GetRegisterResults() == null) return false;
			objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.WriteFrameExtended, new object[] { slaveId, inputs, offset, length });
			return true;
		}

		public bool SetOperationalMode(uint slaveId)
		{
			ResetErrorState();
			if (GetRegisterResults() == null) return false;
			objectDictionary.Dispatch(this, ObjectDictionary.CommandKind.ReleaseMailbox, new object[] { slaveId });
			return true;
		}

		private static string FormatNetId(DN_EC_T_AOE_NETID netId)
		{
			// Writes the six NetId bytes in decimal, separated by the text from Mv(), in byte
			// order 0 to 5.
			return netId.aby[0] + Localization.Messages.Mv() + netId.aby[1] + Localization.Messages.Mv() + netId.aby[2] + Localization.Messages.Mv() + netId.aby[3] + Localization.Messages.Mv() + netId.aby[4] + Localization.Messages.Mv() + netId.aby[5];
		}

		private static DN_EC_T_AOE_NETID ParseNetId(string text)
		{
			// Needs at least six dot-separated parts, each a decimal 0 to 255. Fewer parts throw
			// IndexOutOfRangeException, bad numbers throw from byte.Parse, and any parts after the
			// sixth are ignored.
			string[] parts = text.Split(new char[] { '.' });
			byte[] bytes = new byte[] { byte.Parse(parts[0]), byte.Parse(parts[1]), byte.Parse(parts[2]), byte.Parse(parts[3]), byte.Parse(parts[4]), byte.Parse(parts[5]) };
			return new DN_EC_T_AOE_NETID() { aby = bytes };
		}

		public bool GetNetId(uint slaveId, out string netIdText)
		{
			ResetErrorState();
			netIdText = null;
			DN_EC_T_AOE_NETID netId;
			// The result of ReadObjectValue is unboxed as ushort, so it must be a boxed ushort,
			// and it is then widened to the uint the call expects.
			ECError result = BusService.GetAoeNetId((uint)(ushort)ReadObjectValue(slaveId), out netId);
			if (result == ECError.EC_E_NOERROR)
			{
				netIdText = FormatNetId(netId);
				return true;
			}
			ReportError(result, null);
			return false;
		}

		public bool SendAdsRequest(uint slaveId, string netIdText, ushort port, uint indexGroup, uint indexOffset, uint readLength, byte[] data, out uint bytesRead, out uint errorCode, out uint commandResult)
		{
			ResetErrorState();
			DN_EC_T_AOE_NETID netId = ParseNetId(netIdText);
			// Unlike the process-data calls, the ADS exchanges use the mailbox timeout setting.
			// Only this variant passes the NetId by reference.
			ECError result = BusService.ExchangeAoeRequest((uint)(ushort)ReadObjectValue(slaveId), ref netId, port, indexGroup, indexOffset, readLength, data, out bytesRead, out errorCode, out commandResult, GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout));
			if (result == ECError.EC_E_NOERROR) return true;
			ReportError(result, null);
			return false;
		}

		public bool SendAdsRequestSimple(uint slaveId, string netIdText, ushort port, uint indexGroup, uint indexOffset, uint length, byte[] data, out uint errorCode, out uint commandResult)
		{
			ResetErrorState();
			DN_EC_T_AOE_NETID netId = ParseNetId(netIdText);
			ECError result = BusService.SendAoeRequest((uint)(ushort)ReadObjectValue(slaveId), netId, port, indexGroup, indexOffset, length, data, out errorCode, out commandResult, GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout));
			if (result == ECError.EC_E_NOERROR) return true;
			ReportError(result, null);
			return false;
		}

		public bool SendAdsWrite(uint slaveId, string netIdText, ushort port, uint indexGroup, uint indexOffset, uint readLength, uint writeLength, byte[] data, out uint bytesRead, out uint errorCode, out uint commandResult)
		{
			ResetErrorState();
			DN_EC_T_AOE_NETID netId = ParseNetId(netIdText);
			ECError result = BusService.SendAoeCommand((uint)(ushort)ReadObjectValue(slaveId), netId, port, indexGroup, indexOffset, readLength, writeLength, data, out bytesRead, out errorCode, out commandResult, GetMailboxTimeout(EcDefaultSettings.MasterUnitMailboxTimeout));
			if (result == ECError.EC_E_NOERROR) return true;
			ReportError(result, null);
			return false;
		}

		public bool ResetRecorder(int channel, uint value)
		{
			ResetErrorState();
			// Only the upper bound is checked; a channel at or past Channels.Count returns false
			// without reporting an error.
			if (channel >= Channels.Count) return false;
			ECError result = Channels[channel].StartDaq(value);
			if (result == ECError.EC_E_NOERROR) return true;
			ReportError(result, null);
			return false;
		}

		public bool StartRecorder(int channel, uint value)
		{
			ResetErrorState();
			if (channel >= Channels.Count) return false;
			ECError result = Channels[channel].StopDaq(value);
			if (result == ECError.EC_E_NOERROR) return true;
			ReportError(result, null);
			return false;
		}

		public RecorderInfo GetRecorderInfo(int channel)
		{
			if (channel >= Channels.Count) return null;
			DN_EC_T_DAQ_REC_STATISTIC statistic;
			// Returns null both for an unknown channel and for a failed statistics query, and
			// neither case is reported.
			if (Channels[channel].GetDaqRecordStatistics(out statistic) == ECError.EC_E_NOERROR) return new RecorderInfo() { Started = statistic.bStarted, Cycles = statistic.qwCycles, Triggers = statistic.dwTriggers };
			return null;
		}

		public byte[] GetRecorderData(int channel)
		{
			if (channel >= GetCurrentScan().Dumps.Length) return null;
			if (GetCurrentScan().Dumps[channel].Variables == null) return null;
			if (channel >= Channels.Count) return null;
			// The buffer size is entry size times cycle count, so 16-byte entries over 1000 cycles
			// give 16000 bytes. The channel must exist in the current scan's Dumps, have
			// Variables, and exist in Channels.
			uint size = GetCurrentScan().Dumps[channel].MemoryInfo.DataEntrySize * GetCurrentScan().Dumps[channel].MemoryInfo.CycleCount;
			byte[] data = new byte[(int)size];
			if (Channels[channel].ReadDaqMemory(uint.MaxValue, data, size) == ECError.EC_E_NOERROR) return data;
			return null;
		}

		public string GetRecorderVariableText(int channel, byte[] data, RecorderVariable variable)
		{
			if (channel >= GetCurrentScan().Dumps.Length) return null;
			if (GetCurrentScan().Dumps[channel].Variables == null) return null;
			if (channel >= Channels.Count) return null;
			string text;
			// The variable is handed over only if GetValue returns a DN_EC_T_DAQ_MEMORY_VARIABLE;
			// otherwise null is passed. The text is limited to 512.
			if (Channels[channel].WriteDaqVariable(variable.GetValue() as DN_EC_T_DAQ_MEMORY_VARIABLE, data, out text, 512u) == ECError.EC_E_NOERROR)
			{
				return text;
			}
			return null;
		}

		private static DN_EC_LOG_LEVEL ToNativeLogLevel(EMasterLogLevel level)
		{
			switch (level)
			{
				case EMasterLogLevel.ESilent: return DN_EC_LOG_LEVEL.eEcLogLevel_Silent;
				case EMasterLogLevel.EAny: return DN_EC_LOG_LEVEL.eEcLogLevel_Any;
				case EMasterLogLevel.ECritical: return DN_EC_LOG_LEVEL.eEcLogLevel_Critical;
				case EMasterLogLevel.EError: return DN_EC_LOG_LEVEL.eEcLogLevel_Error;
				case EMasterLogLevel.EWarning: return DN_EC_LOG_LEVEL.eEcLogLevel_Warning;
				case EMasterLogLevel.EInfo: return DN_EC_LOG_LEVEL.eEcLogLevel_Info;
				case EMasterLogLevel.EInfoApi: return DN_EC_LOG_LEVEL.eEcLogLevel_InfoApi;
				case EMasterLogLevel.EVerbose: return DN_EC_LOG_LEVEL.eEcLogLevel_Verbose;
				case EMasterLogLevel.EVerboseCyc: return DN_EC_LOG_LEVEL.eEcLogLevel_VerboseCyc;
				// Any level not listed maps to silent.
				default: return DN_EC_LOG_LEVEL.eEcLogLevel_Silent;
			}
		}

		public uint GetDiagnosticCounter()
		{
			ResetErrorState();
			uint counter;
			ECError result = BusService.GetPerfCounter(0u, out counter);
			// Returns 0 both after a reported error and when the counter really is 0, so callers
			// cannot tell the two apart from the value alone.
			if (result == ECError.EC_E_NOERROR) return counter;
			ReportError(result, null);
			return 0U;
		}

		public List<PerfMeasInfo> GetPerfMeasurements(uint count)
		{
			ResetErrorState();
			DN_EC_T_PERF_MEAS_INFO[] infos;
			// Requests up to count measurements, starting at 0 with uint.MaxValue as the second
			// argument. It returns a new list on success, or null after reporting the error.
			ECError result = BusService.GetPerfMeasurementInfo(0u, uint.MaxValue, out infos, count);
			if (result == ECError.EC_E_NOERROR)
			{
				List<PerfMeasInfo> measurements = new List<PerfMeasInfo>();
				foreach (DN_EC_T_PERF_MEAS_INFO info in infos)
				{
					PerfMeasInfo measurement = new PerfMeasInfo()
					{
						BinCount = info.dwBinCountHistogram,
						Name = info.szName,
						Frequency = info.qwFrequency
					};
					measurements.Add(measurement);
				}
				return measurements;
			}
			ReportError(result, null);
			return null;
		}
	}
}
