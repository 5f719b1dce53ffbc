using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Linq;

namespace EcEniEngine
{
	public partial class EcEsiFile
	{
		private static IEcDataIo GlobalIoManager
		{
			get
			{
				return EcEniFile.GlobalIoManager;
			}
		}

		private EcEniEngineApp EniEngine 
		{ 
			get; 
			set; 
		}

		private string EsiName 
		{ 
			get; 
			set; 
		}

		private string EsiLanguageTag 
		{ 
			get; 
			set; 
		}

		private EcEsiManagerEsiReferenceHandler EsiReferenceHandler 
		{ 
			get; 
			set; 
		}

		private EsiReferenceList InfoReferences 
		{ 
			get; 
			set; 
		}

		public EcEsiFile.VendorData Vendor
		{
			get;
			private set;
		}

		public List<EcEsiFile.Group> Groups
		{
			get;
			private set;
		}

		public List<EcEsiFile.Device> Devices
		{
			get;
			private set;
		}

		public List<string> References
		{
			get;
			private set;
		}

		private EcSchemaParserFacade SchemaParser 
		{ 
			get; 
			set; 
		}

		private EcSerializationInfo Si 
		{ 
			get; 
			set; 
		}

		public EcEsiFile(EcEniEngineApp eniEngine, string esiName, string esiLanguageTag, EcEsiManagerEsiReferenceHandler esiReferenceHandler, EsiReferenceList infoReferences = null)
		{
			// Each failed argument check returns early, leaving the properties unset and Init not
			// run, so Vendor, Groups, Devices and References stay null.
			if (EcResources.Logger.InternalError.AssertArgument(!(eniEngine == null), EcEsiFile.Resources.EniEngine))
			{
				return;
			}
			if (EcResources.Logger.InternalError.AssertArgument(!string.IsNullOrEmpty(esiName), EcEsiFile.Resources.EsiName))
			{
				return;
			}
			if (EcResources.Logger.InternalError.AssertArgument(!string.IsNullOrEmpty(esiLanguageTag), EcEsiFile.Resources.EsiLanguageTag))
			{
				return;
			}
			this.EniEngine = eniEngine;
			this.EsiName = esiName;
			this.EsiLanguageTag = esiLanguageTag;
			this.EsiReferenceHandler = esiReferenceHandler;
			this.InfoReferences = infoReferences;
			this.SchemaParser = new EcSchemaParserFacade();
			this.Init();
		}

		private void HandleFnoVendorStart(XmlReader reader, EcEsiFile.ParserState state)
		{
			// End elements reach this handler too, because the caller forwards both starts and
			// ends. Only the start reads the id and name.
			state.NodeType = ((reader.NodeType == XmlNodeType.Element) ? EcEsiFile.ParserState.XmlNodeType.VendorStart : EcEsiFile.ParserState.XmlNodeType.VendorEnd);
			if (reader.NodeType != XmlNodeType.Element)
			{
				return;
			}
			string attribute = reader.GetAttribute(EcEsiFile.Resources.FileVersion);
			reader.ReadToDescendant(EcEsiFile.Resources.Id);
			uint num = EcXmlUtility.ParseHexInt(reader.ReadString(), null, null);
			this.Vendor.Id = num;
			reader.ReadToNextSibling(EcEsiFile.Resources.Name);
			this.Vendor.Name = reader.ReadString();
			int fileVersion;
			// A missing or non-numeric file version leaves FileVersion at its previous value,
			// which after Init is 0.
			if (!string.IsNullOrEmpty(attribute) && int.TryParse(attribute, out fileVersion))
			{
				this.Vendor.FileVersion = fileVersion;
			}
		}

