/*
 * Link layer option for raw sockets. It is reported as supported on Linux only, judged by the
 * platform alone with no file check, and CreateLinkParms passes AdapterId as the adapter name in
 * polling mode.
 */
using EcEniEngine;
using EcResources;
using EcWrapperDotNet;

namespace SeldaLor
{
    public class EcLinkLayerSockRaw : EcLinkLayer
    {
        #region PUBLIC PROPERTIES
        public const string Name = "SockRaw";
        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Passed as szAdapterName in the link parameters.
        /// </summary>
        public string AdapterId { get; set; }
        #endregion

        #region ABSTRACTS+INTERNALS
        public override string GetName() {
            return ProgInfo._LinkLayerNameSockRaw_;
        }

        public override bool IsSupported() {
            return EcXmlUtility.GetOsPlatform() == EcXmlUtility.EOsPlatform.Linux;
        }

        internal override DN_EC_T_LINK_PARMS CreateLinkParms() {
            return new DN_EC_T_LINK_PARMS() { eLinkType = ELinkType.SOCKRAW, eLinkMode = ELinkMode.POLLING,
                oSockRaw = new DN_EC_T_LINK_PARMS_SOCKRAW() { szAdapterName = AdapterId } };
        }
        #endregion
    }
}
