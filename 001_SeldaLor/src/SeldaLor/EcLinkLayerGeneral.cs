using System;
using EcWrapperDotNet;
using EcResources;
using System.IO;

namespace SeldaLor
{
   /// <summary>
   /// Selects Link driver without specifiying special parameters.
   /// </summary>
   /// <remarks>
   /// Instead of specifying a parameter driver use the driver name as provided by the C API.
   /// Use the function CreateLinkParms() without pre-specifying the parameters
   /// </remarks>
   public class EcLinkLayerGeneral : EcLinkLayer
   {
      private String name = null;
      private uint instance;

      /// <summary>
      /// The name of this Link Layer in all upper case
      /// </summary>
      public String Name { get { return name; } set { name = value; } }

      /// <summary>
      /// The instance number of this Link Layer.
      /// </summary>
      public uint Instance { get { return instance; } set { instance = value; } }

      /// <summary>
      /// Gets the name of this Link Layer. Returns the name of this Link Layer instance.
      /// </summary>
      public override String GetName()
      {
         // An empty or null Name reports "TcpReplay", but GetLinkType maps the same case to the
         // default link type, not the TCP replay type.
         if (!String.IsNullOrEmpty(Name))
         {
            return Name;
         }
         else
         {
            return "TcpReplay";
         }
      }

      /// <summary>
      /// Detect if this driver is available.
      /// </summary>
      /// <returns>Flag indicating if this driver is available for EtherCAT master</returns>
      public override bool IsSupported()
      {
         try
         {
            // An empty name is never supported, even though GetName still returns a fallback for
            // it.
            return !String.IsNullOrEmpty(Name) && File.Exists(Path.Combine(EcResFileIo.GetInstallDir(), GetLibName(Name)));
         }
         catch (Exception e) { return false; }
      }

      private ELinkType GetLinkType()
      {
         if (String.IsNullOrEmpty(Name))
            return ELinkType.eLinkType_DEFAULT;

         // Matching is done on the upper-cased name against the driver constants, so any casing of
         // Name is accepted.
         string name = Name.ToUpper();

         // Checked in this order; the first matching constant wins if two constants are equal.
         if (name.Equals(EcLinkLayerRcatPcap.PCAP_NAME))
            return ELinkType.eLinkType_LFP;

         if (name.Equals(EcLinkLayerDirectPcap.PCAP_NAME))
            return ELinkType.eLinkType_PCAP;

         if (name.Equals(EcLinkLayerUsb.Name))
            return ELinkType.eLinkType_USB;

         if (name.Equals(EcLinkLayerTcpReplay.Name))
            return ELinkType.eLinkType_TCPRECYCLE;

         if (name.Equals(EcLinkLayerTcpSender.Name))
            return ELinkType.eLinkType_TCPSENDER;

         // Unrecognized names fall back to the default type; only the name and instance reach the
         // driver, with empty default parameters.
         return ELinkType.eLinkType_DEFAULT;
      }

      /// <summary>
      /// Internal method to create the driver parameters. Do not use it in the C# Wrapper
      /// </summary>
      /// <returns> raw driver parameters</returns>
      internal override DN_EC_T_LINK_PARMS CreateLinkParms()
      {
         // No driver-specific parameters are set; only the type, polling mode and instance are
         // filled in.
         return new DN_EC_T_LINK_PARMS()
         {
            eLinkType = this.GetLinkType(),
            eLinkMode = ELinkMode.ELink_Polling,
            dwInstance = this.Instance,
            oDefault = new DN_EC_T_LINK_PARMS_DEFAULT()
         };
      }
   }

}
