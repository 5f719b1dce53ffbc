/*
 * Records, saves, loads and replays a script of edits made to a device configuration. Each script
 * line pairs an EcCmd with a list of string arguments. Rec and Load append to one list held by the
 * shared singleton, Save writes that list out as text, and Reset clears it. Play walks the list in
 * order and applies each command to the first device of the given EcAppInstance, stopping with
 * false at the first step that cannot be resolved or that fails. Slave addresses in the arguments
 * pass through ConvertList and ConvertSlaveToken, which turn comma lists and token strings into
 * numbers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EcEniEngine;
using EcResources.Logger;

namespace SeldaLor
{
    public class EcTestScriptManager
    {
        /// <summary>
        /// Commands a script line can carry. Save writes their names and Load reads them back with
        /// Enum.Parse, so renaming a member makes older script files load those lines as EUnknown.
        /// </summary>
        public enum EcCmd
        {
            /// <summary>
            /// Given to lines whose command text Load could not parse; Play has no branch for it
            /// and throws NotSupportedException when it reaches such a line.
            /// </summary>
            EUnknown,
            ELoad,
            ECopy,
            ECut,
            EDisable,
            EEnable,
            ERemove,
            EDetachHcGroup,
            EAttachHcGroup,
            EMoveModule,
            ECopyModule,
            EChangePdoAssignment,
            EChangeParentSlave
        };

        /// <summary>
        /// One recorded step: the command plus its arguments kept as strings, which Play parses
        /// only when that step runs.
        /// </summary>
        private class ScriptLine
        {
            private     EcCmd           mCmd;
            private     List<string>    mData;

            public ScriptLine()
            {
                // A new line starts as EUnknown with an empty argument list, so Arguments is never
                // null unless a caller assigns null.
                Command     = EcCmd.EUnknown;
                Arguments   = new List<string>();
            }

            public override string ToString()
            {
                return Command.ToString();
            }

            public EcCmd Command
            {
                get { return mCmd; }
                set { mCmd = value; }
            }

            public List<string> Arguments
            {
                get { return mData; }
                set { mData = value; }
            }
        }

        private    const    string                          szCscriptCommentSign    = @"#";
        /// <summary>
        /// Separates the command name from its arguments. Load keeps only lines that split into
        /// exactly two parts on it, so an argument that itself contains '=' makes the whole line be
        /// dropped.
        /// </summary>
        private    const    char                            szCscriptCarriageReturn = '=';
        /// <summary>
        /// Separates the arguments within one line; Load splits on it and Save strips it from the
        /// end of each written line.
        /// </summary>
        private    const    char                            szCscriptLineSep        = ';';

        /// <summary>
        /// The script, in playing order; Rec and Load append to it, and Reset empties it.
        /// </summary>
        private             List<ScriptLine>                mScriptlines;
        private    static   EcTestScriptManager             smInstance;

        private  EcTestScriptManager()
        {
            mScriptlines    = new List<ScriptLine>();
        }

        /// <summary>
        /// Created on first access and shared afterwards, so every caller records into and plays
        /// from the same script list.
        /// </summary>
        public    static       EcTestScriptManager           Instance
        {
            get
            {
                return  smInstance  ??  (smInstance = new EcTestScriptManager());
            }
        }

        private static string GetValue(object item)
        {
            return item.ToString();
        }

        /// <summary>
        /// Only an EcCmd default is handled: the text is parsed case-sensitively by Enum.Parse, and
        /// any parse error falls back to the default. For example, "ECopy" gives EcCmd.ECopy and
        /// "Copy" gives EUnknown. For any other type of default, N() is returned.
        /// </summary>
        private static object Convert(string value, object defaultValue)
        {
            if (defaultValue.GetType() == typeof(EcCmd))
            {
                object buffer;
                try
                {
                    // Enum.Parse also accepts a plain number, so "2" gives ECopy.
                    buffer = (EcCmd)Enum.Parse(typeof(EcCmd), value);
                }
                catch
                {
                    buffer = defaultValue;
                }
                return buffer;
            }
            return AppStrings.ResourceStrings.N();
        }

        /// <summary>
        /// Replaces the current script with the lines of a text file. A line is read as command,
        /// then '=', then ';'-separated arguments.
        /// </summary>
        public void Load(string file)
        {
            // Clearing first makes a load replace the script instead of appending to whatever was
            // recorded before.
            Reset();

            // File.ReadAllLines throws if the file cannot be read; Reset has already run by then,
            // so the old script is gone.
            string[]        lines       = File.ReadAllLines(file);
            char[]          splitter    = { szCscriptCarriageReturn };
            foreach (string line in lines)
            {
                // Lines that begin with the string from fp() are skipped entirely.
                if (!line.StartsWith(AppStrings.ResourceStrings.fp()))
                {
                    string[]    strings = line.Split(splitter);
                    // Lines without '=' or with more than one '=' are ignored silently rather than
                    // rejected.
                    if (strings.Length == 2)
                    {
                        char[]          data        = { szCscriptLineSep };
                        // For "ECopy=1,2;5;X;7;Y" the arguments become "1,2", "5", "X", "7" and
                        // "Y". The comma list stays one argument, for ConvertList to split during
                        // Play.
                        List<string>    listOfData  = strings[1].Split(data).ToList();

                        mScriptlines.Add(new ScriptLine
                            {
                                Command     = (EcCmd)Convert(strings[0], EcCmd.EUnknown),
                                Arguments   = listOfData
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Writes the script in the text form that Load reads: a header line first, then one line
        /// per step.
        /// </summary>
        public void Save(string file)
        {
            List<string>    lines   = new List<string>();

            // Header line from fQ(), written before every step.
            lines.Add(AppStrings.ResourceStrings.fQ());
            foreach (ScriptLine scriptline in mScriptlines)
            {
                // The command is written by its enum name, which is what Load's Enum.Parse
                // expects.
                string  line    = GetValue(scriptline.Command) + AppStrings.ResourceStrings.bM();
                foreach (string item in scriptline.Arguments)
                {
                    line    = line + item + AppStrings.ResourceStrings.Fe();
                }
                // TrimEnd removes every trailing ';', so empty final arguments are not written
                // back and the line loads with fewer arguments.
                lines.Add(line.TrimEnd(szCscriptLineSep));
            }
            File.WriteAllLines(file, lines.ToArray());
        }

        public  void    Reset()
        {
            // Only the script list is cleared; the device configuration changed by earlier Play
            // calls is left as it is.
            mScriptlines.Clear();
        }
        
        /// <summary>
        /// Appends one step to the script. Each argument is stored through its ToString, so the
        /// value must print in the form Play later parses, such as a decimal address or a comma
        /// list from ConvertList.
        /// </summary>
        public  void    Rec(EcCmd cmd, params object[] args)
        {
            mScriptlines.Add(new ScriptLine
                {
                    Command     = cmd,
                    Arguments   = args.Select(u => u.ToString()).ToList()
                });
        }

        /// <summary>
        /// Play the loaded testscript. The device configuration is modified by all sequential steps.
        /// </summary>
        public  bool    Play(EcAppInstance appInstance, string testDir)
        {
            // Iterates over a copy of the list, so lines added to the script while playing neither
            // run in this pass nor break the enumeration.
            foreach (ScriptLine line in mScriptlines.ToArray())
            {
                // Each branch reads its arguments by fixed position, so a line with too few
                // arguments throws ArgumentOutOfRangeException. When a step returns false, the
                // steps before it stay applied to the configuration.
                if (line.Command == EcCmd.ELoad)
                {
                    #region Load eni file

                    Stream  stream      = null;
                    bool    retValue    = false;
                    try
                    {
                        // The file path is testDir and the argument joined with no separator
                        // added, so testDir must already end with one.
                        stream      = File.OpenRead(testDir + line.Arguments[0]);
                        bool    dummy;
                        // The out value of Configuration.Load is not used; only its boolean result
                        // decides whether the step succeeded.
                        if (appInstance.Configuration.Load(stream, testDir + line.Arguments[0], out dummy))
                        {
                            retValue    = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Open and load errors are logged rather than rethrown, and the step then
                        // counts as failed.
                        LogManager.GlobalLogger.LogMsg(LogLevel.EError, AppStrings.ResourceStrings.fq() + ex.Message);
                    }
                    finally
                    {
                        if (stream != null)
                        {
                            // The stream is closed on every path, whether or not loading
                            // succeeded.
                            stream.Close();
                        }
                    }
                    if (!retValue)
                    {
                        return  false;
                    }

                    #endregion
                }
                else if (line.Command == EcCmd.ECopy)
                {
                    #region Copy slaves

                    // Arguments: the comma list of slaves to copy, the source slave and port, and
                    // the target slave and port. The list goes through uint.Parse here, so it must
                    // hold plain numbers, while the two single slaves also accept
                    // ConvertSlaveToken tokens.
                    IEnumerable<uint>               Addresses       = ConvertList(line.Arguments[0]).Select(uint.Parse);
                    uint                            SrcAddress      = ConvertSlaveToken(line.Arguments[1]);
                    string                          SrcPortShortName= line.Arguments[2];
                    uint                            DstAddress      = ConvertSlaveToken(line.Arguments[3]);
                    string                          DstPortShortName= line.Arguments[4];

                    EcDevice                        device          =   appInstance.Configuration.Devices[0];
                    // Slaves are taken from the first device only. Addresses that match no slave
                    // are dropped silently, so the list can end up shorter than the argument or
                    // empty.
                    List<EcSlave>                   slaveList       =   device.Slaves.Where(e   =>  Addresses.Any(u => u == e.Address)).ToList();
                    EcSlave                         srcSlave        =   device.Slaves.FirstOrDefault(e => e.Address == SrcAddress);
                    if (srcSlave == null)
                    {
                        return false;
                    }
                    // The target slave is not checked for null here; a missing one is passed on to
                    // CopySlaves as null.
                    EcSlave                         dstSlave        =   device.Slaves.FirstOrDefault(e => e.Address == DstAddress);
                    // The copied slaves are first built into a separate subtree; if that cannot be
                    // done, the step fails before anything is copied.
                    EcTree                          buildTree       =   EcTree.BuildSubTreeOfSingleSlaves(slaveList);
                    if (buildTree == null)
                    {
                        return false;
                    }
                    // Port names are parsed from their short form by
                    // EcSlave.SlavePort.ParsePortShortName.
                    EcSlave.SlavePort.PortName      origPortName    =   EcSlave.SlavePort.ParsePortShortName(SrcPortShortName);
                    EcSlave.SlavePort.PortName      destPortName    =   EcSlave.SlavePort.ParsePortShortName(DstPortShortName);

                    bool    retValue;
                    if (!(retValue   =   srcSlave.CopySlaves(slaveList, buildTree, origPortName, dstSlave, destPortName)))
                    {
                        return retValue;
                    }

                    #endregion
                }
                else if (line.Command == EcCmd.ECut)
                {
                    #region Cut slaves

                    // Same argument layout as ECopy, but no subtree is built; CutSlaves receives
                    // the slave list directly.
                    IEnumerable<uint>               Addresses       = ConvertList(line.Arguments[0]).Select(uint.Parse);
                    uint                            SrcAddress      = ConvertSlaveToken(line.Arguments[1]);
                    string                          SrcPortShortName= line.Arguments[2];
                    uint                            DstAddress      = ConvertSlaveToken(line.Arguments[3]);
                    string                          DstPortShortName= line.Arguments[4];

                    EcDevice                        device          =   appInstance.Configuration.Devices[0];
                    List<EcSlave>                   slaveList       =   device.Slaves.Where(e =>
                                                                                                Addresses.Any(u => u == e.Address))
                                                                                                .ToList();
                    EcSlave                         srcSlave        =   device.Slaves.FirstOrDefault(e => e.Address == SrcAddress);
                    if (srcSlave == null)
                    {
                        return false;
                    }
                    EcSlave                         dstSlave        =   device.Slaves.FirstOrDefault(e => e.Address == DstAddress);
                    EcSlave.SlavePort.PortName      srcPortName     =   EcSlave.SlavePort.ParsePortShortName(SrcPortShortName);
                    EcSlave.SlavePort.PortName      dstPortName     =   EcSlave.SlavePort.ParsePortShortName(DstPortShortName);

                    bool    retValue;
                    if (!(retValue   = srcSlave.CutSlaves(slaveList, srcPortName, dstSlave, dstPortName)))
                    {
                        return retValue;
                    }

                    #endregion
                }
                else if (line.Command == EcCmd.EDisable)
                {
                    #region Disable slaves

                    // Unlike copy and cut, the list entries go through ConvertSlaveToken, so the
                    // master and not-specified tokens are accepted and map to 0 and uint.MaxValue.
                    IEnumerable<uint>               Addresses       = ConvertList(line.Arguments[0]).Select(ConvertSlaveToken);
                    EcDevice                        device          =   appInstance.Configuration.Devices[0];
                    List<EcSlave>                   slaveList       =   device.Slaves.Where(e =>
                                                                                                Addresses.Any(u => u == e.Address)).ToList();

                    // The CanDisableSlaves check runs before DisableSlaves, so a list that fails
                    // it leaves the configuration unchanged.
                    if (!device.CanDisableSlaves(slaveList))
                    {
                        return  false;
                    }

                    bool    retValue;
                    if (!(retValue   = device.DisableSlaves(slaveList, false)))
                    {
                        return retValue;
                    }

                    #endregion
                }
                else if (line.Command == EcCmd.EEnable)
                {
                    #region Enable slaves

                    // Arguments: the comma list of slaves to enable, the parent slave and its
                    // port, and the connecting slave and its port.
                    IEnumerable<uint>               Addresses           = ConvertList(line.Arguments[0]).Select(ConvertSlaveToken);
                    uint                            ParSlaveAddress     = ConvertSlaveToken(line.Arguments[1]);
                    string                          ParSlavePortName    = line.Arguments[2];
                    uint                            SlaveAddress        = ConvertSlaveToken(line.Arguments[3]);
                    string                          SlavePortName      = line.Arguments[4];

                    EcDevice                        device              =   appInstance.Configuration.Devices[0];
                    List<EcSlave>                   slaveList           =   device.Slaves.Where(e =>
                                                                                                    Addresses.Any(u => u == e.Address)).ToList();
                    // An address of 0, which the master token maps to, selects the device itself
                    // as parent. Any other address selects a slave, which is null if no slave has
                    // it.
                    EcTreeDevice                    parSlave            =   ParSlaveAddress == 0
                                                                                ? (EcTreeDevice)device
                                                                                : device.Slaves.FirstOrDefault(e => e.Address == ParSlaveAddress);
                    if (device.CanEnableSlaves(slaveList))
                    {
                        // The result of ExtractSubTree is only tested for null before EnableSlaves
                        // runs; the subtree itself is not used further.
                        if (device.Tree.ExtractSubTree(slaveList) == null)
                        {
                            return  false;
                        }

                        // The connecting slave can be null if its address matches no slave; it is
                        // passed on unchecked.
                        EcSlave                     slave           =   device.Slaves.FirstOrDefault(u => u.Address == SlaveAddress);
                        EcSlave.SlavePort.PortName  parPortName     =   EcSlave.SlavePort.ParsePortShortName(ParSlavePortName);
                        EcSlave.SlavePort.PortName  portName        =   EcSlave.SlavePort.ParsePortShortName(SlavePortName);
                        bool    retValue;
                        if (!(retValue  =   device.EnableSlaves(slaveList, parSlave, parPortName, slave, portName)))
                        {
                            return retValue;
                        }
                    }
                    else
                    {
                        return  false;
                    }

                    #endregion
                }
                else if (line.Command == EcCmd.ERemove)
                {
                    #region Remove slaves

                    IEnumerable<uint>               Addresses       = ConvertList(line.Arguments[0]).Select(ConvertSlaveToken);
                    EcDevice                        device          =   appInstance.Configuration.Devices[0];
                    List<EcSlave>                   slaveList       =   device.Slaves.Where(e =>
                                                                                                Addresses.Any(u => u == e.Address)).ToList();

                    if (!device.CanRemoveSlaves(slaveList))
                    {
                        return  false;
                    }

                    bool    retValue;
                    // EPortUndef is passed as the port, with no port argument read from the script
                    // line.
                    if (!(retValue  = device.RemoveSlaves(slaveList, EcSlave.SlavePort.PortName.EPortUndef, false)))
                    {
                        return retValue;
                    }


                    #endregion
                }
                else if (line.Command == EcCmd.EDetachHcGroup)
                {
                    #region Detach Hc-Group

                    IEnumerable<uint>               Addresses       = ConvertList(line.Arguments[0]).Select(ConvertSlaveToken);
                    EcDevice                        device          =   appInstance.Configuration.Devices[0];
                    List<EcSlave>                   slaveList       =   device.Slaves.Where(e =>
                                                                                                Addresses.Any(u => u == e.Address)).ToList();
                    // The group is looked up from the given slaves, and a failed lookup fails the
                    // step before CanDetachHcGroup is asked.
                    EcDeviceCfgGroups.Group         group           =   device.GroupsData.GetGroupBySlaves(slaveList);
                    if (group == null)
                    {
                        return false;
                    }

                    if (!device.GroupsData.CanDetachHcGroup(group))
                    {
                        return  false;
                    }

                    if (!device.GroupsData.DetachHcGroup(group))
                    {
                        return false;
                    }

                    #endregion
                }
                else if (line.Command == EcCmd.EAttachHcGroup)
                {
                    #region Attach Hc-Group

                    // Same argument layout as EEnable: the slave list, then two address and port
                    // pairs.
                    IEnumerable<uint>               Addresses       = ConvertList(line.Arguments[0]).Select(ConvertSlaveToken);
                    uint                            ParSlaveAddress = ConvertSlaveToken(line.Arguments[1]);
                    string                          ParSlavePortName= line.Arguments[2];
                    uint                            SlaveAddress    = ConvertSlaveToken(line.Arguments[3]);
                    string                          SlavePortName   = line.Arguments[4];

                    EcDevice                        device          =   appInstance.Configuration.Devices[0];
                    List<EcSlave>                   slaveList       =   device.Slaves.Where(e =>
                                                                                                Addresses.Any(u => u == e.Address)).ToList();

                    // This slave is found by the address in argument 1 and must exist, even when
                    // that address is 0.
                    EcSlave                         slave           =   device.Slaves.FirstOrDefault(u => u.Address == ParSlaveAddress);
                    if (slave  == null)
                    {
                        return  false;
                    }

                    EcDeviceCfgGroups.Group         group           =   device.GroupsData.GetGroupBySlaves(slaveList);
                    if (group == null)
                    {
                        return false;
                    }

                    if (!device.GroupsData.CanAttachHcGroup(group))
                    {
                        return  false;
                    }

                    // When argument 1 is 0 the device is used; otherwise the slave is found by the
                    // address in argument 3.
                    EcTreeDevice                    parSlave        =   ParSlaveAddress == 0
                                                                            ?   (EcTreeDevice)device
                                                                            :   device.Slaves.FirstOrDefault(e => e.Address == SlaveAddress);
                    EcSlave.SlavePort.PortName      parPortName     =   EcSlave.SlavePort.ParsePortShortName(ParSlavePortName);
                    EcSlave.SlavePort.PortName      portName        =   EcSlave.SlavePort.ParsePortShortName(SlavePortName);

                    // The slave from argument 1 goes with the port from argument 2, and the device
                    // or slave from argument 3 goes with the port from argument 4.
                    if (!device.GroupsData.AttachHcGroup(group, slave, parPortName, parSlave, portName))
                    {
                        return false;
                    }

                    #endregion
                }
                else if (line.Command == EcCmd.EMoveModule)
                {
                    #region Move Modul

                    uint            Address     = ConvertSlaveToken(line.Arguments[0]);
                    // Slot numbers are decimal and read with uint.Parse, while only the slave
                    // address goes through ConvertSlaveToken.
                    uint            OrigSlotNr  = uint.Parse(line.Arguments[1]);
                    uint            DestSlotNr  = uint.Parse(line.Arguments[2]);

                    EcSlave         slave       = appInstance.Configuration.Devices[0].Slaves.FirstOrDefault(u => u.Address == Address);
                    if (slave == null)
                    {
                        return false;
                    }
                    // Modules can only be moved on a slave that has an MDP gateway; the as-cast
                    // gives null for any other gateway type, and the step then fails.
                    EcGatewayMdp    mdp         = slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
                    if (mdp == null)
                    {
                        return false;
                    }

                    // Both slots are found by number and must exist before MoveModule is called.
                    EcGatewayMdp.Slot   origSlot    =   mdp.Slots.FirstOrDefault(u => u.Nr == OrigSlotNr);
                    if (origSlot == null)
                    {
                        return false;
                    }
                    EcGatewayMdp.Slot   destSlot    = mdp.Slots.FirstOrDefault(u => u.Nr == DestSlotNr);
                    if (destSlot == null)
                    {
                        return false;
                    }

                    bool    retValue;
                    if (!(retValue   = mdp.MoveModule(origSlot, destSlot)))
                    {
                        return retValue;
                    }

                    #endregion
                }
                else if (line.Command == EcCmd.ECopyModule)
                {
                    #region Copy Modul

                    // Same argument layout and lookups as EMoveModule, ending in CopyModule.
                    uint        Address     = ConvertSlaveToken(line.Arguments[0]);
                    uint        OrigSlotNr  = uint.Parse(line.Arguments[1]);
                    uint        DestSlotNr  = uint.Parse(line.Arguments[2]);

                    EcSlave         slave       = appInstance.Configuration.Devices[0].Slaves.FirstOrDefault(u => u.Address == Address);
                    if (slave == null)
                    {
                        return false;
                    }
                    EcGatewayMdp    mdp         = slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
                    if (mdp == null)
                    {
                        return false;
                    }

                    EcGatewayMdp.Slot   origSlot    =   mdp.Slots.FirstOrDefault(u => u.Nr == OrigSlotNr);
                    if (origSlot == null)
                    {
                        return false;
                    }
                    EcGatewayMdp.Slot   destSlot    =   mdp.Slots.FirstOrDefault(u => u.Nr == DestSlotNr);
                    if (destSlot == null)
                    {
                        return false;
                    }

                    bool    retValue;
                    if (!(retValue   = mdp.CopyModule(origSlot, destSlot)))
                    {
                        return retValue;
                    }

                    #endregion
                }
                else if (line.Command == EcCmd.EChangePdoAssignment)
                {
                    #region Change Pdo assignment

                    uint        Address     = ConvertSlaveToken(line.Arguments[0]);
                    // The PDO index is read as a decimal number, so index 0x1600 must be written
                    // as 5632; a text such as "0x1600" throws FormatException.
                    uint        PdoIndex    = uint.Parse(line.Arguments[1]);
                    // Only "1" assigns the PDO; any other number, such as "0" or "2", unassigns
                    // it.
                    bool        IsChecked   = uint.Parse(line.Arguments[2]) == 1;

                    EcSlave         slave       = appInstance.Configuration.Devices[0].Slaves.FirstOrDefault(u => u.Address == Address);
                    if (slave == null)
                    {
                        return false;
                    }

                    // The PDO is looked up among the slave's PDOs by index, and the step fails if
                    // none matches.
                    EcSlaveCfgPdo.Pdo   pdo     =   slave.PdosData.Pdos.FirstOrDefault(u => u.Index == PdoIndex);
                    if (pdo == null)
                    {
                        return false;
                    }

                    // ChangeAssignment gets false as its third argument, and its result decides
                    // whether the step succeeds.
                    if (!slave.PdosData.ChangeAssignment(pdo, IsChecked, false))
                    {
                        return  false;
                    }

                    #endregion
                }
                else if (line.Command == EcCmd.EChangeParentSlave)
                {
                    #region Change parent slave

                    // Arguments: the slave to move, its new parent, and the parent's port.
                    uint                        SlaveAddress    =   ConvertSlaveToken(line.Arguments[0]);
                    uint                        ParAddress      =   ConvertSlaveToken(line.Arguments[1]);
                    string                      PortName        =   line.Arguments[2];

                    EcDevice                    device          = appInstance.Configuration.Devices[0];
                    EcSlave                     slave           = device.Slaves.FirstOrDefault(u => u.Address == SlaveAddress);
                    if (slave == null)
                    {
                        return false;
                    }

                    // Parent address 0 selects the device itself, and any other address must match
                    // a slave, or the step fails.
                    EcTreeDevice                parSlave        =   ParAddress  ==  0
                                                                        ?   (EcTreeDevice)device
                                                                        :   device.Slaves.FirstOrDefault(u => u.Address == ParAddress);
                    if (parSlave == null)
                    {
                        return false;
                    }
                    EcSlave.SlavePort.PortName  portName        =   EcSlave.SlavePort.ParsePortShortName(PortName);
                    if (!slave.ChangeParentSlave(parSlave, portName))
                    {
                        return  false;
                    }

                    #endregion
                }
                else
                {
                    // EUnknown and any command without a branch end playback with an exception
                    // instead of returning false.
                    throw new NotSupportedException();
                }
            }
            // Reached only when every step succeeded; an empty script also returns true.
            return  true;
        }

        public  static  void    Rec(EcCmd cmd, Func<object[]> func)
        {

        }

        public  static  void Gen(string eni)
        {

        }

        /// <summary>
        /// Builds the comma list that Play later splits. For the items 1, 2 and 3 it gives "1,2,3",
        /// provided fr() is the comma that TrimEnd removes.
        /// </summary>
        public  static  string  ConvertList(IEnumerable data)
        {
            // When AssertListArgument returns true, the result is null instead of a list.
            if (InternalError.AssertListArgument(data,
                                                AppStrings.ResourceStrings.fR()))
            {
                return  null;
            }

            // The result starts from N(), and every item is followed by fr().
            string  rValue  =   AppStrings.ResourceStrings.N();
            foreach (var item in data)
            {
                rValue  += item.ToString();
                rValue  += AppStrings.ResourceStrings.fr();
            }
            // TrimEnd removes every trailing comma, which includes those of items whose own text
            // ends in a comma.
            return rValue.TrimEnd(',');
        }

        /// <summary>
        /// Splits a comma list back into its items. "1,2,3" gives "1", "2" and "3", and items are
        /// neither trimmed nor converted.
        /// </summary>
        public  static  IEnumerable<string> ConvertList(string data)
        {
            // A null argument fails the check, and null is returned when AssertArgument returns
            // true.
            if (InternalError.AssertArgument(data != null,
                                                                    AppStrings.ResourceStrings.fR()))
            {
                return null;
            }

            List<string>    values  =   new List<string>();
            // An empty string gives an empty list, because Split would otherwise return one empty
            // item that uint.Parse cannot read.
            if (data.Length == 0)
            {
                return  values;
            }

            string[]     items   = data.Split(',');
            foreach (string item in items)
            {
                values.Add(item);
            }
            return  values;
        }

        /// <summary>
        /// Token of a slave that is not given; ConvertSlaveToken maps it to uint.MaxValue.
        /// </summary>
        internal static string NotSpecifiedToken { get { return AppStrings.ResourceStrings.fS(); } }

        /// <summary>
        /// Maps the fS() token to uint.MaxValue and the master's name to 0, comparing both with
        /// ordinal, case-sensitive Equals. Any other text is read by uint.Parse and throws if it is
        /// not a number. The 0 is what Play treats as the device itself wherever a parent slave is
        /// expected.
        /// </summary>
        private static uint ConvertSlaveToken(string name)
        {
            return  name.Equals(AppStrings.ResourceStrings.fS())
                        ?   uint.MaxValue
                        :   name.Equals(EcEniEngineDefaults.DefaultMasterNameCapital)
                            ?   (uint)0
                            :   uint.Parse(name);
        }
    }
}