		private void HandleFnoGroupsGroupStart(XmlReader reader, EcEsiFile.ParserState state)
		{
			state.NodeType = ((reader.NodeType == XmlNodeType.Element) ? EcEsiFile.ParserState.XmlNodeType.GroupsGroupStart : EcEsiFile.ParserState.XmlNodeType.GroupsGroupEnd);
			if (reader.NodeType != XmlNodeType.Element)
			{
				return;
			}
			reader.ReadToDescendant(EcEsiFile.Resources.GroupType);
			string groupId = reader.ReadString();
			// A group id that was already seen reuses the existing group, so a duplicate keeps its
			// first description and only becomes the current group again.
			EcEsiFile.Group group = this.Groups.FirstOrDefault((EcEsiFile.Group g) => g.Id == groupId);
			if (group == null)
			{
				group = new EcEsiFile.Group
				{
					Id = groupId
				};
				string description = null;
				// Scans the sibling names after the group type. The first name with a language tag
				// is used as a fallback, and a name whose tag equals the ESI language wins and
				// ends the scan. Names without a tag are never used, so the description can stay
				// null.
				while (reader.ReadToNextSibling(EcEsiFile.Resources.Name))
				{
					string attribute = reader.GetAttribute(EcEsiFile.Resources.LanguageTagAttribute);
					string value = reader.ReadString();
					if (!string.IsNullOrEmpty(attribute))
					{
						if (description == null)
						{
							description = value;
						}
						if (attribute.Equals(this.EsiLanguageTag))
						{
							description = value;
							break;
						}
					}
				}
				group.Description = description;
				this.Groups.Add(group);
			}
			state.CurrentGroup = group;
		}

		private void HandleFnoDevices(XmlReader reader, EcEsiFile.ParserState state)
		{
			state.NodeType = ((reader.NodeType == XmlNodeType.Element) ? EcEsiFile.ParserState.XmlNodeType.DevicesStart : EcEsiFile.ParserState.XmlNodeType.DevicesEnd);
		}

