using System;
using System.Threading;
using ECNotifier;

namespace NotifierExample
{
    /// <summary>
    /// UpdateController と UpdateChecker を起動してイベントを表示する例
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // Handlers are attached before StartUpdateRoutine and Start, so events raised while
            // starting also reach the console.
            var controller = new UpdateController();
            controller.StatusChanged += (s, e) => Console.WriteLine($"controller StatusChanged: {controller.Status}");
            controller.LogEvent += (s, e) => Console.WriteLine($"controller LogEvent {e.LogEvent}: {e.LogText}");
            controller.TargetUpdatePending += (s, e) => Console.WriteLine($"controller TargetUpdatePending: {e.TargetID} {e.NotifyListUrl}");

            var checker = new UpdateChecker(Constants.DEFAULT_CHECK_INTERVAL);
            checker.LogMessage += (s, e) => Console.WriteLine($"checker LogMessage {e.LogEvent}: {e.LogText}");
            checker.UpdateAvailable += (s, e) => Console.WriteLine($"checker UpdateAvailable: {e.TargetID} {e.NotifyListUrl}");

            // The controller starts before the checker and stops after it, so its routine runs for
            // the whole time the checker does.
            controller.StartUpdateRoutine();
            checker.Start();
            // Main only waits here; events raised in these 3000 ms are printed by the handlers
            // above.
            Thread.Sleep(3000);

            checker.Stop();
            controller.StopUpdateRoutine();
        }
    }
}
