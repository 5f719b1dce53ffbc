using System;
using System.Collections.Generic;
using System.IO;
using EcResources;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// The file access of the engine: device description files, their cache, schemas, device
    /// files and the log file.
    /// </summary>
    public interface IEcEniFileIo : IEcDataIo
    {
        string EsiCacheFilename { get; }

        string GetLogFileName();
    }

    /// <summary>
    /// File access of the engine on the local file system. Every folder path ends in a directory
    /// separator; names that are not rooted are taken as relative to their folder.
    /// </summary>
    public class EcEniFileIo : EcResFileIo, IEcEniFileIo
    {
        public const string EsiRelativePath = "EtherCAT";
        public const string EsiBinRelativePath = "EtherCAT_bin";
        public const string EmiRelativePath = "EMI";
        public const string SchemaRelativePath = "Schema";
        public const string EsiCacheRelativeFilename = "ESICache.xml";
        public const string LogRelativeFilename = "EtherCAT.log";

        private const string XmlExtension = ".xml";

        public string EsiPath { get; set; }
        public string EsiBinPath { get; set; }
        public string EmiPath { get; set; }
        public string SchemaPath { get; set; }
        public string EsiCacheFilename { get; set; }
        public string LogFileName { get; set; }

        /// <summary>
        /// Every path starts in the install folder; callers set other places after construction.
        /// </summary>
        public EcEniFileIo()
        {
            string installDir = GetInstallDir();
            EsiPath = Path.Combine(installDir, EsiRelativePath) + Path.DirectorySeparatorChar;
            EsiBinPath = Path.Combine(installDir, EsiBinRelativePath) + Path.DirectorySeparatorChar;
            EmiPath = Path.Combine(installDir, EmiRelativePath) + Path.DirectorySeparatorChar;
            SchemaPath = Path.Combine(installDir, SchemaRelativePath) + Path.DirectorySeparatorChar;
            EsiCacheFilename = Path.Combine(installDir, EsiCacheRelativeFilename);
            LogFileName = Path.Combine(installDir, LogRelativeFilename);
        }

        private static string InFolder(string folder, string name)
        {
            name = FixPlatformPath(name);
            return Path.IsPathRooted(name) ? name : Path.Combine(folder ?? string.Empty, name);
        }

        public virtual Stream GetReadEsiStream(string esiName)
        {
            return OpenFile(InFolder(EsiPath, esiName), FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// The reference is looked up beside the file that names it.
        /// </summary>
        public virtual Stream GetReadRelativeFileStream(string reference, string referrer)
        {
            string referrerPath = InFolder(EsiPath, referrer ?? string.Empty);
            string folder = Path.GetDirectoryName(referrerPath);
            return OpenFile(InFolder(folder, reference), FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public virtual HashSet<string> GetEsiSet()
        {
            return ReadDirectory(EsiPath, XmlExtension);
        }

        /// <summary>
        /// Copies a referenced file into the folder of the description file that names it, unless
        /// it is there already.
        /// </summary>
        public virtual bool AddEsiReference(string esiName, string reference)
        {
            string folder = Path.GetDirectoryName(InFolder(EsiPath, esiName));
            string target = Path.Combine(folder ?? string.Empty, Path.GetFileName(reference));
            if (File.Exists(target))
            {
                return true;
            }
            if (!File.Exists(reference))
            {
                return false;
            }
            File.Copy(reference, target);
            return true;
        }

        public virtual Stream GetReadSchemaStream(string schemaName)
        {
            return OpenFile(InFolder(SchemaPath, schemaName), FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public virtual string GetSchemaPath()
        {
            return SchemaPath;
        }

        public virtual Stream GetReadEmiStream(string emiName)
        {
            return OpenFile(InFolder(EmiPath, emiName), FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public virtual HashSet<string> GetEmiSet()
        {
            return ReadDirectory(EmiPath, XmlExtension);
        }

        public virtual Stream CreateEmi(string emiName)
        {
            try
            {
                return File.Open(InFolder(EmiPath, emiName), FileMode.Create, FileAccess.Write);
            }
            catch (Exception e)
            {
                LogManager.GlobalLogger.LogException(emiName, e);
                return null;
            }
        }

        public virtual string GetLogFileName()
        {
            return LogFileName;
        }
    }
}