		/// <summary>
		/// Only elements at depth 3 start a device, so same-named elements nested deeper are
		/// ignored. The index counter still advances for every skipped device that has no usable
		/// product code, so IdxCnt is the device's position among all device entries, including
		/// rejected ones.
		/// </summary>
		private void HandleFnoDeviceStart(XmlReader reader, EcEsiFile.ParserState state)
		{
			if (reader.Depth != 3)
			{
				return;
			}
			if (reader.NodeType != XmlNodeType.Element)
			{
				return;
			}
			state.NodeType = EcEsiFile.ParserState.XmlNodeType.DeviceStart;
			string physics = null;
			while (reader.MoveToNextAttribute())
			{
				if (reader.Name.Equals(EcEsiFile.Resources.Physics))
				{
					physics = reader.Value;
				}
			}
			reader.ReadToFollowing(EcEsiFile.Resources.GroupType);
			bool flag = false;
			uint productCode = 0u;
			uint revisionNo = 0u;
			while (reader.MoveToNextAttribute())
			{
				if (reader.Name.Equals(EcEsiFile.Resources.ProductCode))
				{
					flag = true;
					productCode = EcXmlUtility.ParseHexInt(reader.Value, null, null);
				}
				if (reader.Name.Equals(EcEsiFile.Resources.RevisionNo))
				{
					revisionNo = EcXmlUtility.ParseHexInt(reader.Value, null, null);
				}
			}
			string value = reader.ReadString();
			if (!flag)
			{
				// A device without a product code attribute is kept only for vendor 2 when its
				// type text begins with the revision prefix. The two characters after the prefix
				// must parse as a decimal uint, and that number is reformatted as eight hex digits
				// and parsed back as hex. For example, a decimal part of 1234 becomes the text
				// 000004D2, which yields 0x4D2.
				if (value.StartsWith(EcEsiFile.Resources.RevisionIdPrefix) && this.Vendor.Id == 2u)
				{
					string deviceName = value.Substring(2);
					uint num;
					if (!uint.TryParse(deviceName, out num))
					{
						state.EffectiveDevicesIndicesCount += 1u;
						return;
					}
					deviceName = string.Format(EcEsiFile.Resources.Format0X08X, num);
					string text = EcEsiFile.Resources.IdentifierPrefix + deviceName + EcEsiFile.Resources.IdentifierSuffix;
					productCode = EcXmlUtility.ParseHexInt(text, null, null);
				}
				else
				{
					state.EffectiveDevicesIndicesCount += 1u;
					return;
				}
			}
			// A device with this name always gets the default physics, overriding any physics
			// attribute read above.
			if (value.Equals(EcEsiFile.Resources.DtSmartViewName))
			{
				physics = EcEsiFile.Resources.DefaultPhysics;
			}
			EcEsiFile.Device device = new EcEsiFile.Device
			{
				ProductCode = productCode,
				RevisionNo = revisionNo,
				Name = value,
				IdxCnt = state.EffectiveDevicesIndicesCount,
				Physics = physics
			};
			string description = null;
			string groupId = EcEsiFile.Resources.Empty;
			string url = null;
			// This loop reads forward until a custom group element or the end of this device
			// ends it, so everything between the device start and that point belongs to this
			// device.
			bool skipped = false;
			while (skipped || reader.Read())
			{
				skipped = false;
				if (reader.Depth <= 3) break;
				if (reader.NodeType == XmlNodeType.Element)
				{
					string name = reader.Name;
					if (name.Equals(EcEsiFile.Resources.HideType))
					{
						EcEsiFile.Device.HideType item = new EcEsiFile.Device.HideType
						{
							ProductCode = reader.GetAttribute(EcEsiFile.Resources.ProductCode),
							RevisionNo = reader.GetAttribute(EcEsiFile.Resources.RevisionNo)
						};
						device.HideTypes.Add(item);
					}
					else if (name.Equals(EcEsiFile.Resources.Slave))
					{
						EcEsiFile.Device.SubDevice item2 = new EcEsiFile.Device.SubDevice
						{
							ProductCode = reader.GetAttribute(EcEsiFile.Resources.ProductCode),
							RevisionNo = reader.GetAttribute(EcEsiFile.Resources.RevisionNo),
							PreviousDevice = reader.GetAttribute(EcEsiFile.Resources.BkpName),
							PreviousPortNo = reader.GetAttribute(EcEsiFile.Resources.UsePrevPort)
						};
						device.SubDevices.Add(item2);
					}
					else if (name.Equals(EcEsiFile.Resources.Name))
					{
						// Unlike the group handler, this loop does not stop on a language match. A
						// later name with the same tag replaces it, and names without a language
						// tag are ignored. When no tag matches, the first tagged name is used.
						string attribute = reader.GetAttribute(EcEsiFile.Resources.LanguageTagAttribute);
						string value2 = reader.ReadString();
						if (!string.IsNullOrEmpty(attribute))
						{
							if (description == null)
							{
								description = value2;
							}
							if (attribute.Equals(this.EsiLanguageTag))
							{
								description = value2;
							}
						}
					}
					else if (name.Equals(EcEsiFile.Resources.Status))
					{
						string attribute2 = reader.GetAttribute(EcEsiFile.Resources.LanguageTagAttribute);
						string value3 = reader.ReadString();
						if (!string.IsNullOrEmpty(attribute2))
						{
							if (url == null)
							{
								url = value3;
							}
							if (attribute2.Equals(this.EsiLanguageTag))
							{
								url = value3;
							}
						}
					}
					else
					{
						if (name.Equals(EcEsiFile.Resources.ProductRevision))
						{
							// Skip moves past the whole revision element. If the next node is the
							// custom group element, its text is the group id; otherwise the loop
							// goes on without another Read call, so the node after Skip is
							// examined as a new element.
							reader.Skip();
							if (!reader.Name.Equals(EcEsiFile.Resources.CustomGroupType))
							{
								skipped = true;
								continue;
							}
							groupId = reader.ReadString();
							break;
						}
						else if (name.Equals(EcEsiFile.Resources.CustomGroupType))
						{
							groupId = reader.ReadString();
							break;
						}
					}
				}
			}
			device.Description = description;
			device.Url = url;
			device.GroupId = groupId;
			this.Devices.Add(device);
			state.CurrentDevice = device;
			state.EffectiveDevicesIndicesCount += 1u;
		}

