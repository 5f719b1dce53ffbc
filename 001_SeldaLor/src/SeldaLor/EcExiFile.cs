/*
 * Builds one XML document for a device by taking its generated or stored GenerateEni output and
 * appending an Extension element that carries serialized per-slave data. Generate checks its
 * arguments and then runs Write in four steps: load the application document, collect the slave
 * data, serialize it, and graft it under Extension, advancing a progress bar after each step. The
 * merged document is saved to a memory buffer with the configured encoding and indentation, and is
 * copied to the target stream only at the end. Any failure is reported through the engine's Notify
 * and turns into a false result. The nested ExtendedInfo classes define the shape that the
 * serializer writes.
 */
namespace SeldaLor
{
    using SeldaLor.Properties;
    using EcEniEngine;
    using EcResources;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using Logger = EcResources.Logger;
    using Resources = SeldaLor.Properties.Resources;

    /// <summary>
    /// Every call builds a fresh instance through Generate, so no state is carried from one
    /// generation to the next.
    /// </summary>
    public class EcExiFile
    {
        /// <summary>
        /// The constructor is private, so instances come only from the static Generate overloads.
        /// </summary>
        private EcExiFile()
        {
        }

        /// <summary>
        /// Writes the result to a file at fileName, which is created or overwritten, and returns
        /// true only when every step succeeded.
        /// </summary>
        public static bool Generate(EcDevice device, string fileName)
        {
            // A true result from the check means the precondition failed, so the call ends with
            // false before any file is opened.
            if (Logger.InternalError.Assert(device != null, "Precondition device != null"))
            {
                return false;
            }
            if (Logger.InternalError.Assert(!string.IsNullOrEmpty(fileName), "Precondition !string.IsNullOrEmpty(fileName)"))
            {
                return false;
            }
            EcExiFile file = new EcExiFile();
            return file.Write(device, fileName);
        }

        /// <summary>
        /// Writes to a stream the caller supplies; this overload leaves that stream open when it
        /// returns.
        /// </summary>
        public static bool Generate(EcDevice device, Stream stream)
        {
            if (Logger.InternalError.Assert(device != null, "Precondition device != null"))
            {
                return false;
            }
            // The stream is checked before the instance is created, so a rejected stream never
            // reaches Write.
            if (Logger.InternalError.AssertStreamArgument(stream, true, "Precondition stream"))
            {
                return false;
            }
            EcExiFile file = new EcExiFile();
            return file.Write(device, stream);
        }

