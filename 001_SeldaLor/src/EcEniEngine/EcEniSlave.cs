/*
 * Models one configured device (slave) of an ENI document. Its identity and settings live in a
 * Context, its port layout in a PortPhysicsString, and its place in the wiring in a physical tree
 * node. The constructor runs Init, which adds the feature flags, creates each data section and
 * reads it through OnUpdateDependency. Some factories refill file data and run Init again. Ports
 * is built once from the port physics and re-linked to tree neighbours on every read. Parent links
 * are rebuilt lazily after OnUpdateDependency marks them stale. Tree edits go through the physical
 * node and then call NotifyParentSlaveChange on the document, and group queries search the
 * document's group list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using App.Diagnostics;
using App.Engine;
using App.Engine.Codec;
using App.Outline;
using App.Upgrade;
using EcResources;
using Topology;
using SeldaLor;
using Logger = EcResources.Logger;
using ResultKind = App.Engine.ResultKind;

namespace EcEniEngine
{
	public partial class EcEniSlave : IDisposable
	{
		/// <summary>
		/// One candidate upstream connection for this device: the slave it can hang from and the
		/// port on that slave. AddParentLink and AddParentLinks create these.
		/// </summary>
		public class ParentLink
		{
			private EcEniSlave m_Slave;

			private SlavePort.PortName m_PortName;

			public EcEniSlave Slave
			{
				get
				{
					return this.m_Slave;
				}
				set
				{
					this.m_Slave = value;
				}
			}

			public SlavePort.PortName PortName
			{
				get
				{
					return this.m_PortName;
				}
				set
				{
					this.m_PortName = value;
				}
			}
		}

		public class EcValidate
		{
			private byte[] m_Data;

			private byte[] m_DataMask;

			private uint? m_Timeout;

			public byte[] Data
			{
				get
				{
					return this.m_Data;
				}
				set
				{
					this.m_Data = value;
				}
			}

			public byte[] DataMask
			{
				get
				{
					return this.m_DataMask;
				}
				set
				{
					this.m_DataMask = value;
				}
			}

			public uint? Timeout
			{
				get
				{
					return this.m_Timeout;
				}
				set
				{
					this.m_Timeout = value;
				}
			}
		}

		/// <summary>
		/// A port as built by the Ports property: its name, physical type, position index,
		/// direction and the slave that the tree currently attaches to it.
		/// </summary>
		public class SlavePort
		{
			public enum PortName
			{
				EPortUndef = -1,
				EPortA = 10,
				EPortB = 11,
				EPortC = 12,
				EPortD = 13,
				EPortBackplane = 187
			}

			public enum PortType
			{
				EUnused,
				EEbus,
				EEthernet,
				EBackplane,
				EHotConnect
			}

			private PortName m_Name;

			private PortType m_Type;

			/// <summary>
			/// Position assigned while Ports builds the list. Unused output slots still consume a
			/// number, so the indices in the list can skip values.
			/// </summary>
			private int m_Index;

			private bool m_IsOutput;

			/// <summary>
			/// Overwritten on every read of Ports from the current physical tree; it is not kept up
			/// to date between reads.
			/// </summary>
			private EcEniSlave m_ConnectedSlave;

			public PortName Name
			{
				get
				{
					return this.m_Name;
				}
				set
				{
					this.m_Name = value;
				}
			}

			public PortType Type
			{
				get
				{
					return this.m_Type;
				}
				set
				{
					this.m_Type = value;
				}
			}

			public int Index
			{
				get
				{
					return this.m_Index;
				}
				set
				{
					this.m_Index = value;
				}
			}

			public bool IsOutput
			{
				get
				{
					return this.m_IsOutput;
				}
				set
				{
					this.m_IsOutput = value;
				}
			}

			public EcEniSlave ConnectedSlave
			{
				get
				{
					return this.m_ConnectedSlave;
				}
				set
				{
					this.m_ConnectedSlave = value;
				}
			}

			internal ResultKind GetPortId()
			{
				return SlavePort.ToPortId(this.Name);
			}

			/// <summary>
			/// Maps a port name to its position value. EPortUndef and any other value fall to
			/// Result0, and ToPortName maps Result0 back to EPortUndef, so A–D and the backplane
			/// convert both ways without loss.
			/// </summary>
			internal static ResultKind ToPortId(PortName name)
			{
				switch (name)
				{
				case PortName.EPortA:
					return ResultKind.Result1;
				case PortName.EPortB:
					return ResultKind.Result2;
				case PortName.EPortC:
					return ResultKind.Result3;
				case PortName.EPortD:
					return ResultKind.Result4;
				case PortName.EPortBackplane:
					return ResultKind.Result5;
				default:
					return ResultKind.Result0;
				}
			}

			/// <summary>
			/// EUnused and any type not listed map to Phase0, and ToPortType maps Phase0 back to
			/// EUnused, so the two methods are inverses.
			/// </summary>
			internal static PhaseKind ToPortTypeKind(PortType type)
			{
				switch (type)
				{
				case PortType.EEbus:
					return PhaseKind.Phase1;
				case PortType.EEthernet:
					return PhaseKind.Phase2;
				case PortType.EBackplane:
					return PhaseKind.Phase3;
				case PortType.EHotConnect:
					return PhaseKind.Phase4;
				default:
					return PhaseKind.Phase0;
				}
			}

			internal static PortType ToPortType(PhaseKind kind)
			{
				switch (kind)
				{
				case PhaseKind.Phase1:
					return PortType.EEbus;
				case PhaseKind.Phase2:
					return PortType.EEthernet;
				case PhaseKind.Phase3:
					return PortType.EBackplane;
				case PhaseKind.Phase4:
					return PortType.EHotConnect;
				default:
					return PortType.EUnused;
				}
			}

			/// <summary>
			/// Position values not tested here, Result0 among them, leave the result at EPortUndef.
			/// </summary>
			internal static PortName ToPortName(ResultKind portId)
			{
				PortName result = PortName.EPortUndef;
				if (portId == ResultKind.Result1)
				{
					result = PortName.EPortA;
				}
				else if (portId == ResultKind.Result2)
				{
					result = PortName.EPortB;
				}
				else if (portId == ResultKind.Result3)
				{
					result = PortName.EPortC;
				}
				else if (portId == ResultKind.Result4)
				{
					result = PortName.EPortD;
				}
				else if (portId == ResultKind.Result5)
				{
					result = PortName.EPortBackplane;
				}
				return result;
			}

			/// <summary>
			/// The backplane port is "P". EPortUndef and any unlisted value give "N".
			/// </summary>
			public static string GetPortShortName(PortName name)
			{
				switch (name)
				{
				case PortName.EPortA:
					return "A";
				case PortName.EPortB:
					return "B";
				case PortName.EPortC:
					return "C";
				case PortName.EPortD:
					return "D";
				case PortName.EPortBackplane:
					return "P";
				default:
					return "N";
				}
			}

			/// <summary>
			/// The number of the port in short-name order: A is 0, B 1, C 2, D 3, the backplane
			/// port 4; an undefined port gives -1.
			/// </summary>
			public static int GetPortShortNameNumber(PortName name)
			{
				switch (name)
				{
				case PortName.EPortA:
					return 0;
				case PortName.EPortB:
					return 1;
				case PortName.EPortC:
					return 2;
				case PortName.EPortD:
					return 3;
				case PortName.EPortBackplane:
					return 4;
				default:
					return -1;
				}
			}

			/// <summary>
			/// Only "A" to "D" are recognised. "P" and "N" from GetPortShortName, any other text
			/// and null all give EPortUndef, so the backplane name does not convert back.
			/// </summary>
			public static PortName ParseShortName(string name)
			{
				PortName result = PortName.EPortUndef;
				if (name == "A")
				{
					result = PortName.EPortA;
				}
				else if (name == "B")
				{
					result = PortName.EPortB;
				}
				else if (name == "C")
				{
					result = PortName.EPortC;
				}
				else if (name == "D")
				{
					result = PortName.EPortD;
				}
				return result;
			}

			/// <summary>
			/// Finds the position of the port among the slave's existing A–D ports and uses it to
			/// pick a physical layout label from the description. Example: a slave with ports A, B
			/// and D asked for D gets position 2, so it returns LayoutItems[2].Name when at least
			/// three labels exist, and "D" otherwise.
			/// </summary>
			public static string GetPortEsiLabel(EcEniSlave slave, SlavePort port)
			{
				List<PortName> names = new List<PortName>
				{
					PortName.EPortA,
					PortName.EPortB,
					PortName.EPortC,
					PortName.EPortD
				};
				int num = 0;
				// Keeps the fixed A, B, C, D order and drops names the slave has no port for, so
				// positions count only ports that exist.
				List<SlavePort> list = (from name in names
				select slave.Ports.FirstOrDefault((SlavePort p) => p.Name == name) into p
				where p != null
				select p).ToList<SlavePort>();
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i].Name == port.Name)
					{
						num = i;
						break;
					}
				}
				// A port not among A–D, such as the backplane port, keeps position 0.
				List<EsiSlaveInfo.EsiPortLabel> physicalPorts = slave.GetSlaveContext().EsiInfo.LayoutItems;
				if (physicalPorts != null && physicalPorts.Count > num)
				{
					return physicalPorts[num].Name;
				}
				return SlavePort.GetPortShortName(port.Name);
			}
		}

		/// <summary>
		/// One initialization command of the slave. OnUpdateDependency rebuilds the whole list from
		/// the context's init commands.
		/// </summary>
		public class InitCmd : EcEniSlaveInitCmd
		{
			private ERequiresType m_Requires;

			private ECommandType m_Cmd;

			private uint? m_Adp;

			private uint? m_Ado;

			private uint m_Addr;

			private uint m_DataLength;

			private uint? m_Cnt;

			private uint? m_Retries;

			private uint? m_Timeout;

			public ERequiresType Requires
			{
				get
				{
					return this.m_Requires;
				}
				set
				{
					this.m_Requires = value;
				}
			}

			public ECommandType Cmd
			{
				get
				{
					return this.m_Cmd;
				}
				set
				{
					this.m_Cmd = value;
				}
			}

			public uint? Adp
			{
				get
				{
					return this.m_Adp;
				}
				set
				{
					this.m_Adp = value;
				}
			}

			public uint? Ado
			{
				get
				{
					return this.m_Ado;
				}
				set
				{
					this.m_Ado = value;
				}
			}

			public uint Addr
			{
				get
				{
					return this.m_Addr;
				}
				set
				{
					this.m_Addr = value;
				}
			}

			public uint DataLength
			{
				get
				{
					return this.m_DataLength;
				}
				set
				{
					this.m_DataLength = value;
				}
			}

			public uint? Cnt
			{
				get
				{
					return this.m_Cnt;
				}
				set
				{
					this.m_Cnt = value;
				}
			}

			public uint? Retries
			{
				get
				{
					return this.m_Retries;
				}
				set
				{
					this.m_Retries = value;
				}
			}

			public uint? Timeout
			{
				get
				{
					return this.m_Timeout;
				}
				set
				{
					this.m_Timeout = value;
				}
			}
		}

		/// <summary>
		/// OnUpdateDependency casts a numeric mode straight into this enum, so the member order
		/// decides which value stands for which command.
		/// </summary>
		public enum ECommandType
		{
			ENop,
			EAprd,
			EApwr,
			EAprw,
			EFprd,
			EFpwr,
			EFprw,
			EBrd,
			EBwr,
			EBrw,
			ELrd,
			ELwr,
			ELrw,
			EArmw,
			EFrmw
		}

		/// <summary>
		/// Filled by casting a numeric direction in OnUpdateDependency, so the member order must
		/// match the source values.
		/// </summary>
		public enum ERequiresType
		{
			EUndefined,
			EFrame,
			ECycle
		}

		/// <summary>
		/// Capabilities kept in Features. Init adds the modular, VoE, bootstrap and FoE entries,
		/// and OnUpdateDependency reads the DC, MDP, CoE, EoE, SoE and AoE sections only when
		/// IsSupported reports the matching entry.
		/// </summary>
		public enum EFeature
		{
			EMdp,
			EMdpAnyWithAny,
			EMdpSafetyParaMapping,
			EDc,
			EDcWithOversampling,
			EBootstrap,
			EMailBox,
			EMailBoxState,
			EChangeProcessDataMode,
			ECoe,
			ECoeSdoInfo,
			ECoeOfflineOd,
			ECoePdoUpload,
			ECoePdoConfig,
			ECoePdoAssign,
			ECoeCompleteAccess,
			ECoeDiagHistory,
			EFoe,
			EEoe,
			ESoe,
			ESoeOfflineOd,
			EAoe,
			EVoe,
			ELrwSupport,
			EVarUseLrdLwrSupported,
			ExpectedVariables,
			EDs,
			No_Scan,
			No_Conversion_Of_Hexidecimal_Values,
			Eni_Interframe
		}

		private const string c_fileNameFormat = "valvovia_fake_slave_{0}_{1}_{2}.xml";

		private const string c_defaultVendorname = "valvovia technologies GmbH";

		private const string c_defaultEsiFileName = "valvovia_fake_slave";

		/// <summary>
		/// Together with c_defaultProductCode this identity marks a placeholder device.
		/// CreateCopyOfSlave writes the same two literal values and IsFakeEsiSlave tests for them.
		/// </summary>
		private const uint c_defaultVendorId = 16724u;

		private const uint c_defaultProductCode = 1180789605u;

		public const uint VendorIdBeckhoff = 2u;

		public const uint VendorIdOmron = 131u;

		public const uint VendorIdNi = 505u;

		public const uint VendorIdKuka = 24776u;

		private readonly Context m_Context;

		/// <summary>
		/// Candidate upstream links, cleared and refilled by RebuildParentLinks.
		/// </summary>
		private readonly IList<ParentLink> m_ParentLinks;

		/// <summary>
		/// The link chosen among m_ParentLinks: either the one matching the current tree position
		/// or, in AddParentLink, the first one added.
		/// </summary>
		private ParentLink m_SelectedParentLink;

		/// <summary>
		/// Set by OnUpdateDependency. The next read of ParentLinks or SelectedParentLink clears it
		/// and rebuilds both values.
		/// </summary>
		private bool m_PortsInvalid;

		/// <summary>
		/// Cached port list, null until Ports is first read. ParsePortPhysics resets it to null so
		/// the next read rebuilds it from the new physics.
		/// </summary>
		private List<SlavePort> m_Ports;

		private IPhysicalNode m_PhysicalNode;

		private ConfigHandle m_EniDocument;

		private PortPhysicsString m_PortPhysics;

		private byte[] m_IconAsBytes;

		private bool m_LinkedCopyLinkSlave;

		private bool m_IsMainSubDevice;

		private uint m_MainSubDevice;

		/// <summary>
		/// Messages gathered for this slave, such as the document warnings raised while
		/// CreateFromEsiCache applies the description selection.
		/// </summary>
		private List<string> m_EniEngineErrors;

		private bool m_IsRootSlave;

		private SlaveCopyState m_CopyState;

		private SlaveGroupLink m_GroupLink;

		private List<EFeature> m_Features;

		private EcEniSlaveDc m_DcData;

		private EcEniSlaveMdp m_MdpData;

		private EcEniSlaveCoe m_CoeData;

		private EcEniSlaveEoe m_EoeData;

		private EcEniSlaveSoe m_SoeData;

		private EcEniSlaveAoe m_AoeData;

		private EcEniSlaveSettings m_SettingsData;

		private EcEniSlavePdo m_PdosData;

		private EcEniSlaveVariables m_VariablesData;

		private SlaveConfiguration2 m_XmlSlaveSource;

		/// <summary>
		/// Rebuilt by OnUpdateDependency on each call, so entries added from outside do not survive
		/// a dependency update.
		/// </summary>
		private List<InitCmd> m_InitCmds;

		private EcEniSlavePatch m_PatchData;

		internal Context GetSlaveContext()
		{
			return this.m_Context;
		}

		internal IPhysicalNode GetPhysicalNode()
		{
			return this.m_PhysicalNode;
		}

		internal void SetPhysicalNode(IPhysicalNode node)
		{
			this.m_PhysicalNode = node;
		}

		internal ConfigHandle GetEniDocument()
		{
			return this.m_EniDocument;
		}

		internal void SetEniDocument(ConfigHandle document)
		{
			this.m_EniDocument = document;
		}

		internal PortPhysicsString GetPortPhysicsString()
		{
			return this.m_PortPhysics;
		}

		internal void SetPortPhysicsString(PortPhysicsString physics)
		{
			this.m_PortPhysics = physics;
		}

		internal SlaveCopyState GetCopyState()
		{
			return this.m_CopyState;
		}

		internal void SetCopyState(SlaveCopyState copyState)
		{
			this.m_CopyState = copyState;
		}

		internal SlaveGroupLink GetGroupLink()
		{
			return this.m_GroupLink;
		}

		internal void SetGroupLink(SlaveGroupLink groupLink)
		{
			this.m_GroupLink = groupLink;
		}

		internal SlaveConfiguration2 GetXmlSlaveSource()
		{
			return this.m_XmlSlaveSource;
		}

		private void SetXmlSlaveSource(SlaveConfiguration2 source)
		{
			this.m_XmlSlaveSource = source;
		}

		/// <summary>
		/// Null when there is no physical node or when it is some other IPhysicalNode type.
		/// </summary>
		internal SlaveTreeNode GetSlaveTreeNode()
		{
			return this.GetPhysicalNode() as SlaveTreeNode;
		}

		/// <summary>
		/// Text form of the port layout. CreateCopyOfSlave and the static helpers at the end parse
		/// this form back with SetFromString.
		/// </summary>
		public string PortPhysics
		{
			get
			{
				return this.GetPortPhysicsString().ToCode();
			}
		}

		public byte[] IconAsBytes
		{
			get
			{
				return this.m_IconAsBytes;
			}
			set
			{
				this.m_IconAsBytes = value;
			}
		}

		public bool LinkedCopyLinkSlave
		{
			get
			{
				return this.m_LinkedCopyLinkSlave;
			}
			internal set
			{
				this.m_LinkedCopyLinkSlave = value;
			}
		}

		/// <summary>
		/// Any nonzero MainSubDevice marks a sub-device. MainSubDevice defaults to 0, so a new
		/// slave is not one.
		/// </summary>
		public bool IsSubDevice
		{
			get
			{
				return this.MainSubDevice != 0u;
			}
		}

		public bool IsMainSubDevice
		{
			get
			{
				return this.m_IsMainSubDevice;
			}
			internal set
			{
				this.m_IsMainSubDevice = value;
			}
		}

		public uint MainSubDevice
		{
			get
			{
				return this.m_MainSubDevice;
			}
			internal set
			{
				this.m_MainSubDevice = value;
			}
		}

		public List<string> EniEngineErrors
		{
			get
			{
				return this.m_EniEngineErrors;
			}
			private set
			{
				this.m_EniEngineErrors = value;
			}
		}

		public bool IsRootSlave
		{
			get
			{
				return this.m_IsRootSlave;
			}
			set
			{
				this.m_IsRootSlave = value;
			}
		}

		public bool IsFirstSlave
		{
			get
			{
				// Reference comparison against the document's first slave, so an equal copy of
				// that slave does not count.
				return object.ReferenceEquals(this.GetEniDocument().FirstSlave, this);
			}
		}

		public List<EFeature> Features
		{
			get
			{
				return this.m_Features;
			}
			set
			{
				this.m_Features = value;
			}
		}

		public EcEniSlaveDc DcData
		{
			get
			{
				return this.m_DcData;
			}
			private set
			{
				this.m_DcData = value;
			}
		}

		public EcEniSlaveMdp MdpData
		{
			get
			{
				return this.m_MdpData;
			}
			private set
			{
				this.m_MdpData = value;
			}
		}

		public EcEniSlaveCoe CoeData
		{
			get
			{
				return this.m_CoeData;
			}
			private set
			{
				this.m_CoeData = value;
			}
		}

		public EcEniSlaveEoe EoeData
		{
			get
			{
				return this.m_EoeData;
			}
			private set
			{
				this.m_EoeData = value;
			}
		}

		public EcEniSlaveSoe SoeData
		{
			get
			{
				return this.m_SoeData;
			}
			private set
			{
				this.m_SoeData = value;
			}
		}

		public EcEniSlaveAoe AoeData
		{
			get
			{
				return this.m_AoeData;
			}
			private set
			{
				this.m_AoeData = value;
			}
		}

		public EcEniSlaveSettings SettingsData
		{
			get
			{
				return this.m_SettingsData;
			}
			private set
			{
				this.m_SettingsData = value;
			}
		}

		public EcEniSlavePdo PdosData
		{
			get
			{
				return this.m_PdosData;
			}
			private set
			{
				this.m_PdosData = value;
			}
		}

		public EcEniSlaveVariables VariablesData
		{
			get
			{
				return this.m_VariablesData;
			}
			private set
			{
				this.m_VariablesData = value;
			}
		}

		public List<InitCmd> InitCmds
		{
			get
			{
				return this.m_InitCmds;
			}
			private set
			{
				this.m_InitCmds = value;
			}
		}

		public EcEniSlavePatch PatchData
		{
			get
			{
				return this.m_PatchData;
			}
			private set
			{
				this.m_PatchData = value;
			}
		}

		public EcEniSlave Parent
		{
			get
			{
				// The parent is whatever Ports attached to input port A. Reading Ports here also
				// refreshes every port's ConnectedSlave; without a port A the result is null.
				SlavePort slavePort = this.Ports.FirstOrDefault((SlavePort p) => p.Name == SlavePort.PortName.EPortA);
				if (slavePort == null)
				{
					return null;
				}
				return slavePort.ConnectedSlave;
			}
		}

		public string Name
		{
			get
			{
				return this.GetSlaveContext().Config.Name;
			}
			set
			{
				// The document is notified only when the value really changes, so assigning the
				// same name again triggers no update.
				if (this.GetSlaveContext().Config.Name != value)
				{
					this.GetSlaveContext().Config.Name = value;
					this.GetEniDocument().NotifyParentSlaveChange();
				}
			}
		}

		public string Description
		{
			get
			{
				return this.GetSlaveContext().EsiInfo.Label;
			}
		}

		public string Type
		{
			get
			{
				return this.GetSlaveContext().EsiInfo.Title;
			}
		}

		public uint Address
		{
			get
			{
				return this.GetSlaveContext().Config.PhysAddress;
			}
			set
			{
				if (this.GetSlaveContext().Config.PhysAddress != value)
				{
					this.GetSlaveContext().Config.PhysAddress = value;
					this.GetEniDocument().NotifyParentSlaveChange();
				}
			}
		}

		public uint UniqueId
		{
			get
			{
				return this.GetSlaveContext().Config.UniqueId;
			}
			// Unlike Name and Address, a changed UniqueId is stored without notifying the
			// document.
			set
			{
				if (this.GetSlaveContext().Config.UniqueId != value)
				{
					this.GetSlaveContext().Config.UniqueId = value;
				}
			}
		}

		public int AutoIncrementAddress
		{
			get
			{
				// Without ENI data for the slave the auto-increment address reads as 0.
				if (this.GetSlaveContext().Eni == null)
				{
					return 0;
				}
				return this.GetSlaveContext().Eni.AutoIncAddress;
			}
		}

		public uint VendorId
		{
			get
			{
				return this.GetSlaveContext().File.Id;
			}
		}

		public string VendorName
		{
			get
			{
				return this.GetSlaveContext().File.Name;
			}
		}

		public string EsiFileName
		{
			get
			{
				return this.GetSlaveContext().File.Path;
			}
		}

		public uint ProductCode
		{
			get
			{
				return this.GetSlaveContext().EsiInfo.Index;
			}
		}

		public uint RevisionNo
		{
			get
			{
				// A missing revision reads as 0.
				uint? revisionNo = this.GetSlaveContext().EsiInfo.Limit;
				if (!revisionNo.HasValue)
				{
					return 0u;
				}
				return revisionNo.GetValueOrDefault();
			}
		}

		public uint SerialNo
		{
			get
			{
				return this.GetSlaveContext().EsiInfo.SerialNo;
			}
			set
			{
				this.GetSlaveContext().EsiInfo.SerialNo = value;
			}
		}

		public ushort IdentificationValueRegister
		{
			get
			{
				return this.GetSlaveContext().EsiInfo.IdentificationValue;
			}
		}

		public bool IsImportedSafetySlave
		{
			get
			{
				return this.GetSlaveContext().Config.IsImportedSafetySlave;
			}
		}

		public bool IsEsiInfoValid
		{
			get
			{
				// Only an empty or null file path makes this false. The file is not checked any
				// further.
				return !string.IsNullOrEmpty(this.GetSlaveContext().File.Path);
			}
		}

		public bool IsFakeEsiSlave
		{
			get
			{
				// Compares against the values of c_defaultVendorId and c_defaultProductCode. These
				// are the identity CreateCopyOfSlave assigns to its copies.
				return this.VendorId == 16724u && this.ProductCode == 1180789605u;
			}
		}

		public XmlDocument VendorSpecific
		{
			get
			{
				return this.GetSlaveContext().EsiInfo.VendorSpecific;
			}
		}

		public IList<ParentLink> ParentLinks
		{
			get
			{
				// The rebuild happens on the first read after OnUpdateDependency and not when the
				// tree changes, so callers get links as of that rebuild.
				if (this.m_PortsInvalid)
				{
					this.m_PortsInvalid = false;
					this.RebuildParentLinks();
				}
				return this.m_ParentLinks;
			}
		}

		public ParentLink SelectedParentLink
		{
			get
			{
				if (this.m_PortsInvalid)
				{
					this.m_PortsInvalid = false;
					this.RebuildParentLinks();
				}
				return this.m_SelectedParentLink;
			}
		}

		public ReadOnlyCollection<SlavePort> Ports
		{
			get
			{
				// The list is built only once per physics setting. Only ConnectedSlave is
				// recomputed on later reads.
				if (this.m_Ports == null)
				{
					List<SlavePort> list = new List<SlavePort>();
					int num = 0;
					// The head port's kind decides the type of input port A. For Phase0 or any
					// other kind no input port is added, and the output indices then start at 0.
					PhaseKind portAType = this.GetPortPhysicsString().HeadPort();
					if (portAType == PhaseKind.Phase1)
					{
						list.Add(new SlavePort
						{
							IsOutput = false,
							Name = SlavePort.PortName.EPortA,
							Type = SlavePort.PortType.EEbus,
							Index = num++
						});
					}
					else if (portAType == PhaseKind.Phase2)
					{
						list.Add(new SlavePort
						{
							IsOutput = false,
							Name = SlavePort.PortName.EPortA,
							Type = SlavePort.PortType.EEthernet,
							Index = num++
						});
					}
					else if (portAType == PhaseKind.Phase3)
					{
						list.Add(new SlavePort
						{
							IsOutput = false,
							Name = SlavePort.PortName.EPortA,
							Type = SlavePort.PortType.EBackplane,
							Index = num++
						});
					}
					else if (portAType == PhaseKind.Phase4)
					{
						list.Add(new SlavePort
						{
							IsOutput = false,
							Name = SlavePort.PortName.EPortA,
							Type = SlavePort.PortType.EHotConnect,
							Index = num++
						});
					}
					// The three output positions come from PortPhysicsString.IndexToPosition. Each
					// one still consumes an index even when it is unused and left out, so the
					// indices in the list can have gaps.
					for (int i = 0; i < 3; i++)
					{
						SlavePort slavePort = new SlavePort
						{
							IsOutput = true,
							Name = SlavePort.PortName.EPortUndef,
							Type = SlavePort.PortType.EUnused,
							Index = num++
						};
						// Each output slot's name comes from the position IndexToPosition gives
						// for i, and its type from the physics at that position.
						ResultKind portId = PortPhysicsString.IndexToPosition(i);
						slavePort.Name = SlavePort.ToPortName(portId);
						PhaseKind portType = this.GetPortPhysicsString().GetPortAt(portId);
						if (portType == PhaseKind.Phase1)
						{
							slavePort.Type = SlavePort.PortType.EEbus;
						}
						else if (portType == PhaseKind.Phase2)
						{
							slavePort.Type = SlavePort.PortType.EEthernet;
						}
						else if (portType == PhaseKind.Phase3)
						{
							slavePort.Type = SlavePort.PortType.EBackplane;
						}
						else if (portType == PhaseKind.Phase4)
						{
							slavePort.Type = SlavePort.PortType.EHotConnect;
						}
						if (slavePort.Type != SlavePort.PortType.EUnused)
						{
							list.Add(slavePort);
						}
					}
					// Modular slaves also get an output backplane port with the next index, which
					// is not incremented afterwards. Example: head port Phase1 with only the first
					// and third output positions used gives A at 0, outputs at 1 and 3, and the
					// backplane at 4.
					if (this.IsSupported(EcEniSlave.EFeature.EMdp))
					{
						list.Add(new SlavePort
						{
							IsOutput = true,
							Name = SlavePort.PortName.EPortBackplane,
							Type = SlavePort.PortType.EBackplane,
							Index = num
						});
					}
					this.m_Ports = list;
				}
				// The ports lead where the physical tree plugs the slave in: the input port to its
				// parent, an output port to the child in that port's slot.
				IPhysicalNode node = this.GetPhysicalNode();
				// Without a physical node, ConnectedSlave keeps whatever value it had before.
				if (node != null)
				{
					foreach (SlavePort port in this.m_Ports)
					{
						// The input port takes the tree parent. An output port starts at null and
						// takes the child in the first three slots whose position matches its port
						// id.
						TreeNode<EcEniSlave> connected = port.IsOutput ? null : node.Parent;
						for (int i = 0; port.IsOutput && i < 3 && i < node.Children.Count; i++)
						{
							if (PortPhysicsString.IndexToPosition(i) == port.GetPortId())
							{
								connected = node.Children[i];
							}
						}
						// An empty child slot or a missing parent leaves the port without a
						// connected slave.
						port.ConnectedSlave = connected != null ? connected.Slave : null;
					}
				}
				// The wrapper stops callers from adding or removing ports, but the SlavePort
				// objects it exposes are the cached ones and remain writable.
				return this.m_Ports.AsReadOnly();
			}
		}

		/// <summary>
		/// headSlave supplies the tree parent for the new node. When context is null a fresh
		/// Context for the document's master is used. Init runs last because it needs the document,
		/// physics, node, feature list and patch data set here.
		/// </summary>
		internal EcEniSlave(ConfigHandle document, EcEniSlave headSlave, Context context)
		{
			// When AssertArgument returns true for the null-document check, the constructor
			// returns before setting any field.
			if (Logger.InternalError.AssertArgument(document != null, "Illegal null Master value"))
			{
				return;
			}
			this.EniEngineErrors = new List<string>();
			this.m_ParentLinks = new List<ParentLink>();
			this.SetEniDocument(document);
			this.SetPortPhysicsString(new PortPhysicsString());
			this.SetPhysicalNode((IPhysicalNode)new SlaveTreeNode(this, (headSlave == null) ? null : headSlave.GetPhysicalNode()));
			this.m_Context = context ?? new Context(document.Master);
			this.Features = new List<EFeature>();
			this.InitCmds = new List<InitCmd>();
			// PatchData is created before Init, so the data sections Init creates can already
			// reach it.
			this.PatchData = new EcEniSlavePatch(this);
			this.Init();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Breaks the links between this slave's tree node and its neighbours in both directions,
		/// then drops the node, document and physics references.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}
			if (this.GetPhysicalNode() != null)
			{
				((TreeNode<EcEniSlave>)this.GetPhysicalNode()).Children.Clear();
				((TreeNode<EcEniSlave>)this.GetPhysicalNode()).Parent = null;
				this.SetPhysicalNode(null);
			}
			this.SetEniDocument(null);
			this.SetPortPhysicsString(null);
		}

		public void GenerateDefaultSlaveName()
		{
			// Uses at least four upper-case hex digits. Example: address 1001 (0x3E9) gives
			// "slave_0x03E9", and addresses above 0xFFFF simply print more digits.
			this.GetSlaveContext().Config.Name = string.Format("slave_0x{0:X04}", this.GetSlaveContext().Config.PhysAddress);
		}

		public override string ToString()
		{
			return this.GetSlaveContext().EsiInfo.Title + " (0x" + this.GetSlaveContext().Config.PhysAddress + ")";
		}

		/// <summary>
		/// Order matters here. The context is updated before the sections are created, and
		/// OnUpdateDependency runs after all of them exist because it calls Read on them.
		/// </summary>
		public void Init()
		{
			EsiSlaveInfo esiInfo = this.GetSlaveContext().EsiInfo;
			// A modular description gets a fresh copy state and group link, whose slots are then
			// filled from the context's placements.
			if (esiInfo.IsModular)
			{
				this.SetCopyState(new SlaveCopyState(esiInfo.Dependencies, esiInfo.Filters));
				this.SetGroupLink(new SlaveGroupLink(this));
				// The slots take the modules the slave's placements (read with its context) name.
				this.GetGroupLink().ApplyRecords(this.GetSlaveContext().Placements, this.GetCopyState());
			}
			if (this.GetSlaveContext() == null)
			{
				return;
			}
			if (this.GetSlaveContext().EsiInfo.IsModular)
			{
				this.Features.Add(EcEniSlave.EFeature.EMdp);
				if (this.GetSlaveContext().EsiInfo.Status == EsiSlaveInfo.EsiMdpMode.AnyWithAny)
				{
					this.Features.Add(EcEniSlave.EFeature.EMdpAnyWithAny);
				}
				if (this.GetSlaveContext().EsiInfo.HasSafetyParaMapping)
				{
					this.Features.Add(EcEniSlave.EFeature.EMdpSafetyParaMapping);
				}
			}
			// Brings the context up to date before the Create calls below read it.
			this.GetSlaveContext().Update();
			this.SettingsData = EcEniSlaveSettings.Create(this);
			this.DcData = EcEniSlaveDc.Create(this);
			this.MdpData = EcEniSlaveMdp.Create(this);
			this.CoeData = EcEniSlaveCoe.Create(this);
			this.EoeData = EcEniSlaveEoe.Create(this);
			this.SoeData = EcEniSlaveSoe.Create(this);
			this.AoeData = EcEniSlaveAoe.Create(this);
			this.PdosData = EcEniSlavePdo.Create(this);
			this.VariablesData = EcEniSlaveVariables.Create(this);
			// The XML slave source is only created when this global switch is on.
			// OnUpdateDependency and CreateCopy test the same switch before using it.
			if (EcEniEngineDefaults.EnableXmlSlaveSupport)
			{
				this.SetXmlSlaveSource(SlaveConfiguration2.Create(this));
			}
			if (this.GetSlaveContext().EsiInfo.MailboxProtocols != null && this.GetSlaveContext().EsiInfo.MailboxProtocols.Voe != null)
			{
				this.Features.Add(EcEniSlave.EFeature.EVoe);
			}
			if (this.GetSlaveContext().EsiInfo != null)
			{
				if (this.GetSlaveContext().EsiInfo.Mailbox != null && this.GetSlaveContext().EsiInfo.Mailbox.Bootstrap != null)
				{
					this.Features.Add(EcEniSlave.EFeature.EBootstrap);
				}
				if (this.GetSlaveContext().EsiInfo.MailboxProtocols != null && this.GetSlaveContext().EsiInfo.MailboxProtocols.Foe != null)
				{
					this.Features.Add(EcEniSlave.EFeature.EFoe);
				}
			}
			// Reads the init commands and feature sections, then sets up the gateway list.
			this.OnUpdateDependency();
			this.Gateways = new EcEniGatewayList(this);
		}

		/// <summary>
		/// Returns false without changing anything when the context has no ENI data. Otherwise it
		/// updates the context and re-reads every section.
		/// </summary>
		public bool UpdateDependency()
		{
			if (this.GetSlaveContext().Eni == null || this.GetSlaveContext().Eni.Data == null)
			{
				return false;
			}
			this.GetSlaveContext().Update();
			this.OnUpdateDependency();
			return true;
		}

		/// <summary>
		/// Re-reads settings, init commands and every supported section from the context, and marks
		/// the parent links stale. Its callers run it after the context has been updated.
		/// </summary>
		public void OnUpdateDependency()
		{
			this.SettingsData.Read();
			this.InitCmds.Clear();
			foreach (SyncMgrConfig current in this.GetSlaveContext().Eni.InitCommands)
			{
				InitCmd initCmd = new InitCmd();
				initCmd.Comment = current.Name;
				foreach (BlockKind current2 in current.Categories)
				{
					// The category values are cast straight to ETransition, so the numeric values
					// of the two enums must match.
					initCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)current2);
				}
				initCmd.Retries = current.ReadOffset;
				initCmd.Addr = current.Length;
				initCmd.Ado = current.ExplicitLength;
				initCmd.Adp = current.StartAddress;
				// The source fields are copied one to one into the command properties as named
				// here. The mode and direction enums are cast by numeric value.
				initCmd.Cmd = (EcEniSlave.ECommandType)current.Mode;
				initCmd.Cnt = current.WriteOffset;
				initCmd.Data = current.Data;
				initCmd.DataLength = current.DataLength;
				initCmd.Requires = (EcEniSlave.ERequiresType)current.Direction;
				initCmd.Timeout = current.Deadline;
				this.InitCmds.Add(initCmd);
			}
			if (this.IsSupported(EcEniSlave.EFeature.EDc))
			{
				this.DcData.Read();
			}
			if (this.IsSupported(EcEniSlave.EFeature.EMdp))
			{
				this.MdpData.Read();
			}
			if (this.IsSupported(EcEniSlave.EFeature.ECoe))
			{
				this.CoeData.Read();
			}
			if (this.IsSupported(EcEniSlave.EFeature.EEoe))
			{
				this.EoeData.Read();
			}
			if (this.IsSupported(EcEniSlave.EFeature.ESoe))
			{
				this.SoeData.Read();
			}
			if (this.IsSupported(EcEniSlave.EFeature.EAoe))
			{
				this.AoeData.Read();
			}
			// PDO and variable data are read for every slave, whatever its features.
			this.PdosData.Read();
			this.VariablesData.Read();
			if (EcEniEngineDefaults.EnableXmlSlaveSupport)
			{
				this.GetXmlSlaveSource().Reload();
			}
			// Ports and connections may have moved with the new data, so the parent links are
			// rebuilt on their next read.
			this.m_PortsInvalid = true;
		}

		/// <summary>
		/// Builds a slave around an existing context. If that context names no description file,
		/// the slave is built from the ESI cache by its vendor, product and revision instead.
		/// </summary>
		internal static EcEniSlave CreateFromContext(ConfigHandle document, Context context)
		{
			EcEniSlave ecEniSlave = new EcEniSlave(document, null, context);
			// A null context (an identification that did not parse) is replaced by the slave's own.
			context = ecEniSlave.GetSlaveContext();
			// In that case the slave constructed above is dropped, and a missing revision counts
			// as 0.
			if (string.IsNullOrEmpty(ecEniSlave.GetSlaveContext().File.Path))
			{
				return EcEniSlave.CreateFromEsiCache(document, context.File.Id, context.EsiInfo.Index, context.EsiInfo.Limit.GetValueOrDefault(), false);
			}
			// Takes the port layout from the description, then updates and runs Init again so the
			// sections see the new physics.
			ecEniSlave.GetPortPhysicsString().SetFromString(context.EsiInfo.Physics);
			ecEniSlave.GetSlaveContext().Update();
			ecEniSlave.Init();
			return ecEniSlave;
		}

		/// <summary>
		/// A missing revision is looked up as 0. The isFakeSlave flag is passed on to
		/// CreateFromEsiCache.
		/// </summary>
		internal static EcEniSlave CreateWithAddress(ConfigHandle document, uint vendorId, uint productCode, uint? revisionNo, bool isFakeSlave = false)
		{
			if (Logger.InternalError.AssertArgument(document != null, "master can not be null"))
			{
				return null;
			}
			return EcEniSlave.CreateFromEsiCache(document, vendorId, productCode, revisionNo.GetValueOrDefault(), isFakeSlave);
		}

		/// <summary>
		/// Asserts both arguments and returns null when an assertion reports a failure. Otherwise
		/// it looks the query's identity up in the ESI cache.
		/// </summary>
		internal static EcEniSlave CreateFromDeviceQuery(ConfigHandle document, CoreRecord.DeviceQuery query)
		{
			if (Logger.InternalError.AssertArgument(document != null, "master can not be null"))
			{
				return null;
			}
			if (Logger.InternalError.AssertArgument(query != null, "ecSlave can not be null"))
			{
				return null;
			}
			return EcEniSlave.CreateWithAddress(document, query.VendorId, query.ProductCode, query.RevisionNo, false);
		}

		/// <summary>
		/// A slave with a fresh context and no tree parent. The constructor has still run Init on
		/// it.
		/// </summary>
		internal static EcEniSlave CreateEmpty(ConfigHandle document)
		{
			return new EcEniSlave(document, null, null);
		}

		/// <summary>
		/// Builds a placeholder device with the same port layout as the given slave, here called
		/// parent, and hangs it under that slave's own parent. It takes the default vendor identity
		/// and a revision derived from the layout text, and no Init is run after these fields
		/// change.
		/// </summary>
		internal static EcEniSlave CreateCopyOfSlave(ConfigHandle document, EcEniSlave parent)
		{
			EcEniSlave ecEniSlave = new EcEniSlave(document, parent.Parent, null);
			int num = 0;
			uint num2 = 0u;
			char[] array = parent.PortPhysics.ToCharArray();
			// Packs the character codes of the layout, with the last character in the lowest byte.
			// Example: codes 0x41 and 0x42 give 0x4142. Each shift moves a whole byte out of a
			// uint, so only the last four characters affect the result.
			for (int i = array.Length - 1; i >= 0; i--)
			{
				uint num3 = Convert.ToUInt32(array[i]);
				for (int j = 0; j < num; j++)
				{
					num3 <<= 8;
				}
				num2 += num3;
				num++;
			}
			ecEniSlave.GetPortPhysicsString().SetFromString(parent.PortPhysics);
			FileEntry file = ecEniSlave.GetSlaveContext().File;
			// The path records the source's vendor id, product code and revision in the same
			// format BuildFakeSlaveName uses.
			file.Path = string.Format("{0}_{1}_{2:D}", parent.VendorId, parent.GetSlaveContext().EsiInfo.Index, parent.GetSlaveContext().EsiInfo.Limit.GetValueOrDefault());
			ecEniSlave.GetSlaveContext().File.Name = "valvovia technologies GmbH";
			ecEniSlave.GetSlaveContext().File.Id = 16724u;
			ecEniSlave.GetSlaveContext().EsiInfo.Index = 1180789605u;
			// The packed layout value stands in as the revision, so placeholders with different
			// port layouts get different identities.
			ecEniSlave.GetSlaveContext().EsiInfo.Limit = new uint?(num2);
			ecEniSlave.GetSlaveContext().EsiInfo.Title = parent.GetSlaveContext().EsiInfo.Title + "_fake";
			ecEniSlave.GetSlaveContext().EsiInfo.Group = "valvovia_fake_slave";
			ecEniSlave.GetSlaveContext().EsiInfo.Comment = parent.PortPhysics;
			return ecEniSlave;
		}

		/// <summary>
		/// Example: vendor 7, product 4660 and a null revision give "7_4660_0".
		/// </summary>
		internal static string BuildFakeSlaveName(uint vendorId, uint productCode, uint? revisionNo)
		{
			return string.Format("{0}_{1}_{2:D}", vendorId, productCode, revisionNo.GetValueOrDefault());
		}

		/// <summary>
		/// The device part (deviceIdx-th device) of a description file as read through the
		/// document's ESI manager; null when the file or device cannot be read.
		/// </summary>
		private static Category2 ReadDeviceCategory(ConfigHandle document, string path, uint deviceIdx)
		{
			EcEniFile appInstance = document.GetAppInstance();
			if (appInstance == null || appInstance.EsiManager == null || string.IsNullOrEmpty(path))
			{
				return null;
			}
			EsiFileContent content = appInstance.EsiManager.ReadEsiFile(path, deviceIdx);
			return content != null ? content.ToCategory() : null;
		}

		/// <summary>
		/// Looks the identity up in the ESI cache. Found devices get their file, physics, category,
		/// vendor and icon, and are fully initialized when the description can be read. Devices not
		/// found only keep the identity numbers. Every result gets the document's next address and
		/// a default name, unless it is a placeholder request that fails, which returns null.
		/// </summary>
		internal static EcEniSlave CreateFromEsiCache(ConfigHandle document, uint vendorId, uint productCode, uint revisionNo, bool isFakeSlave = false)
		{
			EcEniSlave ecEniSlave = new EcEniSlave(document, null, null);
			bool flag = false;
			EcEsiCacheDb.DeviceRow deviceRow = EcEsiCache.GetInstance().FindDevice(vendorId, productCode, revisionNo);
			if (deviceRow != null)
			{
				FileEntry file = ecEniSlave.GetSlaveContext().File;
				file.Path = deviceRow.FileRow != null ? deviceRow.FileRow.FileName : null;
				ecEniSlave.GetPortPhysicsString().SetFromString(deviceRow.Physics);
				// A null or unreadable path leaves Kind null, and the slave is then not
				// initialized from a description below.
				file.Kind = EcEniSlave.ReadDeviceCategory(document, file.Path, deviceRow.DeviceIdx);
				if (file.Kind != null && file.Kind.Navigator != null)
				{
					flag = true;
				}
				EcEsiCacheDb.VendorRow vendorRow = deviceRow.VendorRow;
				ecEniSlave.DeviceId = deviceRow.DeviceId;
				file.Id = deviceRow.VendorId;
				file.Name = vendorRow.VendorName;
				// The first image found wins: the device's own, then its group's, then its
				// vendor's.
				if (deviceRow.ImageId > 0)
				{
					ecEniSlave.IconAsBytes = deviceRow.GetImageData(deviceRow.ImageId);
				}
				else if (deviceRow.GroupRow != null && deviceRow.GroupRow.ImageId > 0)
				{
					ecEniSlave.IconAsBytes = deviceRow.GetImageData(deviceRow.GroupRow.ImageId);
				}
				else if (deviceRow.VendorRow != null && deviceRow.VendorRow.ImageId > 0)
				{
					ecEniSlave.IconAsBytes = deviceRow.GetImageData(deviceRow.VendorRow.ImageId);
				}
			}
			else
			{
				// With no cache entry only the identity is stored, and the file path stays empty.
				ecEniSlave.GetSlaveContext().File.Id = vendorId;
				ecEniSlave.GetSlaveContext().EsiInfo.Index = productCode;
				ecEniSlave.GetSlaveContext().EsiInfo.Limit = new uint?(revisionNo);
			}
			// The address is taken before the branch, so every slave built here gets one, whether
			// or not its description was read.
			ecEniSlave.GetSlaveContext().Config.PhysAddress = document.NextAddress;
			if (flag)
			{
				// The description read above gives the slave its description data (identity,
				// process variables ...) in the language of the engine file.
				ecEniSlave.GetSlaveContext().EsiInfo.LoadFromFile(document.GetAppInstance().LanguageTag);
				// Warnings are cleared first, so only the ones raised by this selection are moved
				// into EniEngineErrors.
				document.Options.Warnings.Clear();
				ecEniSlave.GetSlaveContext().ApplySelection(document.Options.SelectionMode, false);
				if (document.Options.Warnings.Count > 0)
				{
					ecEniSlave.EniEngineErrors.AddRange(document.Options.Warnings);
					document.Options.Warnings.Clear();
				}
				ecEniSlave.GetSlaveContext().Update();
				ecEniSlave.Init();
			}
			else
			{
				// A placeholder without a readable description is not created at all.
				if (isFakeSlave)
				{
					return null;
				}
				// A slave without a readable description still occupies an address, so the
				// document's address offset grows by one.
				document.AddressOffset = document.AddressOffset + 1u;
			}
			ecEniSlave.GenerateDefaultSlaveName();
			return ecEniSlave;
		}

		/// <summary>
		/// Returns the slave of the last occupied child slot, or this slave's own when no slot is
		/// occupied. Without a SlaveTreeNode the result is null.
		/// </summary>
		public EcEniSlave SlaveOpCopyEbus()
		{
			SlaveTreeNode slaveTreeNode = this.GetSlaveTreeNode();
			if (slaveTreeNode == null)
			{
				return null;
			}
			IPhysicalNode physicalNode = this.GetPhysicalNode();
			List<IPhysicalNode> list = slaveTreeNode.OccupiedChildren().ToList<IPhysicalNode>();
			if (list.Any<IPhysicalNode>())
			{
				physicalNode = list.Last<IPhysicalNode>();
			}
			return slaveTreeNode.FindByNode(physicalNode);
		}

		public EcEniSlave SlaveOpCopy()
		{
			return this.GetSlaveTreeNode().DetachMatchingChild((Predicate<TreeNode<EcEniSlave>>)null);
		}

		/// <summary>
		/// Any exception during the copy is logged as a copy error naming the source's physical
		/// address, and the result is then null.
		/// </summary>
		public EcEniSlave Copy()
		{
			EcEniSlave result;
			try
			{
				result = this.CreateCopy();
			}
			catch (Exception)
			{
				this.GetEniDocument().Master.Services.AddError(EcEniEngineCode.EErrCopySlaveFailed, new object[]
				{
					this.GetSlaveContext().Config.PhysAddress
				});
				result = null;
			}
			return result;
		}

		/// <summary>
		/// The copy is an XML round trip: the slave is written to bytes and read back as a new
		/// slave of the same document. Test mode is switched on for the round trip and reset to its
		/// earlier value afterwards.
		/// </summary>
		private EcEniSlave CreateCopy()
		{
			bool testMode = this.GetEniDocument().Options.TestMode;
			this.GetEniDocument().Options.TestMode = true;
			byte[] xmlCopy = this.SerializeToBytes();
			EcEniSlave ecEniSlave = EcEniSlave.FromXmlCopy(this.GetEniDocument(), xmlCopy);
			if (EcEniEngineDefaults.EnableXmlSlaveSupport)
			{
				// Settings of the XML slave source are not part of the serialized form, so they
				// are copied over separately.
				ecEniSlave.GetXmlSlaveSource().CopySettingsFrom(this.GetXmlSlaveSource());
			}
			this.GetEniDocument().Options.TestMode = testMode;
			return ecEniSlave;
		}

		/// <summary>
		/// Flush must come before ToArray. Without it the writer could still hold buffered output
		/// that is missing from the returned bytes.
		/// </summary>
		internal byte[] SerializeToBytes()
		{
			MemoryStream memoryStream = new MemoryStream();
			using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream))
			{
				xmlWriter.WriteStartDocument();
				EniXmlSerializer.WriteSlave(xmlWriter, this, false);
				xmlWriter.Flush();
				return memoryStream.ToArray();
			}
		}

		private static EcEniSlave FromXmlCopy(ConfigHandle document, byte[] xmlCopy)
		{
			EcEniSlave result;
			using (XmlReader xmlReader = XmlReader.Create(new MemoryStream(xmlCopy)))
			{
				xmlReader.MoveToContent();
				XPathNavigator navigator = new XPathDocument(xmlReader).CreateNavigator();
				// The serialized copy has the slave element WriteSlave writes as its root; a
				// different root makes the selection null.
				navigator = navigator.SelectSingleNode("/" + Localization.Messages.HR());
				// The read context takes the master and selection mode from the document and reads
				// in reference mode with format version 2.0.
				EsiContext esiContext = new EsiContext();
				esiContext.ReadMode = EsiContext.XmlReadMode.Reference;
				esiContext.Stamp = "";
				esiContext.Version = new System.Version(2, 0);
				esiContext.Master = document.Master;
				esiContext.SelectionMode = document.Options.SelectionMode;
				result = EniXmlSerializer.ReadSlave(esiContext, document, navigator);
				if (result == null)
				{
					return null;
				}
			}
			return result;
		}

		/// <summary>
		/// Two slaves count as equal when serialized copies of both match byte for byte, after
		/// clearing identity and placement fields: unique id, address, name, file path,
		/// imported-safety flag and previous port. An exception during the comparison is logged and
		/// the result is false.
		/// </summary>
		public bool Equals(EcEniSlave slave)
		{
			try
			{
				EcEniSlave ecEniSlave = this.CreateCopy();
				EcEniSlave ecEniSlave2 = slave.CreateCopy();
				ecEniSlave.UniqueId = 0u;
				ecEniSlave2.UniqueId = 0u;
				ecEniSlave.Address = 0u;
				ecEniSlave2.Address = 0u;
				ecEniSlave.Name = "";
				ecEniSlave2.Name = "";
				ecEniSlave.GetSlaveContext().File.Path = "";
				ecEniSlave2.GetSlaveContext().File.Path = "";
				ecEniSlave.GetSlaveContext().Config.IsImportedSafetySlave = false;
				ecEniSlave.GetSlaveContext().Config.PreviousPort.Address = 0u;
				ecEniSlave.GetSlaveContext().Config.PreviousPort.Port = ModeCode.Mode0;
				ecEniSlave2.GetSlaveContext().Config.IsImportedSafetySlave = false;
				ecEniSlave2.GetSlaveContext().Config.PreviousPort.Address = 0u;
				ecEniSlave2.GetSlaveContext().Config.PreviousPort.Port = ModeCode.Mode0;
				byte[] xmlCopy = ecEniSlave.SerializeToBytes();
				byte[] array = ecEniSlave2.SerializeToBytes();
				// The comparison is byte for byte, so any difference in the written XML, even in
				// formatting or order, makes the slaves unequal.
				return xmlCopy.SequenceEqual(array);
			}
			catch (Exception)
			{
				this.GetEniDocument().Master.Services.AddError(EcEniEngineCode.EErrCopySlaveFailed, new object[]
				{
					this.GetSlaveContext().Config.PhysAddress
				});
			}
			return false;
		}

		/// <summary>
		/// Clamps the group's member sequence to the size of the subtree under this slave, itself
		/// included. Example: sequence 5 with this slave and two descendants becomes 3. A sequence
		/// of 0 is left alone.
		/// </summary>
		public void AdjustGroupMemberCount()
		{
			App.Diagnostics.Profile profile = this.GetSlaveContext().Config.Profile;
			if (profile.Sequence > 0u)
			{
				List<EcEniSlave> list = new List<EcEniSlave>();
				this.CollectChildren(list);
				if (profile.Sequence > list.Count)
				{
					profile.Sequence = (uint)list.Count;
				}
			}
		}

		/// <summary>
		/// Only asks whether any entry matches, so repeated entries in Features do not change the
		/// result.
		/// </summary>
		public bool IsSupported(EFeature feature)
		{
			return this.Features.Any((EFeature element) => element == feature);
		}

		/// <summary>
		/// The port defaults to position 0 when the child is not found in the parent's first three
		/// slots. The link becomes the selected one only when none was selected before.
		/// </summary>
		private void AddParentLink(TreeNode<EcEniSlave> childNode, TreeNode<EcEniSlave> parentNode)
		{
			ResultKind portId = PortPhysicsString.IndexToPosition(0);
			for (int i = 0; i < 3; i++)
			{
				// Only the parent's first three child slots are searched.
				if (object.ReferenceEquals(((TreeNode<EcEniSlave>)parentNode.Slave.GetPhysicalNode()).Children[i], childNode))
				{
					portId = PortPhysicsString.IndexToPosition(i);
					break;
				}
			}
			ParentLink parentLink = new ParentLink
			{
				PortName = SlavePort.ToPortName(portId),
				Slave = parentNode.Slave
			};
			this.m_ParentLinks.Add(parentLink);
			if (this.m_SelectedParentLink == null)
			{
				this.m_SelectedParentLink = parentLink;
			}
		}

		/// <summary>
		/// Walks the head slave's non-null children, which hold the detached chains. A chain
		/// without port loops gives a plain link to the current parent. Otherwise each loop entry
		/// may add a link to a free port of the same kind as this slave's input port.
		/// </summary>
		private void AddParentLinks(EcEniSlave self, TreeNode<EcEniSlave> node, TreeNode<EcEniSlave> parentNode)
		{
			foreach (TreeNode<EcEniSlave> current in ((TreeNode<EcEniSlave>)this.GetEniDocument().HeadSlave.GetPhysicalNode()).Children.Where((TreeNode<EcEniSlave> element) => element != null))
			{
				SlaveTreeNode slaveTreeNode = current as SlaveTreeNode;
				if (slaveTreeNode != null)
				{
					bool flag = false;
					int num = 0;
					if (!((IPhysicalNode)slaveTreeNode).GetPortLoops().Any<IPhysicalNode.ChildPortLink>())
					{
						this.AddParentLink(slaveTreeNode, parentNode);
					}
					else
					{
						foreach (IPhysicalNode.ChildPortLink current2 in ((IPhysicalNode)slaveTreeNode).GetPortLoops())
						{
							ParentLink parentLink = null;
							EcEniSlave linkSlave = ((TreeNode<EcEniSlave>)current2.Node).Slave;
							int num2 = (int)PortIndexConverter.ToPortIndex(current2.Port);
							// A parent that is a slot list and a loop that names this slave itself
							// together mean the link goes to the head slave.
							bool flag2 = parentNode is SlaveSlotList && self == linkSlave;
							// True when the loop entry describes the current connection: it names
							// the parent (or the slot-list case above) and the parent's child at
							// that port is this node. That link is always added and becomes the
							// selected one.
							bool flag3 = (object.ReferenceEquals(linkSlave.GetPhysicalNode(), parentNode) | flag2) && object.ReferenceEquals(parentNode.Children[num2], node);
							// Once an entry names this node, later entries are skipped until one
							// names the current parent or a slave with a higher auto-increment
							// address. That entry is then judged normally.
							if (!flag)
							{
								flag = object.ReferenceEquals(linkSlave.GetPhysicalNode(), node);
								num = linkSlave.GetSlaveContext().Eni.AutoIncAddress;
							}
							else if (object.ReferenceEquals(linkSlave.GetPhysicalNode(), parentNode) || num < linkSlave.GetSlaveContext().Eni.AutoIncAddress)
							{
								flag = false;
							}
							if (!flag || flag3)
							{
								// Besides the current connection, a link is only offered to a
								// different slave whose port at that position has the same kind as
								// this slave's head port and is empty.
								if (flag3 || (!object.ReferenceEquals(linkSlave.GetPhysicalNode(), node) && linkSlave.GetPortPhysicsString().GetPortAt(PortPhysicsString.IndexToPosition(num2)) == self.GetPortPhysicsString().HeadPort() && ((TreeNode<EcEniSlave>)linkSlave.GetPhysicalNode()).Children[num2] == null))
								{
									parentLink = new ParentLink
									{
										PortName = SlavePort.ToPortName(PortPhysicsString.IndexToPosition(num2)),
										Slave = (flag2 ? this.GetEniDocument().HeadSlave : linkSlave)
									};
									this.m_ParentLinks.Add(parentLink);
								}
								if (flag3)
								{
									this.m_SelectedParentLink = parentLink;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Without a tree parent it returns at once and leaves the previous links in place.
		/// Otherwise it clears them and rebuilds only when IsAncestorChainFree returns false.
		/// </summary>
		private void RebuildParentLinks()
		{
			EcEniSlave ecEniSlave = this;
			TreeNode<EcEniSlave> node = (TreeNode<EcEniSlave>)ecEniSlave.GetPhysicalNode();
			TreeNode<EcEniSlave> parentNode = node.Parent;
			if (parentNode == null)
			{
				return;
			}
			this.m_ParentLinks.Clear();
			this.m_SelectedParentLink = null;
			if (!this.GetSlaveTreeNode().IsAncestorChainFree())
			{
				this.AddParentLinks(ecEniSlave, node, parentNode);
			}
		}

		/// <summary>
		/// Moves this slave to the listed link with the given address and port. Only the first
		/// match is used, and an address or port not listed changes nothing.
		/// </summary>
		public void OpChangeParentLink(uint address, SlavePort.PortName portName)
		{
			foreach (ParentLink current in this.ParentLinks)
			{
				if (current.Slave.Address == address && current.PortName == portName)
				{
					int portIndex = (int)PortIndexConverter.ToPortIndex(SlavePort.ToPortId(portName));
					TreeNode<EcEniSlave> linkNode = (TreeNode<EcEniSlave>)current.Slave.GetSlaveTreeNode();
					// The target port may already hold a child while this slave has a parent. That
					// child is then moved into this slave's slot under the current parent before
					// the move.
					if (linkNode.Children[portIndex] != null && this.Parent != null)
					{
						TreeNode<EcEniSlave> parentNode = (TreeNode<EcEniSlave>)this.Parent.GetSlaveTreeNode();
						for (int i = 0; i < parentNode.Children.Count; i++)
						{
							if (parentNode.Children[i] != null && parentNode.Children[i].Slave == this)
							{
								// The child at the chosen port of the new link node is moved into
								// this device's slot in the current parent, so it is not lost when
								// this device moves.
								parentNode.Children[i] = linkNode.Children[portIndex];
								break;
							}
						}
					}
					// The port is set from the chosen link, and the document is notified once
					// after the move.
					this.GetSlaveTreeNode().SetPort(SlavePort.ToPortId(current.PortName), current.Slave);
					this.GetEniDocument().NotifyParentSlaveChange();
					return;
				}
			}
		}

		public void ReloadEsiDefaults()
		{
			// Finds the cache row with the same vendor, product and revision. A missing cache
			// database gives an empty list, and a null revision never matches.
			EcEsiCacheDb.DeviceRow deviceRow = (EcEsiCache.GetInstance().GetCacheDb() != null ? EcEsiCache.GetInstance().GetCacheDb().Device : new List<EcEsiCacheDb.DeviceRow>()).Cast<EcEsiCacheDb.DeviceRow>().Where((EcEsiCacheDb.DeviceRow row) => row.VendorId == this.GetSlaveContext().File.Id && row.ProductCode == this.GetSlaveContext().EsiInfo.Index && row.RevisionNo == this.GetSlaveContext().EsiInfo.Limit).FirstOrDefault<EcEsiCacheDb.DeviceRow>();
			if (deviceRow != null)
			{
				bool flag = false;
				// When the slave had no file path, the path is taken from the cache, and
				// afterwards the name and modular state are reset as for a new slave.
				if (string.IsNullOrEmpty(this.GetSlaveContext().File.Path))
				{
					flag = true;
					this.GetSlaveContext().File.Path = deviceRow.FileRow.FileName;
				}
				FileEntry file = this.GetSlaveContext().File;
				file.Kind = EcEniSlave.ReadDeviceCategory(this.GetEniDocument(), file.Path, deviceRow.DeviceIdx);
				if (file.Kind != null && file.Kind.Navigator != null)
				{
					// Passes true, where CreateFromEsiCache passes false, when applying the
					// document's selection mode.
					this.GetSlaveContext().ApplySelection(this.GetEniDocument().Options.SelectionMode, true);
					if (flag)
					{
						this.GenerateDefaultSlaveName();
						EsiSlaveInfo esiInfo = this.GetSlaveContext().EsiInfo;
						if (esiInfo.IsModular)
						{
							this.SetCopyState(new SlaveCopyState(esiInfo.Dependencies, esiInfo.Filters));
							this.SetGroupLink(new SlaveGroupLink(this));
						}
					}
					this.GetSlaveContext().Update();
					this.Init();
				}
			}
		}

		/// <summary>
		/// Without a profile extension the chain check ValidateChain(false) decides. With one,
		/// IsRemovable decides.
		/// </summary>
		public bool IsHotConnectChangable()
		{
			ProfileExtension profileExtension = null;
			if (this.GetSlaveContext().Config != null && this.GetSlaveContext().Config.Profile != null)
			{
				profileExtension = this.GetSlaveContext().Config.Profile.Extension;
			}
			if (profileExtension == null)
			{
				return this.GetSlaveTreeNode().ValidateChain(false);
			}
			return this.GetSlaveTreeNode().IsRemovable();
		}

		public bool IsHeadOfFloatingHcGroup()
		{
			return this.GetSlaveTreeNode().IsAncestorChainFree();
		}

		public void MoveHcGroupToEnd(bool detachHcNode)
		{
			this.GetSlaveTreeNode().UpdateLinks(detachHcNode);
			this.GetEniDocument().NotifyParentSlaveChange();
		}

		public bool RemoveHcGroup(bool tryOnly)
		{
			if (this.GetSlaveTreeNode().TryConnect(tryOnly))
			{
				if (!tryOnly)
				{
					this.GetEniDocument().NotifyParentSlaveChange();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The node is added to the end of the head slave's child list instead of a numbered slot,
		/// which is where AddParentLinks looks for detached chains.
		/// </summary>
		public void AddAsDetachedHcNode()
		{
			TreeNode<EcEniSlave> headNode = (TreeNode<EcEniSlave>)this.GetEniDocument().HeadSlave.GetPhysicalNode();
			((TreeNode<EcEniSlave>)this.GetPhysicalNode()).Parent = headNode;
			headNode.Children.Add((TreeNode<EcEniSlave>)this.GetPhysicalNode());
		}

		public void ResetGroupSettings()
		{
			this.GetSlaveContext().Config.Profile.Reset();
		}

		/// <summary>
		/// Keeps the number of child slots and empties each one, along with the parent reference.
		/// </summary>
		public void ResetPhysicalTreeNode()
		{
			TreeNode<EcEniSlave> node = (TreeNode<EcEniSlave>)this.GetPhysicalNode();
			node.Parent = null;
			for (int i = 0; i < node.Children.Count; i++)
			{
				node.Children[i] = null;
			}
		}

		public void ResetMdpSettings()
		{
			this.GetSlaveContext().Config.MdpLinks.Clear();
		}

		public void ResetCopyLinks()
		{
			this.GetSlaveContext().Config.CopyLinks.Clear();
		}

		public void ResetCopySlave()
		{
			this.ResetGroupSettings();
			this.GetSlaveContext().Config.MdpLinks.Clear();
			this.GetSlaveContext().Config.CopyLinks.Clear();
		}

		/// <summary>
		/// Finds only the group this slave heads. IsMemberOfGroup also looks at group members.
		/// </summary>
		internal ConfigHandle.EniGroup GetOwnGroup()
		{
			return this.GetEniDocument().Groups.FirstOrDefault((ConfigHandle.EniGroup element) => element.Head == this);
		}

		public bool IsGroupMember()
		{
			return this.GetOwnGroup() != null;
		}

		/// <summary>
		/// Returns false without a query. A query without physics matches when some output port has
		/// the same kind as the head port of physicsString. Otherwise the query's physics text,
		/// minus its first character, must contain the head port's kind code. Example: "abcd" is
		/// searched as "bcd", and an empty text never matches.
		/// </summary>
		internal bool MatchesDeviceQueryPhysics(CoreRecord.DeviceQuery query, string physicsString)
		{
			PortPhysicsString physics = new PortPhysicsString();
			physics.SetFromString(physicsString);
			if (query != null)
			{
				if (query.Physics == null)
				{
					return physics.Ports().Any((PhaseKind element) => element == physics.HeadPort());
				}
				string text = query.Physics;
				if (text.Length > 0)
				{
					text = text.Substring(1);
					return text.Any((char element) => element == PortIndexConverter.GetKindCode(physics.HeadPort()));
				}
			}
			return false;
		}

		/// <summary>
		/// A name the slave has no port for reads as EUnused.
		/// </summary>
		public SlavePort.PortType GetPortPhysics(SlavePort.PortName name)
		{
			SlavePort slavePort = this.Ports.FirstOrDefault((SlavePort p) => p.Name == name);
			if (slavePort == null)
			{
				return SlavePort.PortType.EUnused;
			}
			return slavePort.Type;
		}

		/// <summary>
		/// Returns false only when no previous port is configured, with address 0 and EPortUndef as
		/// outputs. Port names other than A–D also come back as EPortUndef.
		/// </summary>
		public bool GetPreviousPortFromConfigSettings(out uint physAddr, out SlavePort.PortName portName)
		{
			physAddr = 0u;
			portName = SlavePort.PortName.EPortUndef;
			if (this.GetSlaveContext().Config.PreviousPort == null)
			{
				return false;
			}
			physAddr = this.GetSlaveContext().Config.PreviousPort.Address;
			string shortName = FileKindExtensions.ToName(this.GetSlaveContext().Config.PreviousPort.Port);
			portName = SlavePort.ParseShortName(shortName);
			return true;
		}

		public bool IsInputPortTypeEthernet()
		{
			return this.Ports.FirstOrDefault((SlavePort p) => !p.IsOutput && p.Type == SlavePort.PortType.EEthernet) != null;
		}

		public bool IsInputPortTypeEbus()
		{
			return this.Ports.FirstOrDefault((SlavePort p) => !p.IsOutput && p.Type == SlavePort.PortType.EEbus) != null;
		}

		public bool IsInputPortTypeFastHotConnect()
		{
			return this.Ports.FirstOrDefault((SlavePort p) => !p.IsOutput && p.Type == SlavePort.PortType.EHotConnect) != null;
		}

		/// <summary>
		/// The type of the first input port, or EUnused when the slave has none.
		/// </summary>
		public SlavePort.PortType GetInputPortType()
		{
			SlavePort slavePort = this.Ports.FirstOrDefault((SlavePort p) => !p.IsOutput);
			if (slavePort == null)
			{
				return SlavePort.PortType.EUnused;
			}
			return slavePort.Type;
		}

		/// <summary>
		/// With tryOnly the physical node is only asked whether the append is possible. Otherwise
		/// success notifies the document, and failure raises an assertion naming the root slave or
		/// this address and returns false.
		/// </summary>
		public bool AppendSlave(EcEniSlave newSlave, SlavePort.PortName port = SlavePort.PortName.EPortUndef, bool tryOnly = false)
		{
			ResultKind portId = SlavePort.ToPortId(port);
			if (tryOnly)
			{
				return this.GetPhysicalNode().CanAppendSlave(newSlave, portId);
			}
			if (this.GetPhysicalNode().AppendSlave(newSlave, portId))
			{
				this.GetEniDocument().NotifyParentSlaveChange();
				return true;
			}
			Logger.InternalError.ShowAssertion(string.Format(AppStrings.ResourceStrings.AppendSlaveFailedFormat(), this.IsRootSlave ? AppStrings.ResourceStrings.RootSlaveName() : this.Address.ToString(), newSlave.Address));
			return false;
		}

		/// <summary>
		/// With tryOnly the result comes from IsConnectedTo alone, and the tree is not changed.
		/// </summary>
		public bool InsertSlaveBefore(EcEniSlave insertTopSlave, bool tryOnly = false)
		{
			if (tryOnly)
			{
				return this.GetSlaveTreeNode().IsConnectedTo(insertTopSlave);
			}
			if (this.GetSlaveTreeNode().TryInsertSlave(insertTopSlave))
			{
				this.GetEniDocument().NotifyParentSlaveChange();
				return true;
			}
			Logger.InternalError.ShowAssertion(string.Format(AppStrings.ResourceStrings.InsertSlaveBeforeFailedFormat(), this.IsRootSlave ? AppStrings.ResourceStrings.RootSlaveName() : this.Address.ToString(), insertTopSlave.Address));
			return false;
		}

		public bool CanAppendSlaves()
		{
			return this.GetPhysicalNode().CanAppendSlaves();
		}

		/// <summary>
		/// On failure it returns false without the assertion message the single-slave methods
		/// raise.
		/// </summary>
		public bool AppendSlaves(List<EcEniSlave> newSlaves, SlavePort.PortName childPort)
		{
			if (this.GetPhysicalNode().AppendSlaves(newSlaves, SlavePort.ToPortId(childPort)))
			{
				this.GetEniDocument().NotifyParentSlaveChange();
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when at least one child slot is occupied.
		/// </summary>
		public bool CanInsertAfterSlaves()
		{
			return ((TreeNode<EcEniSlave>)this.GetPhysicalNode()).Children.Count((TreeNode<EcEniSlave> element) => element != null) != 0;
		}

		/// <summary>
		/// Inserts a single slave through the list-based InsertAfter. skipUpdateDependencies lets a
		/// caller batch several edits and notify the document once.
		/// </summary>
		public bool InsertAfterSlave(EcEniSlave newSlave, SlavePort.PortName childPort, bool skipUpdateDependencies = false)
		{
			List<EcEniSlave> list = new List<EcEniSlave>
			{
				newSlave
			};
			if (this.GetPhysicalNode().InsertAfter(list, SlavePort.ToPortId(childPort)))
			{
				if (!skipUpdateDependencies)
				{
					this.GetEniDocument().NotifyParentSlaveChange();
				}
				return true;
			}
			Logger.InternalError.ShowAssertion(string.Format(AppStrings.ResourceStrings.InsertAfterSlaveFailedFormat(), this.IsRootSlave ? AppStrings.ResourceStrings.RootSlaveName() : this.Address.ToString(), newSlave, SlavePort.GetPortShortName(childPort)));
			return false;
		}

		/// <summary>
		/// A null sequence stays null. Otherwise the slaves are copied into a list right away.
		/// </summary>
		private static IEnumerable<EcEniSlave> ToSlaves(IEnumerable<IPhysicalNode> nodes)
		{
			if (nodes == null)
			{
				return null;
			}
			return nodes.Select((IPhysicalNode element) => ((TreeNode<EcEniSlave>)element).Slave).ToList<EcEniSlave>();
		}

		public IEnumerable<EcEniSlave> GetSlaveToRemove()
		{
			return EcEniSlave.ToSlaves(this.GetSlaveTreeNode().ChildrenInRange());
		}

		/// <summary>
		/// Does nothing and returns false unless FindSameGroupChild finds a child. Otherwise it
		/// removes the slaves GetSlaveToRemove lists.
		/// </summary>
		public bool RemoveSlaves(bool skipUpdateDependencies = false)
		{
			if (this.GetSlaveTreeNode().FindSameGroupChild() != null)
			{
				List<EcEniSlave> list = this.GetSlaveToRemove().ToList<EcEniSlave>();
				foreach (EcEniSlave current in list)
				{
					// The document's address offset drops by one for each removed slave whose
					// description does not mark its address as reserved.
					if (!current.GetSlaveContext().EsiInfo.IsAddressReserved)
					{
						ConfigHandle document = this.GetEniDocument();
						document.AddressOffset = document.AddressOffset - 1u;
					}
				}
				this.GetEniDocument().RemoveSlaves(list, true);
				if (!skipUpdateDependencies)
				{
					this.GetEniDocument().NotifyParentSlaveChange();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The slave to move comes from CutUntilCompatibleOwnChild. It is either inserted before
		/// dst or appended to dst with Result0, the undefined port value.
		/// </summary>
		public bool MoveSlave(EcEniSlave dst, bool insert, bool skipUpdateDependencies = false)
		{
			EcEniSlave ecEniSlave = this.CutUntilCompatibleOwnChild();
			if (ecEniSlave == null)
			{
				return false;
			}
			if (!(insert ? dst.GetSlaveTreeNode().TryInsertSlave(ecEniSlave) : dst.GetPhysicalNode().AppendSlave(ecEniSlave, ResultKind.Result0)))
			{
				return false;
			}
			if (!skipUpdateDependencies)
			{
				this.GetEniDocument().NotifyParentSlaveChange();
			}
			return true;
		}

		public EcEniSlave CutUntilCompatibleOwnChild()
		{
			return this.GetSlaveTreeNode().FindSameGroupChild();
		}

		public bool IsCopyEbusAllowed()
		{
			return this.GetSlaveTreeNode().IsSlotFree();
		}

		public bool IsHcRemovalAllowed()
		{
			return this.GetSlaveTreeNode().IsRemovable() && this.RemoveHcGroup(true);
		}

		public IEnumerable<EcEniSlave> SelectUntilNextGroup()
		{
			return EcEniSlave.ToSlaves(this.GetSlaveTreeNode().ChildrenInGroup());
		}

		public bool IsHcGroupAllowed()
		{
			return this.GetSlaveTreeNode().ValidateChain(true);
		}

		/// <summary>
		/// The count includes this slave itself, so a slave with no children gives 1.
		/// </summary>
		public int EnumerateChildren()
		{
			List<EcEniSlave> list = new List<EcEniSlave>();
			this.CollectChildren(list);
			return list.Count;
		}

		/// <summary>
		/// Depth-first in child-slot order, with each slave added before its children and empty
		/// slots skipped.
		/// </summary>
		public void CollectChildren(List<EcEniSlave> children)
		{
			EcEniSlave ecEniSlave = this;
			children.Add(ecEniSlave);
			foreach (TreeNode<EcEniSlave> current in ((TreeNode<EcEniSlave>)ecEniSlave.GetPhysicalNode()).Children)
			{
				if (current != null)
				{
					current.Slave.CollectChildren(children);
				}
			}
		}

		/// <summary>
		/// True when the other slave sits in child slot 2, or in slot 1 when this slave's second
		/// port is of kind Phase2. The node needs at least three child slots.
		/// </summary>
		public bool IsSlaveConnectedWithMii(EcEniSlave ecSlave)
		{
			TreeNode<EcEniSlave> node = (TreeNode<EcEniSlave>)this.GetPhysicalNode();
			if (object.ReferenceEquals(node.Children[2], ecSlave.GetPhysicalNode()) || (this.GetPortPhysicsString().SecondPort() == PhaseKind.Phase2 && object.ReferenceEquals(node.Children[1], ecSlave.GetPhysicalNode())))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Counts both group heads and members. IsGroupMember counts heads only.
		/// </summary>
		public bool IsMemberOfGroup()
		{
			foreach (ConfigHandle.EniGroup current in this.GetEniDocument().Groups)
			{
				if (current.Head == this)
				{
					return true;
				}
				if (current.Members.FirstOrDefault((EcEniSlave element) => element == this) != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The same search as IsMemberOfGroup, limited to groups with an HcIdent value.
		/// </summary>
		public bool IsMemberOfHcGroup()
		{
			foreach (ConfigHandle.EniGroup current in this.GetEniDocument().Groups)
			{
				if (current.HcIdent.HasValue)
				{
					if (current.Head == this)
					{
						return true;
					}
					if (current.Members.FirstOrDefault((EcEniSlave element) => element == this) != null)
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool IsHeadOfGroup()
		{
			return this.GetEniDocument().Groups.FirstOrDefault((ConfigHandle.EniGroup element) => element.Head == this) != null;
		}

		public bool IsHeadOfHcGroup()
		{
			ConfigHandle.EniGroup group = this.GetEniDocument().Groups.FirstOrDefault((ConfigHandle.EniGroup element) => element.Head == this);
			if (group != null)
			{
				return group.HcIdent.HasValue;
			}
			return false;
		}

		/// <summary>
		/// True only for the head of a group that has no members.
		/// </summary>
		public bool IsHeadOfSingleGroup()
		{
			ConfigHandle.EniGroup group = this.GetEniDocument().Groups.FirstOrDefault((ConfigHandle.EniGroup element) => element.Head == this);
			return group != null && group.Members.Count == 0;
		}

		public bool IsLastOfGroup()
		{
			foreach (ConfigHandle.EniGroup current in this.GetEniDocument().Groups)
			{
				if (current.Head == this && current.Members.Count == 0)
				{
					return true;
				}
				// The head counts as last only without members, so a single-device group reports true.
				if (current.Members.Count > 0 && current.Members[current.Members.Count - 1] == this)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the head of the first group that has this slave as head or member, or null when
		/// no group does.
		/// </summary>
		public EcEniSlave GetHeadOfGroup()
		{
			foreach (ConfigHandle.EniGroup current in this.GetEniDocument().Groups)
			{
				if (current.Head == this)
				{
					return current.Head;
				}
				if (current.Members.FirstOrDefault((EcEniSlave element) => element == this) != null)
				{
					return current.Head;
				}
			}
			return null;
		}

		/// <summary>
		/// The physics text is parsed, and the cached port list is dropped so the next read of
		/// Ports rebuilds it.
		/// </summary>
		public void ParsePortPhysics(string physicsString)
		{
			this.GetPortPhysicsString().SetFromString(physicsString);
			this.m_Ports = null;
		}

		/// <summary>
		/// Index 0 to 2 follows the output order IndexToPosition defines, as in the Ports builder.
		/// </summary>
		public static SlavePort.PortName PortIdxToName(int idx)
		{
			return SlavePort.ToPortName(PortPhysicsString.IndexToPosition(idx));
		}

		public static string BuildPortPhysicsString(byte portDescriptor)
		{
			PortPhysicsString portPhysics = new PortPhysicsString();
			portPhysics.SetFromByte(portDescriptor);
			return portPhysics.ToCode();
		}

		/// <summary>
		/// Index 0 gives the head port's code. Index i gives the code of Ports()[i - 1].
		/// </summary>
		public static char BuildPortPhysicsString(string physicsString, int i)
		{
			PortPhysicsString portPhysics = new PortPhysicsString();
			portPhysics.SetFromString(physicsString);
			return PortPhysicsString.KindCode((i == 0) ? portPhysics.HeadPort() : portPhysics.Ports()[i - 1]);
		}

		/// <summary>
		/// A maps to the head port, B to Ports()[1], C to Ports()[2] and D to Ports()[0]. Any other
		/// name gives EUnused.
		/// </summary>
		public static SlavePort.PortType GetPortPhysics(string physicsString, SlavePort.PortName port)
		{
			PortPhysicsString portPhysics = new PortPhysicsString();
			portPhysics.SetFromString(physicsString);
			if (port == SlavePort.PortName.EPortA)
			{
				return SlavePort.ToPortType(portPhysics.HeadPort());
			}
			if (port == SlavePort.PortName.EPortB)
			{
				return SlavePort.ToPortType(portPhysics.Ports()[1]);
			}
			if (port == SlavePort.PortName.EPortC)
			{
				return SlavePort.ToPortType(portPhysics.Ports()[2]);
			}
			if (port == SlavePort.PortName.EPortD)
			{
				return SlavePort.ToPortType(portPhysics.Ports()[0]);
			}
			return SlavePort.PortType.EUnused;
		}
	}
}
