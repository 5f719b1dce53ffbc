using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using App.Engine;
using App.Upgrade;
using EcEniEngine.Xsd.Generated;
using Localization;

namespace EcEniEngine.Xml.Eni
{
    /// <summary>
    /// Reads a configuration file into a device: an ENI written by the engine, a slave
    /// description (ESI with the device to add), or a list of mailbox init commands.
    /// </summary>
    public class EcEniImport
    {
        public enum EFormat
        {
            EUnknown,
            EEni,
            ESlaveDesc,
            EInitCmds
        }

        [Flags]
        public enum EFlags
        {
            EFlagNone = 0
        }

        public EcEniDevice Device { get; private set; }

        public EFlags Flags { get; set; }

        public EcEniImport(EcEniDevice device)
        {
            Device = device;
            Flags = EFlags.EFlagNone;
        }

        /// <summary>
        /// The format of the file, from its root element; EUnknown when the file cannot be read.
        /// </summary>
        public static EFormat GetImportFormat(string fileName)
        {
            // The whole file is loaded just to see its root; any load or parse error ends in
            // EUnknown.
            try
            {
                var document = new XmlDocument();
                document.Load(fileName);
                XmlElement root = document.DocumentElement;
                if (root == null)
                {
                    return EFormat.EUnknown;
                }
                // Order matters: the ENI roots are checked first, then the description root. Only
                // other roots are searched for init commands.
                if (root.LocalName == Messages.RootElement() || root.LocalName == Messages.Qm())
                {
                    return EFormat.EEni;
                }
                if (root.LocalName == typeof(EtherCATInfo).Name)
                {
                    return EFormat.ESlaveDesc;
                }
                // GetElementsByTagName searches all descendants, so an InitCmd element at any
                // depth marks an init command list.
                if (root.GetElementsByTagName(InitCmdElement).Count > 0)
                {
                    return EFormat.EInitCmds;
                }
            }
            catch (Exception)
            {
            }
            return EFormat.EUnknown;
        }

