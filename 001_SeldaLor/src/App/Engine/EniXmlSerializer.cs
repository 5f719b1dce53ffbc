using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using App.Diagnostics;
using App.Outline;
using EcEniEngine;
using EcResources.Logger;
using Topology;
using Messages = Localization.Messages;

namespace App.Engine
{
	/// <summary>
	/// Helper class for reading and writing an ENI. It has to be a non-static class since it holds changeable state
	/// during parsing
	/// </summary>
	internal class EniXmlSerializer
	{
		#region Properties

		private CoreSession project;
		private ConfigHandle network;

		internal CoreSession Project
		{
			get { return this.project; }
			private set { this.project = value; }
		}

		internal ConfigHandle Network
		{
			get { return this.network; }
			private set { this.network = value; }
		}

		#endregion

		#region Constructors

		private EniXmlSerializer(CoreSession project)
		{
			this.Project = project;
		}

		#endregion

		#region ENI file parsing

		/// <summary>
		/// Parses the gziped XML data into a list of EcEniSlaves.
		/// </summary>
		/// <param name="eni">The reference to the active ENI.</param>
		/// <param name="compressedXmlData">The gziped XML file data.</param>
		/// <returns>A list of all contained EcEniSlaves, or null when the data cannot be read.</returns>
		public static List<EcEniSlave> ReadSlavesFromBytes(CoreSession eni, byte[] compressedXmlData)
		{
			if (InternalError.Assert(eni != null, Messages.QK()))
			{
				return null;
			}
			if (InternalError.Assert(compressedXmlData != null, Messages.Qk()))
			{
				return null;
			}

			var eniEditRemoved = false;
			// Edit mode is switched on only for the duration of the parse and restored afterwards
			// if it was off.
			if (!eni.IsEditing)
			{
				eni.IsEditing = true;
				eniEditRemoved = true;
			}

			var parser = new EniXmlSerializer(eni);

			bool loaded;
			using (var gZipStream = new GZipStream(new MemoryStream(compressedXmlData), CompressionMode.Decompress))
			{
				loaded = parser.LoadFromStream(gZipStream);
			}

			parser.Project.Device.UpdateDependencies();
			if (eniEditRemoved)
			{
				eni.IsEditing = false;
			}

			return loaded ? parser.Network.Slaves.ToList() : null;
		}

		/// <summary>
		/// Parses the xml data and returns all contained Eni slaves.
		/// </summary>
		/// <param name="eni">The reference to the active ENI.</param>
		/// <param name="modifiedData">The ENI XML document.</param>
		/// <returns>A list of all contained EcEniSlaves.</returns>
		public static List<EcEniSlave> ReadSlavesFromXml(CoreSession eni, XmlDocument modifiedData)
		{
			if (InternalError.Assert(eni != null, Messages.QK()))
			{
				return null;
			}
			if (InternalError.Assert(modifiedData != null, Messages.Qk()))
			{
				return null;
			}

			using (var nodeReader = new XmlNodeReader(modifiedData))
			{
				// remember edit value in case the edit mode has to be set temporarily
				var eniEditRemoved = false;
				if (!eni.IsEditing)
				{
					eni.IsEditing = true;
					eniEditRemoved = true;
				}

				var parser = new EniXmlSerializer(eni);
				parser.LoadFromReader(nodeReader);

				parser.Project.Device.UpdateDependencies();
				if (eniEditRemoved)
				{
					eni.IsEditing = false;
				}

				return parser.Network.Slaves.ToList();
			}
		}

		/// <summary>
		/// Reads an ENI from the stream into a new network of the session; null when it holds no
		/// topology or cannot be read.
		/// </summary>
		internal static ConfigHandle LoadNetwork(CoreSession session, Stream stream)
		{
			var parser = new EniXmlSerializer(session);
			parser.LoadFromStream(stream);
			return parser.Network;
		}

		public static void SaveCompressed(CoreSession eni, Stream outputStream)
		{
			var writer = new XmlTextWriter(new GZipStream(outputStream, CompressionMode.Compress), Encoding.UTF8);

			WriteProject(eni, writer, false);

			// Closing the writer closes the GZipStream, which writes the gzip trailer and also
			// closes outputStream.
			writer.Close();
		}

