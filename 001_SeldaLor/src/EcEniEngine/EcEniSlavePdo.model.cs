using System;
using System.Collections.Generic;
using System.Linq;
using App.Engine.Codec;
using EcResources;
using Logger = EcResources.Logger;

namespace EcEniEngine
{
   /// <summary>PDO specific class for Listhelper methods.</summary>
   public partial class EcEniSlavePdo
   {
      /// <summary>Class for MoveItem API for PDOs of a slave.</summary>
      public class ItemListPdo : EcListHelper.IItemList
      {
         /// <summary>
         /// Holds the given collection itself; later edits to the backing list show through.
         /// </summary>
         readonly System.Collections.ObjectModel.ReadOnlyCollection<Pdo> _pdos;

         /// <summary>Register list.</summary>
         public ItemListPdo(System.Collections.ObjectModel.ReadOnlyCollection<Pdo> list)
         {
            // Invalid lists throw instead of returning, since a constructor cannot return a
            // failure.
            if (Logger.InternalError.AssertListArgument(list, "invalid pdo list")) throw new ArgumentNullException("list");
            _pdos = list;
         }

         /// <summary>Get item.</summary>
         public EcListHelper.IItem Get(int idx)
         {
            return _pdos[idx];
         }

         /// <summary>Get size.</summary>
         public int Size()
         {
            return _pdos.Count;
         }
      }

      /// <summary>Class for MoveItem API for sync units of a slave.</summary>
      public class ItemListSyncUnit : EcListHelper.IItemList
      {
         readonly System.Collections.ObjectModel.ReadOnlyCollection<SyncUnit> _syncUnits;

         /// <summary>Constructor.</summary>
         public ItemListSyncUnit(System.Collections.ObjectModel.ReadOnlyCollection<SyncUnit> list)
         {
            // Same rule as ItemListPdo: an invalid list throws.
            if (Logger.InternalError.AssertListArgument(list, "invalid list")) throw new ArgumentNullException("list");
            _syncUnits = list;
         }

         /// <summary>Method used by EcListHelper.</summary>
         public EcListHelper.IItem Get(int idx)
         {
            return _syncUnits[idx];
         }

         /// <summary>Method used by EcListHelper.</summary>
         public int Size()
         {
            return _syncUnits.Count;
         }
      }
   }

   public partial class EcEniSlavePdo
   {
      /// <summary>Pdo type definition.</summary>
      public class Pdo : EcListHelper.IItem
      {
         /// <summary>ENI Pdo object of type PdoDef.</summary>
         public object EcPdoObject { get; set; }

         /// <summary>Cast method for pdo.</summary>
         internal ProcessVariable GetEcPdoObject() => (ProcessVariable)EcPdoObject;

         /// <summary>Pdo entries of Pdo.</summary>
         public List<PdoEntry> PdoEntries { get; set; }

         /// <summary>Excluded pdos of Pdo.</summary>
         public List<uint> Excluded { get; set; }

         /// <summary>Excluded syncmanagers of pdo.</summary>
         public List<uint> ExcludedSm { get; set; }

         /// <summary>Fixed pdo.</summary>
         public bool Fixed { get; set; }

         /// <summary>Mandatory pdo.</summary>
         public bool? Mandatory { get; set; }

         /// <summary>Virtual pdo.</summary>
         public bool? Virtual { get; set; }

         /// <summary>Sm index of fmmu that is mapped to this pdo.</summary>
         public uint? Sm { get; set; }

         /// <summary>Su index of fmmu that is mapped to this pdo.</summary>
         public uint? Su { get; set; }

         /// <summary>Pdo index.</summary>
         public uint Index { get; set; }

         /// <summary>Pdo name.</summary>
         public string Name { get; set; }

         /// <summary>Bit length of Pdo.</summary>
         public uint BitLen { get; set; }

         /// <summary>Check if pdo is output type.</summary>
         public bool IsOutput { get; set; }

         /// <summary>Check MdpGenerated state of Pdo.</summary>
         public bool MdpGenerated { get; set; }

         /// <summary>Check dependency to process slot.</summary>
         public bool DependOnSlot { get; set; }

         /// <summary>Check dependency to process slot group.</summary>
         public bool DependOnSlotGroup { get; set; }

         /// <summary>Check oversampling state of Pdo.</summary>
         public bool Oversampling { get; set; }

         public Pdo()
         {
            PdoEntries = new List<PdoEntry>();
            Excluded = new List<uint>();
            ExcludedSm = new List<uint>();
         }

         /// <summary>Clone method excluding object reference.</summary>
         public Pdo Clone()
         {
            var pdo = (Pdo)MemberwiseClone();
            pdo.PdoEntries = PdoEntries.Select(entry => entry.Clone()).ToList();
            pdo.Excluded = Excluded.ToList();
            pdo.ExcludedSm = ExcludedSm?.ToList();
            return pdo;
         }

