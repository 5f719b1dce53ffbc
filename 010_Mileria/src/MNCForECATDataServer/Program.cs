/*
 * Exports a project's first device as an intermediate XML file, running as a command-line step
 * that reports each outcome only through the process exit code. Main checks the license, the DIR
 * and SPEC_DATA arguments and the project file in that order, stopping at the first failure. It
 * then loads the project and dispatches on the type and version packed into SPEC_DATA. The static
 * properties carry the parsed arguments from parsing to export.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using SeldaLor;
using EcEniEngine;
using EcViewModel;

namespace Mileria.MNCForECATDataServer
{
    internal class Program
    {
        /// <summary>
        /// Validated working folder; it holds the project file and receives the XML output.
        /// </summary>
        private static string FolderDir { get; set; }

        /// <summary>
        /// Raw SPEC_DATA value; DataType and DataVer are both split from it.
        /// </summary>
        private static int SpecData { get; set; }

        private static int DataType { get; set; }

        private static byte DataVer { get; set; }

        /// <summary>
        /// Application main function.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        private static void Main(string[] args)
        {
            try
            {
                //GUIから呼ばれた時の例外処理
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ProcessExpectedException);

                // Set the expert eniker to the invariant culture, since the metadata files foesn't have culture dependency. 
                // However, data file contains the culture information. This will help when we update culture specific data file. 
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

                //ライセンスが有効か確認する、削除しない
                if (!CheckRestrictionsGracefully())
                {
                    // 65538 signals a failed license check; it runs before the argument checks, so
                    // an unlicensed run never touches any files.
                    Environment.Exit(65538);
                    return;
                }

                // 65541 is shared by every argument and path problem: a missing parameter, a blank
                // value, an absent folder, a non-numeric SPEC_DATA or a missing project file.
                if (!EcXmlUtility.CmdLineIsParamSet(args, "SPEC_DATA") ||
                    !EcXmlUtility.CmdLineIsParamSet(args, "DIR"))
                {
                    Environment.Exit(65541);
                    return;
                }

                string arg = EcXmlUtility.CmdLineGetParamValue(args, "DIR");
                if (string.IsNullOrWhiteSpace(arg))
                {
                    Environment.Exit(65541);
                    return;
                }

                if (!Directory.Exists(arg))
                {
                    Environment.Exit(65541);
                    return;
                }
                FolderDir = arg;

                string value = EcXmlUtility.CmdLineGetParamValue(args, "SPEC_DATA");
                if (string.IsNullOrWhiteSpace(value))
                {
                    Environment.Exit(65541);
                    return;
                }
                int intRet;
                if (int.TryParse(value, out intRet))
                {
                    SpecData = intRet;
                    // The bits above the low byte give the data type and the low byte gives the
                    // version. For example, 257 (0x101) gives type 1, version 1, the only pair
                    // handled below.
                    DataType = (SpecData >> 8);
                    DataVer = (byte)(SpecData & 0xFF);
                }
                else
                {
                    Environment.Exit(65541);
                    return;
                }

                // Check if the project file exists.
                string projFilePath = Path.Combine(FolderDir, EcUtility.ProjectFileName);
                if (!File.Exists(projFilePath))
                {
                    Environment.Exit(65541);
                    return;
                }

                try
                {
                    // Any exception while loading the project or reading its devices lands in the
                    // catch below and exits with 65539.
                    using (EcAppInstance app = new EcAppInstance((EcAppInstance.IErrorHandler)null, new EcFileIo()))
                    {
                        using (Stream stream = File.OpenRead(projFilePath))
                        {
                            app.Configuration.Load(stream, projFilePath);
                        }
                        // Only the first configured device is exported.
                        EcDevice device = app.Configuration.Devices[0];

                        // Load regarding ENI
                        if(DataType==1)
                        {
                            if(DataVer == 1)
                            {
                                string file = Path.Combine(FolderDir, "IntermediateData.xml");
                                try
                                {
                                    IntermediateDataHelper.IntermediateDataExport(file, device);
                                }
                                catch (Exception ex)
                                {
                                    // Export failures are caught here first, so they get a code
                                    // derived from the exception instead of the generic 65539.
                                    Environment.Exit(ExitCodeUtility.GetExitCode(ex));
                                    return;
                                }
                            }
                            else
                            {
                                // 65540 marks a version other than 1 for data type 1.
                                Environment.Exit(65540);
                                return;
                            }
                        }
                        else
                        {
                            // 65540 also marks any data type other than 1.
                            Environment.Exit(65540);
                            return;
                        }
                    }
                }
                catch
                {
                    Environment.Exit(65539);
                    return;
                }
            }
            catch
            {
                // Fallback exit code for anything escaping the inner handlers.
                Environment.Exit(-1);
            }
        }

        /// <summary>
        ///  ライセンスが有効か確認する
        /// </summary>
        /// <returns>bool</returns>
        public static Boolean CheckRestrictionsGracefully()
        {
            object ret;
            EcEniEngineApp.Restriction.EStatus estatus = EcEniEngineApp.CheckRestrictions((uint?)null, out ret);
            // Returns true only when the status is eRestricted and the returned dictionary's
            // EvalDate entry is null or empty; every other status gives false.
            if (estatus == EcEniEngineApp.Restriction.EStatus.eRestricted)
            {
                if (!string.IsNullOrEmpty(((Dictionary<string, string>)ret)["EvalDate"]))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Exit the process. 
        /// This function will be entered when exception occure.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Alert additional arguments.</param>
        private static void ProcessExpectedException(object sender, UnhandledExceptionEventArgs e)
        {
            // Exits with -1 so that an exception not caught by Main's handlers still ends the
            // process with a code; the catch keeps the handler itself from throwing.
            try
            {
                Environment.Exit(-1);
            }
            catch
            {
                // Do nothing. 
            }
        }
    }
}