		/// <summary>
		/// Generate the XML data of the first slave of the ENI
		/// </summary>
		/// <param name="eni">Eni object reference</param>
		/// <returns>byte[] containing the XML data</returns>
		public static byte[] SaveToBytes(CoreSession eni)
		{
			// MasterConfig needs at least one slave. Only the first one is written, with the icon
			// embedded.
			EcEniSlave masterSlave = eni.Device.Slaves[0];
			var stream = new MemoryStream();
			var writer = new XmlTextWriter(stream, Encoding.UTF8);
			WriteSlave(writer, masterSlave, true);

			writer.Close();
			// MemoryStream.ToArray still works after Close, so the bytes include everything the
			// writer flushed.
			return stream.ToArray();
		}

		/// <summary>
		/// Create an ENI XML document
		/// </summary>
		/// <returns>XmlDocument containing the ENI XML file data, or null if eni is null</returns>
		public static XmlDocument ToXmlDocument(CoreSession eni)
		{
			if (InternalError.Assert(eni != null, Messages.QL()))
			{
				return null;
			}

			var doc = new XmlDocument();
			// The navigator writer must be disposed so the content is committed into doc.
			using (var navigator = doc.CreateNavigator().AppendChild())
			{
				WriteProject(eni, navigator, false);
			}

			return doc;
		}

		/// <summary>
		/// Rebuilds the topology of the ENI port by port, renumbers the slaves and writes the result.
		/// </summary>
		/// <param name="eni">The reference to the ENI object.</param>
		/// <param name="writer">The XML writer.</param>
		/// <param name="embedIcon">Passed on to the XML output.</param>
		public static void WriteProject(CoreSession eni, XmlWriter writer, bool embedIcon = false)
		{
			if (InternalError.Assert(eni != null, Messages.QL()))
			{
				return;
			}
			if (InternalError.Assert(writer != null, Messages.Ql()))
			{
				return;
			}

			var eniEditRemoved = false;
			if (!eni.IsEditing)
			{
				eni.IsEditing = true;
				eniEditRemoved = true;
			}

			var parser = new EniXmlSerializer(eni);
			parser.Network = ConfigHandle.Create(eni);

			var orderedSlaves = eni.Device.Slaves.OrderBy(s => s.Type).ToArray();

			var slaves = new List<EcEniSlave>();
			// The order here decides attach order. First come slaves with at least three ports, an
			// Ethernet input and only Ethernet or EBus ports. Then two-port all-EBus slaves, then
			// two-port all-Ethernet slaves, then all the rest. Each group keeps the Type order.
			slaves.AddRange(
				orderedSlaves.Where(
					s => s.Ports.Count >= 3 && s.IsInputPortTypeEthernet() &&
						 s.Ports.All(
							 p => p.Type == EcEniSlave.SlavePort.PortType.EEthernet ||
								  p.Type == EcEniSlave.SlavePort.PortType.EEbus)));
			slaves.AddRange(
				orderedSlaves.Where(
					s => s.Ports.Count == 2 && s.Ports.All(p => p.Type == EcEniSlave.SlavePort.PortType.EEbus)));
			slaves.AddRange(
				orderedSlaves.Where(
					s => s.Ports.Count == 2 && s.Ports.All(p => p.Type == EcEniSlave.SlavePort.PortType.EEthernet)));
			// ToList takes a snapshot before AddRange runs. The filter reads slaves, and without
			// the snapshot that list would grow while its own filter is still going through it.
			// Matching by reference means every slave not picked by the three groups above is
			// added once.
			slaves.AddRange(
				orderedSlaves.Where(s => slaves.All(other => !ReferenceEquals(other, s))).ToList());

			parser.Network = ConfigHandle.Create(eni);

			if (slaves.Count > 0)
			{
				var firstSlave = slaves[0];
				CheckMasterPortPhysics(parser.Network.RootSlave, firstSlave);
			}

			// attach the slaves to the topology, retrying those whose parent is not yet present
			for (var pass = 0; pass < 10; pass++)
			{
				var remaining = new List<EcEniSlave>();
				foreach (var slave in slaves)
				{
					// A slave whose vendor, product and revision are all zero is skipped on every
					// pass and is never retried.
					if (slave.VendorId != 0u || slave.ProductCode != 0u || slave.RevisionNo != 0u)
					{
						// The root is a candidate too, so a slave can attach directly to the
						// master.
						var candidates = new List<EcEniSlave> { parser.Network.RootSlave };
						candidates.AddRange(parser.Network.AllSlaves);

						bool insertAfter;
						EcEniSlave target;
						EcEniSlave.SlavePort.PortName portName;
						if (!ConfigHandle.FindInsertPosition(candidates, slave, out insertAfter, out target, out portName))
						{
							remaining.Add(slave);
						}
						else
						{
							// A copy is inserted so the slaves in eni.Configuration are left
							// untouched. If Copy returns null, the slave is neither inserted nor
							// retried.
							var copy = slave.Copy();
							if (copy != null)
							{
								if (insertAfter)
								{
									target.InsertAfterSlave(copy, portName, false);
								}
								else
								{
									target.AppendSlave(copy, portName, false);
								}
								// Relations are applied and the tree refreshed after each insert,
								// so that the next FindInsertPosition finds this slave in
								// AllSlaves.
								parser.Network.ApplyRelations();
								parser.Network.Refresh(false);
							}
						}
					}
				}

				if (remaining.Count == 0)
				{
					break;
				}
				slaves = remaining;
			}

			uint address = 0u;
			var allSlaves = parser.Network.AllSlaves.ToArray();
			foreach (var slave in allSlaves)
			{
				// Addresses are 1-based and contiguous in AllSlaves order. For example, three
				// slaves get 1, 2 and 3. The default name is generated after the new address is
				// set.
				slave.Address = address = address + 1u;
				slave.GenerateDefaultSlaveName();
			}

			parser.WriteXml(writer, embedIcon);
			if (eniEditRemoved)
			{
				eni.IsEditing = false;
			}

			InternalError.DebugAssert(eni.Device.Slaves.Count() == allSlaves.Length, Messages.QM());
		}

