/*
 * Link layer option for packet capture. IsSupported needs the wrapper library in the install
 * directory. On Windows it also needs a Packet.dll, either in the system directory or in that
 * directory's Npcap subfolder, while other platforms need only the library. Any exception during
 * the checks means unsupported.
 */
using System;
using System.IO;
using EcEniEngine;
using EcResources;
using EcWrapperDotNet;

namespace SeldaLor
{
    public class EcLinkLayerWinPcap : EcLinkLayer
    {
        #region PUBLIC PROPERTIES
        public const string Name = "WinPcap";
        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Passed as szAdapterId in the link parameters.
        /// </summary>
        public string AdapterId { get; set; }
        #endregion

        #region ABSTRACTS+INTERNALS
        public override string GetName() {
            return ProgInfo.LinkLayerNameWinPcap;
        }

        public override bool IsSupported() {
            try {
                // Test if dlls are installed
                if(!File.Exists(Path.Combine(EcResFileIo.GetInstallDir(), GetLibName(Name)))) {
                    return false;
                }

                // Test if pcap driver is installed
                if(EcXmlUtility.GetOsPlatform() == EcXmlUtility.EOsPlatform.Win) {
                    // The system-directory copy is checked first, and the Npcap subfolder is the
                    // second place looked at.
                    if(File.Exists(Path.Combine(Environment.SystemDirectory, "Packet.dll"))) {
                        return true;
                    }

                    if(File.Exists(Path.Combine(Path.Combine(Environment.SystemDirectory, "Npcap"), "Packet.dll"))) {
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
            return new DN_EC_T_LINK_PARMS() { eLinkType = ELinkType.WINPCAP, eLinkMode = ELinkMode.POLLING,
                oWinPcap = new DN_EC_T_LINK_PARMS_WINPCAP() { szAdapterId = AdapterId } };
        }
        #endregion
    }
}
