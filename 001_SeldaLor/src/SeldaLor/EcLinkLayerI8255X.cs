/*
 * Link layer option for the I8255x driver. It counts as supported when its native library, named
 * through GetLibName, exists in the install directory, and any exception during that check means
 * unsupported. CreateLinkParms requests polling mode with default settings for the configured
 * Instance.
 */
using System;
using System.IO;
using EcEniEngine;
using EcResources;
using EcWrapperDotNet;

namespace SeldaLor
{
    public class EcLinkLayerI8255X : EcLinkLayer
    {
        #region PUBLIC PROPERTIES
        public const string Name = "I8255x";
        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Copied into dwInstance by CreateLinkParms; it is 0 unless set.
        /// </summary>
        public uint Instance { get; set; }
        #endregion

        #region ABSTRACTS+INTERNALS
        public override string GetName() {
            return ProgInfo._LinkLayerNameI8255X_;
        }

        public override bool IsSupported() {
            try {
                // Test if driver is installed
                return File.Exists(Path.Combine(EcResFileIo.GetInstallDir(), GetLibName(ProgInfo._LinkLayerNameI8255X_)));
            } catch(Exception) {
                return false;
            }
        }

        internal override DN_EC_T_LINK_PARMS CreateLinkParms() {
            return new DN_EC_T_LINK_PARMS() {
                eLinkType = ELinkType.I8255X,
                eLinkMode = ELinkMode.POLLING,
                dwInstance = Instance,
                oDefault = new DN_EC_T_LINK_PARMS_DEFAULT()
            };
        }
        #endregion
    }
}
