/*
 * Describes patches to a slave's init commands as data objects and stores them in the slave's
 * configuration. Each patch class carries either the fields of a command to add or the keys of a
 * command to remove. Every patch exposes a transition, a comment and a custom-data string as
 * matching keys; add patches take the first two from their Prev* fields. DefaultFinder returns the
 * first entry whose keys agree with a search patch, where null on either side counts as a
 * wildcard. Add appends the patch and an optional finder to the slave context's patch list and,
 * unless told to skip, marks the ENI document changed.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using EcResources;
using SeldaLor;

namespace EcEniEngine {

	/// <summary>
	/// Describes a slave patch operation.
	/// </summary>
	public class EcEniSlavePatch {
		//=========================================================================================
		//  types
		//-----------------------------------------------------------------------------------------
		//-----------------------------------------------------------------------------------------
		public delegate IPatch Finder(IEnumerable<IPatch> entries, IPatch search);
		/// <summary>
		/// Pairs a patch with the finder kept for it; the one-finder-less Add overload stores a
		/// null finder here.
		/// </summary>
		public class Entry {
			public IPatch Patch { get; set; }
			public EcEniSlavePatch.Finder Finder { get; set; }
		}
		/// <summary>
		/// The three string getters are the keys compared by PredictIPatch, and a null from any of
		/// them places no constraint on a match.
		/// </summary>
		public interface IPatch {
			string GetTransition();
			string GetComment();
			string GetCustomData();
			object GetObjectData();
		}
		public class BasePatch : IPatch {
			public List<EcEniSlaveInitCmd.ETransition> Transition { get; set; }
			public string Comment { get; set; }
			public string CustomData { get; set; }
			public object ObjectData { get; set; }

			/// <summary>
			/// The transition list is turned into a string by TransitionToStr, so matching compares
			/// strings rather than lists.
			/// </summary>
			public virtual string GetTransition() { return EcEniSlaveInitCmd.TransitionToStr(this.Transition); }
			public virtual string GetComment() { return this.Comment; }
			public virtual string GetCustomData() { return this.CustomData; }
			public virtual object GetObjectData() { return this.ObjectData; }
		}
		/// <summary>
		/// Overrides the transition and comment getters to return PrevTransition and PrevComment,
		/// so matching ignores the inherited Transition and Comment; custom data still comes from
		/// CustomData unless a subclass overrides it.
		/// </summary>
		public class BaseAddPatch : BasePatch {
			public List<EcEniSlaveInitCmd.ETransition> PrevTransition { get; set; }
			public string PrevComment { get; set; }

			public override string GetTransition() { return EcEniSlaveInitCmd.TransitionToStr(this.PrevTransition); }
			public override string GetComment() { return this.PrevComment; }

		}
		public class AddSlaveInitCmd : BaseAddPatch {
			public byte[] Data { get; set; }
			public EcEniSlave.ERequiresType RequiresType { get; set; }
			public EcEniSlave.ECommandType Cmd { get; set; }
			public uint? Adp { get; set; }
			public uint? Ado { get; set; }
			public uint? Retries { get; set; }
			public EcEniSlave.EcValidate Validate { get; set; }
			public uint? Cnt { get; set; }
			public bool? BeforeSlave { get; set; }

			public uint Addr { get; set; }
			public uint DataLength { get; set; }
			public uint? Timeout { get; set; }
		}
		public class RemoveSlaveInitCmd : BasePatch {
		}
		public class AddAoeSlaveInitCmd : BaseAddPatch {
			public bool Fixed { get; set; }
			public byte[] Data { get; set; }
		}
		public class RemoveAoeInitCmd : BasePatch {
		}
		public class AddCoeSlaveInitCmd : BaseAddPatch {
			public uint? PrevIndex { get; set; }
			public uint? PrevSubIndex { get; set; }
			public bool Fixed { get; set; }
			public bool CompleteAccess { get; set; }
			public uint Ccs { get; set; }
			public uint Index { get; set; }
			public uint SubIndex { get; set; }
			public byte[] Data { get; set; }

			/// <summary>
			/// With both Prev keys set the key is hex, e.g. PrevIndex 0x1C12 and PrevSubIndex 0
			/// give "0x1C12:0x00"; X4 and X2 pad to at least four and two digits. If either is
			/// null, CustomData is used instead.
			/// </summary>
			public override string GetCustomData() {
				if (this.PrevIndex != null && this.PrevSubIndex != null) {
					return string.Format("0x{0:X4}:0x{1:X2}", this.PrevIndex, this.PrevSubIndex);
				}
				return base.GetCustomData();
			}
		}
		public class RemoveCoeInitCmd : BasePatch {
			public uint? Index { get; set; }
			public uint? SubIndex { get; set; }

			/// <summary>
			/// Builds the key in the same format as AddCoeSlaveInitCmd.GetCustomData, but from
			/// Index and SubIndex instead of the Prev fields.
			/// </summary>
			public override string GetCustomData() {
				if (this.Index != null && this.SubIndex != null) {
					return string.Format("0x{0:X4}:0x{1:X2}", this.Index, this.SubIndex);
				}
				return base.GetCustomData();
			}
		}
		public class AddEoeSlaveInitCmd : BaseAddPatch {
			public bool Fixed { get; set; }
			public EcEniSlaveEoe.EEoeFrameType EoeFrameType { get; set; }
			public byte[] Data { get; set; }
		}
		public class RemoveEoeInitCmd : BasePatch {
		}
		public class AddSoeSlaveInitCmd : BaseAddPatch {
			public uint? PrevIdn { get; set; }
			public uint? PrevChn { get; set; }
			public bool Fixed { get; set; }
			public uint Chn { get; set; }
			public bool Disabled { get; set; }
			public uint Idn { get; set; }
			public byte[] Data { get; set; }
			public EcEniSlaveSoe.EcSoeOpCode OpCode { get; set; }
			public EcEniSlaveSoe.EcSoeElementFlags Elements { get; set; }
			public uint Attribute { get; set; }

			/// <summary>
			/// Prints the Prev keys in decimal, e.g. PrevIdn 32 and PrevChn 0 give "D:32, CH:0"; if
			/// either is null, CustomData is used instead.
			/// </summary>
			public override string GetCustomData() {
				if (this.PrevIdn != null && this.PrevChn != null) {
					return string.Format("D:{0}, CH:{1}", this.PrevIdn, this.PrevChn);
				}
				return base.GetCustomData();
			}
		}
		public class RemoveSoeInitCmd : BasePatch {
			public uint? Idn { get; set; }
			public uint? Chn { get; set; }

			/// <summary>
			/// Builds the key in the same format as AddSoeSlaveInitCmd.GetCustomData, from Idn and
			/// Chn.
			/// </summary>
			public override string GetCustomData() {
				if (this.Idn != null && this.Chn != null) {
					return string.Format("D:{0}, CH:{1}", this.Idn, this.Chn);
				}
				return base.GetCustomData();
			}
		}

		//-----------------------------------------------------------------------------------------
		//  members
		//-----------------------------------------------------------------------------------------
		private readonly EcEniSlave m_Slave;

		//=========================================================================================
		//  constructors & disposers
		//-----------------------------------------------------------------------------------------
		public EcEniSlavePatch(EcEniSlave slave) {
			// The slave supplies both the context whose configuration holds the patch list and the
			// document that Add marks as changed.
			this.m_Slave = slave;
		}

		//=========================================================================================
		//  methods
		//-----------------------------------------------------------------------------------------
		//-----------------------------------------------------------------------------------------
		private static bool IsEmptyIPatch(IPatch search) {
			// match transition
			return (search.GetTransition() == null && search.GetComment() == null && search.GetCustomData() == null);
		}
		/// <summary>
		/// Each key rejects the item only when both sides are non-null and differ. For example,
		/// item comment "A" with a null search comment and equal transitions still matches. The
		/// getters are called again on every check, so overridden ones reformat their strings each
		/// time.
		/// </summary>
		private static bool PredictIPatch(IPatch item, IPatch search) {
			if (item == null || search == null) {
				return false;
			}
			// match comment
			if (item.GetComment() != null && search.GetComment() != null && !item.GetComment().Equals(search.GetComment())) {
				return false;
			}
			// match transition
			if (item.GetTransition() != null && search.GetTransition() != null && !item.GetTransition().Equals(search.GetTransition())) {
				return false;
			}
			// match custom data
			if (item.GetCustomData() != null && search.GetCustomData() != null && !item.GetCustomData().Equals(search.GetCustomData())) {
				return false;
			}

			// All three keys are either equal or unconstrained on at least one side.
			return true;
		}

		//-----------------------------------------------------------------------------------------
		public static IPatch DefaultFinder(IEnumerable<IPatch> entries, IPatch search) {
			// no search
			if (EcResources.Logger.InternalError.AssertListArgument(entries, AppStrings.ResourceStrings.pS())) { return null; }
			// Each assert is used so that a true result ends the search with null.
			if (EcResources.Logger.InternalError.AssertArgument(search != null, AppStrings.ResourceStrings.ps())) { return null; }
			// A search with no transition, comment or custom data would match every entry through the
			// wildcard rule, so it finds nothing instead of returning the first entry.
			if (EcEniSlavePatch.IsEmptyIPatch(search)) { return null; }

			// When several entries match, the earliest in enumeration order wins; FirstOrDefault
			// gives null when none do.
			return entries.FirstOrDefault(item => EcEniSlavePatch.PredictIPatch(item, search));
		}
		
		//-----------------------------------------------------------------------------------------
		public void Add(IPatch patch, bool skipUpdateDependencies = false) {
			// Forwards with a null finder.
			this.Add(patch, null, skipUpdateDependencies);
		}
		public void Add(IPatch patch, Finder finder, bool skipUpdateDependencies = false) {
			// A null patch is reported through the assert and nothing is stored.
			if (EcResources.Logger.InternalError.AssertArgument(patch != null, AppStrings.ResourceStrings.pT())) {
				return;
			}
			this.m_Slave.GetSlaveContext().Configuration.Patches.Add(new Entry() { Patch = patch, Finder = finder });
			// Passing true leaves the document's changed state untouched after the entry is
			// appended.
			if (!skipUpdateDependencies) {
				this.m_Slave.GetEniDocument().SetChanged();
			}
		}
	}
}
