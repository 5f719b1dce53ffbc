/*
 * Describes the UDP link layer: it reports its name, counts as supported when its library file
 * exists in the install directory, and builds polling-mode UDP link parameters from AdapterId.
 */
using System.IO;
using EcWrapperDotNet;

namespace SeldaLor
{
    public class EcLinkLayerUdp : EcLinkLayer
    {
        public const string Name = "Udp";

        public string AdapterId { get; set; }

        public override string GetName()
        {
            return EcLinkLayerUdp.Name;
        }

        public override bool IsSupported()
        {
            // Only checks that the file exists; nothing is loaded here.
            return File.Exists(Path.Combine(EcResources.EcResFileIo.GetInstallDir(), GetLibName(EcLinkLayerUdp.Name)));
        }

        internal override DN_EC_T_LINK_PARMS CreateLinkParms()
        {
            // AdapterId is passed through unchanged, so a null value reaches the parameters as is.
            return new DN_EC_T_LINK_PARMS
            {
                eLinkType = ELinkType.DN_eLinkType_UDP,
                eLinkMode = ELinkMode.POLLING,
                oUdp = new DN_EC_T_LINK_PARMS_UDP
                {
                    szAdapterName = AdapterId
                }
            };
        }
    }
}
