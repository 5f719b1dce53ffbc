/*
 * Builds an XML description of the EtherCAT sub-devices in an EcDevice and writes it to a file.
 * Each ENI slave, taken in auto-increment address order, is matched to the device's own slave by
 * address. A fixed-parameter block is filled from both: identity, addresses, motion and sync
 * flags, and link-device ranges. The link-device entries for that node are grouped by PDO index
 * into PDO mappings. The whole tree goes to XmlSerializer. A failure either leaves as the
 * exception that ExitCodeUtility.CheckDS_ExitCode recognizes, or is replaced by a new exception
 * that is tagged as a version error before it is thrown.
 */
namespace Mileria.MNCForECATDataServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Serialization;
    using SeldaLor;
    using EcEniEngine;
    using EcViewModel;

    /// <summary>
    /// The ecc specification data management helper.
    /// </summary>
    public static class IntermediateDataHelper
    {
        /// <summary>
        /// Intermediate data export.
        /// </summary>
        /// <param name="exportFilePath">export file path.</param>
        /// <param name="ecDevice">Ec device.</param>
        public static void IntermediateDataExport(string exportFilePath, EcDevice ecDevice)
        {
            // Every exception raised inside this block reaches the catch at the end, including
            // those thrown deliberately by the checks below. That catch decides whether the
            // exception passes through or is replaced.
            try
            {
                // Master settings will not be processed.
                List<EcEniSlave> eniSubDevices = UnitExtendedParameterUtility.GetEniSlavesAutoIncrementAddressOrder(ecDevice);
                // Built once for the whole device. Each sub-device then filters this list by
                // SubDeviceNodeAddress, both for its address ranges and for its PDO mapping.
                List<UnitExtendedParameterUtility.LinkDeviceInfo> linkDeviceInfoList = UnitExtendedParameterUtility.LinkDeviceInfo.CreateLinkDeviceInfoList(ecDevice);

                IntermediateData iInterFileData = new IntermediateData();
                List<IntermediateDataSubDevice> subDevices = new List<IntermediateDataSubDevice>();
                foreach (EcEniSlave eniSubDevice in eniSubDevices)
                {
                    // The slave instance of the device itself is obtained by its address.
                    IntermediateDataSubDevice subDevice = new IntermediateDataSubDevice();
                    // Matches on Address, and the first slave with that address wins.
                    EcSlave ecSlave = ecDevice.Slaves.FirstOrDefault(x => x.Address == eniSubDevice.Address);
                    IntermediateDataSubDeviceFixedParam fixedParam = new IntermediateDataSubDeviceFixedParam();
                    fixedParam.CanOpenCompatible = true;
                    // A missing or empty axis-count property stops the whole export rather than
                    // skipping this device. The exception is tagged as a version error here, so
                    // the outer catch can recognize it.
                    if (!ecSlave.CustomProperties.ContainsKey(EcUtility.CustomPropertiesAxisCountKey) || string.IsNullOrEmpty(ecSlave.CustomProperties[EcUtility.CustomPropertiesAxisCountKey]))
                    {
                        EtherCATConfigurationException e = new EtherCATConfigurationException("Failed to ecc version compatible.");
                        ExitCodeUtility.SetDS_SepcifiedVersionError(e);
                        throw e;
                    }

                    string axisCount = ecSlave.CustomProperties[EcUtility.CustomPropertiesAxisCountKey];
                    // Compares the stored text with "0", so any other text enables the motion
                    // function, including "00" or a non-numeric value.
                    if (axisCount == 0.ToString())
                    {
                        fixedParam.EnableMotionFunction = false;
                    }
                    else
                    {
                        fixedParam.EnableMotionFunction = true;
                    }

                    fixedParam.EnableNetworkLabel = true;                                   // Fixed
                    fixedParam.VendorId = eniSubDevice.VendorId;
                    fixedParam.ProductCode = eniSubDevice.ProductCode;
                    fixedParam.Revision = eniSubDevice.RevisionNo;
                    fixedParam.NodeAddress = (ushort)eniSubDevice.Address;
                    fixedParam.AutoIncrementAddress = (ushort)eniSubDevice.AutoIncrementAddress;
                    IntermediateDataSubDeviceFixedParamRX rxInfo = new IntermediateDataSubDeviceFixedParamRX();
                    // uint.MaxValue in Point, FirstAddr and EndAddr marks a range as unused. RX,
                    // RY, LB and LW are always written this way; only RWr and RWw can carry real
                    // values.
                    rxInfo.Point = uint.MaxValue;
                    rxInfo.FirstAddr = uint.MaxValue;
                    rxInfo.EndAddr = uint.MaxValue;
                    fixedParam.RX = rxInfo;
                    IntermediateDataSubDeviceFixedParamRY ryInfo = new IntermediateDataSubDeviceFixedParamRY();
                    ryInfo.Point = uint.MaxValue;
                    ryInfo.FirstAddr = uint.MaxValue;
                    ryInfo.EndAddr = uint.MaxValue;
                    fixedParam.RY = ryInfo;
                    IntermediateDataSubDeviceFixedParamRWr rwrInfo = new IntermediateDataSubDeviceFixedParamRWr();
                    // RWr is built from link devices with code D that belong to this node address.
                    List<UnitExtendedParameterUtility.LinkDeviceInfo> rwr = linkDeviceInfoList.Where(x => (int)x.LinkDeviceCode == (int)UnitExtendedParameterUtility.LinkDeviceCode.D && x.SubDeviceNodeAddress == eniSubDevice.Address).ToList();
                    if (rwr.Count > 0)
                    {
                        // Example: D entries at LinkDeviceNo 100 with 4 points and at 104 with 2
                        // points give Point 6, FirstAddr 100 and EndAddr 105. EndAddr comes from
                        // the lowest number plus the summed points, not from the highest entry.
                        rwrInfo.Point = (uint)rwr.Sum(x => x.LinkDevicePoint);
                        rwrInfo.FirstAddr = rwr.Min(x => x.LinkDeviceNo);
                        rwrInfo.EndAddr = rwrInfo.FirstAddr + rwrInfo.Point - 1;
                    }
                    else
                    {
                        rwrInfo.Point = uint.MaxValue;
                        rwrInfo.FirstAddr = uint.MaxValue;
                        rwrInfo.EndAddr = uint.MaxValue;
                    }

                    fixedParam.RWr = rwrInfo;
                    IntermediateDataSubDeviceFixedParamRWw rwwInfo = new IntermediateDataSubDeviceFixedParamRWw();
                    // RWw is built from link devices with code W for this node, by the same
                    // sum-and-minimum rule as RWr.
                    List<UnitExtendedParameterUtility.LinkDeviceInfo> rww = linkDeviceInfoList.Where(x => (int)x.LinkDeviceCode == (int)UnitExtendedParameterUtility.LinkDeviceCode.W && x.SubDeviceNodeAddress == eniSubDevice.Address).ToList();
                    if (rww.Count > 0)
                    {
                        rwwInfo.Point = (uint)rww.Sum(x => x.LinkDevicePoint);
                        rwwInfo.FirstAddr = rww.Min(x => x.LinkDeviceNo);
                        rwwInfo.EndAddr = rwwInfo.FirstAddr + rwwInfo.Point - 1;
                    }
                    else
                    {
                        rwwInfo.Point = uint.MaxValue;
                        rwwInfo.FirstAddr = uint.MaxValue;
                        rwwInfo.EndAddr = uint.MaxValue;
                    }

                    fixedParam.RWw = rwwInfo;
                    IntermediateDataSubDeviceFixedParamLB lbInfo = new IntermediateDataSubDeviceFixedParamLB();
                    lbInfo.Point = uint.MaxValue;
                    lbInfo.FirstAddr = uint.MaxValue;
                    lbInfo.EndAddr = uint.MaxValue;
                    fixedParam.LB = lbInfo;
                    IntermediateDataSubDeviceFixedParamLW lwInfo = new IntermediateDataSubDeviceFixedParamLW();
                    lwInfo.Point = uint.MaxValue;
                    lwInfo.FirstAddr = uint.MaxValue;
                    lwInfo.EndAddr = uint.MaxValue;
                    fixedParam.LW = lwInfo;
                    // NetworkSync is 1 when distributed clocks are active for the slave, otherwise
                    // 0.
                    fixedParam.NetworkSync = eniSubDevice.DcData.DcActive ? (uint)1 : (uint)0;
                    fixedParam.StationSubID = 32768;                                         // Fixed
                    uint canProfileNum = 0;
                    // CanProfileNum is 402 when the ESI slave supports CiA402, otherwise 0.
                    if (UnitExtendedParameterUtility.IsSupportCiA402(eniSubDevice.EsiSlave))
                    {
                        canProfileNum = 402;
                    }

                    fixedParam.CanProfileNum = canProfileNum;
                    subDevice.FixedParam = fixedParam;
                    subDevice.FormName = eniSubDevice.Type;
                    subDevice.Name = eniSubDevice.Name;
                    // The GUID property follows the same rule as the axis count. A missing or
                    // empty GUID aborts the export with a version error.
                    if (!ecSlave.CustomProperties.ContainsKey(EcUtility.CustomPropertiesGuidKey) || string.IsNullOrEmpty(ecSlave.CustomProperties[EcUtility.CustomPropertiesGuidKey]))
                    {
                        EtherCATConfigurationException e = new EtherCATConfigurationException("Failed to ecc version compatible.");
                        ExitCodeUtility.SetDS_SepcifiedVersionError(e);
                        throw e;
                    }

                    subDevice.UnitGUID = ecSlave.CustomProperties[EcUtility.CustomPropertiesGuidKey];
                    List<IntermediateDataSubDevicePdo> subDevicePdos = new List<IntermediateDataSubDevicePdo>();
                    // Link-device entries of this node that share a PDO index become one PDO
                    // element. Groups and their entries keep the order in which they appear in
                    // linkDeviceInfoList.
                    foreach (var linkDevicesOfPdo in linkDeviceInfoList.Where(x => x.SubDeviceNodeAddress == eniSubDevice.Address).GroupBy(x => new { PdoIndex = x.Variable.Pdo.Index }).ToList())
                    {
                        IntermediateDataSubDevicePdo subDevicePdo = new IntermediateDataSubDevicePdo();
                        subDevicePdo.AxisID = 0;
                        // Direction and name are taken from the first entry of the group. An
                        // output PDO gives PDOConfig 0, and any other PDO gives 1.
                        subDevicePdo.PDOConfig = (ushort)(linkDevicesOfPdo.First().Variable.Pdo.IsOutput ? 0 : 1);
                        subDevicePdo.Name = linkDevicesOfPdo.First().Variable.Pdo.Name ?? string.Empty;
                        subDevicePdo.Index = (ushort)linkDevicesOfPdo.Key.PdoIndex;
                        // EntryCount is the number of link-device entries in the group, so it
                        // matches the length of Entries.
                        subDevicePdo.EntryCount = (ushort)linkDevicesOfPdo.Count();
                        List<IntermediateDataSubDevicePdoEntry> subDevicePdoEntries = new List<IntermediateDataSubDevicePdoEntry>();
                        foreach (var linkDevicesOfPdoEntrie in linkDevicesOfPdo)
                        {
                            IntermediateDataSubDevicePdoEntry subDevicePdoEntry = new IntermediateDataSubDevicePdoEntry();
                            subDevicePdoEntry.Index = (ushort)linkDevicesOfPdoEntrie.Variable.PdoEntry.Index;
                            subDevicePdoEntry.SubIndex = (byte)(linkDevicesOfPdoEntrie.Variable.PdoEntry.Subindex ?? 0);
                            subDevicePdoEntry.Name = linkDevicesOfPdoEntrie.Variable.PdoEntry.Name ?? string.Empty;
                            string datatype = linkDevicesOfPdoEntrie.Variable.PdoEntry.Datatype ?? string.Empty;
                            // Example: "ARRAY [0..3] OF BYTE" matches and yields Datatype "BYTE",
                            // IsArray true and ArrayCount 4. Any datatype that does not match is
                            // copied unchanged with ArrayCount 0, and a null datatype becomes an
                            // empty string.
                            string pattarnArray = @"^ARRAY\s+\[0\.\.(\d+)\]\s+OF\s+(\w+)$";
                            Match arrayMatch = Regex.Match(datatype, pattarnArray);
                            if (arrayMatch.Success)
                            {
                                subDevicePdoEntry.Datatype = arrayMatch.Groups[2].Value;
                                subDevicePdoEntry.IsArray = true;
                                // ushort.Parse throws when the upper bound does not fit in a
                                // ushort. The outer catch then reports it as a version error.
                                subDevicePdoEntry.ArrayCount = (ushort)(ushort.Parse(arrayMatch.Groups[1].Value) + 1);
                            }
                            else
                            {
                                subDevicePdoEntry.Datatype = datatype;
                                subDevicePdoEntry.IsArray = false;
                                subDevicePdoEntry.ArrayCount = 0;
                            }

                            subDevicePdoEntry.DataSize = linkDevicesOfPdoEntrie.VariableSize;
                            // The offset is measured from the start of the range that holds the
                            // entry. Example: a D entry at 103 with RWr.FirstAddr 100 gives Offset
                            // 3. Any code other than D is measured from RWw.FirstAddr.
                            if ((int)linkDevicesOfPdoEntrie.LinkDeviceCode == (int)UnitExtendedParameterUtility.LinkDeviceCode.D)
                            {
                                subDevicePdoEntry.Offset = linkDevicesOfPdoEntrie.LinkDeviceNo - subDevice.FixedParam.RWr.FirstAddr;
                            }
                            else
                            {
                                subDevicePdoEntry.Offset = linkDevicesOfPdoEntrie.LinkDeviceNo - subDevice.FixedParam.RWw.FirstAddr;
                            }

                            subDevicePdoEntries.Add(subDevicePdoEntry);
                        }

                        // An empty entry list is written as null rather than as an empty array.
                        // The same rule applies to the PDO mapping and to the sub-device list
                        // below.
                        if (subDevicePdoEntries.Count > 0)
                        {
                            subDevicePdo.Entries = subDevicePdoEntries.ToArray();
                        }
                        else
                        {
                            subDevicePdo.Entries = null;
                        }

                        subDevicePdos.Add(subDevicePdo);
                    }

                    if (subDevicePdos.Count > 0)
                    {
                        subDevice.PdoMapping = subDevicePdos.ToArray();
                    }
                    else
                    {
                        subDevice.PdoMapping = null;
                    }

                    subDevices.Add(subDevice);
                }

                if (subDevices.Count > 0)
                {
                    iInterFileData.SubDevices = subDevices.ToArray();
                }
                else
                {
                    iInterFileData.SubDevices = null;
                }

                // Only serialization and file errors receive the write-error code. The outer catch
                // then recognizes that code and passes the exception on.
                try
                {
                    // Save IntermediateData.
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(IntermediateData));
                    // StreamWriter creates the file at exportFilePath or overwrites an existing
                    // one. Disposing it at the end of the using block flushes the XML to disk.
                    using (var outputStream = new StreamWriter(exportFilePath))
                    {
                        xmlSerializer.Serialize((TextWriter)outputStream, iInterFileData);
                    }
                }
                catch
                {
                    EtherCATConfigurationException e = new EtherCATConfigurationException("Failed to save.");
                    ExitCodeUtility.SetDS_WriteError(e);
                    throw e;
                }
            }
            catch (Exception e)
            {
                // Exceptions that already carry a code recognized by CheckDS_ExitCode are rethrown
                // as they are. This keeps the version and write errors set above from being
                // relabelled.
                if (ExitCodeUtility.CheckDS_ExitCode(e))
                {
                    throw e;
                }

                // Any other failure, such as a missing slave or an unparsable array bound, is
                // reported as a version error. The original exception is not attached to the new
                // one.
                EtherCATConfigurationException ex = new EtherCATConfigurationException("Failed to ecc version compatible.");
                ExitCodeUtility.SetDS_SepcifiedVersionError(ex);
                throw ex;
            }
        }
    }
}
