using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EcResources.Logger;

namespace EcResources
{
  /// <summary>
  /// Resolves the install-relative folders for language and emergency error code files and opens
  /// streams on them. Read failures are logged and reported as null rather than thrown.
  /// </summary>
  public class EcResFileIo : IEcResFileIo
  {
    /// <summary>
    /// Overrides the install directory when set to a non-empty value; shared by all instances.
    /// </summary>
    private static string _installDir;

    /// <summary>
    /// Returns the resource relative path for the languages.
    /// </summary>
    public const string LanguageRelativePath = "Languages";


    /// <summary>
    /// The path to the language files.
    /// </summary>
    private string _languagePath;


    /// <summary>
    /// Returns the resource relative filename for the languages.
    /// </summary>
    public const string LanguagesRelativeFilename = "Languages.xml";


    /// <summary>
    /// The filename of the languages configuration file.
    /// </summary>
    private string _languagesFilename;


    /// <summary>
    /// Returns the resource relative path for the emergency error codes.
    /// </summary>
    public const string EecRelativePath = "EEC";


    /// <summary>
    /// The path to the emergency error code files.
    /// </summary>
    private string _eecPath;


    /// <summary>
    /// The path to the language files.
    /// </summary>
    public string LanguagePath
    {
      get { return _languagePath; }
      set { _languagePath = value; }
    }


    /// <summary>
    /// The filename of the languages configuration file.
    /// </summary>
    public string LanguagesFilename
    {
      get { return _languagesFilename; }
      set { _languagesFilename = value; }
    }

    /// <summary>
    /// The path to the emergency error code files.
    /// </summary>
    public string EecPath
    {
      get { return _eecPath; }
      set { _eecPath = value; }
    }



    /// <summary>
    /// Initializes the FILE I/O manager. The provided paths are extended with 
    /// full path information.
    /// </summary>
    public EcResFileIo()
    {
      // Paths are fixed once at construction, so a later SetInstallDir call only affects instances
      // created afterwards.
      string installDir = GetInstallDir();

      // paths for pre-installed files
      LanguagePath = Path.Combine(installDir, LanguageRelativePath) + Path.DirectorySeparatorChar;
      // The languages file sits inside the language folder, e.g.
      // "<install>\Languages\Languages.xml".
      LanguagesFilename = Path.Combine(installDir, LanguageRelativePath, LanguagesRelativeFilename);
      EecPath = Path.Combine(installDir, EecRelativePath) + Path.DirectorySeparatorChar;
    }


    /// <summary>
    /// Returns a set with all language files within the language directory.
    /// </summary>
    /// <param name="languageId">The id of the language.</param>
    /// <param name="fileFilter">An optional file filter.</param>
    /// <returns>A list with all language files within the language directory.</returns>
    /// <seealso cref="ReadDirectory(string, string[])">ReadDirectory</seealso>
    public virtual HashSet<string> GetLanguageSet(uint languageId, String fileFilter)
    {
      if (!String.IsNullOrEmpty(fileFilter)) 
      {
        // an extension filter always begins with "." (after a wildcard such as "*.xml" or "*.*")
        fileFilter = fileFilter.TrimStart('*');
        if (fileFilter.StartsWith(".")) 
        {
          // remove leading "."
          fileFilter = fileFilter.Substring(1);
        }

        // A filter of "." or "*" means no filtering at all.
        if ((fileFilter.Length == 0) || fileFilter.Equals("*")) 
        {
          fileFilter = null;
        }
      }

      // Language files live in a subfolder named by the numeric id, e.g. id 1033 gives
      // "<install>\Languages\1033". The filter is matched against FileInfo.Extension, which keeps
      // its leading ".", so the stripped filter gets it back. A null filter returns every file.
      return ReadDirectory(LanguagePath + languageId, fileFilter != null ? new[] { "." + fileFilter.ToLower() } : null);
    }


