using System;

namespace EcEniEngine
{
   /// <summary>Contains definitions for all Enumeration types used within EcEniSlavePdo class.</summary>
   public partial class EcEniSlavePdo
   {
      /// <summary>
      /// Create casts raw values to this type, so the numbers must match the source values.
      /// </summary>
      public enum EFmmuType
      {
         ///<summary>The type is identified with an enumeration - not defined.</summary>
         EUndefined = 0,
         ///<summary>The type is identified with an enumeration - Outputs.</summary>
         EOutputs = 1,
         ///<summary>The type is identified with an enumeration - Inputs.</summary>
         EInputs = 2,
         ///<summary>The type is identified with an enumeration - MboxState.</summary>
         EMboxstate = 3
      }

      /// <summary>Defines the swap data type.</summary>
      public enum ESwapDataType
      {
         ///<summary>No data swapping.</summary>
         ENoSwap = 0,
         ///<summary>This option changes from HbLbHwLw to LBHBHWLW.</summary>
         ESwapHbLb = 1,
         ///<summary>This option swaps the high and low words</summary>
         ESwapHwLw = 2,
         ///<summary>This option swaps high and low bytes and high and low words.</summary>
         ESwapBoth = 3
      }

      /// <summary>Defines the SyncManager PDO type.</summary>
      public enum ESyncManagerType
      {
         ///<summary>SyncManager Type not defined.</summary>
         EUndefined = 0,
         ///<summary>SyncManager for mailbox out.</summary>
         EMboxOut = 1,
         ///<summary>SyncManager for mailbox in.</summary>
         EMboxIn = 2,
         ///<summary>SyncManager for cyclic process data from master to slave.</summary>
         EOutputs = 3,
         ///<summary>SyncManager for cyclic process data from slave to master.</summary>
         EInputs = 4
      }
   }
}