        /// <summary>
        /// Adds the slaves the file describes to the device.
        /// </summary>
        public bool ImportEni(string fileName, EFormat format)
        {
            if (EcResources.Logger.InternalError.AssertArgument(Device != null, "device is null"))
            {
                return false;
            }
            if (!File.Exists(fileName))
            {
                Device.AppInstance.EniEngine.Notify(EcEniEngineCode.EErrFileNotFound, fileName);
                return false;
            }

            try
            {
                // EInitCmds and EUnknown give false here; init command lists are read through
                // ImportInitCmdsFromBeckhoff.
                switch (format)
                {
                    case EFormat.EEni:
                        return ImportNetwork(fileName);
                    case EFormat.ESlaveDesc:
                        return ImportSlaveDescription(fileName);
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from either import is reported with its message and turns into
                // false.
                Device.AppInstance.EniEngine.Notify(EcEniEngineCode.EErrParsingEniFileFailed, fileName, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The engine reads the slaves with their topology; the slaves at the master are then moved
        /// into the device, each with the slaves below it.
        /// </summary>
        private bool ImportNetwork(string fileName)
        {
            var document = new XmlDocument();
            document.Load(fileName);
            // The engine reader works on a session; a device of a plain ENI file gets a session of
            // its own for the reading.
            CoreSession session = Device.AppInstance as CoreSession ?? new CoreSession(null, null);
            List<EcEniSlave> slaves = EniXmlSerializer.ReadSlavesFromXml(session, document);
            if (slaves == null)
            {
                Device.AppInstance.EniEngine.Notify(EcEniEngineCode.EErrParsingEniFileFailed, fileName, string.Empty);
                return false;
            }

            // Slaves whose parent is another non-root slave are skipped. Only those at the master,
            // or with no parent, are added.
            foreach (EcEniSlave slave in slaves)
            {
                // The cast throws InvalidCastException for a node of another type; ImportEni
                // catches it.
                TreeNode<EcEniSlave> parentNode = ((TreeNode<EcEniSlave>)slave.GetPhysicalNode()).Parent;
                if (parentNode != null && parentNode.Slave != null && !parentNode.Slave.IsRootSlave)
                {
                    continue;
                }
                Device.AddSlave(slave, true);
            }
            // Dependencies are verified once, after all slaves are in the device.
            Device.VerifyUpdateDependencies(true);
            return true;
        }

        /// <summary>
        /// Creates a slave of the first device the description lists.
        /// </summary>
        private bool ImportSlaveDescription(string fileName)
        {
            EcEniFile appInstance = Device.AppInstance;
            using (var stream = File.OpenRead(fileName))
            {
                EcEsiFile esiFile = appInstance.EsiManager.ParseEsiFile(stream, fileName, appInstance.LanguageTag);
                if (esiFile == null || esiFile.Vendor == null || esiFile.Devices.Count == 0)
                {
                    appInstance.EniEngine.Notify(EcEniEngineCode.EErrReadingEsiFileFailed, fileName);
                    return false;
                }
                // Only the first device is used; any others in the file are ignored.
                EcEsiFile.Device esiDevice = esiFile.Devices[0];
                // ParseEsiFile has read from the stream, so it is rewound for the second read of
                // the same file.
                stream.Position = 0;
                EcEniSlave slave = appInstance.CreateEsiSlaveFromEsiFile(stream, fileName, esiFile.Vendor.Id, esiDevice.ProductCode, esiDevice.RevisionNo, null);
                if (slave == null)
                {
                    return false;
                }
                return Device.AddSlave(Device.CopySlave(slave), false);
            }
        }

        /// <summary>
        /// nameof gives the member's name, "InitCmd", as the element name, so renaming the
        /// generated member changes what is searched.
        /// </summary>
        private const string InitCmdElement = nameof(DeviceTypeMailboxCoE.InitCmd);

        /// <summary>
        /// Reads the CoE and SoE init commands of a mailbox init command list. The elements follow
        /// the mailbox part of the slave description (CoE/InitCmd and SoE/InitCmd).
        /// </summary>
        public static bool ImportInitCmdsFromBeckhoff(string fileName, List<EcEniSlaveCoe.InitCmd> coeInitCmds, List<EcEniSlaveSoe.InitCmd> soeInitCmds)
        {
            if (EcResources.Logger.InternalError.AssertArgument(coeInitCmds != null && soeInitCmds != null, "init command list is null"))
            {
                return false;
            }
            try
            {
                var document = new XmlDocument();
                document.Load(fileName);
                foreach (XmlElement element in document.GetElementsByTagName(InitCmdElement).OfType<XmlElement>())
                {
                    // The parent element's name picks the protocol; an InitCmd under any other
                    // parent is skipped.
                    string protocol = element.ParentNode != null ? element.ParentNode.LocalName : string.Empty;
                    if (protocol == nameof(DeviceTypeMailbox.CoE))
                    {
                        var cmd = new EcEniSlaveCoe.InitCmd();
                        ReadTransitions(element, cmd);
                        // A missing child gives empty text to the hex parser.
                        cmd.Index = EcXmlUtility.ParseHexUInt32(ChildText(element, nameof(DeviceTypeMailboxCoEInitCmd.Index)));
                        cmd.SubIndex = EcXmlUtility.ParseHexUInt32(ChildText(element, nameof(DeviceTypeMailboxCoEInitCmd.SubIndex)));
                        cmd.Data = EcXmlUtility.ParseHexBinary(ChildText(element, nameof(DeviceTypeMailboxCoEInitCmd.Data)));
                        cmd.Comment = ChildText(element, nameof(DeviceTypeMailboxCoEInitCmd.Comment));
                        coeInitCmds.Add(cmd);
                    }
                    else if (protocol == nameof(DeviceTypeMailbox.SoE))
                    {
                        var cmd = new EcEniSlaveSoe.InitCmd();
                        ReadTransitions(element, cmd);
                        cmd.Idn = EcXmlUtility.ParseHexUInt32(ChildText(element, nameof(DeviceTypeMailboxSoEInitCmd.IDN)));
                        cmd.Chn = EcXmlUtility.ParseHexUInt32(ChildText(element, nameof(DeviceTypeMailboxSoEInitCmd.Chn)));
                        cmd.Data = EcXmlUtility.ParseHexBinary(ChildText(element, nameof(DeviceTypeMailboxSoEInitCmd.Data)));
                        cmd.Comment = ChildText(element, nameof(DeviceTypeMailboxSoEInitCmd.Comment));
                        soeInitCmds.Add(cmd);
                    }
                }
                // The counts include entries the lists held before the call.
                return coeInitCmds.Count > 0 || soeInitCmds.Count > 0;
            }
            catch (Exception)
            {
                // Commands added before an exception stay in the lists.
                return false;
            }
        }

        private static void ReadTransitions(XmlElement element, EcEniSlaveInitCmd cmd)
        {
            // Only direct Transition children are read, in document order.
            foreach (XmlElement transition in element.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == nameof(DeviceTypeMailboxCoEInitCmd.Transition)))
            {
                cmd.Transition.Add(EcEniSlaveInitCmd.ETransitionHelper.Parse(transition.InnerText.Trim()));
            }
        }

        private static string ChildText(XmlElement element, string name)
        {
            // The first direct child with the name wins; deeper elements are not searched.
            XmlElement child = element.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == name);
            return child == null ? string.Empty : child.InnerText.Trim();
        }
    }
}