		private byte[] GetImageData(string imageType, string uriValue, string sourceFileName = null)
		{
			if (imageType == null || uriValue == null)
			{
				return null;
			}
			// Relative URIs are looked up first among the supplied info reference streams: by the
			// path joined to the source file's directory, then by bare file name. Any failure is
			// swallowed and the call falls through to ParseImage.
			if (imageType.Equals(EcEsiFile.Resources.RelativeUri) && this.InfoReferences != null)
			{
				try
				{
					string directoryName = Path.GetDirectoryName(sourceFileName);
					string path = Path.Combine(directoryName ?? EcEsiFile.Resources.Empty, uriValue);
					if (!this.InfoReferences.ContainsKey(path))
					{
						string fileName = Path.GetFileName(path);
						if (this.InfoReferences.ContainsKey(fileName))
						{
							path = fileName;
						}
					}
					if (this.InfoReferences.ContainsKey(path))
					{
						MemoryStream memoryStream = new MemoryStream();
						Stream stream = this.InfoReferences[path];
						EcXmlUtility.CopyStream(stream, memoryStream);
						return memoryStream.ToArray();
					}
				}
				catch (Exception)
				{
				}
			}
			return EcXmlUtility.ParseImage(this.Si, imageType, uriValue, this.EsiName);
		}

		private void HandleFnoImageData(XmlReader reader, EcEsiFile.ParserState state)
		{
			if (reader.NodeType != XmlNodeType.Element)
			{
				return;
			}
			// Image data is attached to the entity whose start was seen last, according to the
			// parser state. For a group or device that has not been set, the element is ignored.
			switch (state.NodeType)
			{
			case EcEsiFile.ParserState.XmlNodeType.VendorStart:
			{
				state.NodeType = EcEsiFile.ParserState.XmlNodeType.VendorImageTypeAndUriValue;
				string localName = reader.Name;
				string text = reader.ReadString();
				if (localName.Equals(EcEsiFile.Resources.RelativeUri))
				{
					text = EcXmlUtility.FixPlatformPath(text);
					this.OnEsiReferenceFound(text);
				}
				this.Vendor.ImageData = this.GetImageData(localName, text, this.EsiName);
				return;
			}
			case EcEsiFile.ParserState.XmlNodeType.GroupsGroupStart:
			{
				if (state.CurrentGroup == null)
				{
					return;
				}
				string localName2 = reader.Name;
				string text2 = reader.ReadString();
				if (localName2.Equals(EcEsiFile.Resources.RelativeUri))
				{
					text2 = EcXmlUtility.FixPlatformPath(text2);
					this.OnEsiReferenceFound(text2);
				}
				state.CurrentGroup.ImageData = this.GetImageData(localName2, text2, this.EsiName);
				return;
			}
			case EcEsiFile.ParserState.XmlNodeType.DeviceStart:
			{
				if (state.CurrentDevice == null)
				{
					return;
				}
				string localName3 = reader.Name;
				string text3 = reader.ReadString();
				if (localName3.Equals(EcEsiFile.Resources.RelativeUri))
				{
					text3 = EcXmlUtility.FixPlatformPath(text3);
					this.OnEsiReferenceFound(text3);
				}
				state.CurrentDevice.ImageData = this.GetImageData(localName3, text3, this.EsiName);
				return;
			}
			default:
				return;
			}
		}

		private void OnEsiReferenceFound(string reference)
		{
			// Null and empty references are neither forwarded to the handler nor recorded.
			if (string.IsNullOrEmpty(reference))
			{
				return;
			}
			if (this.EsiReferenceHandler != null)
			{
				this.EsiReferenceHandler.OnEsiReferenceFound(this.EsiName, reference);
			}
			this.References.Add(reference);
		}

