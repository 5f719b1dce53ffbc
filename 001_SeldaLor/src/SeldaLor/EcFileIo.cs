using System;
using System.Collections.Generic;
using System.IO;

using EcResources;

using EcResources.Logger;
using EcEniEngine;
using static SeldaLor.EcConfiguration;


namespace SeldaLor
{
    /// <summary>
    /// Manages the file input and output (IO) paths of the product package
    /// </summary>
    public class EcFileIo : EcEniFileIo, IEcFileIo
    {
        public const string EmiRelativePath = "EMI";
        public const string CaptureRelativePath = "Capture";
        public const string PcapRelativePath = "Pcap";
        public const string FoeRelativePath = "FoE";
        public const string MotionRelativePath = "Motion";

        public string EmiPath { get; set; }
        public string CapturePath { get; set; }
        public string PcapPath { get; set; }
        public string FoeFilePath { get; set; }
        public string MotionPath { get; set; }
        public string UserManualFileName { get; set; }
        public string UserConfigFileName { get; set; }
        public string NdisPath { get; set; }

        /// <summary>
        /// Constructor of EcFileIo.
        /// Initialize all path related member to product install folder plus capture folder 
        /// </summary>
        public EcFileIo()
            : base()
        {
            // Every path is rooted in the install folder; the folder paths end in a separator so
            // file names can be joined by string concatenation.
            string installDir = EcResources.EcResFileIo.GetInstallDir();

            string emiPath = Path.Combine(installDir, EcResources.EcResDefaults.EmiRelativeDir);
            EmiPath = emiPath + Path.DirectorySeparatorChar;
           
            string capturePath = Path.Combine(installDir, EcResources.EcResDefaults.CaptureRelativeDir);
            CapturePath = capturePath + Path.DirectorySeparatorChar;

            string pcapPath = Path.Combine(installDir, EcResources.EcResDefaults.PcapRelativeDir);
            PcapPath = pcapPath + Path.DirectorySeparatorChar;

            string motionPath = Path.Combine(installDir, EcResources.EcResDefaults.MotionRelativeDir);
            MotionPath = motionPath + Path.DirectorySeparatorChar;

            UserManualFileName = Path.Combine(installDir, EcResources.EcResDefaults.UserManualFileName);

            UserConfigFileName = Path.Combine(installDir, EcResources.EcResDefaults.UserConfigurationFileName);
           
            string fileOverEtherCATPath = Path.Combine(installDir, EcResources.EcResDefaults.FoeRelativeDir);
            FoeFilePath = fileOverEtherCATPath + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Get read only stream of given EMI filename
        /// </summary>
        /// <param name="emiName">EMI filename</param>
        /// <returns>stream of EMI for read</returns>
        public virtual Stream GetReadEmiStream(string emiName)
        {
            return OpenFile(emiName, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Get the list EMI names
        /// </summary>
        /// <returns>Set of EMI names</returns>
        public virtual System.Collections.Generic.HashSet<string> GetEmiSet()
        {
            return ReadDirectory(EmiPath, EcAppInstance.IoComponents.EmiFilter, null);
        }

        /// <summary>
        /// Method to setup emi output stream by given file name
        /// </summary>
        /// <param name="emiName">Emi file name</param>
        /// <returns>Stream for saving the emi content</returns>
        public virtual Stream CreateEmi(string emiName)
        {
            string emiNameWithPath = emiName;
            try
            {
              // Invalid file name characters become '_', so names like "a/b" produce a usable file
              // name.
              foreach (char c in Path.GetInvalidFileNameChars())
              {
                  emiName = emiName.Replace(c, '_');
              }

              // Tries the plain name first, then numbered names 1 to 99, and takes the first one
              // that does not exist yet.
              for (int i = 0; i < 100; i++)
              {
                  string emiTempName = i == 0 ? EmiPath + string.Format(Resources.EmiFileName, emiName)
                             : EmiPath + string.Format(Resources.EmiNumberedFileName, emiName, i);   
             
                  if (!File.Exists(emiTempName))
                  {
                      emiNameWithPath = emiTempName;
                      break;
                  }
              }
                
             // emiNameWithPath starts as the unmodified name, not null, so when all 100 candidates
             // exist this check does not fire and that starting value is opened instead.
             if(emiNameWithPath == null)
              throw new FileNotFoundException();

              // FileMode.Create overwrites any file that appears between the existence check and
              // this call.
              return File.Open(emiNameWithPath, FileMode.Create, FileAccess.Write);
            }
            catch (System.Exception)
            {
                // On failure the error is logged and null returned; callers must check for null.
                LogManager.GlobalLogger.LogError(string.Format(Resources.UnableToOpenEmiFile, emiNameWithPath));
            }
            return null;
        }

        /// <summary>
        /// Method to delete the given EMI file
        /// </summary>
        /// <param name="path">Path of the EMI file</param>
        /// <returns>Flag for process result</returns>
        public virtual bool DeleteEmi(string path)
        {
            // File.Delete does not throw for a missing file, but other I/O errors propagate
            // because the result is always true.
            File.Delete(path);
            return true;
        }

        /// <summary>        
        /// Method to get user manual filename
        /// </summary>
        /// <returns>filename of the userManual.htm</returns>
        public virtual string GetUserManualFileName()
        {
            return UserManualFileName;
        }
        
        /// <summary>        
        /// Method to get user configuration filename
        /// </summary>
        /// <returns>filename of the userconfiguration.xml</returns>
        public virtual string GetUserConfigFileName()
        {
            return UserConfigFileName;
        }

        /// <summary>
        /// Method to get path of the capture folder
        /// </summary>
        /// <returns>Capture folder path</returns>
        public virtual string GetCapturePath()
        {
            return CapturePath;
        }
        /// <summary>
        /// Method to get path of the Pcap folder
        /// </summary>
        /// <returns>Pcap folder path</returns>
        public virtual string GetPcapPath()
        {
            return PcapPath;
        }

        /// <summary>
        /// Method to get FoE file path folder
        /// </summary>
        /// <returns>FoE file path folder path</returns>
        public virtual string GetFoePath()
        {
            return FoeFilePath;
        }

        /// <summary>
        /// Method to get Motion path folder
        /// </summary>
        /// <returns>Motion folder path</returns>
        public virtual string GetMotionPath()
        {
            return MotionPath;
        }

        /// <summary>
        /// Method to get NDIS path 
        /// </summary>
        /// <returns>NdisPath</returns>
        public virtual string GetNdisPath()
        {
            return NdisPath;
        }
    }
}
