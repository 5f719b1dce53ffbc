/*
 * Builds parameter data for extended units from a configured device and writes it as four binary
 * files. Visible slaves are ordered by descending auto-increment address, and those with at least
 * one non-alignment variable are numbered as units 1, 2, 3 and so on. Each writer recomputes this
 * numbering, so files built from the same device agree on it. CreateLinkDeviceInfoList gives each
 * process variable 16-bit link-device words, separately for outputs (RWw) and inputs (RWr), and
 * folds adjacent variables of the same shape into runs; the B0C3H and B0C6H writers take such a
 * list. Each writer empties its target file, writes counts and records with BitConverter in the
 * machine's byte order, and returns false on any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using SeldaLor;
using EcEniEngine;
using EcEniEngine.Xml.Esi;
using System.Windows;

namespace EcViewModel
{
    /// <summary>
    /// ユニット拡張パラメータファイルユーティリティ。
    /// </summary>
    /// <seealso cref="UnitExtendedParameterUtility "/>
    public class UnitExtendedParameterUtility
    {
        /// <summary>
        /// Allowed PDO entry sizes in bits, with 0 included as a valid value.
        /// </summary>
        public static readonly List<uint> PdoEntryAllowSizeList = new List<uint> { 0, 8, 16, 32, 64};// ビット単位のリスト

        /// <summary>
        /// Upper limit on the number of PDO entries.
        /// </summary>
        public static readonly int PdoEntryMaxCount = 64;  // PDO entry の最大数

        public static readonly ushort LinkDeviceMaxPoint = 40;    // リンクデバイスの最大値

        /// <summary>
        /// Limit on the total link-device points, applied to RWr and RWw separately.
        /// </summary>
        public static readonly ushort LinkDeviceMaxTotalPoint = 8192;     //（RX/TX別） リンクデバイスの最大値

        /// <summary>
        /// リンクデバイスコード（データサーバ側の名称）。
        /// D is the RWr area (inputs read from the slaves), W the RWw area (outputs written to
        /// them). The values equal LinkDeviceInfo.LinkDeviceKind, so the two compare by value.
        /// </summary>
        public enum LinkDeviceCode : ushort
        {
            /// <summary>
            /// Cast from the nested enum so that D and W carry exactly the 0x3A00 and 0x3C00 values
            /// of RWr and RWw.
            /// </summary>
            D = (ushort)LinkDeviceInfo.LinkDeviceKind.RWr,
            W = (ushort)LinkDeviceInfo.LinkDeviceKind.RWw,
        }

        /// <summary>
        /// スレーブアドレスとユニット番号の対応表を取得する。
        /// ユニット番号は自動インクリメントアドレス降順で、変数を持つスレーブに1から割り当てる。
        /// </summary>
        /// <param name="mainDevice">デバイス情報</param>
        /// <returns>スレーブアドレスとユニット番号の対応表</returns>
        public static Dictionary<uint, ushort> GetUnitNoDictionary(EcDevice mainDevice)
        {
            Dictionary<uint, ushort> unitNoDictionary = new Dictionary<uint, ushort>();
            // Unit numbers start at 1 and advance only when a slave is numbered. For example, if
            // slaves A, B and C come in that order and B has only alignment entries, A gets 1 and
            // C gets 2.
            ushort unitNo = 1;

            foreach (EcEniSlave subDevice in GetEniSlavesAutoIncrementAddressOrder(mainDevice))
            {
                // A slave with no variables, or with only alignment entries, gets no entry.
                // Callers use TryGetValue and skip such slaves.
                if (subDevice.VariablesData.Variables.Any((x) => !x.IsAlignmentEntry))
                {
                    // Keyed by the slave's Address. If two slaves shared an Address, the later one
                    // would overwrite the earlier one's number, and a number would still be used
                    // up.
                    unitNoDictionary[subDevice.Address] = unitNo;
                    unitNo++;
                }
            }

            return unitNoDictionary;
        }

        /// <summary>
        /// 非表示でないスレーブを自動インクリメントアドレスの降順で取得する。
        /// </summary>
        /// <param name="mainDevice">デバイス情報</param>
        /// <returns>スレーブ一覧</returns>
        public static List<EcEniSlave> GetEniSlavesAutoIncrementAddressOrder(EcDevice mainDevice)
        {
            // Invisible slaves are removed before sorting. OrderByDescending is stable, so slaves
            // with equal auto-increment addresses keep their bus order.
            return mainDevice.ProcessImage.GetEniSlavesInBusOrder().Where((x) => !x.SettingsData.Settings.Invisible).OrderByDescending((x) => x.AutoIncrementAddress).ToList();
        }

        /// <summary>
        /// スレーブの軸数を取得する。
        /// CiA402対応スレーブのPDOエントリ（0x6000～0x9FFF）の最大インデックスから算出する。
        /// </summary>
        /// <param name="subDevice">スレーブ情報</param>
        /// <returns>軸数</returns>
        public static ushort GetAxisCount(EcSlave subDevice)
        {
            // Non-CiA402 slaves report 0 axes without their PDOs being examined.
            if (!IsSupportCiA402(subDevice.EniSlave.EsiSlave))
            {
                return 0;
            }

            List<EcSlaveCfgPdo.PdoEntry> pdoEntryList = new List<EcSlaveCfgPdo.PdoEntry>();
            foreach (EcSlaveCfgPdo.Pdo pdo in subDevice.PdosData.Pdos)
            {
                // Only entries that have a data type and an index in 0x6000–0x9FFF are counted, so
                // entries without a Datatype and other index ranges have no effect on the result.
                pdoEntryList.AddRange(pdo.PdoEntries.Where((x) => x.Datatype != null && 0x6000 <= x.Index && x.Index <= 0x9FFF));
            }

            // The slave is CiA402 but none of its PDO entries fall in the axis range, so it has no
            // axes.
            if (pdoEntryList.Count == 0)
            {
                return 0;
            }

            // Each axis takes an 0x800-wide index block starting at 0x6000, and the highest index
            // used decides the count. For example, a maximum of 0x6A10 fails every test down to
            // 0x6800, so the result is 2.
            uint maxIndex = pdoEntryList.Max((x) => x.Index);

            // The tests run from the highest block down, so the first match gives the count.
            if (0x9800 <= maxIndex) return 8;
            if (0x9000 <= maxIndex) return 7;
            if (0x8800 <= maxIndex) return 6;
            if (0x8000 <= maxIndex) return 5;
            if (0x7800 <= maxIndex) return 4;
            if (0x7000 <= maxIndex) return 3;
            if (0x6800 <= maxIndex) return 2;
            return 1;
        }

        /// <summary>
        /// スレーブがCiA402プロファイルに対応しているかを判定する。
        /// </summary>
        /// <param name="subDevice">ESIのスレーブ情報</param>
        /// <returns>対応していれば true</returns>
        public static bool IsSupportCiA402(EcEsiConfigSlave subDevice)
        {
            // A slave whose ESI information has no profile is treated as non-CiA402.
            if (subDevice.Information.FirstProfile == null)
            {
                return false;
            }

            // The first profile itself declares CiA402.
            if (EcEsiInfoProfileNo.CiA402 == subDevice.Information.FirstProfile.ProfileNo)
            {
                return true;
            }

            // With no channel entries there is nothing left to check. The loop below would also
            // return false.
            if (subDevice.Information.FirstProfile.ChannelInfo.Count == 0)
            {
                return false;
            }

            // The slave also counts as CiA402 if any channel of the first profile declares it.
            foreach (EcEsiInfoProfileChannelInfo channelInfo in subDevice.Information.FirstProfile.ChannelInfo)
            {
                if (EcEsiInfoProfileNo.CiA402 == channelInfo.ProfileNo)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 変数が割り当てられているSyncUnitの数を取得する。
        /// SyncUnit未指定のPDOはSyncUnit 0 として扱う。
        /// </summary>
        /// <param name="subDevice">スレーブ情報</param>
        /// <returns>SyncUnit数</returns>
        public static int GetSyncUnitCount(EcEniSlave subDevice)
        {
            // Counts sync units that have at least one non-alignment variable mapped to them, not
            // the total number of sync units.
            int syncUnitCount = 0;

            foreach (EcEniSlavePdo.SyncUnit syncUnit in subDevice.PdosData.SyncUnits)
            {
                // The unit's position in the list serves as its number. IndexOf returns the first
                // equal item, so a repeated entry would be checked under the earlier position.
                int suIdx = subDevice.PdosData.SyncUnits.IndexOf(syncUnit);

                // Variables without a PDO are skipped, and a PDO with no Su value counts as sync
                // unit 0. For example, with two sync units and variables whose Su values are null
                // and 1, both units match and the result is 2.
                if (subDevice.VariablesData.Variables.Any((x) => x.Pdo != null &&
                                                                (x.Pdo.Su.HasValue ? x.Pdo.Su.Value == suIdx : suIdx == 0) &&
                                                                !x.IsAlignmentEntry))
                {
                    syncUnitCount++;
                }
            }

            return syncUnitCount;
        }

        /// <summary>
        /// リンクデバイス情報
        /// RWr,RWwで一件の情報を作成。
        /// </summary>
        public class LinkDeviceInfo
        {
            /// <summary>
            /// リンクデバイス種別
            /// </summary>
            public enum LinkDeviceKind : ushort
            {
                /// <summary>
                /// RWw
                /// </summary>
                RWw = 0x3C00,

                /// <summary>
                /// RWr
                /// </summary>
                RWr = 0x3A00,
            };

            /// <summary>
            /// 符号種別
            /// </summary>
            public enum SignedType : ushort
            {
                /// <summary>
                /// 符号なし
                /// </summary>
                UnSigned = 0,

                /// <summary>
                /// 符号あり
                /// </summary>
                Signed = 1,
            };

            /// <summary>
            /// Variableのサイズからワード値を取得
            /// </summary>
            /// <param name="dataSizeInBits">種別毎の最大サイズ</param>
            /// <returns>リンクデバイスのデバイス点数</returns>
            public static uint CalculateWordCount(uint dataSizeInBits)
            {
                const uint bitPerWord = 16;
                // Ceiling division to whole 16-bit words. For example, 24 bits gives (24 + 15) /
                // 16 = 2, 16 bits gives 1, 1 bit gives 1 and 0 bits gives 0.
                uint maxWordCount = (dataSizeInBits + bitPerWord - 1) / bitPerWord;

                return maxWordCount;
            }

            /// <summary>
            /// 連続するリンクデバイスの数 独立したリンクデバイスは 1
            /// 連続するリンクデバイスにおいて、「1」はリンクデバイスにおける先頭の情報、「0」は連続することを表す。
            /// </summary>
            public ushort Continuous
            {
                // CreateLinkDeviceList sets this value. A run's head holds the run's length and
                // each folded member holds 0. B0C3H writes only records whose value is not 0.
                get;
                set;
            }

            /// <summary>
            /// リンクしたVariable
            /// </summary>
            public EcEniSlaveVariables.Variable Variable
            {
                get;
            }

            /// <summary>
            /// リンクデバイスが設定されているステーションのアドレス
            /// </summary>
            public ushort SubDeviceNodeAddress
            {
                // The slave Address is cast to 16 bits, and this value is compared with slave
                // addresses when runs are merged and when B0C6H picks a slave's entries.
                get { return (ushort)Variable.Parent.Slave.Address; }
            }

            /// <summary>
            /// link device種別
            /// </summary>
            public LinkDeviceKind LinkDeviceCode
            {
                get;
            }

            /// <summary>
            /// 種別毎の管理番号（リンクデバイスNo）
            /// 先頭は０
            /// </summary>
            public ushort LinkDeviceNo
            {
                get;
            }

            /// <summary>
            /// リンクデバイスサイズ
            /// </summary>
            public ushort LinkDevicePoint
            {
                get;
            }

            /// <summary>
            /// signed値。
            /// </summary>
            public SignedType Signed
            {
                get
                {
                    // The DataType string is matched exactly against these names. Any other type,
                    // including unsigned integers and bit types, is reported as UnSigned. The
                    // floating-point types are grouped with the signed ones.
                    switch (Variable.DataType)
                    {
                        case ("SINT"):                      //符号付き8ビット整数。・・1W内で連続してセットされる。
                        case ("INT"):                       //符号付16ビット固定小数点数。1
                        case ("INT24"):                     //符号付き24ビット整数。3W
                        case ("DINT"):                      //符号付32ビット固定小数点数。2
                        case ("INT40"):                     //符号付40ビット整数。3
                        case ("INT48"):                     //符号付48ビット整数。3
                        case ("INT56"):                     //符号付き56ビット整数。4
                        case ("LINT"):                      //符号付64ビット固定小数点数。4
                        case ("REAL"):                      //単精度浮動小数点数(32ビット)。2
                        case ("LREAL"):                     //倍精度浮動小数点数(64ビット)。4W
                            return SignedType.Signed;
                        default:                            //UnSigned
                            return SignedType.UnSigned;
                    }
                }
            }

            /// <summary>
            /// スレーブ側PDOのオフセット
            /// </summary>
            public uint VariableOffset { get { return Variable.Offset; } }

            /// <summary>
            /// リンクデバイスのサイズ
            /// </summary>
            public uint VariableSize { get { return Variable.Size; } }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="code">リンクデバイスの種別</param>
            /// <param name="no">リンクデバイス No.</param>
            /// <param name="variable">リンク情報（variable情報）</param>
            /// <param name="continuous">連続リンク（全て独立なら１）</param>
            public LinkDeviceInfo(LinkDeviceKind code, ushort no, EcEniSlaveVariables.Variable variable, ushort continuous)
            {
                LinkDeviceCode = code;

                LinkDeviceNo = no;

                // The point count is the variable's size rounded up to words. For example, a
                // 32-bit variable takes 2 points and an 8-bit one takes 1.
                LinkDevicePoint = (ushort)CalculateWordCount(variable.Size);

                Variable = variable;

                Continuous = continuous;
            }

            /// <summary>
            /// リンクデバイスの情報リストを作成する。
            /// </summary>
            /// <param name="ecDevice">デバイス設定情報</param>
            /// <returns>リンクデバイスの情報一覧</returns>
            public static List<LinkDeviceInfo> CreateLinkDeviceInfoList(EcDevice ecDevice)
            {
                List<LinkDeviceInfo> outputInfoList;        // RWwの情報リスト
                List<LinkDeviceInfo> inputInfoList;         // RWrのinfo情報リスト

                // Inputs and outputs come from the same variable list and are split below by
                // IsInput, with alignment entries removed.
                var variables = ecDevice.ProcessImage.GetDevice().GetProcessVariables();

                // RWw設定作成
                var rwwVariables = variables.Where((x) => !x.IsInput && !x.IsAlignmentEntry).OrderByDescending((x) => x.Parent.Slave.AutoIncrementAddress).ThenBy((x) => x.Offset).ToList();
                // Outputs are sorted by descending slave auto-increment address and then by
                // ascending offset, and numbered from 0. This sort keeps each slave's variables
                // together and in offset order, which the run merging depends on.
                CreateLinkDeviceList(LinkDeviceKind.RWw, 0, rwwVariables, out outputInfoList);

                // RWr設定作成
                var rwrVariables = variables.Where((x) => x.IsInput && !x.IsAlignmentEntry).OrderByDescending((x) => x.Parent.Slave.AutoIncrementAddress).ThenBy((x) => x.Offset).ToList();
                // Inputs are numbered from 0 as well, so RWr and RWw numbers are independent. The
                // result lists all RWw entries first and then all RWr entries.
                CreateLinkDeviceList(LinkDeviceKind.RWr, 0, rwrVariables, out inputInfoList);

                // リンクデバイス情報リストを作成する
                return outputInfoList.Concat(inputInfoList).ToList();

            }

            /// <summary>
            /// 指定したデバイスコードに適したリンクデバイスの情報のリストを作成する。
            /// 作成順は、スレーブの自動インクリメントアドレス（IAPより降順）→デバイス先頭アドレス（昇順）
            /// </summary>
            /// <param name="deviceCode"></param>
            /// <param name="startNo"></param>
            /// <param name="variables">PDOリスト</param>
            /// <param name="deviceInfoList">RWw/Rwrそれぞれに設定するリンクデバイスの情報のリスト</param>
            private static void CreateLinkDeviceList(LinkDeviceKind deviceCode, ushort startNo, List<EcEniSlaveVariables.Variable> variables, out List<LinkDeviceInfo> deviceInfoList)
            {
                // Device numbers are handed out in list order. Each entry gets the running total
                // of the points before it.
                ushort deviceNo = startNo;

                deviceInfoList = new List<LinkDeviceInfo>();
                // A null list gives an empty result rather than an exception.
                if (variables == null) return;

                LinkDeviceInfo prevLDInfo = null;     // 直前に登録したリンクデバイス
                foreach (var variable  in variables)
                {
                    // Every variable starts as its own head with Continuous 1. It can be folded
                    // into the current run below, but it is still added to the list.
                    LinkDeviceInfo devInfo = new LinkDeviceInfo(deviceCode, deviceNo, variable, (ushort)1);  //作成時点では全て独立したLDとして作成

                    deviceInfoList.Add(devInfo);                                                       // リストへ登録

                    // 連続したPDOの情報で先頭の情報の連続リンク数を更新。PDOの情報は消さない
                    if (prevLDInfo != null)
                        if ((prevLDInfo.SubDeviceNodeAddress == devInfo.SubDeviceNodeAddress) &&
                                (prevLDInfo.LinkDeviceCode == devInfo.LinkDeviceCode) &&
                                (prevLDInfo.Signed == devInfo.Signed) &&
                                (prevLDInfo.VariableSize == devInfo.VariableSize) &&
                                ((prevLDInfo.VariableOffset + (prevLDInfo.VariableSize * prevLDInfo.Continuous)) == devInfo.VariableOffset))
                        {
                            // The variable is folded when it has the same slave, kind, signedness
                            // and size as the run's head and starts right where the run ends. For
                            // example, with a 16-bit head at offset 0, the next variable at 16
                            // makes the head 2 (0 + 16 × 1 = 16), and one at 32 makes it 3 (0 + 16
                            // × 2 = 32).
                            prevLDInfo.Continuous += 1;
                            devInfo.Continuous = 0;
                        }
                        else
                        {
                            // Any mismatch, such as a gap in offsets or a change in size, starts a
                            // new run with this variable as its head.
                            prevLDInfo = devInfo;
                        }
                    else
                    {
                        // The first variable always starts the first run.
                        prevLDInfo = devInfo;
                    }

                    // The number advances even for folded entries, so every variable keeps its own
                    // number. For example, variables of 16, 32 and 16 bits get numbers 0, 1 and 3,
                    // and the next number is 4.
                    deviceNo += devInfo.LinkDevicePoint;                          // 次に登録する情報を作成する。
                }
            }
        }

        /// <summary>
        /// パラメータファイル（EzExtendedUnitParam_B0C3H$.dat）
        /// </summary>
        public static class B0C3H
        {

            /// <summary>
            /// パラメータファイルを出力する
            /// </summary>
            /// <param name="exportFilePath">出力先</param>
            /// <param name="linkDeviceInfoList">リンクデバイス情報</param>
            /// <returns>エラーの有無</returns>
            public static bool WriteB0C3HParameterFile(string exportFilePath, List<LinkDeviceInfo> linkDeviceInfoList)
            {
                const string funcName = "WriteB0C3HParameterFile";

                // Any exception here returns false, including I/O errors and a null list. The
                // caller only sees whether writing succeeded.
                try
                {
                    // 有効なリンクデバイス情報
                    uint validInfoNo = (uint)linkDeviceInfoList.Count((linkDeviceInfo) => linkDeviceInfo.Continuous != 0);

                    // ファイル作成
                    using (System.IO.FileStream fs = new System.IO.FileStream(exportFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
                    {
                        // OpenOrCreate keeps an existing file's bytes. Setting the length to 0
                        // removes old contents that would otherwise remain after a shorter new
                        // file.
                        fs.SetLength(0);

                        //有効なリンクデバイスの情報個数（最大：255+255個まで）
                        var data = BitConverter.GetBytes(validInfoNo);
                        // The header is a 4-byte count of run heads, which matches the number of
                        // 18-byte records that follow. Folded entries are not counted.
                        fs.Write(data, 0, 4);

                        foreach (LinkDeviceInfo linkDeviceInfo in linkDeviceInfoList)
                        {
                            //連続するリンクデバイスの先頭の情報のみ出力する
                            if (linkDeviceInfo.Continuous != 0)
                            {
                                //連続リンク
                                data = BitConverter.GetBytes(linkDeviceInfo.Continuous);
                                // Each record has five 16-bit fields (run length, address, code,
                                // number, sign) and then two 32-bit fields (offset, size), 18
                                // bytes in total.
                                fs.Write(data, 0, 2);

                                //サブデバイスノードアドレス
                                data = BitConverter.GetBytes(linkDeviceInfo.SubDeviceNodeAddress);
                                fs.Write(data, 0, 2);

                                //リンクデバイスコード
                                data = BitConverter.GetBytes((ushort)linkDeviceInfo.LinkDeviceCode);
                                // The raw enum value is written, so RWr is stored as 0x3A00 and
                                // RWw as 0x3C00.
                                fs.Write(data, 0, 2);

                                //リンクデバイス番号
                                data = BitConverter.GetBytes(linkDeviceInfo.LinkDeviceNo);
                                fs.Write(data, 0, 2);

                                //符号種別 (0:uint,1:int の符号付/なしの値を指定)
                                data = BitConverter.GetBytes((ushort)linkDeviceInfo.Signed);
                                fs.Write(data, 0, 2);

                                //PDOエントリオフセット(32bit)
                                //参考：リンクデバイスリストにデータを登録する場合の中心となる値。
                                data = BitConverter.GetBytes(linkDeviceInfo.VariableOffset);
                                // Only the head's offset and size are written. The run covers
                                // Continuous × size bits starting at that offset.
                                fs.Write(data, 0, 4);

                                //PDOエントリサイズ(32bit)
                                data = BitConverter.GetBytes(linkDeviceInfo.VariableSize);
                                fs.Write(data, 0, 4);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// ステーションとユニット番号の対応関係情報（EzExtendedUnitParam_B0C4H$.dat）
        /// </summary>
        public static class B0C4H
        {
            /// <summary>
            /// ステーション情報。
            /// StationInfo情報は authoIncrement Address 順で並んでいること。
            /// </summary>
            public class StationInfo
            {
                /// <summary>
                /// ステーションのスレーブエイリアスアドレス
                /// </summary>
                public ushort SubDeviceNodeAddress
                {
                    get;
                }

                /// <summary>
                /// ステーションの自動インクリメントアドレス
                /// 処理イメージのオフセット算出に使用する。
                /// </summary>
                public ushort AutoIncrementAddress
                {
                    get;
                }

                /// <summary>
                /// DCモード
                /// </summary>
                public bool IsSyncDc
                {
                    get;
                }

                /// <summary>
                /// ステーションに含まれるユニットのユニット番号一覧
                /// </summary>
                public List<ushort> UnitNoList
                {
                    get;
                }

                /// <summary>
                /// コンストラクタ
                /// </summary>
                /// <param name="subDeviceNodeAddress">スレーブエイリアスアドレス</param>
                /// <param name="autoIncrementAddress">AutoIncrementアドレス</param>
                /// <param name="isSyncDc">DCModeの有無</param>
                /// <param name="unitNoList">ユニット番号</param>
                public StationInfo(ushort subDeviceNodeAddress, ushort autoIncrementAddress, bool isSyncDc, List<ushort> unitNoList)
                {
                    SubDeviceNodeAddress = subDeviceNodeAddress;

                    AutoIncrementAddress = autoIncrementAddress;

                    IsSyncDc = isSyncDc;

                    UnitNoList = unitNoList;
                }
            }

            /// <summary>
            /// パラメータファイルを出力する
            /// </summary>
            /// <param name="exportFilePath">出力先</param>
            /// <param name="mainDevice">デバイス情報</param>
            /// <returns>エラーの有無</returns>
            public static bool WriteB0C4HParameterFile(string exportFilePath, EcDevice mainDevice)
            {
                // Building the station list and writing the file are in one try, so a failure in
                // either returns false.
                const string funcName = "WriteB0C4HParameterFile";

                try
                {
                    // ステーション情報一覧
                    List<StationInfo> stationInfoList = new List<StationInfo>();

                    // Slaveとユニット番号の紐付局自動設定
                    Dictionary<uint, ushort> autoSetSlaveUnitNumberDictionary = UnitExtendedParameterUtility.GetUnitNoDictionary(mainDevice);

                    // ステーション情報作成で使用するスレーブ情報一覧
                    List<EcEniSlave> StationInfoSlaveList = UnitExtendedParameterUtility.GetEniSlavesAutoIncrementAddressOrder(mainDevice);
                    // Slaves are visited in the same descending auto-increment order that assigned
                    // the unit numbers, so stations are written in ascending unit number.
                    foreach (EcEniSlave subDevice in StationInfoSlaveList)
                    {
                        ushort unitNo = 0;
                        // Slaves without a unit number, those with no non-alignment variable,
                        // produce no station record.
                        if (autoSetSlaveUnitNumberDictionary.TryGetValue(subDevice.Address, out unitNo))    // ユニット番号取得成功時以外は何もしない
                        {
                            // ステーションにつながるユニットのユニット番号一覧を作成する
                            List<ushort> unitNoList = new List<ushort>() { unitNo };

                            // ステーション情報を作成する
                            StationInfo stationInfo = new StationInfo((ushort)subDevice.Address, (ushort)subDevice.AutoIncrementAddress, subDevice.DcData.Settings2.DcActive, unitNoList);

                            // ステーション情報一覧へ登録する
                            stationInfoList.Add(stationInfo);
                        }
                    }

                    // ファイル作成
                    using (System.IO.FileStream fs = new System.IO.FileStream(exportFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
                    {
                        // Truncates the file, for the same reason as in the B0C3H writer, since
                        // OpenOrCreate keeps old bytes.
                        fs.SetLength(0);

                        //ステーション情報個数
                        var data = BitConverter.GetBytes((ushort)stationInfoList.Count);
                        // The header is a 16-bit station count. Each record is 2 + 2 + 2 bytes
                        // plus 2 bytes per unit number, which is 8 bytes here because each list
                        // holds one number.
                        fs.Write(data, 0, 2);

                        foreach (StationInfo si in stationInfoList)
                        {
                            //スレーブエイリアスアドレス（=Fixed Station Alias）
                            data = BitConverter.GetBytes(si.SubDeviceNodeAddress);
                            // The Address was already cast to 16 bits when the StationInfo was
                            // built.
                            fs.Write(data, 0, 2);

                            //自動インクリメントアドレス
                            data = BitConverter.GetBytes(si.AutoIncrementAddress);
                            fs.Write(data, 0, 2);

                            //ユニット番号個数(下位BYTE)と DC情報(上位Byte)を設定
                            data = BitConverter.GetBytes((ushort)((0U | (si.UnitNoList.Count & 0xFF))
                                                                   | ((si.IsSyncDc ? 1U : 0U) << 8)));
                            // The unit count goes in the low byte and the DC flag in the high
                            // byte. For example, one unit with DC active gives 0x0101, and without
                            // DC it gives 0x0001.
                            fs.Write(data, 0, 2);

                            //ユニット番号リストの設定
                            foreach (var unitNo in si.UnitNoList)
                            {
                                data = BitConverter.GetBytes(unitNo);
                                // Each unit number is written as 16 bits, in list order.
                                fs.Write(data, 0, 2);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// ユニット毎のPDOエントリ情報（EzExtendedUnitParam_B0C5H$.dat）
        /// </summary>
        public static class B0C5H
        {
            /// <summary>
            /// Pdoエントリ情報
            /// </summary>
            public class PdoEntry
            {
                /// <summary>
                /// PDO情報を作成する元となる Variable情報。
                /// </summary>
                public EcEniSlaveVariables.Variable Variable
                {
                    get;
                }

                /// <summary>
                /// 変数のサイズ（BitのためByte変換に注意。4bitなど4Bitの区切りに注意する）
                /// </summary>
                public byte DataSize
                {
                    // Only the low 8 bits of the size are kept, so 8-bit entries can be recognized
                    // by the value 8.
                    get { return (byte)Variable.Size; }
                }

                /// <summary>
                /// 変数のSubIndexの値
                /// </summary>
                public byte SubIndex
                {
                    // Only the low 8 bits of the variable's PDO entry subindex are kept.
                    get { return (byte)Variable.PdoEntrySubIndex; }
                }

                /// <summary>
                /// 変数のIndexの値
                /// </summary>
                public ushort Index
                {
                    // Only the low 16 bits of the variable's PDO entry index are kept.
                    get { return (ushort)Variable.PdoEntryIndex; }
                }

                /// <summary>
                /// コンストラクタ
                /// </summary>
                /// <param name="variable">元となるvariable情報</param>
                public PdoEntry(EcEniSlaveVariables.Variable variable)
                {
                    Variable = variable;
                }
            }

            /// <summary>
            /// 軸情報
            /// </summary>
            public class AxisInfo
            {
                /// <summary>
                /// 軸情報に設定するユニット番号
                /// </summary>
                public ushort UnitNo
                {
                    get;
                }

                /// <summary>
                /// 軸情報に設定するRxPdoエントリ情報
                /// </summary>
                public List<PdoEntry> RxPdoEntryList
                {
                    get;
                }

                /// <summary>
                /// 軸情報に設定するTxPdoエントリ情報
                /// </summary>
                public List<PdoEntry> TxPdoEntryList
                {
                    get;
                }

                /// <summary>
                /// コンストラクタ
                /// </summary>
                /// <param name="unitNo">ユニット番号</param>
                /// <param name="rxPdoEntryList">RxPdoエントリ情報</param>
                /// <param name="txPdoEntryList">TxPdoエントリ情報</param>
                public AxisInfo(ushort unitNo, List<PdoEntry> rxPdoEntryList, List<PdoEntry> txPdoEntryList)
                {
                    UnitNo = unitNo;

                    RxPdoEntryList = rxPdoEntryList;

                    TxPdoEntryList = txPdoEntryList;
                }
            }

            // Duplicate  variableInfoList to pdoEntryList and return
            private static List<PdoEntry> CreatePdoEntryList(List<EcEniSlaveVariables.Variable> variableList)
            {
                // Wraps each variable in a PdoEntry and keeps the input order. An empty list gives
                // an empty result.
                List<PdoEntry> pdoEntryList = new List<PdoEntry>();
                foreach (var variable in variableList)
                {
                    PdoEntry pdoEntry = new PdoEntry(variable);
                    pdoEntryList.Add(pdoEntry);
                }

                return pdoEntryList;
            }


            /// <summary>
            /// パラメータファイルを出力する
            /// </summary>
            /// <param name="exportFilePath">出力先</param>
            /// <param name="mainDevice">デバイス情報(for 軸情報)</param>
            /// <returns>エラーの有無</returns>
            public static bool WriteB0C5HParameterFile(string exportFilePath, EcDevice mainDevice)
            {
                // Any exception from the lookups, the parsing or the file returns false.
                const string funcName = "WriteB0C5HParameterFile";

                try
                {
                    // 軸情報一覧
                    List<AxisInfo> axisInfoList = new List<AxisInfo>();

                    // Slaveとユニット番号の紐付局自動設定
                    Dictionary<uint, ushort> autoSetSlaveUnitNumberDictionary = UnitExtendedParameterUtility.GetUnitNoDictionary(mainDevice);

                    // 軸情報作成で使用するスレーブ情報一覧
                    List<EcEniSlave> axisInfoSlaveList = UnitExtendedParameterUtility.GetEniSlavesAutoIncrementAddressOrder(mainDevice);

                    // Only numbered slaves, visited in unit-number order, are checked for axes.
                    foreach (EcEniSlave subDevice in axisInfoSlaveList)
                    {
                        ushort unitNo = 0;
                        if (autoSetSlaveUnitNumberDictionary.TryGetValue(subDevice.Address, out unitNo))
                        {
                            // The device's slave is found by Address. If none or no stored axis
                            // count is found, the exception is caught below and the method returns
                            // false.
                            EcSlave ecSlave = mainDevice.Slaves.FirstOrDefault((x) => x.Address == subDevice.Address);

                            // The stored axis count is read as text. A slave with 0 axes produces
                            // no record, and text that cannot be parsed makes the method return
                            // false.
                            if ((ushort.Parse(ecSlave.CustomProperties[EcUtility.CustomPropertiesAxisCountKey])) != 0)
                            {
                                // 軸情報（RxPdoエントリ情報）を作成する
                                List<PdoEntry> rxPdoEntryList = CreatePdoEntryList((from x in subDevice.VariablesData.Variables
                                                                                     where x.IsInput && !x.IsAlignmentEntry
                                                                                     select x).ToList());

                                // 軸情報（TxPdoエントリ情報）を作成する
                                List<PdoEntry> txPdoEntryList = CreatePdoEntryList((from x in subDevice.VariablesData.Variables
                                                                                     where !x.IsInput && !x.IsAlignmentEntry
                                                                                     select x).ToList());

                                // 軸情報を作成する
                                AxisInfo ai = new AxisInfo(unitNo, rxPdoEntryList, txPdoEntryList);

                                // 軸情報一覧へ登録する
                                axisInfoList.Add(ai);
                            }
                        }
                    }

                    // ファイル作成
                    using (System.IO.FileStream fs = new System.IO.FileStream(exportFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
                    {
                        // ファイルサイズを０にする
                        fs.SetLength(0);

                        //対象軸数を出力ファイルに設定する
                        var data = BitConverter.GetBytes((ushort)axisInfoList.Count);
                        // The header is a 16-bit count of axis records. Each record is a 16-bit
                        // unit number followed by the RxPdo block and the TxPdo block.
                        fs.Write(data, 0, 2);

                        // 軸毎の情報を記載する
                        foreach (AxisInfo ai in axisInfoList)
                        {
                            //ユニット番号
                            data = BitConverter.GetBytes(ai.UnitNo);
                            // The unit number comes from the shared numbering, so it matches the
                            // numbers written to the station file.
                            fs.Write(data, 0, 2);

                            //RxPDOの設定
                            WriteB0C5HPdoEntry(fs, ai.RxPdoEntryList);

                            //TxPDOの設定
                            WriteB0C5HPdoEntry(fs, ai.TxPdoEntryList);
                        }
                    }
                }
                catch (Exception exc)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// PDOエントリをファイルに書き込む
            /// </summary>
            /// <param name="fs">ファイルストリーム</param>
            /// <param name="pdoEntryList">軸情報</param>
            private static void WriteB0C5HPdoEntry(System.IO.FileStream fs, List<PdoEntry> pdoEntryList)
            {
                //PDOエントリ個数の算出
                var data = BitConverter.GetBytes((ushort)(pdoEntryList.Count + pdoEntryList.Count((pdoEntry) => (uint)8 == pdoEntry.DataSize)));
                // The count includes one padding entry for each 8-bit entry, because one is
                // written after each. For example, sizes 16, 8 and 32 give a count of 3 + 1 = 4.
                fs.Write(data, 0, 2);

                foreach (PdoEntry pdoEntry in pdoEntryList)
                {
                    //PDOエントリサイズ
                    var dataSize = new byte[] { pdoEntry.DataSize };
                    // Each entry is 4 bytes: a 1-byte size, a 1-byte subindex and a 16-bit index.
                    fs.Write(dataSize, 0, 1);

                    //PDOエントリサブインデックス
                    var subIndex = new byte[] { pdoEntry.SubIndex };
                    fs.Write(subIndex, 0, 1);

                    //Index
                    var pdoIndex = BitConverter.GetBytes(pdoEntry.Index);
                    fs.Write(pdoIndex, 0, 2);

                    // 16bit位置補正の対応
                    if ((uint)8 == pdoEntry.DataSize)
                    {
                        // 8bitのデータの場合、穴埋めとして8bitのダミーエントリを出力する
                        byte fixDataSize = 8;
                        // The padding entry has size 8, subindex 0 and index 0, so the 8-bit entry
                        // and its filler together fill 16 bits.
                        fs.Write(new byte[] { fixDataSize }, 0, 1);

                        // dummy3byteを設定する。
                        fs.Write(new byte[] { 0 }, 0, 1);

                        var fixPdoIndex = BitConverter.GetBytes((ushort)0);
                        fs.Write(fixPdoIndex, 0, 2);
                    }
                }
            }
        }

        /// <summary>
        /// ユニット毎のリンクデバイス情報（EzExtendedUnitParam_B0C6H$.dat）
        /// </summary>
        public static class B0C6H
        {
            /// <summary>
            /// リンクデバイスの情報
            /// </summary>
            private class LinkDeviceForUnitNo
            {
                /// <summary>
                /// ユニットNo.
                /// </summary>
                public ushort UnitNo
                {
                    get;
                }

                /// <summary>
                /// デバイスコード
                /// </summary>
                public LinkDeviceInfo.LinkDeviceKind LinkDeviceCode
                {
                    get;
                }

                /// <summary>
                /// デバイスNo.
                /// </summary>
                public ushort LinkDeviceNo
                {
                    get;
                }

                /// <summary>
                /// デバイス点数
                /// </summary>
                public ushort LinkDevicePoint
                {
                    get;
                }

                /// <summary>
                /// コンストラクタ
                /// </summary>
                /// <param name="unitNo">ユニット番号</param>
                /// <param name="linkDeviceCode">LinkDeviceの種別</param>
                /// <param name="linkDeviceNo">RWr/RWwにおける先頭No.</param>
                /// <param name="linkDevicePoint">指定範囲のデバイスの点数</param>
                public LinkDeviceForUnitNo(ushort unitNo, LinkDeviceInfo.LinkDeviceKind linkDeviceCode, ushort linkDeviceNo, ushort linkDevicePoint)
                {
                    UnitNo = unitNo;

                    LinkDeviceCode = linkDeviceCode;

                    LinkDeviceNo = linkDeviceNo;

                    LinkDevicePoint = linkDevicePoint;
                }
            }

            /// <summary>
            /// パラメータファイルを出力する
            /// </summary>
            /// <param name="exportFilePath">出力先</param>
            /// <param name="mainDevice">デバイス情報</param>
            /// <param name="linkDeviceInfoList">リンクデバイス情報</param>
            /// <returns>エラーの有無</returns>
            public static bool WriteB0C6HParameterFile(string exportFilePath, EcDevice mainDevice, List<LinkDeviceInfo> linkDeviceInfoList)
            {
                // Each slave's RWw and RWr ranges are built first, and then the file is written.
                const string funcName = "WriteB0C6HParameterFile";

                try
                {
                    // ユニット番号とIAPの対応付け実施
                    List<EcEniSlave> StationInfoSlaveList = UnitExtendedParameterUtility.GetEniSlavesAutoIncrementAddressOrder(mainDevice);

                    // RWw、RWrそれぞれに設定する情報一覧
                    List<LinkDeviceForUnitNo> linkDeviceForRwwInfoList = new List<LinkDeviceForUnitNo>();
                    // One list per kind is kept, so the file can hold the RWw records as one block
                    // and the RWr records as another.
                    List<LinkDeviceForUnitNo> linkDeviceForRwrInfoList = new List<LinkDeviceForUnitNo>();

                    // ユニット番号リストディクショナリ
                    Dictionary<uint, ushort> autoSetSlaveUnitNumberDictionary = UnitExtendedParameterUtility.GetUnitNoDictionary(mainDevice);

                    // Slaves are visited in unit-number order, so each block lists units in
                    // ascending order.
                    foreach (EcEniSlave subDevice in StationInfoSlaveList)
                    {
                        // ユニット番号を取得する
                        ushort unitNo = 0;

                        // Slaves with no unit number add nothing to either block.
                        if (autoSetSlaveUnitNumberDictionary.TryGetValue(subDevice.Address, out unitNo))
                        {
                            // リンクデバイス情報からスレーブのリンク＆ユニットを絞り込む
                            IEnumerable<LinkDeviceInfo> iteDevInfoList = linkDeviceInfoList.Where((x) => x.SubDeviceNodeAddress == subDevice.Address);

                            // RWwに設定する情報を機器ごとに作成する
                            {
                                // 出力対象のリンクデバイスコードの種別を絞り込む
                                LinkDeviceInfo.LinkDeviceKind code = LinkDeviceInfo.LinkDeviceKind.RWw;

                                // Within each kind, a slave's entries have consecutive numbers
                                // because of the sort in CreateLinkDeviceInfoList. Their smallest
                                // number and the sum of their points therefore give the slave's
                                // range. For example, entries numbered 4 with 2 points and 6 with
                                // 1 point give head 4 and total 3.
                                IEnumerable<LinkDeviceInfo> ite = iteDevInfoList.Where((x) => x.LinkDeviceCode == code);

                                // 出力対象の種別のリンクデバイスが見つかった場合
                                if (ite.Any())
                                {
                                    // 先頭リンクデバイス番号（最小値）
                                    ushort head = ite.Min((x) => x.LinkDeviceNo);

                                    // 全リンクデバイス点数（総和値）
                                    ushort total = (ushort)ite.Sum((x) => x.LinkDevicePoint);

                                    // 処理した対象のスレーブのユニットをリストに登録する
                                    linkDeviceForRwwInfoList.Add(new LinkDeviceForUnitNo(unitNo, code, head, total));
                                }
                            }

                            // RWrに設定する情報を機器ごとに作成する
                            {
                                // 出力対象のリンクデバイスコードの種別を絞り込む
                                LinkDeviceInfo.LinkDeviceKind code = LinkDeviceInfo.LinkDeviceKind.RWr;

                                // Same calculation for the RWr entries. A slave with no inputs
                                // gets no RWr record.
                                IEnumerable<LinkDeviceInfo> ite = iteDevInfoList.Where((x) => x.LinkDeviceCode == code);

                                // 出力対象の種別のリンクデバイスが見つかった場合
                                if (ite.Any())
                                {
                                    // 先頭リンクデバイス番号（最小値）
                                    ushort head = ite.Min((x) => x.LinkDeviceNo);

                                    // 全リンクデバイス点数（総和値）
                                    ushort total = (ushort)ite.Sum((x) => x.LinkDevicePoint);

                                    // 処理した対象のスレーブのユニットをリストに登録する
                                    linkDeviceForRwrInfoList.Add(new LinkDeviceForUnitNo(unitNo, code, head, total));
                                }
                            }
                        }
                    }

                    // ファイル作成
                    using (System.IO.FileStream fs = new System.IO.FileStream(exportFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
                    {
                        // Truncates before writing, because OpenOrCreate keeps existing bytes.
                        fs.SetLength(0);

                        //リンクデバイス有効数 サイズ
                        var data = BitConverter.GetBytes((ushort)0);
                        // The file starts with two 16-bit zero values, written before the RWw
                        // block.
                        fs.Write(data, 0, 2);

                        //リンクデバイス数
                        data = BitConverter.GetBytes((ushort)0);
                        fs.Write(data, 0, 2);

                        //リンクデバイス番号情報
                        data = BitConverter.GetBytes((ushort)linkDeviceForRwwInfoList.Count);
                        // The RWw block has a 16-bit record count followed by 6-byte records (unit
                        // number, first link-device number, point count).
                        fs.Write(data, 0, 2);
                        foreach (var info in linkDeviceForRwwInfoList)
                        {
                            //先頭ユニット番号
                            data = BitConverter.GetBytes(info.UnitNo);
                            fs.Write(data, 0, 2);

                            //RWw/Rwrの相対アドレス先頭No.
                            data = BitConverter.GetBytes(info.LinkDeviceNo);
                            fs.Write(data, 0, 2);

                            //RWw/Rwrの先No.からのデバイス点数
                            data = BitConverter.GetBytes(info.LinkDevicePoint);
                            fs.Write(data, 0, 2);
                        }

                        {
                            // The RWr block follows with the same layout, a 16-bit count and then
                            // 6-byte records.
                            data = BitConverter.GetBytes((ushort)linkDeviceForRwrInfoList.Count);
                            fs.Write(data, 0, 2);

                            foreach (var info in linkDeviceForRwrInfoList)
                            {
                                //先頭ユニット番号
                                data = BitConverter.GetBytes(info.UnitNo);
                                fs.Write(data, 0, 2);

                                //RWw/Rwrの相対アドレス先頭No.
                                data = BitConverter.GetBytes(info.LinkDeviceNo);
                                fs.Write(data, 0, 2);

                                //RWw/Rwrの先No.からのデバイス点数
                                data = BitConverter.GetBytes(info.LinkDevicePoint);
                                fs.Write(data, 0, 2);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Any failure while building or writing returns false.
                    return false;
                }
                return true;
            }
        }
    }
}