		private void ParseWithMemSchema(EcEsiFile.ParserState state, string memStreamName)
		{
			string currentXmlSource = this.EsiName;
			memStreamName = EcXmlUtility.FixPlatformPath(memStreamName);
			this.OnEsiReferenceFound(memStreamName);
			this.SchemaParser.Init();
			XmlSchemaSet[] schemas = EsiSchemaSets.GetInstance().GetSchemaSets(EsiSchemaSets.SchemaKind.A);
			XmlSchemaSet[] array = schemas;
			for (int i = 0; i < array.Length; i++)
			{
				XmlSchemaSet set = array[i];
				int deviceCount = this.Devices.Count;
				int referenceCount = this.References.Count;
				uint indexCount = state.EffectiveDevicesIndicesCount;
				EcEsiFile.ParserState.XmlNodeType nodeType = state.NodeType;
				EcEsiFile.Group currentGroup = state.CurrentGroup;
				EcEsiFile.Device currentDevice = state.CurrentDevice;
				XmlReaderSettings xmlReaderSettings = new XmlReaderSettings
				{
					ValidationType = ValidationType.Schema,
					IgnoreWhitespace = true,
					IgnoreComments = true,
					ValidationFlags = (XmlSchemaValidationFlags.ReportValidationWarnings)
				};
				xmlReaderSettings.Schemas.Add(set);
				XmlReader xmlReader = null;
				Stream readRelativeFileStream = null;
				try
				{
					try
					{
						readRelativeFileStream = EcEsiFile.GlobalIoManager.GetReadRelativeFileStream(memStreamName, currentXmlSource);
						if (readRelativeFileStream == null)
						{
							throw new FileNotFoundException();
						}
						xmlReader = XmlReader.Create(readRelativeFileStream, xmlReaderSettings);
						// Reading starts below this element, so content before it is not
						// dispatched.
						xmlReader.ReadToDescendant(EcEsiFile.Resources.EniFno);
						while (xmlReader.Read())
						{
							if (xmlReader.NodeType == XmlNodeType.Element || xmlReader.NodeType == XmlNodeType.EndElement)
							{
								this.ParseElementMandatory(xmlReader, state);
							}
						}
					}
					catch (Exception ex)
					{
						int num = 0;
						int num2 = 0;
						IXmlLineInfo xmlLineInfo = xmlReader as IXmlLineInfo;
						if (xmlLineInfo != null && xmlLineInfo.HasLineInfo())
						{
							num = xmlLineInfo.LineNumber;
							num2 = xmlLineInfo.LinePosition;
						}
						this.SchemaParser.CatchElementError(num, num2, ex);
						// A validation failure against any schema set except the last moves on to
						// the next set. Any other exception, or a failure on the last set, is
						// reported. The break after the try block means a successful parse stops
						// after the first set, so later sets are tried only through the continue.
						if (set != schemas[schemas.Length - 1] && ex is XmlSchemaValidationException)
						{
							this.Devices.RemoveRange(deviceCount, this.Devices.Count - deviceCount);
							this.References.RemoveRange(referenceCount, this.References.Count - referenceCount);
							state.EffectiveDevicesIndicesCount = indexCount;
							state.NodeType = nodeType;
							state.CurrentGroup = currentGroup;
							state.CurrentDevice = currentDevice;
							continue;
						}
						this.SchemaParser.ComputeErrorDetails(out num, out num2, out ex);
						if (this.EsiReferenceHandler != null)
						{
							this.EsiReferenceHandler.OnInvalidEsiReferenceFound(this.EsiName, memStreamName, num, num2, ex.Message);
						}
						else if (this.EniEngine != null)
						{
							this.EniEngine.Notify(EcEniEngineCode.EWrnParsingEsiFileFailed, new object[]
							{
								memStreamName,
								ex.Message,
								num,
								num2
							});
						}
					}
				}
				finally
				{
					if (xmlReader != null)
					{
						xmlReader.Close();
					}
					// Runs on every exit, so the stream goes back to the IO manager even when the
					// schema set is skipped with continue.
					EcEsiFile.GlobalIoManager.ReleaseStream(readRelativeFileStream);
				}
				break;
			}
		}

