/*
 * Builds a tree of EtherCAT topology devices for display from arbitrary source objects.
 * TopologyDeviceItem.Create copies every public property whose name and type match from any object
 * by reflection. TopologyDevice.Create(item) turns that flat record into a typed device, parsing
 * its text fields into enums, a port dictionary and a cable-quality array.
 * TopologyDevice.Create(IEnumerable) converts every object first, then links each non-root device
 * to a parent by UniqueAddress, parsing redundancy, port-mapping and port-order strings only for
 * linked devices, and returns the root. UpdateDiagData reuses the same conversion path but keeps
 * only the diagnostic state and cable quality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace EcViewControls.TopologyCtrl
{
    /// <summary>
    /// トポロジ制御 - 装置アイテム
    /// </summary>
    public class TopologyDeviceItem
    {
        /// <summary>
        /// Key matched against other items' ParentUniqueAddress and against redundancy targets when
        /// the tree is built.
        /// </summary>
        public string UniqueAddress { get; set; }

        /// <summary>
        /// Set to the source object before the reflective copy; a source property named Param of
        /// type object would overwrite it in the copy loop.
        /// </summary>
        public object Param { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public string Type { get; set; }

        public BitmapImage Icon { get; set; }

        /// <summary>
        /// Comma-separated "port=type" pairs with an optional trailing comma, for example
        /// "A=Ebus,B=Ethernet," which yields two ports.
        /// </summary>
        public string Physics { get; set; }

        public bool IsRoot { get; set; }

        /// <summary>
        /// Compared with every device's UniqueAddress; if nothing matches, the device is left out
        /// of the tree.
        /// </summary>
        public string ParentUniqueAddress { get; set; }

        /// <summary>
        /// Expected as "A", "B", "C", "D" or "Backplane"; other text becomes PortName.EUnknown.
        /// </summary>
        public string ParentPortName { get; set; }

        public int PortIndexFromParent { get; set; }

        public int PortIndexToParent { get; set; }

        /// <summary>
        /// 冗長化先装置.
        /// </summary>
        public string RedConnection { get; set; }

        /// <summary>
        /// 転置後ポート順.
        /// </summary> 
        public string PortMapping { get; set; }

        /// <summary>
        /// オシレーション用のポート順.
        /// </summary> 
        public string SortedPorts { get; set; }

        /// <summary>
        /// Cast by position into TopologyDevice.ENodeType, so 0 becomes EDefault, 6 becomes EMaster
        /// and 17 becomes ELineCrossed.
        /// </summary>
        public int NodeType { get; set; }

        /// <summary>
        /// Text such as "Init" or "Op"; anything else, null included, becomes
        /// EtherCatState.EUnknown.
        /// </summary>
        public string DiagDeviceState { get; set; }

        /// <summary>
        /// Comma-separated qualities, one per position, for example "Good,Bad" becomes [EGood,
        /// EBad]; null or empty leaves the device's array null.
        /// </summary>
        public string DiagCableQuality { get; set; }

        public bool PortAIsNotConnected { get; set; }

        /// <summary>
        /// X座標
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Y座標
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// 幅
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 高さ
        /// </summary>
        public int Hight { get; set; }

        /// <summary>
        /// 属性値をコピーする
        /// </summary>
        /// <returns>属性値をコピーしたインスタンス</returns>
        public static TopologyDeviceItem Create(object obj)
        {
            // Param is set first so the source object stays reachable from the copy even when no
            // property matches.
            TopologyDeviceItem newItem = new TopologyDeviceItem()
            {
                Param = obj,
            };

            // Only public instance properties take part, on both sides.
            PropertyInfo[] properties = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            PropertyInfo[] thisProperties = newItem.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach (var property in properties)
            {
                foreach (var thisProperty in thisProperties)
                {
                    // Names must match exactly, including case, and types must be identical, so a
                    // source int Address is not copied into the string Address, which then stays
                    // null.
                    if (property.Name.Equals(thisProperty.Name) && property.PropertyType == thisProperty.PropertyType)
                    {
                        thisProperty.SetValue(newItem, property.GetValue(obj, null), null);
                    }
                }
            }

            // Properties with no counterpart on the source keep their defaults: null strings, 0
            // and false.
            return newItem;
        }
    }

    /// <summary>
    /// トポロジ制御 - 装置属性
    /// </summary>
    internal class TopologyDevice
    {
        #region enum

        /// <summary>
        /// ノードタイプ（w1996で定義された値）
        /// </summary>
        internal enum ENodeType
        {
            /// <summary>デフォルト設定(EcEditorと一緒)</summary>
            EDefault,
            /// <summary>EbusCoupler</summary>
            ECoupler,
            /// <summary>MdPコプラ</summary>
            EMdpCoupler,
            /// <summary>Ebusスレーブ</summary>
            EEbusSlave,
            /// <summary>接続土台</summary>
            EJunction,
            /// <summary>EB特殊ポート</summary>
            EEBusSpecial,
            /// <summary>マスタ</summary>
            EMaster,
            /// <summary>リファレンスモジュール</summary>
            EReference,
            /// <summary>リファレンスモジュール（小さいサイズ）</summary>
            EReferenceSmall,
            /// <summary>Ebus・MDP混在</summary>
            EEBusMdp,
            /// <summary>MDPスレーブ</summary>
            EMdpSlave,
            /// <summary>サブデバイス</summary>
            ESubdevice,
            /// <summary>MII特殊ポート</summary>
            EMiiSpecial,
            /// <summary>3ポート（D検波可能）</summary>
            EThreePortWithPortD,
            /// <summary>ホットコネクトグループ</summary>
            EHotConnect,
            /// <summary>
            /// 無効スレーブ.
            /// </summary>
            EDisabled,
            /// <summary>
            /// 切断スレーブ.
            /// </summary>
            EDisconnected,
            /// <summary>
            /// ライン断スレーブ.
            /// </summary>
            ELineCrossed,
            /// <summary>MDP統合ユニット.</summary>
            EMdpJunction,
            /// <summary>Ebusスレーブ（非表示）</summary>
            EInvisibleEbusSlave,
        }

        /// <summary>
        /// ポート名
        /// </summary>
        public enum PortName
        {
            /// <summary>不明.</summary>
            EUnknown,
            /// <summary>ポートA.</summary>
            EPortA,
            /// <summary>ポートB.</summary>
            EPortB,
            /// <summary>ポートC.</summary>
            EPortC,
            /// <summary>ポートD.</summary>
            EPortD,
            /// <summary>Backplaneポート.</summary>
            EPortBackplane,
        }

        /// <summary>
        /// ポート種別
        /// </summary>
        public enum PortType
        {
            /// <summary>不明.</summary>
            EUnknown,
            /// <summary>Ebusポート.</summary>
            EEbus,
            /// <summary>Ethernetポート.</summary>
            EEthernet,
            /// <summary>Backplaneポート.</summary>
            EBackplane,
        }

        /// <summary>
        /// EtherCAT状態
        /// </summary>
        public enum EtherCatState
        {
            /// <summary>不明.</summary>
            EUnknown,
            /// <summary>INIT.</summary>
            EInit,
            /// <summary>BOOTSTRAP.</summary>
            EBootstrap,
            /// <summary>PREOP.</summary>
            EPreop,
            /// <summary>SAFEOP.</summary>
            ESafeop,
            /// <summary>OP.</summary>
            EOp,
        }

        /// <summary>
        /// ケーブル品質
        /// </summary>
        public enum CableQuality
        {
            /// <summary>不明.</summary>
            EUnknown,
            /// <summary>GOOD.</summary>
            EGood,
            /// <summary>DISTURBED.</summary>
            EDisturbed,
            /// <summary>BAD.</summary>
            EBad,
        }

        #endregion

        #region class

        /// <summary>
        /// 冗長化情報
        /// </summary>
        public class RedConnectionInfo
        {
            /// <summary>
            /// ポート.
            /// </summary>
            public PortName Port { get; set; }

            /// <summary>
            /// 先頭装置(マスタ/冗長化エラー装置).
            /// </summary>
            public TopologyDevice Parent { get; set; }

            /// <summary>
            /// 先頭装置のポート
            /// </summary>
            public PortName ParentPort { get; set; }

            /// <summary>
            /// 親装置に対するポートインデックス
            /// </summary>
            public int PortIndexFromParent { get; set; }

            /// <summary>
            /// 階位装置に対するポートインデックス
            /// </summary>
            public int PortIndexToParent { get; set; }
        }

        #endregion

        #region property

        /// <summary>
        /// 元となった情報
        /// </summary>
        public TopologyDeviceItem Item { get; set; }

        /// <summary>
        /// 1つ上の装置(1つ前という意味で接頭語にPrevを使用している箇所あり).
        /// </summary> 
        public TopologyDevice Parent { get; set; }

        /// <summary>
        /// 直下の装置
        /// </summary> 
        public List<TopologyDevice> Children { get; private set; }

        /// <summary>
        /// ポート情報
        /// </summary> 
        public Dictionary<PortName, PortType> Ports { get; private set; }

        /// <summary>
        /// 親装置のポート名称
        /// </summary> 
        public PortName PortNameToParent { get; set; }

        /// <summary>
        /// 親装置のポート名称.
        /// </summary> 
        public int PortIndexFromParent { get; set; }

        /// <summary>
        /// 親装置から見た自装置のポート名称
        /// </summary> 
        public int PortIndexToParent { get; set; }

        /// <summary>
        /// 冗長化先
        /// </summary> 
        public RedConnectionInfo RedConnection { get; set; }

        /// <summary>
        /// 装置を一意にする識別子
        /// </summary>
        public string UniqueAddress { get; set; }

        /// <summary>
        /// 装置名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 装置アドレス
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 装置種別名
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 装置アイコン
        /// </summary>
        public BitmapImage Icon { get; set; }

        /// <summary>
        /// ルートかどうか.
        /// </summary>
        public bool IsRoot { get; set; }

        /// <summary>
        /// マスタかどうか.
        /// </summary>
        public bool IsMaster
        {
            // Create(IEnumerable) relies on this both to attach masters to the root and to resolve
            // "MainDevice" redundancy targets.
            get { return NodeType == ENodeType.EMaster; }
        }

        public bool IsLineCrossed
        {
            // Line-crossed devices are also counted as main nodes by IsMainNode.
            get { return NodeType == ENodeType.ELineCrossed; }
        }

        /// <summary>
        /// リファレンス装置かどうか.
        /// </summary>
        public bool IsReference
        {
            // Both the normal and the small reference module count as reference devices.
            get { return NodeType == ENodeType.EReference || NodeType == ENodeType.EReferenceSmall; }
        }

        /// <summary>
        /// ツールチップに表示する情報.
        /// </summary>
        public string ToolTip { get; set; }

        /// <summary>
        /// オシレーション用のポート順序に対するインデックス
        /// </summary>
        public Dictionary<int, int> PortMapping { get; private set; }

        /// <summary>
        /// オシレーション用のポート順.
        /// </summary>
        public List<PortName> SortedPorts { get; private set; }

        /// <summary>
        /// ノードタイプ（w1996で定義された値）
        /// </summary> 
        public ENodeType NodeType { get; set; }

        /// <summary>
        /// X座標
        /// </summary> 
        public int Left { get; set; }

        /// <summary>
        /// Y座標
        /// </summary> 
        public int Top { get; set; }

        /// <summary>
        /// 幅
        /// </summary> 
        public int Width { get; set; }

        /// <summary>
        /// 高さ
        /// </summary> 
        public int Height { get; set; }

        /// <summary>
        /// 診断モード中かどうか.
        /// </summary>
        public bool IsDiagMode
        {
            // Diagnostic mode holds when a known state was parsed or a cable-quality array exists;
            // the array exists only when the source string was non-empty.
            get { return DiagDeviceState != EtherCatState.EUnknown || DiagCableQuality != null; }
        }

        /// <summary>
        /// 主ノードであるかどうか.
        /// </summary>
        public bool IsMainNode
        {
            get
            {
                // True for hot-connect groups, disabled, disconnected and line-crossed devices;
                // every other node type, masters included, is false.
                return NodeType == ENodeType.EHotConnect ||
                    NodeType == ENodeType.EDisabled ||
                    NodeType == ENodeType.EDisconnected ||
                    IsLineCrossed;
            }
        }

        /// <summary>
        /// 診断モード時の装置ステート
        /// </summary>
        public EtherCatState DiagDeviceState { get; set; }

        /// <summary>
        /// 診断モード時のケーブル品質
        /// </summary>
        public CableQuality[] DiagCableQuality { get; set; }

        /// <summary>
        /// ポートA(0)抜け状態.
        /// </summary>
        public bool PortAIsNotConnected { get; set; }

        #endregion

        #region function

        /// <summary>
        /// ctor.
        /// </summary>
        public TopologyDevice()
        {
            // Placeholder until Create copies the item's address, which may be null.
            UniqueAddress = "(default)";
            // The collections are created here and have private setters, so the Create methods can
            // add to them without null checks.
            Children = new List<TopologyDevice>();
            Ports = new Dictionary<PortName, PortType>();
            PortMapping = new Dictionary<int, int>();
            SortedPorts = new List<PortName>();
        }

        public override string ToString()
        {
            // For example, a device named "Coupler" with address "1001" prints as "Coupler
            // (1001)".
            return String.Format("{0} ({1})", Name, UniqueAddress);
        }

        /// <summary>
        /// 文字列 → ポート名.
        /// </summary>
        /// <param name="portName">文字列のポート名.</param>
        /// <returns>デバイスポート名..</returns>
        public static PortName ConvertPortName(string portName)
        {
            // Matching is exact and case-sensitive, so "a" or null gives EUnknown.
            if (portName == "A")
            {
                return PortName.EPortA;
            }
            else if (portName == "B")
            {
                return PortName.EPortB;
            }
            else if (portName == "C")
            {
                return PortName.EPortC;
            }
            else if (portName == "D")
            {
                return PortName.EPortD;
            }
            else if (portName == "Backplane")
            {
                return PortName.EPortBackplane;
            }
            else
            {
                return PortName.EUnknown;
            }
        }

        /// <summary>
        /// 文字列 → ポート種別
        /// </summary>
        /// <param name="portType">文字列のポート種別.</param>
        /// <returns>デバイスポート種別.</returns>
        public static PortType ConvertPortType(string portType)
        {
            // Exact, case-sensitive match; unrecognised text or null gives EUnknown.
            if (portType == "Ebus")
            {
                return PortType.EEbus;
            }
            else if (portType == "Ethernet")
            {
                return PortType.EEthernet;
            }
            else if (portType == "Backplane")
            {
                return PortType.EBackplane;
            }
            else
            {
                return PortType.EUnknown;
            }
        }

        /// <summary>
        /// 文字列 → EtherCAT状態
        /// </summary>
        /// <param name="state">文字列のEtherCAT状態情報.</param>
        /// <returns>デバイスEtherCAT状態情報.</returns>
        public static EtherCatState ConvertDeviceState(string state)
        {
            // Exact, case-sensitive match; "OP" or "op" gives EUnknown, not EOp.
            if (state == "Init")
            {
                return EtherCatState.EInit;
            }
            else if (state == "Bootstrap")
            {
                return EtherCatState.EBootstrap;
            }
            else if (state == "Preop")
            {
                return EtherCatState.EPreop;
            }
            else if (state == "Safeop")
            {
                return EtherCatState.ESafeop;
            }
            else if (state == "Op")
            {
                return EtherCatState.EOp;
            }
            else
            {
                return EtherCatState.EUnknown;
            }
        }

        /// <summary>
        /// 文字列 → ケーブル品質
        /// </summary>
        /// <param name="cableQuality">文字列のケーブル品質情報.</param>
        /// <returns>デバイスケーブル品質情報.</returns>
        public static CableQuality ConvertCableQuality(string cableQuality)
        {
            // Exact, case-sensitive match; unrecognised text gives EUnknown.
            if (cableQuality == "Good")
            {
                return CableQuality.EGood;
            }
            else if (cableQuality == "Disturbed")
            {
                return CableQuality.EDisturbed;
            }
            else if (cableQuality == "Bad")
            {
                return CableQuality.EBad;
            }
            else
            {
                return CableQuality.EUnknown;
            }
        }

        /// <summary>
        /// 生成.
        /// </summary>
        /// <param name="item">装置情報</param>
        /// <returns>生成した装置.</returns>
        public static TopologyDevice Create(TopologyDeviceItem item)
        {
            // The item's Hight is mapped to Height here; the parent, children and redundancy links
            // are set later by Create(IEnumerable).
            TopologyDevice device = new TopologyDevice()
            {
                Item = item,
                Name = item.Name,
                UniqueAddress = item.UniqueAddress,
                Address = item.Address,
                Type = item.Type,
                Icon = item.Icon,
                Left = item.Left,
                Top = item.Top,
                Width = item.Width,
                Height = item.Hight,
                IsRoot = item.IsRoot,
                PortNameToParent = ConvertPortName(item.ParentPortName),
                PortIndexFromParent = item.PortIndexFromParent,
                PortIndexToParent = item.PortIndexToParent,
                NodeType = (ENodeType)item.NodeType,
                DiagDeviceState = ConvertDeviceState(item.DiagDeviceState),
                PortAIsNotConnected = item.PortAIsNotConnected,
            };

            if (!String.IsNullOrEmpty(item.Physics))
            {
                // TrimEnd strips trailing commas first, so "A=Ebus,B=Ebus," does not produce an
                // empty last entry.
                var ports = item.Physics.TrimEnd(new char[] { ',' }).Split(new char[] { ',' });

                foreach (var port in ports)
                {
                    // An entry without '=' leaves info with one element, and reading info[1] then
                    // throws IndexOutOfRangeException.
                    var info = port.Split(new char[] { '=' });

                    // Dictionary.Add throws ArgumentException on a repeated port, which includes
                    // two unrecognised names that both map to EUnknown.
                    device.Ports.Add(ConvertPortName(info[0]), ConvertPortType(info[1]));
                }
            }

            if (!String.IsNullOrEmpty(item.DiagCableQuality))
            {
                // No trailing-comma trim here, so "Good," gives two entries, the second EUnknown.
                var cq = item.DiagCableQuality.Split(new char[] { ',' });

                // The array length equals the number of comma-separated entries and keeps their
                // order.
                device.DiagCableQuality = new CableQuality[cq.Length];
                for (int i = 0; i < cq.Length; ++i)
                {
                    device.DiagCableQuality[i] = ConvertCableQuality(cq[i]);
                }
            }

            return device;
        }

        /// <summary>
        /// 装置情報群から装置ツリーを生成する
        /// </summary>
        /// <param name="obj">装置情報</param>
        /// <returns>装置ツリーの頂点装置</returns>
        /// <remarks>注意：この処理は 各Deviceからの正確なディープコピーではありません。</remarks>
        public static TopologyDevice Create(IEnumerable<object> obj)
        {
            // A null sequence returns null, while an empty sequence returns a null root from the
            // loop.
            if (obj == null)
            {
                return null;
            }

            // Every object is converted before any linking, so a parent may appear later in the
            // list than its child.
            List<TopologyDevice> devices = obj.Select(i => TopologyDeviceItem.Create(i)).ToList().Select(i => Create(i)).ToList();
            // If several items are root, the last one in the list is returned.
            TopologyDevice rootDevice = null;

            foreach (var device in devices)
            {
                // Root devices are never given a parent, redundancy or port-order data.
                if (device.IsRoot)
                {
                    rootDevice = device;
                }
                else
                {
                    // マスタで冗長化するとき特別に処理する。装置リストからマスタを取得して、親拡張装置の親に設定する.
                    if (rootDevice != null && device.IsMaster)
                    {
                        // Only masters that come after the root in the list take this path; a
                        // master listed before the root is linked by its ParentUniqueAddress
                        // instead.
                        device.Parent = rootDevice;
                        rootDevice.Children.Add(device);
                    }
                    else
                    {
                        // The first device with that address wins; an unmatched device is dropped
                        // from the tree and its remaining strings are never parsed.
                        var parent = devices.FirstOrDefault(d => d.UniqueAddress == device.Item.ParentUniqueAddress);
                        if (parent != null)
                        {
                            if (!String.IsNullOrEmpty(device.Item.RedConnection))
                            {
                                // Format "port:target:parentPort:fromIndex:toIndex", for example
                                // "B:MainDevice:C:2:0", gives Port EPortB, the first master as
                                // Parent, ParentPort EPortC, PortIndexFromParent 2 and
                                // PortIndexToParent 0; any other number of parts is ignored.
                                var parts = device.Item.RedConnection.Split(new char[] { ':' });
                                if (parts.Length == 5)
                                {
                                    // The literal "MainDevice" stands for the first master in the
                                    // list rather than an address.
                                    if (parts[1].Equals("MainDevice"))
                                    {
                                        var master = devices.FirstOrDefault(d => d.IsMaster);
                                        if (master != null)
                                        {
                                            device.RedConnection = new RedConnectionInfo()
                                            {
                                                Port = ConvertPortName(parts[0]),
                                                Parent = master,
                                                ParentPort = ConvertPortName(parts[2]),
                                                PortIndexFromParent = int.Parse(parts[3]),
                                                PortIndexToParent = int.Parse(parts[4]),
                                            };
                                        }
                                    }
                                    else
                                    {
                                        // Any other target is looked up by UniqueAddress; if no
                                        // device matches, RedConnection stays null.
                                        var redundancyError = devices.FirstOrDefault(d => d.UniqueAddress == parts[1]);
                                        if (redundancyError != null)
                                        {
                                            device.RedConnection = new RedConnectionInfo()
                                            {
                                                Port = ConvertPortName(parts[0]),
                                                Parent = redundancyError,
                                                ParentPort = ConvertPortName(parts[2]),
                                                PortIndexFromParent = int.Parse(parts[3]),
                                                PortIndexToParent = int.Parse(parts[4]),
                                            };
                                        }
                                    }
                                }
                            }

                            if (!String.IsNullOrEmpty(device.Item.PortMapping))
                            {
                                // Semicolon-separated "from=to" integer pairs, for example
                                // "0=1;1=0" gives {0:1, 1:0}; a repeated key makes Add throw.
                                var ps = device.Item.PortMapping.Split(new char[] { ';' });

                                foreach (var p in ps)
                                {
                                    var info = p.Split(new char[] { '=' });

                                    device.PortMapping.Add(int.Parse(info[0]), int.Parse(info[1]));
                                }
                            }

                            if (!String.IsNullOrEmpty(device.Item.SortedPorts))
                            {
                                // For example "A;C;B" gives [EPortA, EPortC, EPortB], the order
                                // FindPortIndex searches.
                                var ps = device.Item.SortedPorts.Split(new char[] { ';' });
                                foreach (var p in ps)
                                {
                                    device.SortedPorts.Add(ConvertPortName(p));
                                }
                            }

                            // The link is set in both directions, and children keep the order of
                            // the input list.
                            device.Parent = parent;
                            parent.Children.Add(device);
                        }
                    }
                }
            }

            // The root's subtree holds only devices reachable through parent links; the result is
            // null if no item is root.
            return rootDevice;
        }

        /// <summary>
        /// ポート名から指定装置に対するポートインデックスを求める
        /// </summary>
        /// <param name="name">ポート名.</param>
        /// <returns>ポートインデックス.</returns>
        public int FindPortIndex(PortName name)
        {
            // Linear search, first match, for example SortedPorts [A, C, B] with B gives 2; an
            // absent port or an empty list gives -1.
            for (int i = 0; i < SortedPorts.Count; ++i)
            {
                if (SortedPorts[i] == name)
                {
                    return i;
                }
            }

            return -1;
        }

        public static string GetPortNameAsString(PortName name)
        {
            // Labels count from zero, so port A is "Port 0" and port D is "Port 3".
            switch (name)
            {
                case PortName.EPortA: return "Port 0";
                case PortName.EPortB: return "Port 1";
                case PortName.EPortC: return "Port 2";
                case PortName.EPortD: return "Port 3";
                case PortName.EPortBackplane: return "Port MDP";
                default: return "Port UNKNOWN";
            }
        }

        /// <summary>
        /// 診断データを更新する.
        /// </summary>
        /// <param name="device">診断データの装置.</param>
        public void UpdateDiagData(object device)
        {
            // The whole reflective copy and parsing run again, so a malformed Physics string
            // throws here too; everything except the two diagnostic values is then discarded.
            TopologyDevice diagDevice = TopologyDevice.Create(TopologyDeviceItem.Create(device));
            DiagDeviceState = diagDevice.DiagDeviceState;
            DiagCableQuality = diagDevice.DiagCableQuality;
        }

        #endregion
    }

    /// <summary>
    /// 装置矢印
    /// </summary>
    public enum ArrowSymbol
    {
        /// <summary>
        /// Marker kinds, in order: none, arrow, diamond, and circles in gray, yellow and red.
        /// </summary>
        ENone,
        EArrow,
        EDiamond,
        ECircleGray,
        ECircleYellow,
        ECircleRed,
    }
}
