using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Logger = EcResources.Logger;

namespace EcEniEngine
{
	/// <summary>
	/// The slave's device, its gateways, its own copy of the description data and the ways to
	/// create a slave for a device.
	/// </summary>
	public partial class EcEniSlave
	{
		private const string SciExtension = ".sci";

		/// <summary>
		/// Description data handed to SetEsiDataAsBytes; null until then.
		/// </summary>
		private byte[] m_EsiData;

		/// <summary>
		/// The object dictionary read from the description document, and the document it was read
		/// from; read again when the document changes.
		/// </summary>
		private EcInfoOd m_InfoOd;
		private XmlDocument m_InfoOdSource;

		/// <summary>
		/// The object dictionary (Profile/Dictionary) of the slave's description; null when the
		/// description has none.
		/// </summary>
		internal EcInfoOd GetInfoOd()
		{
			XmlDocument document = this.GetSlaveContext().EsiInfo.Document;
			if (document == null)
			{
				return null;
			}
			if (!object.ReferenceEquals(document, this.m_InfoOdSource))
			{
				this.m_InfoOdSource = document;
				this.m_InfoOd = null;
				XPathNavigator dictionary = document.CreateNavigator().SelectSingleNode("//Profile/Dictionary");
				if (dictionary != null)
				{
					var od = new EcInfoOd();
					od.DeserializeXml(new EcSerializationInfo { FileType = EcSerializationInfo.EFileType.EEsi, CurrentXmlSource = this.EsiFileName }, dictionary);
					this.m_InfoOd = od;
				}
			}
			return this.m_InfoOd;
		}

		/// <summary>
		/// Id of the ESI cache device the slave was created from (it tells apart devices of one
		/// identity in one file); null when it was not created from the cache.
		/// </summary>
		public int? DeviceId { get; internal set; }

		/// <summary>
		/// The slave as a description slave of its device's ESI device: identity and the device
		/// profile (number, channel count) of its description; null without device.
		/// </summary>
		public EcEniEngine.Xml.Esi.EcEsiConfigSlave EsiSlave
		{
			get
			{
				EcEniDevice device = this.Device;
				if (device == null)
				{
					return null;
				}
				var esiSlave = new EcEniEngine.Xml.Esi.EcEsiConfigSlave(device.EsiDevice);
				esiSlave.Id.VendorId = this.VendorId;
				esiSlave.Id.EsiFileName = this.EsiFileName;
				esiSlave.Information.ProductCode = this.ProductCode;
				esiSlave.Information.RevisionNo = this.RevisionNo;
				if (this.CoeData != null && this.CoeData.ProfileNo != EcEniSlaveCoe.EProfileNo.ENone)
				{
					esiSlave.Information.Profiles.Add(new EcEniEngine.Xml.Esi.EcEsiInfoProfile
					{
						ProfileNo = (EcEniEngine.Xml.Esi.EcEsiInfoProfileNo)(int)this.CoeData.ProfileNo,
						ChannelCount = this.CoeData.ChannelCount
					});
				}
				return esiSlave;
			}
		}

		/// <summary>
		/// The device whose network the slave belongs to; null once it left every network.
		/// </summary>
		public EcEniDevice Device
		{
			get
			{
				return EcEniDevice.FromDocument(this.GetEniDocument());
			}
		}

		public EcEniGatewayList Gateways
		{
			get;
			private set;
		}

		/// <summary>
		/// An empty slave of the device's network.
		/// </summary>
		internal EcEniSlave(EcEniDevice device) : this(device.Document, null, null)
		{
		}

		/// <summary>
		/// A slave of the device built from the description cache. With forTryOnly a slave whose
		/// description is not found is not created (null); a missing revision takes 0.
		/// </summary>
		public static EcEniSlave CreateSlave(EcEniDevice device, uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly)
		{
			if (Logger.InternalError.AssertArgument(device != null, "device can not be null"))
			{
				return null;
			}
			return EcEniSlave.CreateWithAddress(device.Document, vendorId, productCode, revisionNo, forTryOnly);
		}

		/// <summary>
		/// As above; a given description file is read instead of the cache.
		/// </summary>
		public static EcEniSlave CreateSlave(EcEniDevice device, uint vendorId, uint productCode, uint? revisionNo, string esiFileName, bool forTryOnly, EsiReferenceList infoReferences)
		{
			if (string.IsNullOrEmpty(esiFileName))
			{
				return EcEniSlave.CreateSlave(device, vendorId, productCode, revisionNo, forTryOnly);
			}
			if (Logger.InternalError.AssertArgument(device != null, "device can not be null"))
			{
				return null;
			}
			try
			{
				using (Stream stream = File.OpenRead(esiFileName))
				{
					return device.AppInstance.CreateEsiSlaveFromEsiFile(stream, esiFileName, vendorId, productCode, revisionNo.GetValueOrDefault(), infoReferences);
				}
			}
			catch (Exception)
			{
				return forTryOnly ? null : EcEniSlave.CreateSlave(device, vendorId, productCode, revisionNo, false);
			}
		}