		private void ParseElementMandatory(XmlReader reader, EcEsiFile.ParserState state)
		{
			string name;
			// Nodes without a name are ignored; only the element names listed below trigger any
			// handling.
			if ((name = reader.Name) == null)
			{
				return;
			}
			if (name.Equals(EcEsiFile.Resources.InfoReferenceElement))
			{
				string text = EcXmlUtility.FixPlatformPath(reader.ReadString());
				this.OnEsiReferenceFound(text);
			}
			else if (name.Equals(EcEsiFile.Resources.ReferenceFileElement))
			{
				string text2 = EcXmlUtility.FixPlatformPath(reader.ReadString());
				this.OnEsiReferenceFound(text2);
			}
			else if (name.Equals(EcEsiFile.Resources.SchemaReferenceElement))
			{
				string memStreamName = reader.ReadString();
				this.ParseWithMemSchema(state, memStreamName);
			}
			else if (name.Equals(EcEsiFile.Resources.AttributeReferenceElement))
			{
				// Only the first reference attribute is recorded, and the method returns as soon
				// as it is found.
				while (reader.MoveToNextAttribute())
				{
					if (reader.Name.Equals(EcEsiFile.Resources.ReferenceAttribute))
					{
						string text3 = EcXmlUtility.FixPlatformPath(reader.Value);
						this.OnEsiReferenceFound(text3);
						return;
					}
				}
			}
			else if (name.Equals(EcEsiFile.Resources.VendorElement))
			{
				this.HandleFnoVendorStart(reader, state);
			}
			else if (name.Equals(EcEsiFile.Resources.GroupElement))
			{
				this.HandleFnoGroupsGroupStart(reader, state);
			}
			else if (name.Equals(EcEsiFile.Resources.DeviceElement))
			{
				this.HandleFnoDeviceStart(reader, state);
			}
			else if (name.Equals(EcEsiFile.Resources.DevicesElement))
			{
				this.HandleFnoDevices(reader, state);
			}
			else if (name.Equals(EcEsiFile.Resources.ImageDataElement) || name.Equals(EcEsiFile.Resources.ImageFileElement) || name.Equals(EcEsiFile.Resources.RelativeUri))
			{
				this.HandleFnoImageData(reader, state);
			}
		}

		private void Init()
		{
			this.Vendor = new EcEsiFile.VendorData();
			this.Groups = new List<EcEsiFile.Group>();
			this.Devices = new List<EcEsiFile.Device>();
			this.References = new List<string>();
			EcSerializationInfo ecSerializationInfo = new EcSerializationInfo();
			ecSerializationInfo.FileType = EcSerializationInfo.EFileType.EEsi;
			ecSerializationInfo.CurrentXmlSource = this.EsiName;
			ecSerializationInfo.LanguageTag = this.EsiLanguageTag;
			ecSerializationInfo.DeviceVersion = this.EniEngine.DeviceVersion;
			this.Si = ecSerializationInfo;
		}

