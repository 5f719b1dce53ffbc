/*
 * Link layer option for NDIS adapters. IsSupported first requires the native library in the
 * install directory. On Windows it also needs a registry value under the driver's service key,
 * while on other platforms the library alone is enough. Any exception during these checks makes
 * the layer unsupported.
 */
using System;
using System.IO;
using EcEniEngine;
using EcResources;
using EcWrapperDotNet;

namespace SeldaLor
{
    public class EcLinkLayerNdis : EcLinkLayer
    {
        #region PUBLIC PROPERTIES
        public const string Name = "Ndis";
        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Passed as szAdapterName in the link parameters.
        /// </summary>
        public string AdapterId { get; set; }
        #endregion

        #region ABSTRACTS+INTERNALS
        public override string GetName() {
            return ProgInfo._LinkLayerNameNdis_;
        }

        public override bool IsSupported() {
            try {
                // Test if NDIS driver is installed
                if(!File.Exists(Path.Combine(EcResFileIo.GetInstallDir(), GetLibName(ProgInfo._LinkLayerNameNdis_)))) {
                    return false;
                }

                if(EcXmlUtility.GetOsPlatform() == EcXmlUtility.EOsPlatform.Win) {
                    // A missing key, a non-string value or an empty string all count as the driver
                    // not being installed.
                    if(!String.IsNullOrEmpty(EcWin32Registry.GetValue(string.Concat(ProgInfo.SysRegKeyServices, ProgInfo.Ec_T_LinkMode_RezMync_Driver_000), EcEniEngineDefaults.Win32ServiceNameKey, null) as string)) {
                        return true;
                    }

                    return false;
                } else {
                    return true; // for Linux and MacOs nothing is needed here --> Always supported
                }
            } catch(Exception) {
                return false;
            }
        }

        internal override DN_EC_T_LINK_PARMS CreateLinkParms() {
            DN_EC_T_LINK_PARMS linkLayer = new DN_EC_T_LINK_PARMS() { eLinkType = ELinkType.NDIS, eLinkMode = ELinkMode.POLLING,
                oNdis = new DN_EC_T_LINK_PARMS_NDIS() { szAdapterName = AdapterId } };

            // Promiscuous mode is switched off explicitly unless inspector handling is activated,
            // in which case the wrapper's default is kept.
            if(!EcEniEngineDefaults.ActivateInspectorHandling) {
                linkLayer.oNdis.bDisablePromiscuousMode = true;
            }

            return linkLayer;
        }
        #endregion
    }
}