         /// <summary>Generate compelte hash code.</summary>
         public int ToHashItem()
         {
            return (EcDefines.NullString + PdoEntries.Aggregate(EcDefines.NullString, (current, entry) => current + entry.ToHashItem())
                    + (ExcludedSm == null ? EcDefines.NullString : ExcludedSm.Aggregate(EcDefines.NullString, (current, item) => current + item))
                    + Fixed
                    + (Mandatory == null ? EcDefines.NullString : Mandatory.ToString())
                    + (Virtual == null ? EcDefines.NullString : Virtual.ToString())
                    + (Sm == null ? EcDefines.NullString : Sm.ToString())
                    + (Su == null ? EcDefines.NullString : Su.ToString())
                    + Index
                    + (string.IsNullOrEmpty(Name) ? EcDefines.NullString : Name)
                    + (Excluded == null ? EcDefines.NullString : Excluded.Aggregate(EcDefines.NullString, (current, item) => current + item))
                    + BitLen + IsOutput + MdpGenerated).GetHashCode();
         }

         public string ToListItem()
         {
            return string.Format(EniCoreResources.Msg_PDOItemFormat, Index, IsOutput ? EniCoreResources.Msg_PDOOutputType : EniCoreResources.Msg_PDOInputType);
         }

         public override string ToString()
         {
            return string.Format(EniCoreResources.Msg_PDOSelectedItemFormat, Index, Name ?? EcDefines.NullString);
         }
      }

      /// <summary>PdoEntry type definition.</summary>
      public class PdoEntry : EcListHelper.IItem
      {
         /// <summary>ENI Pdo entry object of type PdoEntry.</summary>
         public object EcPdoEntryObject { get; set; }

         /// <summary>Cast method for pdo entry.</summary>
         internal VariableElement GetEcPdoEntryObject() => (VariableElement)EcPdoEntryObject;

         public string Name { get; set; }

         public string CustomProcessVariableName { get; set; }

         public uint Index { get; set; }

         public uint? Subindex { get; set; }

         public uint BitLen { get; set; }

         public string Comment { get; set; }

         public string Datatype { get; set; }

         public ESwapDataType SwapData { get; set; }

         public string RootVarName { get; set; }

         public uint SortingOrder { get; set; }

         public bool DependOnSlot { get; set; }

         public bool DependOnSlotGroup { get; set; }

         /// <summary>The entry is fixed (cannot be changed).</summary>
         public bool Fixed { get; set; }

         /// <summary>Whether the variable of the entry is exported; null when never set.</summary>
         public bool? EnabledForExport { get; set; }

         /// <summary>Whether the variable of the entry is shown in the watch list.</summary>
         public bool IsInWatchlist { get; set; }

         public PdoEntry Clone()
         {
            return (PdoEntry)MemberwiseClone();
         }

         /// <summary>
         /// A null Subindex is shown as 0.
         /// </summary>
         public string ToListItem()
         {
            return string.Format(EniCoreResources.Msg_PDOEntryItemFormat, Index, Subindex.GetValueOrDefault());
         }

         /// <summary>
         /// A null Subindex hashes as uint.MaxValue, so it differs from 0. A null Datatype adds an
         /// empty string.
         /// </summary>
         public int ToHashItem()
         {
            return ((EcDefines.NullString + (string.IsNullOrEmpty(Name) ? EcDefines.NullString : Name)
                    + (string.IsNullOrEmpty(CustomProcessVariableName) ? EcDefines.NullString : CustomProcessVariableName)
                    + Index + (Subindex ?? uint.MaxValue)
                    + BitLen + (string.IsNullOrEmpty(Comment) ? EcDefines.NullString : Comment)
                    + Datatype + SwapData + (string.IsNullOrEmpty(RootVarName) ? EcDefines.NullString : RootVarName) + SortingOrder).GetHashCode());
         }

         public override string ToString()
         {
            return string.Format(EniCoreResources.Msg_PDOEntrySelectedItemFormat, Index, Subindex.GetValueOrDefault(), Name ?? EcDefines.NullString);
         }
      }

      /// <summary>SyncManager type definition.</summary>
      public class SyncManager
      {
         public ESyncManagerType Type { get; set; }

         public uint? DefaultSize { get; set; }

         public uint? MinSize { get; set; }

         public uint? MaxSize { get; set; }

         public bool? Virtual { get; set; }

         public uint StartAddress { get; set; }

      }

      /// <summary>SyncUnit type definition.</summary>
      public class SyncUnit : EcListHelper.IItem
      {
         /// <summary>
         /// Position in the source sync unit list at the last Read.
         /// </summary>
         public int Idx { get; set; }

         private Topology.PdoEntry2 _syncUnitObject;

         /// <summary>
         /// The source object that UpdateSyncUnit writes back to.
         /// </summary>
         internal Topology.PdoEntry2 GetEcSyncUnitObject()
         {
            return _syncUnitObject;
         }

         internal void SetEcSyncUnitObject(Topology.PdoEntry2 value)
         {
            _syncUnitObject = value;
         }

         public string Content { get; set; }

         public uint CyclicTaskIdx { get; set; }

         public string ToListItem()
         {
            return string.Format(EniCoreResources.Msg_SynUnitItemFormat, Idx);
         }

         public int ToHashItem()
         {
            return
               (EcDefines.NullString + Idx + CyclicTaskIdx + (string.IsNullOrEmpty(Content) ? EcDefines.NullString : Content)).
                  GetHashCode();
         }
      }

      /// <summary>Fmmu type definition.</summary>
      public class Fmmu
      {
         public EFmmuType Type { get; set; }

         public uint? Sm { get; set; }

         public uint? Su { get; set; }
      }
   }
}