		public void Parse(XmlSchemaSet schemaSet, Stream stream, bool last, out bool nextSchema)
		{
			nextSchema = false;
			// Init clears the vendor, groups, devices and references, so each call replaces the
			// results of a previous schema attempt instead of adding to them.
			this.Init();
			EcEsiFile.ParserState state = new EcEsiFile.ParserState
			{
				NodeType = EcEsiFile.ParserState.XmlNodeType.None
			};
			XmlReader xmlReader = null;
			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings
			{
				ValidationType = ValidationType.Schema,
				ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings,
				IgnoreWhitespace = true,
				IgnoreComments = true
			};
			if (schemaSet != null)
			{
				xmlReaderSettings.Schemas.Add(schemaSet);
			}
			try
			{
				xmlReader = XmlReader.Create(stream, xmlReaderSettings);
				while (xmlReader.Read())
				{
					if (xmlReader.NodeType == XmlNodeType.Element || xmlReader.NodeType == XmlNodeType.EndElement)
					{
						this.ParseElementMandatory(xmlReader, state);
					}
				}
			}
			catch (Exception ex)
			{
				int num = 0;
				int num2 = 0;
				IXmlLineInfo xmlLineInfo = xmlReader as IXmlLineInfo;
				if (xmlLineInfo != null && xmlLineInfo.HasLineInfo())
				{
					num = xmlLineInfo.LineNumber;
					num2 = xmlLineInfo.LinePosition;
				}
				this.SchemaParser.CatchElementError(num, num2, ex);
				// Returning here with nextSchema set lets the caller retry the same stream with
				// another schema set. The finally block rewinds the stream first, so the stream
				// must be seekable.
				if (!last && ex is XmlSchemaValidationException)
				{
					nextSchema = true;
					return;
				}
				this.SchemaParser.ComputeErrorDetails(out num, out num2, out ex);
				if (this.EsiReferenceHandler != null)
				{
					this.EsiReferenceHandler.OnInvalidEsiFound(this.EsiName, num, num2, ex.Message);
				}
				else
				{
					EcResources.Logger.LogManager.GlobalLogger.LogException(string.Format(EcEsiFile.Resources.EsiParseErrorExceptionInfo, this.EsiName, num, num2), ex);
				}
			}
			finally
			{
				if (xmlReader != null)
				{
					xmlReader.Close();
				}
				// Runs on every exit, including the early return for the next schema, so the
				// caller can reparse from the start.
				stream.Position = 0L;
			}
		}

		public class VendorData
		{
			public uint Id
			{
				get;
				set;
			}

			public string Name
			{
				get;
				set;
			}

			public int FileVersion
			{
				get;
				set;
			}

			public byte[] ImageData
			{
				get;
				set;
			}
		}

		public class Group
		{
			public string Id
			{
				get;
				set;
			}

			public string Description
			{
				get;
				set;
			}

			public byte[] ImageData
			{
				get;
				set;
			}
		}

		public class Device
		{
			public uint ProductCode
			{
				get;
				set;
			}

			public uint RevisionNo
			{
				get;
				set;
			}

			public string Name
			{
				get;
				set;
			}

			public uint IdxCnt
			{
				get;
				set;
			}

			public string Physics
			{
				get;
				set;
			}

			public string Description
			{
				get;
				set;
			}

			public string Url
			{
				get;
				set;
			}

			public string GroupId
			{
				get;
				set;
			}

			public byte[] ImageData
			{
				get;
				set;
			}

			public List<EcEsiFile.Device.HideType> HideTypes
			{
				get;
				set;
			}

			public List<EcEsiFile.Device.SubDevice> SubDevices
			{
				get;
				set;
			}

			public Device()
			{
				this.HideTypes = new List<EcEsiFile.Device.HideType>();
				this.SubDevices = new List<EcEsiFile.Device.SubDevice>();
			}

			public class HideType
			{
				public string ProductCode
				{
					get;
					set;
				}

				public string RevisionNo
				{
					get;
					set;
				}
			}

			public class SubDevice
			{
				public string ProductCode
				{
					get;
					set;
				}

				public string RevisionNo
				{
					get;
					set;
				}

				public string PreviousDevice
				{
					get;
					set;
				}

				public string PreviousPortNo
				{
					get;
					set;
				}
			}
		}

		private class ParserState
		{
			public uint EffectiveDevicesIndicesCount;

			public EcEsiFile.ParserState.XmlNodeType NodeType;

			public EcEsiFile.Group CurrentGroup;

			public EcEsiFile.Device CurrentDevice;

			public enum XmlNodeType
			{
				None,
				VendorStart,
				VendorEnd,
				GroupsGroupStart,
				GroupsGroupEnd,
				VendorImageTypeAndUriValue,
				DeviceStart,
				DevicesStart,
				DevicesEnd
			}
		}
	}
}