		public void WriteXml(XmlWriter writer, bool embedIcon)
		{
			if (InternalError.AssertArgument(writer != null, Messages.HG()))
			{
				return;
			}

			writer.WriteStartDocument();
			writer.WriteStartElement(Messages.Qm());

			if (this.Network != null)
			{
				// Pending changes are committed before writing so that they appear in the output.
				this.Network.Commit();
			}

			// header
			writer.WriteStartElement(Messages.LO());
			this.WriteHeader(writer, this.Project.Master.Context.Header);
			writer.WriteEndElement();

			writer.WriteStartElement(Messages.Lo());
			writer.WriteEndElement();

			if (this.Network != null)
			{
				WriteTopology(this.Network, writer);
			}

			writer.WriteEndElement();
		}

		private void WriteHeader(XmlWriter writer, EniHeader header)
		{
			header.Write(writer);
		}

		public bool LoadFromStream(Stream stream)
		{
			try
			{
				using (var reader = new XmlTextReader(stream))
				{
					// External DTDs and entities are not resolved while reading.
					reader.XmlResolver = null;
					reader.MoveToContent();
					// Any exception during reading makes the method return false instead of
					// throwing.
					return this.LoadFromReader(reader);
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		public bool LoadFromReader(XmlReader reader)
		{
			if (InternalError.AssertArgument(reader != null, Messages.LN()))
			{
				return false;
			}

			var esiContext = new EsiContext();
			esiContext.ReadMode = EsiContext.XmlReadMode.Parsing;
			esiContext.Source = Messages.N();
			esiContext.SeverityOverrides = this.Project.SeverityOverrides;

			// If the document has no topology element, Network stays null and WriteXml later skips
			// the topology.
			this.Network = null;

			reader.MoveToContent();
			var eniOK = true;
			while (reader.Read() && eniOK)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					var name = reader.Name;
					if (name == Messages.LO())
					{
						// parse the xml header
						var headerNodeReader = new XPathDocument(reader.ReadSubtree()).CreateNavigator();
						headerNodeReader = headerNodeReader.SelectSingleNode(Messages.Lp());
						this.Project.Master.Context.Header.Parse(esiContext, headerNodeReader);
					}
					else if (name == Messages.LP())
					{
						this.Network = ReadTopology(esiContext, reader, this);
					}

					// While profiling, reading stops after the first element and Network is not
					// committed.
					if (ProfileScope.IsProfiling())
					{
						eniOK = false;
					}
				}
			}

			if (!ProfileScope.IsProfiling() && this.Network != null)
			{
				this.Network.Commit();
			}

			return eniOK;
		}

		#endregion

		#region XML Topology Parsing

		/// <summary>
		/// Parse the topology information.
		/// </summary>
		/// <param name="esiContext">The parsing context.</param>
		/// <param name="reader">The XML reader positioned on the topology element.</param>
		/// <param name="parentParser">The parser owning the project.</param>
		/// <returns>The parsed topology, or null if an argument is missing</returns>
		private static ConfigHandle ReadTopology(
			EsiContext esiContext, XmlReader reader, EniXmlSerializer parentParser)
		{
			if (InternalError.AssertArgument(reader != null && parentParser != null, null))
			{
				return null;
			}

			var name = reader.GetAttribute(Messages.Cb());

			var scope = parentParser.Project.Master.CreateSession();
			// Slaves parsed from here on are resolved in the new session created for this
			// topology.
			esiContext.Scope = scope;

			var topology = new ConfigHandle(parentParser.Project.GetConfigHandle().Master, scope, parentParser.Project);
			topology.Name = name;

			var slaves = new List<EcEniSlave>();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement &&
					reader.Name.Equals(Messages.LP()))
				{
					break;
				}

				if (reader.NodeType == XmlNodeType.Element &&
					reader.Name.Equals(Messages.HR()))
				{
					var nodeReader = new XPathDocument(reader.ReadSubtree()).CreateNavigator();
					nodeReader = nodeReader.SelectSingleNode(Messages.HR());
					var slave = ReadSlave(esiContext, topology, nodeReader);

					// only add the slave if it has valid information
					if (EcEniEngineDefaults.ProcessSlavesWithValidEsiInfo || slave != null)
					{
						// does the first slave have an EBus port A?
						if (slaves.Count == 0)
						{
							var portA = slave.Ports.FirstOrDefault(p => p.Name == EcEniSlave.SlavePort.PortName.EPortA);
							if (portA != null && portA.Type == EcEniSlave.SlavePort.PortType.EEbus)
							{
								topology.RootSlave.ParsePortPhysics(Messages.QN());
							}
						}

						slaves.Add(slave);
					}
				}
			}

