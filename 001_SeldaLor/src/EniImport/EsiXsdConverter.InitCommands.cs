/*
 * Converts device description data between two object models: the generated XSD classes
 * (DeviceType… and ModuleType…) and the EcEsiInfo/Sm model used by the engine. It covers two kinds
 * of data. The first is the distributed-clock op mode sync managers with their PDO lists. The
 * second is the mailbox init commands of four protocols, converted in both directions. Command
 * converters pass each command's transition list to a per-protocol helper that maps enum values by
 * name, and sync manager converters pass their PDO lists to PdosToEsi or PdosToXsd. None of these
 * methods reads or writes fields of the class, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using EcEniEngine;
using EcEniEngine.Xml.Esi;
using static EcEniEngine.Xml.Esi.EcEsiInfoDcOpMode;
using EcEniEngine.Xsd.Generated;

namespace EniImport
{
	internal partial class EsiXsdConverter
	{
		#region DcInfo

		/// <summary>
		/// Builds one Sm per generated sync manager entry, in input order, carrying its No and the
		/// PDOs read by PdosToEsi. A null array yields null rather than an empty list, so callers
		/// can tell an absent element from an empty one.
		/// </summary>
		private List<Sm> SyncManagersToEsi(DeviceTypeDCOpModeSM[] dcOpMode)
		{
			if ( dcOpMode == null )
			{
				return null;
			}
			List<Sm> sms = new List<Sm>();
			foreach ( DeviceTypeDCOpModeSM sm in dcOpMode )
			{
				Sm esiSm = new Sm
				{
					No = sm.No
				};
				// PdosToEsi returns an empty sequence for a missing Pdo array instead of null, so
				// AddRange always receives a valid argument, even for an entry that lists no PDOs.
				esiSm.Pdos.AddRange(PdosToEsi(sm.Pdo));
				sms.Add(esiSm);
			}
			return sms;
		}

		/// <summary>
		/// Converts sync managers back to the generated form. A null list maps to null, matching
		/// SyncManagersToEsi.
		/// </summary>
		private DeviceTypeDCOpModeSM[] SyncManagersToXsd(List<Sm> dcOpMode)
		{
			if ( dcOpMode == null )
			{
				return null;
			}
			List<DeviceTypeDCOpModeSM> sms = new List<DeviceTypeDCOpModeSM>();
			foreach ( Sm sm in dcOpMode )
			{
				DeviceTypeDCOpModeSM pdoSm = new DeviceTypeDCOpModeSM
				{
					No = sm.No,
					Pdo = PdosToXsd(sm.Pdos)
				};
				sms.Add(pdoSm);
			}
			return sms.ToArray();
		}

		/// <summary>
		/// Writes each Sm.Pdo as one generated entry in list order; a null list maps to null, the
		/// same as for sync managers.
		/// </summary>
		private DeviceTypeDCOpModeSMPdo[] PdosToXsd(List<Sm.Pdo> pdos)
		{
			if ( pdos == null )
			{
				return null;
			}
			List<DeviceTypeDCOpModeSMPdo> dPdos = new List<DeviceTypeDCOpModeSMPdo>();
			foreach ( var pdo in pdos )
			{
				// OSFac follows the XmlSerializer Specified pattern. When OsFac is null,
				// OSFacSpecified is false and the serializer leaves the attribute out, so the
				// placeholder 0 is never written. For an OsFac of 3, OSFac is 3 and OSFacSpecified
				// is true.
				var dPdo = new DeviceTypeDCOpModeSMPdo
				{
					Value = pdo.Index.ToString(), 
					OSFac = pdo.OsFac == null ? 0 : pdo.OsFac.Value, 
					OSFacSpecified = pdo.OsFac == null ? false : true
				};

				dPdos.Add(dPdo);
			}

			return dPdos.ToArray();
		}

		/// <summary>
		/// Reads generated PDO entries into Sm.Pdo values. Unlike the opposite direction, a null
		/// array gives an empty sequence, and SyncManagersToEsi depends on that.
		/// </summary>
		private IEnumerable<Sm.Pdo> PdosToEsi(DeviceTypeDCOpModeSMPdo[] genPdos)
		{
			List<Sm.Pdo> pdos = new List<Sm.Pdo>();
			if ( genPdos == null )
			{
				return pdos;
			}
			foreach ( DeviceTypeDCOpModeSMPdo genPdo in genPdos )
			{
				// OsFac is taken only when OSFacSpecified is set, so an attribute missing from the
				// XML becomes null instead of the default 0. For example, Specified false with
				// OSFac 0 gives null, and Specified true with OSFac 2 gives 2.
				Sm.Pdo esiPdo = new Sm.Pdo
				{
					Index = EcXmlUtility.ParseHexUInt32(genPdo.Value, null, null), 
					OsFac = genPdo.OSFacSpecified ? genPdo.OSFac : ( int? )null
				};
				pdos.Add(esiPdo);
			}

			return pdos.ToArray();
		}

		#endregion

		#region From Esi, To Generated

		/// <summary>
		/// Comment and Data are copied as they are, and transitions go through SoeTransitionsToXsd,
		/// so each command's Transition list must be non-null. A null command list gives null here,
		/// but SoeInitCommandsToEsi turns null into an empty list, so null does not survive a round
		/// trip.
		/// </summary>
		private DeviceTypeMailboxSoEInitCmd[] SoeInitCommandsToXsd(List<EcEsiInfoSoeInitCommand> initCmds)
		{
			if ( initCmds == null )
			{
				return null;
			}
			List<DeviceTypeMailboxSoEInitCmd> cmds = new List<DeviceTypeMailboxSoEInitCmd>();
			foreach ( EcEsiInfoSoeInitCommand initCmd in initCmds )
			{
				// Chn and Idn are cast to int for the generated type and cast back to uint in
				// SoeInitCommandsToEsi. Values from 0 to int.MaxValue pass both casts unchanged.
				// For larger values the result depends on the checked or unchecked context.
				DeviceTypeMailboxSoEInitCmd cmd = new DeviceTypeMailboxSoEInitCmd
				{
					Comment = initCmd.Comment,
					Data = initCmd.Data,
					Chn = ( int )initCmd.Chn,
					IDN = ( int )initCmd.Idn,
					Transition = SoeTransitionsToXsd(initCmd.Transition)
				};
				cmds.Add(cmd);
			}
			return cmds.ToArray();
		}

		/// <summary>
		/// These commands carry only Comment, Data and transitions. No other field is converted in
		/// either direction, so a new field must be added here and in AoeInitCommandsToEsi.
		/// </summary>
		private DeviceTypeMailboxAoEInitCmd[] AoeInitCommandsToXsd(List<EcEsiInfoAoeInitCommand> initCmds)
		{
			if ( initCmds == null )
			{
				return null;
			}
			List<DeviceTypeMailboxAoEInitCmd> cmds = new List<DeviceTypeMailboxAoEInitCmd>();
			foreach ( EcEsiInfoAoeInitCommand initCmd in initCmds )
			{
				DeviceTypeMailboxAoEInitCmd cmd = new DeviceTypeMailboxAoEInitCmd
				{
					Comment = initCmd.Comment,
					Data = initCmd.Data,
					Transition = AoeTransitionsToXsd(initCmd.Transition)
				};
				cmds.Add(cmd);
			}
			return cmds.ToArray();
		}

		private DeviceTypeMailboxEoEInitCmd[] EoeInitCommandsToXsd(List<EcEsiInfoEoeInitCommand> initCmds)
		{
			if ( initCmds == null )
			{
				return null;
			}
			List<DeviceTypeMailboxEoEInitCmd> cmds = new List<DeviceTypeMailboxEoEInitCmd>();
			foreach ( EcEsiInfoEoeInitCommand initCmd in initCmds )
			{
				// EsiEoeFrameType is stored as its underlying enum number. EoeInitCommandsToEsi
				// casts the int back, and that cast does not check that the number names a defined
				// member, so an unknown Type from XML stays as an unnamed enum value.
				DeviceTypeMailboxEoEInitCmd cmd = new DeviceTypeMailboxEoEInitCmd
				{
					Comment = initCmd.Comment,
					Data = initCmd.Data,
					Type = ( int )initCmd.EsiEoeFrameType,
					Transition = EoeTransitionsToXsd(initCmd.Transition)
				};
				cmds.Add(cmd);
			}
			return cmds.ToArray();
		}

		private DeviceTypeMailboxCoEInitCmd[] CoeInitCommandsToXsd(List<EcEsiInfoCoeInitCommand> initCmds)
		{
			if ( initCmds == null )
			{
				return null;
			}
			List<DeviceTypeMailboxCoEInitCmd> cmds = new List<DeviceTypeMailboxCoEInitCmd>();
			foreach ( EcEsiInfoCoeInitCommand initCmd in initCmds )
			{
				// Index goes through EcXmlUtility.ToHexDec and comes back through ParseHexUInt32
				// in CoeInitCommandsToEsi. The payload is wrapped in a
				// DeviceTypeMailboxCoEInitCmdData through its Value. A null Fixed is written as
				// false, so after a round trip it reads back as false rather than null.
				DeviceTypeMailboxCoEInitCmd cmd = new DeviceTypeMailboxCoEInitCmd
				{
					Index = EcXmlUtility.ToHexDec(initCmd.Index), 
					SubIndex = initCmd.SubIndex.ToString(), 
					CompleteAccess = initCmd.CompleteAccess, 
					Comment = initCmd.Comment, 
					Data = new DeviceTypeMailboxCoEInitCmdData
					{
						Value = initCmd.Data
					}, 
					Fixed = initCmd.Fixed ?? false, 
					Transition = CoeTransitionsToXsd(initCmd.Transition)
				};
				cmds.Add(cmd);
			}
			return cmds.ToArray();
		}

		#endregion

		#region From Generated, To Esi

		/// <summary>
		/// A null array yields an empty list, never null, so callers can enumerate the result
		/// without a check. Each command's Transition array must be non-null, because
		/// AoeTransitionsToEsi enumerates it.
		/// </summary>
		private List<EcEsiInfoAoeInitCommand> AoeInitCommandsToEsi(DeviceTypeMailboxAoEInitCmd[] cmds)
		{
			if ( cmds == null )
			{
				return new List<EcEsiInfoAoeInitCommand>();
			}
			List<EcEsiInfoAoeInitCommand> aoeCmds = new List<EcEsiInfoAoeInitCommand>();
			foreach ( DeviceTypeMailboxAoEInitCmd cmd in cmds )
			{
				EcEsiInfoAoeInitCommand aoeCmd = new EcEsiInfoAoeInitCommand
				{
					Comment = cmd.Comment,
					Data = cmd.Data,
					Transition = AoeTransitionsToEsi(cmd.Transition)
				};
				aoeCmds.Add(aoeCmd);
			}
			return aoeCmds;
		}

		/// <summary>
		/// The same null rule applies here: a missing array gives an empty list. Type is cast back
		/// to the frame type enum without range checking.
		/// </summary>
		private List<EcEsiInfoEoeInitCommand> EoeInitCommandsToEsi(DeviceTypeMailboxEoEInitCmd[] cmds)
		{
			if ( cmds == null )
			{
				return new List<EcEsiInfoEoeInitCommand>();
			}
			List<EcEsiInfoEoeInitCommand> eoeCmds = new List<EcEsiInfoEoeInitCommand>();
			foreach ( DeviceTypeMailboxEoEInitCmd cmd in cmds )
			{
				EcEsiInfoEoeInitCommand eoeCmd = new EcEsiInfoEoeInitCommand
				{
					Comment = cmd.Comment,
					Data = cmd.Data,
					EsiEoeFrameType = ( EEsiEoeFrameType )cmd.Type, 
					Transition = EoeTransitionsToEsi(cmd.Transition)
				};
				eoeCmds.Add(eoeCmd);
			}
			return eoeCmds;
		}

		private List<EcEsiInfoCoeInitCommand> CoeInitCommandsToEsi(DeviceTypeMailboxCoEInitCmd[] cmds)
		{
			if ( cmds == null )
			{
				return new List<EcEsiInfoCoeInitCommand>();
			}
			List<EcEsiInfoCoeInitCommand> coeCmds = new List<EcEsiInfoCoeInitCommand>();
			foreach ( DeviceTypeMailboxCoEInitCmd cmd in cmds )
			{
				// cmd.Data must be non-null, because its Value is read directly. Index and
				// SubIndex are both parsed by ParseHexUInt32 with the same null extra arguments.
				// Fixed is copied straight across, so it arrives here already non-null.
				EcEsiInfoCoeInitCommand coeCmd = new EcEsiInfoCoeInitCommand
				{
					Index = EcXmlUtility.ParseHexUInt32(cmd.Index, null, null), 
					SubIndex = EcXmlUtility.ParseHexUInt32(cmd.SubIndex, null, null), 
					CompleteAccess = cmd.CompleteAccess, 
					Comment = cmd.Comment, 
					Data = cmd.Data.Value, 
					Fixed = cmd.Fixed, 
					Transition = CoeTransitionsToEsi(cmd.Transition)
				};

				coeCmds.Add(coeCmd);
			}
			return coeCmds;
		}

		private List<EcEsiInfoSoeInitCommand> SoeInitCommandsToEsi(DeviceTypeMailboxSoEInitCmd[] cmds)
		{
			if ( cmds == null )
			{
				return new List<EcEsiInfoSoeInitCommand>();
			}
			List<EcEsiInfoSoeInitCommand> soeCmds = new List<EcEsiInfoSoeInitCommand>();
			foreach ( DeviceTypeMailboxSoEInitCmd cmd in cmds )
			{
				// The uint casts undo the int casts in SoeInitCommandsToXsd for values from 0 to
				// int.MaxValue.
				EcEsiInfoSoeInitCommand soeCmd = new EcEsiInfoSoeInitCommand
				{
					Comment = cmd.Comment, 
					Data = cmd.Data, 
					Chn = ( uint )cmd.Chn,
					Idn = ( uint )cmd.IDN, 
					Transition = SoeTransitionsToEsi(cmd.Transition)
				};
				soeCmds.Add(soeCmd);
			}
			return soeCmds;
		}

		#endregion

		#region Transition conversion methods

		/// <summary>
		/// Maps each of the six EcEsiTransitionType values by name onto the generated enum for this
		/// command kind. Input order is kept, and duplicates are kept too. A value outside the six
		/// matches no case and is dropped without error, so the output can be shorter than the
		/// input. The list must be non-null, because foreach over null throws a
		/// NullReferenceException.
		/// </summary>
		private DeviceTypeMailboxEoEInitCmdTransition[] EoeTransitionsToXsd(List<EcEsiTransitionType> transition)
		{
			List<DeviceTypeMailboxEoEInitCmdTransition> transitions = new List<DeviceTypeMailboxEoEInitCmdTransition>();
			foreach ( EcEsiTransitionType type in transition )
			{
				switch ( type )
				{
					case EcEsiTransitionType.IP:
						transitions.Add(DeviceTypeMailboxEoEInitCmdTransition.IP);
						break;
					case EcEsiTransitionType.PS:
						transitions.Add(DeviceTypeMailboxEoEInitCmdTransition.PS);
						break;
					case EcEsiTransitionType.SO:
						transitions.Add(DeviceTypeMailboxEoEInitCmdTransition.SO);
						break;
					case EcEsiTransitionType.SP:
						transitions.Add(DeviceTypeMailboxEoEInitCmdTransition.SP);
						break;
					case EcEsiTransitionType.OP:
						transitions.Add(DeviceTypeMailboxEoEInitCmdTransition.OP);
						break;
					case EcEsiTransitionType.OS:
						transitions.Add(DeviceTypeMailboxEoEInitCmdTransition.OS);
						break;
				}
			}
			return transitions.ToArray();
		}

		/// <summary>
		/// This uses the same six-name mapping as the EoE helper, but targets the SoE transition
		/// enum. It is called once per command by SoeInitCommandsToXsd.
		/// </summary>
		private DeviceTypeMailboxSoEInitCmdTransition[] SoeTransitionsToXsd(List<EcEsiTransitionType> transition)
		{
			List<DeviceTypeMailboxSoEInitCmdTransition> transitions = new List<DeviceTypeMailboxSoEInitCmdTransition>();
			foreach ( EcEsiTransitionType type in transition )
			{
				switch ( type )
				{
					case EcEsiTransitionType.IP:
						transitions.Add(DeviceTypeMailboxSoEInitCmdTransition.IP);
						break;
					case EcEsiTransitionType.PS:
						transitions.Add(DeviceTypeMailboxSoEInitCmdTransition.PS);
						break;
					case EcEsiTransitionType.SO:
						transitions.Add(DeviceTypeMailboxSoEInitCmdTransition.SO);
						break;
					case EcEsiTransitionType.SP:
						transitions.Add(DeviceTypeMailboxSoEInitCmdTransition.SP);
						break;
					case EcEsiTransitionType.OP:
						transitions.Add(DeviceTypeMailboxSoEInitCmdTransition.OP);
						break;
					case EcEsiTransitionType.OS:
						transitions.Add(DeviceTypeMailboxSoEInitCmdTransition.OS);
						break;
				}
			}
			return transitions.ToArray();
		}

		/// <summary>
		/// This is the CoE counterpart, called by CoeInitCommandsToXsd. Unmatched values are
		/// skipped, and null input throws.
		/// </summary>
		private static DeviceTypeMailboxCoEInitCmdTransition[] CoeTransitionsToXsd(List<EcEsiTransitionType> transition)
		{
			List<DeviceTypeMailboxCoEInitCmdTransition> transitions = new List<DeviceTypeMailboxCoEInitCmdTransition>();
			foreach ( EcEsiTransitionType type in transition )
			{
				switch ( type )
				{
					case EcEsiTransitionType.IP:
						transitions.Add(DeviceTypeMailboxCoEInitCmdTransition.IP);
						break;
					case EcEsiTransitionType.PS:
						transitions.Add(DeviceTypeMailboxCoEInitCmdTransition.PS);
						break;
					case EcEsiTransitionType.SO:
						transitions.Add(DeviceTypeMailboxCoEInitCmdTransition.SO);
						break;
					case EcEsiTransitionType.SP:
						transitions.Add(DeviceTypeMailboxCoEInitCmdTransition.SP);
						break;
					case EcEsiTransitionType.OP:
						transitions.Add(DeviceTypeMailboxCoEInitCmdTransition.OP);
						break;
					case EcEsiTransitionType.OS:
						transitions.Add(DeviceTypeMailboxCoEInitCmdTransition.OS);
						break;
				}
			}
			return transitions.ToArray();
		}

		/// <summary>
		/// Module-level CoE commands use their own generated transition enum, separate from the
		/// device-level one, though the names are the same. So they need this separate mapping.
		/// </summary>
		private ModuleTypeMailboxCoEInitCmdTransition[] ModuleCoeTransitionsToXsd(List<EcEsiTransitionType> transition)
		{
			List<ModuleTypeMailboxCoEInitCmdTransition> transitions = new List<ModuleTypeMailboxCoEInitCmdTransition>();
			foreach ( EcEsiTransitionType type in transition )
			{
				switch ( type )
				{
					case EcEsiTransitionType.IP:
						transitions.Add(ModuleTypeMailboxCoEInitCmdTransition.IP);
						break;
					case EcEsiTransitionType.PS:
						transitions.Add(ModuleTypeMailboxCoEInitCmdTransition.PS);
						break;
					case EcEsiTransitionType.SO:
						transitions.Add(ModuleTypeMailboxCoEInitCmdTransition.SO);
						break;
					case EcEsiTransitionType.SP:
						transitions.Add(ModuleTypeMailboxCoEInitCmdTransition.SP);
						break;
					case EcEsiTransitionType.OP:
						transitions.Add(ModuleTypeMailboxCoEInitCmdTransition.OP);
						break;
					case EcEsiTransitionType.OS:
						transitions.Add(ModuleTypeMailboxCoEInitCmdTransition.OS);
						break;
				}
			}
			return transitions.ToArray();
		}

		/// <summary>
		/// This is the AoE counterpart, called by AoeInitCommandsToXsd, with the same order,
		/// duplicate and null rules.
		/// </summary>
		private static DeviceTypeMailboxAoEInitCmdTransition[] AoeTransitionsToXsd(List<EcEsiTransitionType> transition)
		{
			List<DeviceTypeMailboxAoEInitCmdTransition> transitions = new List<DeviceTypeMailboxAoEInitCmdTransition>();
			foreach ( EcEsiTransitionType type in transition )
			{
				switch ( type )
				{
					case EcEsiTransitionType.IP:
						transitions.Add(DeviceTypeMailboxAoEInitCmdTransition.IP);
						break;
					case EcEsiTransitionType.PS:
						transitions.Add(DeviceTypeMailboxAoEInitCmdTransition.PS);
						break;
					case EcEsiTransitionType.SO:
						transitions.Add(DeviceTypeMailboxAoEInitCmdTransition.SO);
						break;
					case EcEsiTransitionType.SP:
						transitions.Add(DeviceTypeMailboxAoEInitCmdTransition.SP);
						break;
					case EcEsiTransitionType.OP:
						transitions.Add(DeviceTypeMailboxAoEInitCmdTransition.OP);
						break;
					case EcEsiTransitionType.OS:
						transitions.Add(DeviceTypeMailboxAoEInitCmdTransition.OS);
						break;
				}
			}
			return transitions.ToArray();
		}

		/// <summary>
		/// This is the reverse direction: generated CoE transitions become EcEsiTransitionType
		/// values in input order, with duplicates kept. A generated value other than the six named
		/// cases adds nothing. A null array throws instead of yielding an empty list, unlike the
		/// command-level ToEsi converters.
		/// </summary>
		private static List<EcEsiTransitionType> CoeTransitionsToEsi(DeviceTypeMailboxCoEInitCmdTransition[] transitions)
		{
			List<EcEsiTransitionType> types = new List<EcEsiTransitionType>();
			foreach ( DeviceTypeMailboxCoEInitCmdTransition transition in transitions )
			{
				switch ( transition )
				{
					case DeviceTypeMailboxCoEInitCmdTransition.IP:
						types.Add(EcEsiTransitionType.IP);
						break;
					case DeviceTypeMailboxCoEInitCmdTransition.PS:
						types.Add(EcEsiTransitionType.PS);
						break;
					case DeviceTypeMailboxCoEInitCmdTransition.SO:
						types.Add(EcEsiTransitionType.SO);
						break;
					case DeviceTypeMailboxCoEInitCmdTransition.SP:
						types.Add(EcEsiTransitionType.SP);
						break;
					case DeviceTypeMailboxCoEInitCmdTransition.OP:
						types.Add(EcEsiTransitionType.OP);
						break;
					case DeviceTypeMailboxCoEInitCmdTransition.OS:
						types.Add(EcEsiTransitionType.OS);
						break;
				}
			}
			return types;
		}

		/// <summary>
		/// This is the reverse of ModuleCoeTransitionsToXsd. With the six defined names, it returns
		/// the same list that the forward method received.
		/// </summary>
		private List<EcEsiTransitionType> ModuleCoeTransitionsToEsi(ModuleTypeMailboxCoEInitCmdTransition[] transitions)
		{
			List<EcEsiTransitionType> types = new List<EcEsiTransitionType>();
			foreach ( ModuleTypeMailboxCoEInitCmdTransition transition in transitions )
			{
				switch ( transition )
				{
					case ModuleTypeMailboxCoEInitCmdTransition.IP:
						types.Add(EcEsiTransitionType.IP);
						break;
					case ModuleTypeMailboxCoEInitCmdTransition.PS:
						types.Add(EcEsiTransitionType.PS);
						break;
					case ModuleTypeMailboxCoEInitCmdTransition.SO:
						types.Add(EcEsiTransitionType.SO);
						break;
					case ModuleTypeMailboxCoEInitCmdTransition.SP:
						types.Add(EcEsiTransitionType.SP);
						break;
					case ModuleTypeMailboxCoEInitCmdTransition.OP:
						types.Add(EcEsiTransitionType.OP);
						break;
					case ModuleTypeMailboxCoEInitCmdTransition.OS:
						types.Add(EcEsiTransitionType.OS);
						break;
				}
			}
			return types;
		}

		/// <summary>
		/// This reverses SoeTransitionsToXsd. It is used by SoeInitCommandsToEsi for every command,
		/// so each generated command must carry a non-null Transition array.
		/// </summary>
		private List<EcEsiTransitionType> SoeTransitionsToEsi(DeviceTypeMailboxSoEInitCmdTransition[] transitions)
		{
			List<EcEsiTransitionType> types = new List<EcEsiTransitionType>();
			foreach ( DeviceTypeMailboxSoEInitCmdTransition transition in transitions )
			{
				switch ( transition )
				{
					case DeviceTypeMailboxSoEInitCmdTransition.IP:
						types.Add(EcEsiTransitionType.IP);
						break;
					case DeviceTypeMailboxSoEInitCmdTransition.PS:
						types.Add(EcEsiTransitionType.PS);
						break;
					case DeviceTypeMailboxSoEInitCmdTransition.SO:
						types.Add(EcEsiTransitionType.SO);
						break;
					case DeviceTypeMailboxSoEInitCmdTransition.SP:
						types.Add(EcEsiTransitionType.SP);
						break;
					case DeviceTypeMailboxSoEInitCmdTransition.OP:
						types.Add(EcEsiTransitionType.OP);
						break;
					case DeviceTypeMailboxSoEInitCmdTransition.OS:
						types.Add(EcEsiTransitionType.OS);
						break;
				}
			}
			return types;
		}

		/// <summary>
		/// This reverses EoeTransitionsToXsd, with the same rules: order is kept, unknown values
		/// are skipped, and null input throws.
		/// </summary>
		private List<EcEsiTransitionType> EoeTransitionsToEsi(DeviceTypeMailboxEoEInitCmdTransition[] transitions)
		{
			List<EcEsiTransitionType> types = new List<EcEsiTransitionType>();
			foreach ( DeviceTypeMailboxEoEInitCmdTransition transition in transitions )
			{
				switch ( transition )
				{
					case DeviceTypeMailboxEoEInitCmdTransition.IP:
						types.Add(EcEsiTransitionType.IP);
						break;
					case DeviceTypeMailboxEoEInitCmdTransition.PS:
						types.Add(EcEsiTransitionType.PS);
						break;
					case DeviceTypeMailboxEoEInitCmdTransition.SO:
						types.Add(EcEsiTransitionType.SO);
						break;
					case DeviceTypeMailboxEoEInitCmdTransition.SP:
						types.Add(EcEsiTransitionType.SP);
						break;
					case DeviceTypeMailboxEoEInitCmdTransition.OP:
						types.Add(EcEsiTransitionType.OP);
						break;
					case DeviceTypeMailboxEoEInitCmdTransition.OS:
						types.Add(EcEsiTransitionType.OS);
						break;
				}
			}
			return types;
		}

		/// <summary>
		/// This reverses AoeTransitionsToXsd and is called by AoeInitCommandsToEsi. A command with
		/// no transitions in the XML must still supply an empty, non-null array.
		/// </summary>
		private List<EcEsiTransitionType> AoeTransitionsToEsi(DeviceTypeMailboxAoEInitCmdTransition[] transitions)
		{
			List<EcEsiTransitionType> types = new List<EcEsiTransitionType>();
			foreach ( DeviceTypeMailboxAoEInitCmdTransition transition in transitions )
			{
				switch ( transition )
				{
					case DeviceTypeMailboxAoEInitCmdTransition.IP:
						types.Add(EcEsiTransitionType.IP);
						break;
					case DeviceTypeMailboxAoEInitCmdTransition.PS:
						types.Add(EcEsiTransitionType.PS);
						break;
					case DeviceTypeMailboxAoEInitCmdTransition.SO:
						types.Add(EcEsiTransitionType.SO);
						break;
					case DeviceTypeMailboxAoEInitCmdTransition.SP:
						types.Add(EcEsiTransitionType.SP);
						break;
					case DeviceTypeMailboxAoEInitCmdTransition.OP:
						types.Add(EcEsiTransitionType.OP);
						break;
					case DeviceTypeMailboxAoEInitCmdTransition.OS:
						types.Add(EcEsiTransitionType.OS);
						break;
				}
			}
			return types;
		}

		#endregion
	}
}