    /// <summary>
    /// Returns a read stream for the specified language file.
    /// </summary>
    /// <param name="fileName">
    /// The name of the language file to read. If the path to the specified file is not absolute, it 
    /// is prepended with the default language directory. 
    /// </param>
    /// <returns>A read stream, otherwise <strong>null</strong>.</returns>
    public virtual Stream GetReadLanguageStream(string fileName)
    {
      try 
      {
        // Relative names are resolved against the language folder; rooted names, as returned by
        // ReadDirectory, are used unchanged.
        if (!Path.IsPathRooted(fileName))
        {
          fileName = Path.Combine(LanguagePath, fileName);
        }
        
        return OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
      } 
      catch (Exception exception) 
      {
        LogManager.GlobalLogger.LogException("File not readable: " + fileName + ".", exception);
        return null;
      }
    }


    /// <summary>
    /// Returns a read stream for the language configuration file.
    /// </summary>
    /// <returns>A read stream, otherwise <strong>null</strong>.</returns>
    public virtual Stream GetReadLanguagesStream()
    {
      try 
      {
        // A missing languages file is a normal case and returns null without logging.
        if (!File.Exists(LanguagesFilename)) 
        {
          return null;
        }

        return OpenFile(LanguagesFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
      } 
      catch (Exception exception) 
      {
        LogManager.GlobalLogger.LogException("Language file not readable.", exception);
        return null;
      }
    }


    /// <summary>
    /// Returns a set with all emergency error code files within the emergency error code directory.
    /// </summary>
    /// <returns>A list with all emergency error code files within the emergency error code directory.</returns>
    public virtual HashSet<string> GetEecSet()
    {
      // Extension comparison is case-insensitive because both sides are lowered.
      return ReadDirectory(EecPath, ".xml");
    }


    /// <summary>
    /// Returns a read stream for the specified emergency error code file.
    /// </summary>
    /// <param name="fileName">
    /// The name of the emergency error code file to read. If the path to the specified file is not absolute, it 
    /// is prepended with the default emergency error code directory. 
    /// </param>
    /// <returns>A read stream, otherwise <strong>null</strong>.</returns>
    public virtual Stream GetReadEecStream(string fileName)
    {
      try 
      {
        if (!Path.IsPathRooted(fileName))
        {
          fileName = Path.Combine(EecPath, fileName);
        }
        
        return OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
      } 
      catch (Exception exception) 
      {
        LogManager.GlobalLogger.LogException("File not readable: " + fileName + ".", exception);
        return null;
      }
    }


    /// <summary>
    /// Releases all resources of the specified stream.
    /// </summary>
    /// <param name="stream">
    /// The stream to be released. If <strong>null</strong>, noting is performed.
    /// </param>
    public virtual void ReleaseStream(Stream stream)
    {
      if (stream != null) 
      {
        // Closing also disposes the stream, so it must not be used after release.
        stream.Close();
      }
    }


    /// <summary>
    /// Opens a file with the specified properties. If an exception occurs, <strong>null</strong> is returned and 
    /// logged the exception. If the file was not found, <strong>null</strong> is returned and there will be NO 
    /// logging of an exception. An exception is only logged for all other exceptions.
    /// </summary>
    /// <param name="fileName">The name of the language file to read.</param>
    /// <param name="mode">Specifies how the operating system should open a file.</param>
    /// <param name="access">A bitwise combination of the enumeration values that determines how the file can be accessed by the FileStream object.</param>
    /// <param name="share">A bitwise combination of the enumeration values that determines how the file will be shared by processes.</param>
    /// <returns>Returns a read stream, otherwise <strong>null</strong>.</returns>
    protected virtual Stream OpenFile(string fileName, FileMode mode, FileAccess access, FileShare share)
    {
      try
      {
        // A missing file returns null silently; any other failure, such as a missing directory or
        // denied access, is logged.
        return File.Open(fileName, mode, access, share);
      }
      catch (FileNotFoundException)
      {
        return null;
      }
      catch (Exception e)
      {
        LogManager.GlobalLogger.LogException("File not readable: " + fileName + ".", e);
        return null;
      }
    }


    /// <summary>
    /// Reads the directory and returns all filenames with the specified file extension. 
    /// Optionally a second filter extension can also be set.
    /// </summary>
    /// <param name="dirName">Directory to be read.</param>
    /// <param name="filterExt">Filter the result.</param>
    /// <param name="filterExt2">Optional second filter extenion.</param>
    /// <returns>
    /// A (possible empty) list of all files, else <strong>null</strong> if an error occurred.
    /// </returns>
    protected HashSet<String> ReadDirectory(string dirName, string filterExt, string filterExt2 = null)
    {
      // The single-extension overload lowers its arguments, so a null filterExt throws here; pass
      // the array overload for "all files".
      if (filterExt2 != null)
      {
        return ReadDirectory(dirName, new[] { filterExt.ToLower(), filterExt2.ToLower() });
      }
      return ReadDirectory(dirName, new[] { filterExt.ToLower() });
    }


    /// <summary>
    /// Reads the directory and returns all filenames with the specified file extensions. 
    /// If filterExt is <strong>null</strong>, all files are returned.
    /// </summary>
    /// <param name="dirName">Directory to be read.</param>
    /// <param name="filterExt">
    /// Filter the result. If <strong>null</strong>, a list of all files within this directory is returned.
    /// </param>
    /// <returns>A (possible empty) list of all files, else <strong>null</strong> if an error occurred.</returns>
    protected HashSet<String> ReadDirectory(string dirName, string[] filterExt)
    {
      var fileSet = new HashSet<String>();

      try
      {
        // A missing or unreadable directory yields null, not an empty set, so callers must tell
        // "no files" apart from "error".
        DirectoryInfo directoryInfo = new DirectoryInfo(dirName);
        FileInfo[] fileNames = directoryInfo.GetFiles();

        foreach (FileInfo fileInfo in fileNames)
        {
          if ((filterExt == null) || (filterExt.Contains(fileInfo.Extension.ToLower())))
          {
            // Full paths are stored, so the set can be fed straight back into the stream getters.
            fileSet.Add(fileInfo.FullName);
          }
        }
      }
      catch (Exception)
      {
        return null;
      }

      return fileSet;
    }


    /// <summary>
    /// Returns a filename with internal directory delimiter "/" with the system directory separator.
    /// </summary>
    /// <param name="path">
    /// The path to be 'fixed'. If <strong>null</strong>, <strong>null</strong> is returned.
    /// </param>
    /// <returns>Path, using the system directory separator.</returns>
    public static String FixPlatformPath(String path)
    {
      if (path == null)
      {
        return null;
      }

      // Only one leading "./" or ".\" is removed, e.g. "./a/b" becomes "a\b" on Windows.
      if (path.StartsWith(@".\") || path.StartsWith("./"))
      {
        path = path.Substring(2);
      }

      path = path.Replace('/', Path.DirectorySeparatorChar);
      path = path.Replace('\\', Path.DirectorySeparatorChar);

      return path;
    }



    /// <summary>
    /// Returns the installed directory as full path name. The path is terminated with a directory separator.
    /// </summary>
    /// <returns>
    /// The installation directory for the resource DLL.
    /// </returns>
    public static String GetInstallDir()
    {
      // Special case: PEX Mode ...
      if (InternalError.PexMode) 
      {
        // Under PexMode a fixed relative folder is used and any override is ignored.
        return @"..\Fieldbus\";
      }

      // A path set through SetInstallDir is returned as given, without adding a trailing
      // separator.
      if (!String.IsNullOrEmpty(_installDir))
      {
        return _installDir;
      }

      string installDir = Assembly.GetExecutingAssembly().Location;
      installDir = Path.GetDirectoryName(installDir);
      if (installDir != null)
      {
        // Trims before appending so the result ends with exactly one separator.
        installDir = installDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
      }
      return installDir;
    }


    
    /// <summary>
    /// Passing null or empty restores detection from the executing assembly location.
    /// </summary>
    public static void SetInstallDir(String installDir)
    {
      _installDir = installDir;
    }

    #region Temp Dir
    /// <summary>
    /// Returns the system default termporary directory (platform independent). The path is terminated with a directory separator.
    /// </summary>
    /// <returns>
    /// A directory that can be used for temporary files, by an application, or by the operating 
    /// system. Never <strong>null</strong>.
    /// </returns>
    public static String GetTempDir()
    {
      // Special case: PEX Mode ...
      if (InternalError.PexMode) 
      {
        // Under PexMode the temp folder is the same fixed folder as the install folder.
        return @"..\Fieldbus\";
      }

      return Path.GetTempPath();
    }
    #endregion
  }
}
