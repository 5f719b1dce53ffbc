/*
 * Thin wrappers over System.Diagnostics.Process that check whether a process is running, list
 * running process names, and launch a file through the shell. Every method swallows exceptions and
 * returns a neutral value, either false or an empty array. A caller therefore cannot tell a failed
 * query from a negative answer.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace ECNotifier
{
    /// <summary>
    /// プロセス操作のヘルパークラス
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// ECAdminが実行中かチェック
        /// </summary>
        /// <returns>実行中かどうか</returns>
        public static bool IsECAdminRunning()
        {
            try
            {
                // GetProcessesByName expects the name without the .exe extension. Any number of
                // matching instances, one or more, counts as running.
                var processes = Process.GetProcessesByName("ECAdmin");
                return processes.Length > 0;
            }
            catch (Exception)
            {
                // サイレント処理
                return false;
            }
        }

        /// <summary>
        /// 指定したプロセスが実行中かチェック
        /// </summary>
        /// <param name="processName">プロセス名</param>
        /// <returns>実行中かどうか</returns>
        public static bool IsProcessRunning(string processName)
        {
            try
            {
                var processes = Process.GetProcessesByName(processName);
                return processes.Length > 0;
            }
            catch (Exception)
            {
                // サイレント処理
                return false;
            }
        }

        /// <summary>
        /// アプリケーションを起動
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="arguments">引数</param>
        /// <returns>起動成功かどうか</returns>
        public static bool LaunchApplication(string fileName, string arguments = "")
        {
            try
            {
                // With UseShellExecute set, fileName can be anything the shell can open, such as a
                // document, a shortcut or a URL, and Arguments is passed along to it.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    UseShellExecute = true
                };

                Process.Start(startInfo);
                // True only means Start did not throw. The launched program may still fail or exit
                // afterwards.
                return true;
            }
            catch (Exception)
            {
                // サイレント処理
                return false;
            }
        }

        /// <summary>
        /// 現在実行中のプロセス名のリストを取得
        /// </summary>
        /// <returns>プロセス名配列</returns>
        public static string[] GetRunningProcessNames()
        {
            try
            {
                // A name repeats when several instances of one program are running, so the array
                // is not a set.
                return Process.GetProcesses().Select(p => p.ProcessName).ToArray();
            }
            catch (Exception)
            {
                // サイレント処理
                return new string[0];
            }
        }
    }
}
