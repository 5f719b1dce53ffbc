/*
 * Tests the logging stack (file, memory and console loggers joined through LogManager and its
 * static GlobalLogger), the language text and OEM value managers, and translator registration.
 * These parts share process-wide state: the manager singletons, the install folder set through
 * EcResFileIo.SetInstallDir, and Console.Error. Tests that change that state set it back in
 * finally blocks: the install folder to null and the OEM language to "en". The helper methods at
 * the end build language XML from element and attribute names taken by reflection from the
 * language library's internal string table, so these tests use the same names its readers look
 * for.
 */
using System;
using System.IO;
using System.Linq;
using EcResources;
using EcResources.Language;
using EcResources.Logger;
using SeldaLor;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// Serial runs keep the shared singletons and install folder from being changed by two tests at
  /// once.
  /// </summary>
  [Collection(TestEnvironment.Name)]
  public class LoggingTests
  {
    [Fact]
    public void FileLoggerTrimsToNewestLinesAndKeepsLogFileEntries()
    {
      var path = Path.GetTempFileName();
      // 500 lines of at least 5 characters each come to several thousand bytes, far above the 1000
      // given to the constructor.
      File.WriteAllLines(path, Enumerable.Range(0, 500).Select(i => "line" + i));
      // Creating the logger trims the file at once; no log call is needed before the size check.
      var logger = new FileLogger(path, false, 1000);

      var lines = File.ReadAllLines(path);
      // The trim cuts the file below the limit, not just to it: at most 900 bytes remain, and they
      // are the newest lines.
      Assert.True(new FileInfo(path).Length <= 900);
      Assert.Equal("line499", lines.Last());
      Assert.DoesNotContain("line0", lines);

      // Below the level limit (EInfo) nothing is written; a log file entry always is.
      logger.LogMsg(new LogEntry { LogLevel = LogLevel.EDebug, Msg = "hidden", Time = DateTime.Now });
      logger.LogMsg(new LogEntry { LogLevel = LogLevel.ELogFile, Msg = "stack", Time = DateTime.Now });
      var text = File.ReadAllText(path);
      Assert.DoesNotContain("hidden", text);
      Assert.Contains("stack", text);
      File.Delete(path);
    }

    [Fact]
    public void LogManagerChainsIntoGlobalLoggerUntilUnregistered()
    {
      var manager = new LogManager();
      var memory = new MemoryLogger();
      manager.RegisterLogger(memory);

      LogManager.GlobalLogger.LogInfo("through global");
      // GetEntriesAndClearBuffer empties the buffer, so an empty result after unregistering shows
      // that nothing new arrived.
      Assert.Contains(memory.GetEntriesAndClearBuffer(), e => e.Msg == "through global");

      manager.UnregisterLogger(memory);
      LogManager.GlobalLogger.LogInfo("after unregister");
      Assert.Empty(memory.GetEntries());
    }

    [Fact]
    public void MemoryLoggerKeepsNewestThirtyTwoFirst()
    {
      var memory = new MemoryLogger();
      for (int i = 0; i < 40; i++)
      {
        memory.LogMsg(new LogEntry { LogLevel = LogLevel.EWarn, Msg = "m" + i, Time = DateTime.Now });
      }

      var entries = memory.GetEntries();
      // 40 warnings into a buffer that keeps 32: m0 to m7 are dropped.
      Assert.Equal(32, entries.Length);
      Assert.Equal("m39", entries[0].Msg);
      // Newest first, so index 31 holds m39 - 31 = m8.
      Assert.Equal("m8", entries[31].Msg);
      // After GetEntries has read the buffer, WasChanged reports false.
      Assert.False(memory.WasChanged());
    }

    [Fact]
    public void UnknownTextIdGivesDefaultTextWithTheId()
    {
      // An id with no text yields a default item whose text contains the id; GetText gives the
      // same text.
      var item = EcLanguageManager.Instance[987654];
      Assert.Contains("987654", item.Text);
      Assert.Equal(item.Text, EcLanguageManager.Instance.GetText(987654));
    }

    [Fact]
    public void ConsoleLoggerWritesEntriesFromItsLevelUpToStandardError()
    {
      var manager = new LogManager();
      var console = new ConsoleLogger();
      console.SetLogLevel(LogLevel.EWarn);
      manager.RegisterLogger(console);
      // Console.Error is saved and restored in finally, so later output goes to the real error
      // stream even if logging throws.
      TextWriter standardError = Console.Error;
      var output = new StringWriter();
      Console.SetError(output);
      try
      {
        manager.LogMsg(LogMsg.EWrnEsiDeviceGroupNotFound, "G", "T");
        // EInfo is below the logger's EWarn level, so this line is dropped, and the split output
        // holds exactly one line.
        manager.LogMsg(LogLevel.EInfo, "below the level");
      }
      finally
      {
        Console.SetError(standardError);
        manager.UnregisterLogger(console);
      }

      // The id range gives the level (4106: warning); the text is the language text of the id.
      string line = Assert.Single(output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
      // The level name comes from LogEntry itself, so the test does not depend on the printed
      // wording.
      Assert.Contains(new LogEntry { LogLevel = LogLevel.EWarn }.LogLevelName, line);
      Assert.Contains(EcLanguageManager.Instance[(int)LogMsg.EWrnEsiDeviceGroupNotFound].Text, line);
    }

    /// <summary>
    /// Languages.xml lists the languages; each has a folder named by its id holding its text files.
    /// Started as MainDialogViewModel.Init starts the texts, switched as its SetLanguage switches
    /// them (OEM values first, so the texts take the new language's values).
    /// </summary>
    [Fact]
    public void LanguageTextsLoadFromLanguagesFileAndSwitchWithFallbackAndOemValues()
    {
      string install = TestEnvironment.TempFile("install");
      string languages = Path.Combine(install, EcResFileIo.LanguageRelativePath);
      // Each language folder is named by its numeric id.
      Directory.CreateDirectory(Path.Combine(languages, "1033"));
      Directory.CreateDirectory(Path.Combine(languages, "1031"));
      Directory.CreateDirectory(Path.Combine(install, "Oem"));
      File.WriteAllText(Path.Combine(languages, EcResFileIo.LanguagesRelativeFilename),
        "<Languages>" + Language(1033, 0, " " + Entry(42) + "=\".xml\"") + Language(1031, 1033, "") + "</Languages>");
      File.WriteAllText(Path.Combine(languages, "1033", "Texts.xml"), Texts(Text(900001, "Hello"), Text(900002, "English only")));
      File.WriteAllText(Path.Combine(languages, "1031", "Texts.xml"), Texts(Text(900001, "Hallo @ProductName")));
      // The entry without lang is the default; the 1031 entry overrides it for German, so
      // "@ProductName" becomes "Suite DE".
      File.WriteAllText(Path.Combine(install, "Oem", "Oem.xml"),
        "<Oem><Value id=\"ProductName\" text=\"Suite\"/><Value id=\"ProductName\" text=\"Suite DE\" lang=\"1031\"/></Oem>");
      TestEnvironment.FileIo.LanguagePath = languages + Path.DirectorySeparatorChar;
      TestEnvironment.FileIo.LanguagesFilename = Path.Combine(languages, EcResFileIo.LanguagesRelativeFilename);
      // Paths end with a separator, so names can be appended to them directly.
      EcResFileIo.SetInstallDir(install + Path.DirectorySeparatorChar);
      try
      {
        using (EcAppInstance app = TestEnvironment.CreateApp())
        {
          EcLanguageManager langMan = EcLanguageManager.Instance;
          langMan.Init();
          // Languages keep the order of the file, and the first one is active after Init.
          Assert.Equal(new uint[] { 1033, 1031 }, langMan.Languages.Select(l => l.Key));
          Assert.Equal(1033u, langMan.ActiveLanguageKey.Key);
          Assert.Equal("Hello", langMan[900001].Text);

          EcLanguageItem german = langMan.FindItemById(1031);
          EcOemDataManager.Instance.SetLanguage(german.Key.ToString());
          langMan.ActiveLanguageKey = german;
          app.EniFile.LanguageTag = german.Key.ToString();

          Assert.Equal("Hallo Suite DE", langMan[900001].Text);
          Assert.Equal("English only", langMan.GetText(900002));
        }
      }
      finally
      {
        EcResFileIo.SetInstallDir(null);
        EcOemDataManager.Instance.SetLanguage("en");
      }
    }

    /// <summary>
    /// The installed OEM file (install folder, Oem/Oem.xml) as the main dialog reads it: the
    /// first entry of an id serves every language without an own entry; a missing id reads as
    /// itself and as 0.
    /// </summary>
    [Fact]
    public void OemValuesComeFromTheInstalledFileWithTheFirstEntryAsDefault()
    {
      string install = TestEnvironment.TempFile("oem");
      Directory.CreateDirectory(Path.Combine(install, "Oem"));
      File.WriteAllText(Path.Combine(install, "Oem", "Oem.xml"),
        "<Oem><Value id=\"WindowTitle\" text=\"{0} - Suite\"/><Value id=\"WindowTitle\" text=\"{0} - Suite DE\" lang=\"1031\"/>" +
        "<Value id=\"WelcomePageMode\" text=\"48\"/></Oem>");
      EcResFileIo.SetInstallDir(install + Path.DirectorySeparatorChar);
      try
      {
        EcOemDataManager oem = EcOemDataManager.Instance;
        oem.SetLanguage("1033");

        Assert.Equal("a.ecc - Suite", string.Format(oem.Get("WindowTitle"), "a.ecc"));
        // 48 is 32 + 16, so bit 16 is set.
        Assert.True((oem.GetAsInt("WelcomePageMode") & 16) != 0);
        // A missing id reads as the id itself.
        Assert.Equal("HideFromTabs", oem.Get("HideFromTabs"));
        // A missing id reads as 0 through GetAsInt.
        Assert.Equal(0, oem.GetAsInt("ProductDirName"));
      }
      finally
      {
        EcResFileIo.SetInstallDir(null);
        EcOemDataManager.Instance.SetLanguage("en");
      }
    }

    // An installed OEM file that cannot be opened (held locked) gives the embedded defaults.
    [Fact]
    public void OemDefaultsServeWhenTheInstalledFileCannotBeOpened()
    {
      string install = TestEnvironment.TempFile("oem");
      string file = Path.Combine(install, "Oem", "Oem.xml");
      Directory.CreateDirectory(Path.GetDirectoryName(file));
      File.WriteAllText(file, "<Oem><Value id=\"WindowTitle\" text=\"{0} - Suite\"/></Oem>");
      EcResFileIo.SetInstallDir(install + Path.DirectorySeparatorChar);
      try
      {
        EcOemDataManager oem = EcOemDataManager.Instance;
        oem.SetLanguage("1033");
        Assert.Equal("{0} - Suite", oem.Get("WindowTitle"));

        // FileShare.None holds the file locked, so SetLanguage cannot read it.
        using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
          oem.SetLanguage("1031");
        }
        // The earlier value is not kept: with the file unreadable, the embedded defaults apply,
        // and under them this id reads as itself.
        Assert.Equal("WindowTitle", oem.Get("WindowTitle"));
      }
      finally
      {
        EcResFileIo.SetInstallDir(null);
        EcOemDataManager.Instance.SetLanguage("en");
      }
    }

    [Fact]
    public void RegisteredTranslatorGivesTheCoreItsText()
    {
      // With no translator registered, the core returns the enum name.
      Assert.Equal(ETreeOpErrCode.EBuildSubTree.GetName(), EcTree.TreeOpErrCodeToString(ETreeOpErrCode.EBuildSubTree));

      // As MainDialogViewModel.Init registers its translators: the core finds one by its interface.
      EcTranslatorManager.Instance.Register(new TreeTranslator());

      Assert.Equal(EcLanguageManager.Instance.GetText(5691), EcTree.TreeOpErrCodeToString(ETreeOpErrCode.EBuildSubTree));
    }

    private class TreeTranslator : EcTree.ITranslator
    {
      public string Get(ETreeOpErrCode opErrCode, string defValue)
      {
        // Every other code keeps the core's default text.
        return opErrCode == ETreeOpErrCode.EBuildSubTree ? EcLanguageManager.Instance.GetText(5691) : defValue;
      }
    }

    /// <summary>
    /// The element and attribute names the language readers ask for, from the library's own
    /// string table (internal to it).
    /// </summary>
    private static string Entry(int index)
    {
      // The index is formatted with two digits, so 6 calls GetStringEntry06 and 42 calls
      // GetStringEntry42.
      return (string)typeof(EcLanguageManager).Assembly.GetType("Strings.StringTable")
        .GetMethod("GetStringEntry" + index.ToString("00")).Invoke(null, null);
    }

    private static string Language(uint id, uint fallBack, string filter)
    {
      // Builds one self-closing language element with its id, the name "L" plus the id, and its
      // fallback id. The filter text is appended as is, so a non-empty filter must begin with a
      // space.
      return "<" + Entry(37) + " " + Entry(38) + "=\"" + id + "\" " + Entry(39) + "=\"L" + id + "\" " + Entry(41) + "=\"" + fallBack + "\"" + filter + "/>";
    }

    private static string Texts(params string[] texts)
    {
      return "<Texts>" + string.Concat(texts) + "</Texts>";
    }

    private static string Text(int id, string text)
    {
      // One self-closing text element carrying the id and the text as attributes.
      return "<" + Entry(46) + " " + Entry(19) + "=\"" + id + "\" " + Entry(6) + "=\"" + text + "\"/>";
    }
  }
}