			// add slaves, attaching them to already added relatives where possible
			if (slaves.Count > 0)
			{
				// The next free address follows the highest parsed one. Addresses 1, 2 and 5 give
				// 6.
				topology.SetNextAddress(slaves.Max(s => s.GetSlaveContext().Configuration.Address) + 1u);
				var slavesAdded = new List<EcEniSlave>();
				foreach (var slave in slaves)
				{
					// Slaves with empty port physics are never added to the topology.
					if (!String.IsNullOrEmpty(slave.PortPhysics))
					{
						var added = false;
						// The most recently added slave is tried first, walking backwards. If none
						// accepts the slave, it becomes a new root-level slave after the master
						// port physics is checked.
						for (var i = slavesAdded.Count - 1; i >= 0; --i)
						{
							if (topology.TryAttachSlave(slavesAdded[i], null, slave, false))
							{
								topology.Refresh(false);
								slavesAdded.Add(slave);
								added = true;
								break;
							}
						}

						if (!added)
						{
							CheckMasterPortPhysics(topology.RootSlave, slave);

							slavesAdded.Add(slave);
							topology.TryAttachSlave(topology.RootSlave, null, slave, false);
							topology.Refresh(false);
						}
					}
				}
			}

			topology.ApplyRelations();
			return topology;
		}

		private static void CheckMasterPortPhysics(
			EcEniSlave root, EcEniSlave slaveToAdd)
		{
			// missing master port-physics?
			if (root.IsRootSlave)
			{
				// The physics is set only when root is the root slave. An EBus port A gives the
				// generic physics, a hot-connect port A gives the other one, and any other port A
				// leaves it unchanged.
				var portA = slaveToAdd.Ports.FirstOrDefault(p => p.Name == EcEniSlave.SlavePort.PortName.EPortA);
				if (portA != null && portA.Type == EcEniSlave.SlavePort.PortType.EEbus)
				{
					// fill in generic master port-physics
					root.ParsePortPhysics(Messages.QN());
					return;
				}

				if (portA != null && portA.Type == EcEniSlave.SlavePort.PortType.EHotConnect)
				{
					root.ParsePortPhysics(Messages.Qn());
				}
			}
		}

