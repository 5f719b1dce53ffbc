using System;
using System.IO;
using EcResources;
using EcWrapperDotNet;

namespace SeldaLor
{
   /// <summary>
   /// Link layer that sends the frames over TCP.
   /// </summary>
   public class EcLinkLayerTcpSender : EcLinkLayer
   {
      /// <summary>
      /// The driver name in upper case, as EcLinkLayerGeneral matches it.
      /// </summary>
      public const String Name = "TCPSENDER";

      private uint instance;

      /// <summary>
      /// The instance number of this Link Layer.
      /// </summary>
      public uint Instance { get { return instance; } set { instance = value; } }

      public override String GetName()
      {
         return Name;
      }

      /// <summary>
      /// Supported when the driver library is installed.
      /// </summary>
      public override bool IsSupported()
      {
         try
         {
            return File.Exists(Path.Combine(EcResFileIo.GetInstallDir(), GetLibName(Name)));
         }
         catch (Exception) { return false; }
      }

      internal override DN_EC_T_LINK_PARMS CreateLinkParms()
      {
         return new DN_EC_T_LINK_PARMS()
         {
            eLinkType = ELinkType.eLinkType_TCPSENDER,
            eLinkMode = ELinkMode.ELink_Polling,
            dwInstance = this.Instance,
            oDefault = new DN_EC_T_LINK_PARMS_DEFAULT()
         };
      }
   }
}
