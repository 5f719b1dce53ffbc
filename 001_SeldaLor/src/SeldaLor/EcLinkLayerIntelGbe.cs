/*
 * Link layer option for the IntelGbe driver. It counts as supported when its native library, named
 * through GetLibName, exists in the install directory, and any exception during that check means
 * unsupported. CreateLinkParms requests polling mode with an empty IntelGbe settings block for the
 * configured Instance.
 */
using System;
using System.IO;
using EcEniEngine;
using EcResources;
using EcWrapperDotNet;

namespace SeldaLor
{
    public class EcLinkLayerIntelGbe : EcLinkLayer
    {
        #region PUBLIC PROPERTIES
        public const string Name = "IntelGbe";
        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Copied into dwInstance by CreateLinkParms; it is 0 unless set.
        /// </summary>
        public uint Instance { get; set; }
        #endregion

        #region ABSTRACTS+INTERNALS
        public override string GetName() {
            return ProgInfo.LinkLayerNameIntelGbe;
        }

        public override bool IsSupported() {
            try {
                // Test if driver is installed
                return File.Exists(Path.Combine(EcResFileIo.GetInstallDir(), GetLibName(ProgInfo.LinkLayerNameIntelGbe)));
            } catch(Exception) {
                return false;
            }
        }

        internal override DN_EC_T_LINK_PARMS CreateLinkParms() {
            return new DN_EC_T_LINK_PARMS() {
                eLinkType = ELinkType.INTEL_GBE,
                eLinkMode = ELinkMode.POLLING,
                dwInstance = Instance,
                oIntelGbe = new DN_EC_T_LINK_PARMS_INTELGBE()
            };
        }
        #endregion
    }
}
