using System;
using EcResources;
using EcWrapperDotNet;
using System.IO;

namespace SeldaLor
{
   /// <summary>
   /// This class provides a simulated raw device driver.
   /// In the Simulator case there is no real hardware involved.
   /// </summary>
   public class EcLinkLayerSimulator : EcLinkLayer
   {
      /// <summary>
      /// The name, returned by GetName(), of this interface
      /// </summary>
      public const String Name = "Simulator";
      /// <summary>
      /// Also used as the temp file name for the description file, so it should be unique per
      /// simulator in use at the same time.
      /// </summary>
      private uint instance;
      private byte[] exiFile;
      private ulong oemKey;
      /// <summary>
      /// Zero disables the RAS server when parameters are created.
      /// </summary>
      private ushort rasServerPort;
      private uint priority;
      private String licenseKey;
      /// <summary>
      /// Passed unchanged as the bus cycle time in microseconds.
      /// </summary>
      private uint cycleTime;

      /// <summary>
      /// A 32 bit number to identify an instance of the simulator. 
      /// </summary>
      /// <remarks>A Simulator driver instance is used to map an Ec-Master instance to an external EtherCAT Device Simulator instance.</remarks>
      public uint Instance { get { return instance; } set { instance = value; } }
      /// <summary>
      /// The device description file itself, as binary.
      /// </summary>
      public byte[] ExiFile { get { return exiFile; } set { exiFile = value; } }
      /// <summary>
      /// License key used to enable the EtherCAT Device Simulator.
      /// </summary>
      public ulong OemKey { get { return oemKey; } set { oemKey = value; } }
      /// <summary>
      /// Server port used for RAS (Remote API Server) - create a server connection using this port.
      /// See in EcAPI.ddp "EC-Debug ports and file logging"
      /// </summary>
      /// <remarks>If zero, no RAS server will be created. </remarks>
      public ushort RasServerPort { get { return rasServerPort; } set { rasServerPort = value; } }
      /// <summary>
      /// The windows thread priority for the RAS server thread.
      /// </summary>
      public uint Priority { get { return priority; } set { priority = value; } }
      /// <summary>
      /// License key used to enable "Ec-Master Simulator".
      /// </summary>
      public String LicenseKey { get { return licenseKey; } set { licenseKey = value; } }
      /// <summary>
      /// Simulated cycle time. E.g. 100 for 100us bus cycle time.
      /// </summary>
      public uint CycleTime { get { return cycleTime; } set { cycleTime = value; } }

      /// <summary>
      /// Gets the name of this Link Layer. Returns the name of the Simulator driver.
      /// </summary>
      public override String GetName()
      {
         // Always the constant, regardless of instance settings.
         return Name;
      }

      /// <summary>
      /// Detect if this driver is available.
      /// </summary>
      /// <returns>Flag indicating if this driver is available for EtherCAT master</returns>
      public override bool IsSupported()
      {
         // Any failure while resolving the install directory or library name counts as unsupported
         // rather than propagating.
         try
         {
            return File.Exists(Path.Combine(EcResFileIo.GetInstallDir(), GetLibName(Name)));
         }
         catch (Exception e)
         {
            return false;
         }
      }

      /// <summary>
      /// Determines if the simulator driver is available.
      /// </summary>
      /// <returns>Flag indicating if this driver is available for EtherCAT master</returns>
      public static bool IsSimulatorSupported()
      {
         // Same check as IsSupported, usable without an instance. Both look only for the driver
         // library file in the install directory.
         try
         {
            return File.Exists(Path.Combine(EcResFileIo.GetInstallDir(), GetLibName(Name)));
         }
         catch (Exception e) { return false; }
      }

      /// <summary>
      /// Internal method to create the driver parameters. Do not use it in the C# Wrapper
      /// </summary>
      /// <returns> raw driver parameters</returns>
      internal override DN_EC_T_LINK_PARMS CreateLinkParms()
      {
         // Polling mode is fixed for the simulator. The histogram asks for 200 bins and leaves the
         // tick bounds at zero for the driver to fill in.
         DN_EC_T_LINK_PARMS oLinkParms = new DN_EC_T_LINK_PARMS()
         {
            eLinkType = ELinkType.eLinkType_SIMULATOR,
            eLinkMode = ELinkMode.ELink_Polling,
            dwInstance = this.Instance,
            oSimulator = new DN_EC_T_LINK_PARMS_SIMULATOR()
            {
               bDisableProcessDataImage = false, // true means disable ProcessData
               bJobsExecutedByApp = false,
               qwOemKey = this.OemKey,
               bStartRasServer = true,
               bConnectHcGroups = true, // default for HC - connect online
               wRasServerPort = this.RasServerPort,
               dwRasPriority = this.Priority,

               szLicenseKey = this.LicenseKey,
               dwBusCycleTimeUsec = this.CycleTime,
               PerfMeasInternalParms = new DN_EC_T_PERF_MEAS_INTERNAL_PARMS()
               {
                  bEnabled = true,
                  HistogramParms = new DN_EC_T_PERF_MEAS_HISTOGRAM_PARMS()
                  {
                     dwBinCount = 200, //0 means user does not want histogram of PerfMeas.
                     qwMinTicks = 0, //max ticks in bin[0] -- will be adjusted by driver
                     qwMaxTicks = 0  //max ticks in bin[n-1] -- will be adjusted by driver
                  }
               }
            }
         };

         // A zero port turns the RAS server off even though the initializer always requests it, so
         // the port and flag are cleared together here rather than in the initializer.
         if (this.RasServerPort == 0)
         {
            oLinkParms.oSimulator.bStartRasServer = false;
            oLinkParms.oSimulator.wRasServerPort = 0;
         }
         // Without a description file szEniFilename stays unset. With one, the bytes are written
         // to a temp file named only by the instance number, so two simulators sharing an instance
         // number overwrite each other's file, while distinct instances keep separate files. The
         // file is written on every call and never deleted here.
         if (this.ExiFile != null)
         {
            // For instance 3 the file is the temp directory plus "3", with no extension.
            String tempPath = Path.Combine(EcResFileIo.GetTempDir(), string.Format("{0}", this.Instance));
            File.WriteAllBytes(tempPath, this.ExiFile);
            oLinkParms.oSimulator.szEniFilename = tempPath;
         }
         return oLinkParms;
      }

   }

}