		internal static EcEniSlave ReadSlave(EsiContext esiContext, ConfigHandle topology, XPathNavigator slaveNavigator)
		{
			var identificationNavigator = slaveNavigator.SelectSingleNode(Messages.LO());
			// The slave's context belongs to the topology's project (its module lists are cached
			// there).
			esiContext.Master = topology.Master;
			var slaveContext = Context.Parse(esiContext, identificationNavigator);
			// A null context means the identification is invalid. The slave is skipped unless the
			// flag allows processing it anyway; then it is built from an empty context.
			if (!EcEniEngineDefaults.ProcessSlavesWithValidEsiInfo && slaveContext == null)
			{
				return null;
			}

			var baggageNavigator = slaveNavigator.SelectSingleNode(Messages.Lo());
			var slave = EcEniSlave.CreateFromContext(topology, slaveContext);
			ReadSlaveBaggage(slave, baggageNavigator);

			// update the ESI file path from the cache
			if (slaveContext != null && !string.IsNullOrEmpty(slaveContext.File.Path))
			{
				var revision = slaveContext.EsiInfo.Limit;
				var deviceRow = EcEniEngine.EcEsiCache.GetInstance().FindDevice(
					slaveContext.File.Id,
					slaveContext.EsiInfo.Index,
					(uint)(revision.HasValue ? (int)revision.Value : 0));
				if (deviceRow != null)
				{
					var filePath = deviceRow.FileRow != null ? deviceRow.FileRow.FileName : null;
					// The cached path replaces the stored one only when they differ. A device not
					// found in the cache keeps its path.
					if (filePath != null && !slaveContext.File.Path.Equals(filePath))
					{
						slaveContext.File.Path = filePath;
					}
				}
			}

			return slave;
		}

		private static void ReadSlaveBaggage(EcEniSlave slave, XPathNavigator baggageNavigator)
		{
			if (InternalError.AssertArgument(baggageNavigator != null, null))
			{
				return;
			}

			// icon transferred as base64 in the xml file
			var iconNavigator = baggageNavigator.SelectSingleNode(Messages.LQ());
			if (iconNavigator != null)
			{
				// The icon is set only when the base64 decodes to bytes, otherwise the existing
				// icon is kept.
				var iconAsBytes = EniFileWriter.FromBase64(iconNavigator.Value);
				if (iconAsBytes != null)
				{
					slave.IconAsBytes = iconAsBytes;
				}
			}
		}

		/// <summary>
		/// Serializes the topology.
		/// </summary>
		/// <param name="topology">The topology object to serialize. Can't be null.</param>
		/// <param name="writer">The reference to the XML writer object. Can't be null.</param>
		private static void WriteTopology(ConfigHandle topology, XmlWriter writer)
		{
			writer.WriteStartElement(Messages.LP());
			writer.WriteAttributeString(Messages.Cb(), topology.Name);
			foreach (var slaveToSerialize in topology.Slaves)
			{
				// The root slave stands for the master and is left out of the output.
				if (!slaveToSerialize.IsRootSlave)
				{
					WriteSlave(writer, slaveToSerialize, false);
				}
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Serializes the slave.
		/// </summary>
		/// <param name="writer">The XML writer object used in serialization. Can't be null.</param>
		/// <param name="slaveToSerialize">The slave object to serialize. Can't be null.</param>
		/// <param name="embedIcon">if set to true embed the icon.</param>
		public static void WriteSlave(
			XmlWriter writer, EcEniSlave slaveToSerialize, bool embedIcon = false)
		{
			if (InternalError.AssertArgument(writer != null, null))
			{
				return;
			}

			// With embedIcon set, the icon goes into the slave context and a separate wrapper
			// element is written with no baggage. Otherwise the icon is written as base64 in the
			// baggage.
			if (embedIcon)
			{
				slaveToSerialize.GetSlaveContext().SetIconAsBytes(slaveToSerialize.IconAsBytes);
				writer.WriteStartElement(Messages.QO());
				slaveToSerialize.GetSlaveContext().Serialize(writer, embedIcon);
				writer.WriteEndElement();
				return;
			}

			// normal output of slave config
			writer.WriteStartElement(Messages.HR());

			// device identification
			writer.WriteStartElement(Messages.LO());
			slaveToSerialize.GetSlaveContext().Serialize(writer, false);
			writer.WriteEndElement();

			// device baggage
			WriteSlaveBaggage(slaveToSerialize, writer);

			writer.WriteEndElement();
		}

		private static void WriteSlaveBaggage(EcEniSlave deviceToSerialize, XmlWriter writer)
		{
			writer.WriteStartElement(Messages.Lo());

			// icon transferred as base64 in the xml file
			var iconAsBytes = deviceToSerialize.IconAsBytes;
			// No icon element is written when there is no icon.
			if (iconAsBytes != null)
			{
				writer.WriteElementString(Messages.LQ(), EniFileWriter.ToBase64(iconAsBytes));
			}

			writer.WriteEndElement();
		}

		#endregion
	}
}