        /// <summary>
        /// Owns the FileStream it opens and closes it in finally on every path, including a false
        /// result from the inner Write.
        /// </summary>
        private bool Write(EcDevice device, string fileName)
        {
            Stream stream = null;
            try
            {
                // FileMode.Create truncates an existing file, so a failed generation can still
                // leave an empty or partial file behind.
                stream = File.Open(fileName, FileMode.Create, FileAccess.Write);
                return this.Write(device, stream);
            }
            catch (Exception ex)
            {
                // Errors from opening the file arrive here, as do errors that escape the inner
                // Write, and each becomes a Notify call plus a false result.
                device.AppInstance.EniEngine.Notify(EcEniEngineCode.InternalError, new object[] { ex });
                return false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// The four steps run in order because each one needs the result of the one before it. The
        /// caller's stream receives bytes only in the final copy, so an early false leaves it
        /// untouched.
        /// </summary>
        private bool Write(EcDevice device, Stream stream)
        {
            // The writer is declared outside try so finally can close it. It wraps the in-memory
            // buffer, so closing it does not close the caller's stream.
            XmlTextWriter writer = null;
            try
            {
                // The bar is created with 4 steps and Update is called once after each of the four
                // stages. A false from Update stops generation and returns false.
                using (EcProgressBar bar = EcProgressBar.Create(4))
                {
                    XmlDocument doc = this.CreateApplicationDocument(device);
                    if (doc == null)
                    {
                        return false;
                    }
                    if (!bar.Update())
                    {
                        return false;
                    }
                    // Gathers per-slave settings before serialization. Slaves that fail here are
                    // reported and left out, and the overall write still goes on.
                    ExtendedInfo info = this.CreateExtendedInfo(device);
                    if (info == null)
                    {
                        return false;
                    }
                    if (!bar.Update())
                    {
                        return false;
                    }
                    // Serializing into a separate document lets its root's children be moved in as
                    // raw XML below. A missing root is treated as failure, because InnerXml is
                    // read from it.
                    XmlDocument document2 = this.CreateExtendedInfoDocument(info);
                    if ((document2 == null) || (document2.DocumentElement == null))
                    {
                        return false;
                    }
                    if (!bar.Update())
                    {
                        return false;
                    }
                    // Both new elements are created by doc, so they can be appended to it without
                    // importing them.
                    XmlElement newChild = doc.CreateElement("Extension");
                    XmlElement element2 = doc.CreateElement("PrivalixConfiguration");
                    newChild.AppendChild(element2);
                    // Only the children of the serialized root are copied, so the root element's
                    // own name never appears in the output. The content sits under
                    // Extension/PrivalixConfiguration.
                    element2.InnerXml = document2.DocumentElement.InnerXml;
                    // If the loaded document has no root, the Extension element is built but
                    // dropped, and the document is saved without it.
                    if (doc.DocumentElement != null)
                    {
                        doc.DocumentElement.AppendChild(newChild);
                    }
                    if (!bar.Update())
                    {
                        return false;
                    }
                    // Saving into memory first means an exception during Save leaves the target
                    // stream without any bytes.
                    MemoryStream stream2 = new MemoryStream();
                    // The EnhancedUtf8Support setting chooses between UTF-8 and Windows-1252 as
                    // the output byte encoding.
                    writer = EcEniEngineDefaults.EnhancedUtf8Support ? new XmlTextWriter(stream2, Encoding.GetEncoding("utf-8")) : new XmlTextWriter(stream2, Encoding.GetEncoding("Windows-1252"));
                    if (EcEniEngineDefaults.IndentXmlFiles)
                    {
                        writer.Formatting = System.Xml.Formatting.Indented;
                        // The indent count is the setting's length and the character is its first
                        // one, so "    " gives four spaces per level and " \t" gives two spaces.
                        // The setting must not be empty, because [0] is read.
                        writer.Indentation = EcEniEngineDefaults.IndentCharsForXmlFiles.Length;
                        writer.IndentChar = EcEniEngineDefaults.IndentCharsForXmlFiles[0];
                    }
                    doc.Save(writer);
                    // Save leaves the buffer positioned at its end, so it must be rewound or the
                    // copy would start there and read nothing.
                    stream2.Position = 0L;
                    EcXmlUtility.CopyStream(stream2, stream);
                    return true;
                }
            }
            catch (Exception ex)
            {
                device.AppInstance.EniEngine.Notify(EcEniEngineCode.InternalError, new object[] { ex });
                return false;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Returns the document the extension is attached to, or null when generation reports
        /// failure.
        /// </summary>
        private XmlDocument CreateApplicationDocument(EcDevice device)
        {
            MemoryStream stream = new MemoryStream();
            // Stored simulator ENI bytes take precedence, and GenerateEni is not called at all
            // when they exist.
            if (device.SettingsData.Settings.SimulatorEniFile != null)
            {
                stream = new MemoryStream(device.SettingsData.Settings.SimulatorEniFile);
            }
            else if (!device.GenerateEni(stream))
            {
                return null;
            }
            stream.Position = 0L;
            XmlDocument document = new XmlDocument();
            // With no resolver, external DTDs or entities named in either source are not fetched
            // while loading.
            document.XmlResolver = null;
            // Malformed XML throws here. The exception reaches the catch in Write, which reports
            // it and returns false.
            document.Load(stream);
            return document;
        }

        /// <summary>
        /// Round-trips the serialized ExtendedInfo through memory into a DOM so Write can read the
        /// inner XML of its root.
        /// </summary>
        private XmlDocument CreateExtendedInfoDocument(ExtendedInfo info)
        {
            MemoryStream stream = new MemoryStream();
            // The serializer writes into the stream from its start, which is why the position is
            // reset to 0 before loading.
            EcEniTypeSerializer.Instance.Serialize(stream, info, false);
            stream.Position = 0L;
            XmlDocument document = new XmlDocument();
            document.Load(stream);
            return document;
        }

        /// <summary>
        /// Always returns a non-null object. Its Slaves list is empty when no slave qualifies or
        /// every qualifying slave failed.
        /// </summary>
        private ExtendedInfo CreateExtendedInfo(EcDevice device)
        {
            ExtendedInfo info = new ExtendedInfo
            {
                Slaves = new List<ExtendedInfo.Slave>()
            };
            foreach (EcSlave slave in device.Slaves)
            {
                // A slave is included only when its ESI info is valid, it is not marked invisible,
                // and it has a non-empty ESI file name.
                if (slave.EniSlave.IsEsiInfoValid && (!slave.SettingsData.Settings.Invisible && !string.IsNullOrEmpty(slave.EniSlave.EsiFileName)))
                {
                    try
                    {
                        // The address is always requested here, so every emitted slave carries
                        // PhysAddr.
                        ExtendedInfo.Slave item = this.CreateExtendedSlave(slave, true);
                        if (item == null)
                        {
                            continue;
                        }
                        info.Slaves.Add(item);
                    }
                    catch (Exception message)
                    {
                        // One slave's failure is reported with its address and the exception
                        // message, and the loop goes on, so only that slave is left out.
                        slave.Device.AppInstance.EniEngine.Notify(EcEniEngineCode.InternalError, new object[] { String.Format(Resources.XChangingCreatingExiFileSlaveDataErrorX, slave.Address, message.Message) });
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// Maps one slave's simulator, CoE and identity settings onto a serializable Slave.
        /// Optional parts stay null, and null parts are not written as elements.
        /// </summary>
        private ExtendedInfo.Slave CreateExtendedSlave(EcSlave slave, bool addAddr)
        {
            ExtendedInfo.Slave slave2 = new ExtendedInfo.Slave
            {
                Info = new ExtendedInfo.Info()
            };
            slave2.PowerOff = slave.SimulatorData.Settings.PowerOff;
            slave2.Simulated = slave.SimulatorData.Settings.IsSimulated;
            // XmlSerializer reads a bool named PhysAddrSpecified as the flag that decides whether
            // PhysAddr is written. With addAddr false, the address is both zero and omitted.
            slave2.Info.PhysAddrSpecified = addAddr;
            slave2.Info.PhysAddr = addAddr ? ((uint)slave.Address) : 0;
            slave2.Info.VendorId = (int)slave.VendorId;
            slave2.Info.ProductCode = (int)slave.ProductCode;
            slave2.Info.RevisionNo = (int)slave.RevisionNo;
            // With the default offline EEPROM, the image is built from the slave's ESI data. If
            // that returns null, Eeprom stays unset and no Eeprom element is written.
            if (slave.SimulatorData.Settings.UseDefaultOfflineEeprom)
            {
                byte[] buffer = EcEsiToEeprom.CreateFromSlave(slave.EniSlave);
                if (buffer != null)
                {
                    slave2.Eeprom = new ExtendedInfo.Eeprom
                    {
                        ConfigData = CorrectByteString(EcXmlUtility.ToHexBinary(buffer))
                    };
                }
            }
            else
            {
                // Otherwise the stored EEPROM bytes are used. Both branches pass the hex text
                // through CorrectByteString.
                slave2.Eeprom = new ExtendedInfo.Eeprom
                {
                    ConfigData = CorrectByteString(EcXmlUtility.ToHexBinary(slave.SimulatorData.Settings.Eeprom))
                };
            }
            // A stored profile is attached only when the slave is not set to use the default
            // offline object dictionary.
            if (!slave.SimulatorData.Settings.UseDefaultOfflineOd)
            {
                slave2.Profile = slave.SimulatorData.Settings.Profile;
            }
            // The CoE block is written only for slaves whose ESI data supports CoE.
            if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoe))
            {
                slave2.Mailbox = new ExtendedInfo.Mailbox
                {
                    CoE = new ExtendedInfo.Coe()
                };
                // An unset nullable PdoConfig becomes false. PdoAssign comes from the ESI feature
                // check, not from a user setting.
                slave2.Mailbox.CoE.PdoConfig = slave.CoeData.Settings.PdoConfig.HasValue ? slave.CoeData.Settings.PdoConfig.Value : false;
                slave2.Mailbox.CoE.PdoAssign = slave.IsSupportedByEniSlave(EcEniSlave.EFeature.ECoePdoAssign);
                slave2.Mailbox.CoE.IgnoreDownloadError = slave.SimulatorData.Settings.IgnoreDownloadError;
            }
            // The whole ESC register dump goes into a single Register entry. Ado is never set, so
            // AdoSpecified stays false and no Ado is written.
            if (!slave.SimulatorData.Settings.UseNoRegister && (slave.SimulatorData.Settings.EscRegData != null))
            {
                slave2.Registers = new List<ExtendedInfo.Register>();
                ExtendedInfo.Register item = new ExtendedInfo.Register
                {
                    Data = EcXmlUtility.ToHexBinary(slave.SimulatorData.Settings.EscRegData)
                };
                slave2.Registers.Add(item);
            }
            // The previous-port link is written only when a custom one is configured, and it pairs
            // the previous slave's address with its port.
            if (slave.SimulatorData.Settings.CustomPreviousPort)
            {
                slave2.PortConnection = new ExtendedInfo.PortConnection();
                slave2.PortConnection.PhysAddr = slave.SimulatorData.Settings.PreviousAddr;
                slave2.PortConnection.Port = slave.SimulatorData.Settings.PreviousPort;
            }
            slave2.Application = new ExtendedInfo.Application();
            // When the selected run type equals the BackEndNone resource, the free-form
            // ApplicationName is used; otherwise the run type itself becomes the name. For
            // example, a run type other than BackEndNone is written as the name, and
            // ApplicationName is ignored.
            slave2.Application.Name = slave.SimulatorData.Settings.SelectedRunType.Equals(Resources.BackEndNone) ? slave.SimulatorData.Settings.ApplicationName : slave.SimulatorData.Settings.SelectedRunType;
            slave2.Application.Parameter = slave.SimulatorData.Settings.ApplicationParamter;
            return slave2;
        }

        /// <summary>
        /// Normalizes hex text by removing trailing filler and then appending one of two resource
        /// suffixes, chosen by whether an odd or even number of characters remains.
        /// </summary>
        private static string CorrectByteString(string value)
        {
            // Only lowercase 'f' is trimmed; uppercase 'F' stays. For example, "12ab0fff" becomes
            // "12ab0", and a string made only of 'f' becomes empty.
            value = value.TrimEnd(new char[] { 'f' });
            // "12ab0" has length 5, so InternalS0 is appended. "12ab" or an empty string has even
            // length, so InternalSzf is appended.
            if ((value.Length % 2) == 1)
            {
                value = value + Resources.InternalS0;
            }
            else
            {
                value = value + Resources.InternalSzf;
            }
            return value;
        }

        /// <summary>
        /// The serialized root type. Write keeps only its children, so the root element's own name
        /// does not reach the output file.
        /// </summary>
        public class ExtendedInfo
        {
            private List<ExtendedInfo.Slave> slavesField;

            /// <summary>
            /// Naming the list items "Slave" with XmlElement writes each entry as a repeated Slave
            /// element directly under the root, with no wrapping list element.
            /// </summary>
            [XmlElement(ElementName="Slave")]
            public List<ExtendedInfo.Slave> Slaves
            {
                get
                {
                    return this.slavesField;
                }
                set
                {
                    this.slavesField = value;
                }
            }

            /// <summary>
            /// Holds the application name and parameter chosen in CreateExtendedSlave, and is
            /// written as child elements of Slave.
            /// </summary>
            public class Application
            {
                private string nameField;
                private string parameterField;

                public string Name
                {
                    get
                    {
                        return this.nameField;
                    }
                    set
                    {
                        this.nameField = value;
                    }
                }

                public string Parameter
                {
                    get
                    {
                        return this.parameterField;
                    }
                    set
                    {
                        this.parameterField = value;
                    }
                }
            }

            /// <summary>
            /// CoE flags for a slave. All three are written as attributes on the CoE element, not
            /// as child elements.
            /// </summary>
            public class Coe
            {
                private bool pdoConfigField;
                private bool pdoAssignField;
                private bool ignoreDownloadErrorField;

                [XmlAttribute]
                public bool PdoConfig
                {
                    get
                    {
                        return this.pdoConfigField;
                    }
                    set
                    {
                        this.pdoConfigField = value;
                    }
                }

                [XmlAttribute]
                public bool PdoAssign
                {
                    get
                    {
                        return this.pdoAssignField;
                    }
                    set
                    {
                        this.pdoAssignField = value;
                    }
                }

                [XmlAttribute]
                public bool IgnoreDownloadError
                {
                    get
                    {
                        return this.ignoreDownloadErrorField;
                    }
                    set
                    {
                        this.ignoreDownloadErrorField = value;
                    }
                }
            }

            /// <summary>
            /// Holds the EEPROM image as hex text that has already passed through
            /// CorrectByteString.
            /// </summary>
            public class Eeprom
            {
                private string configDataField;

                public string ConfigData
                {
                    get
                    {
                        return this.configDataField;
                    }
                    set
                    {
                        this.configDataField = value;
                    }
                }
            }

            /// <summary>
            /// Identity data for a slave: the address plus vendor, product and revision numbers,
            /// written as child elements.
            /// </summary>
            public class Info
            {
                private bool physAddrSpecifiedField;
                private uint physAddrField;
                private int vendorIdField;
                private int productCodeField;
                private int revisionNoField;

                /// <summary>
                /// Marked XmlIgnore so it is never written itself; it only controls whether
                /// PhysAddr appears.
                /// </summary>
                [XmlIgnore]
                public bool PhysAddrSpecified
                {
                    get
                    {
                        return this.physAddrSpecifiedField;
                    }
                    set
                    {
                        this.physAddrSpecifiedField = value;
                    }
                }

                public uint PhysAddr
                {
                    get
                    {
                        return this.physAddrField;
                    }
                    set
                    {
                        this.physAddrField = value;
                    }
                }

                public int VendorId
                {
                    get
                    {
                        return this.vendorIdField;
                    }
                    set
                    {
                        this.vendorIdField = value;
                    }
                }

                public int ProductCode
                {
                    get
                    {
                        return this.productCodeField;
                    }
                    set
                    {
                        this.productCodeField = value;
                    }
                }

                public int RevisionNo
                {
                    get
                    {
                        return this.revisionNoField;
                    }
                    set
                    {
                        this.revisionNoField = value;
                    }
                }
            }

            /// <summary>
            /// Wrapper that gives the CoE element a Mailbox parent; CreateExtendedSlave creates it
            /// only for CoE-capable slaves.
            /// </summary>
            public class Mailbox
            {
                private EcExiFile.ExtendedInfo.Coe coEField;

                public EcExiFile.ExtendedInfo.Coe CoE
                {
                    get
                    {
                        return this.coEField;
                    }
                    set
                    {
                        this.coEField = value;
                    }
                }
            }

            /// <summary>
            /// Describes which port of which earlier slave this slave connects to. Port is text,
            /// and PhysAddr is an unsigned address.
            /// </summary>
            public class PortConnection
            {
                private string portField;
                private uint physAddrField;

                public string Port
                {
                    get
                    {
                        return this.portField;
                    }
                    set
                    {
                        this.portField = value;
                    }
                }

                public uint PhysAddr
                {
                    get
                    {
                        return this.physAddrField;
                    }
                    set
                    {
                        this.physAddrField = value;
                    }
                }
            }

            /// <summary>
            /// One register data block as hex text. Ado is optional through the AdoSpecified pair.
            /// </summary>
            public class Register
            {
                private bool adoSpecifiedField;
                private uint adoField;
                private string dataField;

                /// <summary>
                /// XmlSerializer reads this as the presence flag for Ado, so a false value leaves
                /// Ado out of the output.
                /// </summary>
                [XmlIgnore]
                public bool AdoSpecified
                {
                    get
                    {
                        return this.adoSpecifiedField;
                    }
                    set
                    {
                        this.adoSpecifiedField = value;
                    }
                }

                public uint Ado
                {
                    get
                    {
                        return this.adoField;
                    }
                    set
                    {
                        this.adoField = value;
                    }
                }

                public string Data
                {
                    get
                    {
                        return this.dataField;
                    }
                    set
                    {
                        this.dataField = value;
                    }
                }
            }

            /// <summary>
            /// One simulated slave as written under the root. PowerOff is an attribute, the other
            /// members are child elements, and members left null produce no element.
            /// </summary>
            public class Slave
            {
                private bool powerOffField;
                private EcExiFile.ExtendedInfo.Info infoField;
                private EcExiFile.ExtendedInfo.Eeprom eepromField;
                private List<EcExiFile.ExtendedInfo.Register> registersField;
                private XmlDocument profileField;
                private EcExiFile.ExtendedInfo.Mailbox mailboxField;
                private EcExiFile.ExtendedInfo.PortConnection portConnectionField;
                private bool simulatedField;
                private EcExiFile.ExtendedInfo.Application applicationField;

                [XmlAttribute]
                public bool PowerOff
                {
                    get
                    {
                        return this.powerOffField;
                    }
                    set
                    {
                        this.powerOffField = value;
                    }
                }

                public EcExiFile.ExtendedInfo.Info Info
                {
                    get
                    {
                        return this.infoField;
                    }
                    set
                    {
                        this.infoField = value;
                    }
                }

                public EcExiFile.ExtendedInfo.Eeprom Eeprom
                {
                    get
                    {
                        return this.eepromField;
                    }
                    set
                    {
                        this.eepromField = value;
                    }
                }

                public List<EcExiFile.ExtendedInfo.Register> Registers
                {
                    get
                    {
                        return this.registersField;
                    }
                    set
                    {
                        this.registersField = value;
                    }
                }

                /// <summary>
                /// Holds a whole XmlDocument taken from the settings, so the stored profile XML
                /// goes into the output under this member.
                /// </summary>
                public XmlDocument Profile
                {
                    get
                    {
                        return this.profileField;
                    }
                    set
                    {
                        this.profileField = value;
                    }
                }

                public EcExiFile.ExtendedInfo.Mailbox Mailbox
                {
                    get
                    {
                        return this.mailboxField;
                    }
                    set
                    {
                        this.mailboxField = value;
                    }
                }

                public EcExiFile.ExtendedInfo.PortConnection PortConnection
                {
                    get
                    {
                        return this.portConnectionField;
                    }
                    set
                    {
                        this.portConnectionField = value;
                    }
                }

                /// <summary>
                /// Unlike PowerOff, this flag has no XmlAttribute, so it is written as a child
                /// element.
                /// </summary>
                public bool Simulated
                {
                    get
                    {
                        return this.simulatedField;
                    }
                    set
                    {
                        this.simulatedField = value;
                    }
                }

                public EcExiFile.ExtendedInfo.Application Application
                {
                    get
                    {
                        return this.applicationField;
                    }
                    set
                    {
                        this.applicationField = value;
                    }
                }
            }
        }
    }
}