		/// <summary>
		/// A new slave of the device with the description data of the given slave.
		/// </summary>
		public static EcEniSlave CreateSlaveFromEsiData(EcEniDevice device, EcEniSlave slave)
		{
			if (Logger.InternalError.AssertArgument(slave != null, "slave can not be null"))
			{
				return null;
			}
			return EcEniSlave.CreateSlaveFromEsiDataAsBytes(device, slave.GetEsiDataAsBytes(), false);
		}

		/// <summary>
		/// A slave of the device read back from GetEsiDataAsBytes data; null when the data cannot be
		/// read (with forTryOnly no error is reported then).
		/// </summary>
		public static EcEniSlave CreateSlaveFromEsiDataAsBytes(EcEniDevice device, byte[] esiData, bool forTryOnly)
		{
			if (device == null || esiData == null || esiData.Length == 0)
			{
				return null;
			}
			try
			{
				EcEniSlave slave = EcEniSlave.FromXmlCopy(device.Document, esiData);
				if (slave != null)
				{
					slave.m_EsiData = esiData;
				}
				return slave;
			}
			catch (Exception)
			{
				if (!forTryOnly)
				{
					device.Document.Master.Services.AddError(EcEniEngineCode.EErrCopySlaveFailed, new object[0]);
				}
				return null;
			}
		}

		/// <summary>
		/// Brings description data saved by an earlier version (the description cache of the
		/// slave's own engine file, as EcEniSlaveCacheSerializer writes it; its first entry is the
		/// slave) to the current form by reading it and writing the slave again; a cache without a
		/// readable entry is given back unchanged.
		/// </summary>
		public static byte[] UpgradeToV31(EcEniDevice device, byte[] esiData)
		{
			EcEniSlave slave = EcEniSlaveCacheSerializer.Deserialize(device.AppInstance, esiData).FirstOrDefault();
			if (slave == null)
			{
				return esiData;
			}
			return slave.SerializeToBytes();
		}

		/// <summary>
		/// The slave's description data: what SetEsiDataAsBytes last stored, otherwise the slave
		/// written as it is now.
		/// </summary>
		public byte[] GetEsiDataAsBytes()
		{
			if (this.m_EsiData != null)
			{
				return this.m_EsiData;
			}
			return this.SerializeToBytes();
		}

		public void SetEsiDataAsBytes(byte[] esiData)
		{
			this.m_EsiData = esiData;
		}

		/// <summary>
		/// A slave without description file (a fake slave) has nothing to reload from; every other
		/// slave needs its description in the cache.
		/// </summary>
		public bool CanReloadEsiData()
		{
			if (this.IsFakeEsiSlave)
			{
				return true;
			}
			EcEniDevice device = this.Device;
			if (device == null)
			{
				return false;
			}
			return EcEniSlave.CreateSlave(device, this.VendorId, this.ProductCode, this.RevisionNo, true) != null;
		}

		/// <summary>
		/// Reads the description data again; resetModulesCache also drops the cached module
		/// descriptions and their trained ids.
		/// </summary>
		public void ReloadEsiData(bool resetModulesCache)
		{
			EcEniDevice device = this.Device;
			if (resetModulesCache && device != null && device.AppInstance != null)
			{
				device.AppInstance.ClearModulesCache();
				device.AppInstance.EniEngine.GetEsiHandling().ClearAllTrainedModuleIds(true);
			}
			this.m_EsiData = null;
			this.ReloadEsiDefaults();
			if (device != null && device.AppInstance != null)
			{
				device.AppInstance.EsiSlaveCache.ReloadEsiData(this);
			}
		}

		/// <summary>
		/// True when the slave was made from a slave compatibility description file.
		/// </summary>
		public bool IsSci
		{
			get
			{
				return !string.IsNullOrEmpty(this.EsiFileName) && string.Equals(Path.GetExtension(this.EsiFileName), SciExtension, StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// Writes the slave's description to the file; false when it cannot be written.
		/// </summary>
		public bool ExportSci(string fileName)
		{
			try
			{
				using (XmlWriter writer = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = EcEniEngineDefaults.IndentXmlFiles }))
				{
					writer.WriteStartDocument();
					this.GetSlaveContext().EsiInfo.WriteTo(writer);
					writer.WriteEndDocument();
				}
				return true;
			}
			catch (Exception e)
			{
				Logger.LogManager.GlobalLogger.LogException(fileName, e);
				return false;
			}
		}

		/// <summary>
		/// Ethernet and hot connect ports are cabled; E-Bus and backplane ports are not.
		/// </summary>
		public bool IsPortTypeWithConnector(SlavePort port)
		{
			return port != null && (port.Type == SlavePort.PortType.EEthernet || port.Type == SlavePort.PortType.EHotConnect);
		}

		/// <summary>
		/// The cabled output ports of this slave that fit the input port (port A) of the given
		/// slave.
		/// </summary>
		public List<SlavePort> GetCompatibleOutputPortsWithConnector(EcEniSlave slave)
		{
			var ports = new List<SlavePort>();
			if (slave == null)
			{
				return ports;
			}
			SlavePort input = slave.Ports.FirstOrDefault(p => p.Name == SlavePort.PortName.EPortA);
			if (input == null)
			{
				return ports;
			}
			ports.AddRange(this.Ports.Where(p => p.IsOutput && this.IsPortTypeWithConnector(p) && p.Type == input.Type));
			return ports;
		}
	}
}
