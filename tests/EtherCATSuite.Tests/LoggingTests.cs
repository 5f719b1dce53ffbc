using System;
using System.IO;
using System.Linq;
using EcResources.Language;
using EcResources.Logger;
using Xunit;

namespace EtherCATSuite.Tests
{
  public class LoggingTests
  {
    [Fact]
    public void FileLoggerTrimsToNewestLinesAndKeepsLogFileEntries()
    {
      var path = Path.GetTempFileName();
      File.WriteAllLines(path, Enumerable.Range(0, 500).Select(i => "line" + i));
      var logger = new FileLogger(path, false, 1000);

      var lines = File.ReadAllLines(path);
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
      Assert.Equal(32, entries.Length);
      Assert.Equal("m39", entries[0].Msg);
      Assert.Equal("m8", entries[31].Msg);
      Assert.False(memory.WasChanged());
    }

    [Fact]
    public void UnknownTextIdGivesDefaultTextWithTheId()
    {
      var item = EcLanguageManager.Instance[987654];
      Assert.Contains("987654", item.Text);
      Assert.Equal(item.Text, EcLanguageManager.Instance.GetText(987654));
    }
  }
}
