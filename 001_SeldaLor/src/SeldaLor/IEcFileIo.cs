/*
 * File access contract that joins the ENI and resource file-IO interfaces and adds EMI stream
 * reading, creation, deletion and listing, plus getters for manual, config and output folder
 * paths.
 */
namespace SeldaLor
{
    using System.IO;
    using System.Collections.Generic;

    public interface IEcFileIo : EcEniEngine.IEcEniFileIo, EcResources.IEcResFileIo
    {
        Stream GetReadEmiStream(string emiName);
        /// <summary>
        /// A HashSet, so each EMI name appears in the result at most once.
        /// </summary>
        HashSet<string> GetEmiSet();
        Stream CreateEmi(string emiName);
        bool DeleteEmi(string path);
        string GetUserManualFileName();
        string GetUserConfigFileName();
        string GetCapturePath();
        string GetPcapPath();
        string GetFoePath();
        string GetMotionPath();
        string GetNdisPath();
    }
}
