using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ECNotifier;
using Xunit;

namespace EtherCATSuite.Tests
{
  /// <summary>
  /// Covers the update controller's status sequence, the update checker's events, the registry
  /// helper and the process lookup. Handlers may run on another thread, so the lists they fill are
  /// locked.
  /// </summary>
  public class NotifierTests
  {
    [Fact]
    public void UpdateController_StartStop_RaisesStatusChangedThroughEachStatus()
    {
      var controller = new UpdateController();
      var statuses = new List<UpdateServiceStatus>();
      // The test waits on this event instead of polling Status, so StopUpdateRoutine is only
      // called once Running has been raised.
      var running = new ManualResetEventSlim();
      controller.StatusChanged += (s, e) =>
      {
        // This records controller.Status at the moment each event is raised, so the list shows the
        // order the statuses were reached in.
        lock (statuses) statuses.Add(controller.Status);
        if (controller.Status == UpdateServiceStatus.Running) running.Set();
      };

      Assert.True(controller.StartUpdateRoutine());
      Assert.True(running.Wait(5000));
      controller.StopUpdateRoutine();

      // Checked right after StopUpdateRoutine returns, so Stopping and Stopped must both have been
      // raised by then.
      Assert.Equal(new[] { UpdateServiceStatus.Starting, UpdateServiceStatus.Running, UpdateServiceStatus.Stopping, UpdateServiceStatus.Stopped }, statuses.ToArray());
      Assert.Equal(UpdateServiceStatus.Stopped, controller.Status);
    }

    [Fact]
    public async Task UpdateChecker_CheckNowAsync_RaisesLogMessageAndUpdateAvailable()
    {
      var checker = new UpdateChecker();
      var logs = new List<string>();
      var updates = new List<UpdateEventArgs>();
      checker.LogMessage += (s, e) => { lock (logs) logs.Add(e.LogText); };
      checker.UpdateAvailable += (s, e) => { lock (updates) updates.Add(e); };

      bool result = await checker.CheckNowAsync();
      checker.Stop();

      Assert.True(result);
      Assert.Contains("Message_ManualUpdateCheckStarted", logs);
      // The count in this message matches the single UpdateAvailable event asserted below.
      Assert.Contains("Message_UpdatesFound 1", logs);
      var update = Assert.Single(updates);
      Assert.Equal("TestTarget1", update.TargetID);
      Assert.Equal(Constants.URL_APP_ABOUT, update.NotifyListUrl);
    }

    [Fact]
    public void RegistryHelper_Values_AreReadAsWritten()
    {
      // Each SetUUID call stores a new GUID, so two calls read back two different values.
      RegistryHelper.SetUUID();
      string first = RegistryHelper.GetUUID();
      RegistryHelper.SetUUID();
      string second = RegistryHelper.GetUUID();

      Assert.True(Guid.TryParse(first, out _));
      Assert.True(Guid.TryParse(second, out _));
      Assert.NotEqual(first, second);

      // a DWORD is read as int and long; a missing value gives the default
      RegistryHelper.SetValueHKCU(Constants.REG_KEY_CONTROL, Constants.REG_VAL_CHECK_INTERVAL, 30);

      Assert.Equal(30, RegistryHelper.GetIntValue(Constants.REG_KEY_CONTROL, Constants.REG_VAL_CHECK_INTERVAL, Constants.DEFAULT_CHECK_INTERVAL));
      Assert.Equal(30L, RegistryHelper.GetLongValue(Constants.REG_KEY_CONTROL, Constants.REG_VAL_CHECK_INTERVAL, 0L));
      // The notify interval is never written here, so the default passed in is what comes back.
      Assert.Equal(Constants.DEFAULT_NOTIFY_INTERVAL, RegistryHelper.GetIntValue(Constants.REG_KEY_CONTROL, Constants.REG_VAL_NOTIFY_INTERVAL, Constants.DEFAULT_NOTIFY_INTERVAL));
    }

    [Fact]
    public void UpdateChecker_StartStop_ChecksAtOnceThenStopsThePeriodicCheck()
    {
      var checker = new UpdateChecker(Constants.DEFAULT_CHECK_INTERVAL);
      var logs = new List<string>();
      var found = new ManualResetEventSlim();
      checker.LogMessage += (s, e) => { lock (logs) logs.Add(e.LogText); };
      checker.UpdateAvailable += (s, e) => found.Set();

      checker.Start();
      // Start checks at once rather than after the first interval, so an update arrives within
      // five seconds.
      Assert.True(found.Wait(5000));
      checker.Stop();

      lock (logs)
      {
        // The start message must come before any check message, and nothing may be logged after
        // the stopped message.
        Assert.Equal("Message_UpdateCheckerStarted " + Constants.DEFAULT_CHECK_INTERVAL, logs[0]);
        Assert.Contains("Message_CheckingUpdates", logs);
        Assert.Equal("Message_UpdateCheckerStopped", logs[logs.Count - 1]);
      }
    }

    [Fact]
    public void ProcessHelper_FindsRunningProcessesByName()
    {
      string self = Process.GetCurrentProcess().ProcessName;

      Assert.True(ProcessHelper.IsProcessRunning(self));
      Assert.Contains(self, ProcessHelper.GetRunningProcessNames());
      // A new GUID in "N" form is 32 hex digits with no dashes, a name no running process has.
      Assert.False(ProcessHelper.IsProcessRunning(Guid.NewGuid().ToString("N")));
    }
  }
}
