using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EcEniEngine;
using EcEniEngine.Xml;
using EcEniEngine.Xml.Ebi;
using EcResources;
using EcWrapperDotNet;
using Logger = EcResources.Logger;

namespace SeldaLor
{
    /// <summary>
    /// Gateway model hung off an EtherCAT slave. Children and Tree hold the child devices and their
    /// parent links; ProcessImage is compared against the slave's PDOs and CoE init commands and
    /// written back to them when it differs.
    /// </summary>
    public class EcGateway : EcGatewayDevice
    {
        #region --- Constructor --

        /// <summary>
        /// Set just before a write to the slave. The write raises another OnUpdateDependency, which
        /// sees this flag, clears it and returns, so the process image is not compared and written
        /// a second time.
        /// </summary>
        private bool _updatingDependency;

#pragma warning disable 1591  // ignore xml-tags for automatic properties
        public string Name { get; private set; }

        public List<EcTreeDevice> Children { get; private set; }

        public ReadOnlyCollection<EcGatewaySlave> Slaves
        {
            // Builds a new read-only snapshot on every access. Children added afterwards do not
            // show up in a list that was already fetched.
            get { return Children.OfType<EcGatewaySlave>().ToList().AsReadOnly(); }
        }

        public EcSlave Slave { get; set; }

        public EcTree Tree { get; set; }

        public EcGatewayProcessImage ProcessImage { get; private set; }
#pragma warning restore 1591  // ignore xml-tags for automatic properties

        /// <summary>
        /// Starts at 1, so ids handed out by NextUniqueId are never 0.
        /// </summary>
        private uint _nextUniqueId = 1;
        /// <summary> Get the next unique Id </summary>
        public uint NextUniqueId { get { return _nextUniqueId++; } }

        /// <summary>
        /// While true, RaiseObjectChanged drops its notifications. This keeps our own PDO and
        /// init-command writes from coming back as change events.
        /// </summary>
        private bool _suppressWritePdos;

        internal bool IsSuppressed()
        {
            return _suppressWritePdos;
        }

        internal void SetSuppressed(bool suppressed)
        {
            _suppressWritePdos = suppressed;
        }

        /// <summary> Get the ENI Gateway instance </summary>
        public EcEniEngine.EcEniGateway EniGateway
        {
            get {
                var type = EcGatewayList.GatewayTypeFromType(GetType());
                // The lookup depends on the concrete runtime type. Subclasses need an entry in
                // EcGatewayList, and the slave's ENI data must hold a gateway of that type.
                // Callers such as GatewayIsSupported allow for a null result.
                return Slave.EniSlave.Gateways.GetByType(type);
            }
        }

        /// <summary> Create an instance based on a name </summary>
        /// <param name="slave">Slave based on Slot and Module List Type of gateway type</param>
        protected EcGateway(EcSlave slave)
        {
            Name = slave.Type;
            Slave = slave;
            Children = new List<EcTreeDevice>();
            Tree = new EcTree();
            // Runs last because the process image receives this instance and may read Slave,
            // Children or Tree, which are set above.
            ProcessImage = new EcGatewayProcessImage(this);
        }
        #endregion

        #region --- ToString methods ---

        /// <summary> ToString  </summary>
        public override string ToString()
        {
            return LocaleKeys.ec_device_name_gateway_desc.AsLocalized() + UniqueId + LocaleKeys.ccBracketClose.AsLocalized();
        }

        /// <summary>  ToTreeName  </summary>
        public override string ToTreeName()
        {
            return LocaleKeys.ec_device_name_gateway.AsTreeName() + UniqueId;
        }
        #endregion

        #region --- GatewayIsSupported methods ---

        /// <summary> GatewayIsSupported with paramter 'Filter' </summary>
        public override bool GatewayIsSupported(EcEniGatewayDevice.EGatewayFeature feature)
        {
            if (EniGateway == null)
            {
                return false;
            }
            return EniGateway.GatewayIsSupported(feature);
        }

        #endregion

        #region --- Update UniqueId method ---

        /// <summary>
        /// Call after children were loaded with ids from elsewhere, for example after
        /// deserialising. Afterwards the next id handed out is above every existing child id. With
        /// children 3 and 7, the next id becomes 8. The counter is only ever raised, never lowered.
        /// </summary>
        internal void SyncUniqueIdCounter()
        {
            if (Children.Count == 0)
            {
                return;
            }
            var maxUniqueId = Children.Max(x => x.UniqueId);
            if (maxUniqueId >= _nextUniqueId)
            {
                _nextUniqueId = maxUniqueId + 1;
            }
        }
        #endregion

        #region --- IsCatalogDeviceAllowed method ---

        /// <summary> Return true if EtherCAT Catalog device is allowed </summary> 
        public virtual bool IsCatalogDeviceAllowed(EcTreeDevice parent, EcEniGateway.CatalogDevice device, bool subModule)
        {
            // A gateway parent is checked against its own ENI gateway. A gateway-slave parent is
            // checked against the ENI process-image device of its owning gateway. Any other
            // parent, or a slave that has no process-image device, is not allowed.
            if (parent is EcGateway)
            {
                return EniGateway.IsCatalogDeviceAllowed(((EcGateway)parent).EniGateway, device, subModule);
            }
            if (parent is EcGatewaySlave)
            {
                var processImageDevice = ((EcGatewaySlave)parent).Gateway.GetProcessImageDevice(((EcGatewaySlave)parent));
                if (processImageDevice != null)
                {
                    return EniGateway.IsCatalogDeviceAllowed(processImageDevice, device, subModule);
                }
            }
            return false;
        }

        #endregion

        #region --- GatewayIsActivated method ---

        /// <summary> Return true if the gateway is activated </summary>
        public virtual bool GatewayIsActivated() { return false; }

        #endregion

        #region --- UpdateDependencies method ---

        /// <summary> OnUpdateDependencies </summary>
        public virtual void OnUpdateDependency()
        {
            // Order matters here. The re-entry guard comes first, then the dirty and activated
            // checks, then the PDOs, then the init commands. Each one is written only if it
            // differs, so an unchanged image causes no write and no further dependency round.
            if (ProcessImage != null)
            {
                // WritePdos update dependencies on prevent base class fires a second time.
                if (_updatingDependency)
                {
                    _updatingDependency = false;
                    return;
                }
                //
                if (!ProcessImage.IsDirty) return;
                if (!ProcessImage.IsActivated()) return;
                //
                var newPdos = ProcessImage.GetPdos();
                if (isChanged(newPdos, Slave.PdosData.Pdos))
                {
                    // The flag is set before the write because the write triggers the nested call
                    // that must be skipped. If both PDOs and init commands change, the flag is set
                    // twice but consumed only once. A later unrelated update may then be skipped
                    // as well.
                    _updatingDependency = true;
                    _suppressWritePdos = true;
                    Slave.PdosData.WritePdos(newPdos);
                    // Not reset in a finally block. If WritePdos throws, notifications stay
                    // suppressed until the next successful write.
                    _suppressWritePdos = false;
                }
                //
                var newInitCmds = ProcessImage.GetCoeInitCmds();
                if (isChanged(newInitCmds, Slave.CoeData.InitCmds))
                {
                    _updatingDependency = true;
                    _suppressWritePdos = true;
                    Slave.CoeData.WriteInitCmds(newInitCmds);
                    _suppressWritePdos = false;
                }
            }
        }

        /// <summary>
        /// Compares two lists in order by their ToHashItem values. The same PDOs in a different
        /// order count as changed. Two empty lists count as unchanged. Neither list may be null.
        /// </summary>
        private static bool isChanged(IList<EcSlaveCfgPdo.Pdo> pdos1, IList<EcSlaveCfgPdo.Pdo> pdos2)
        {
            if (pdos1.Count != pdos2.Count)
            {
                return true;
            }
            for (int i = 0; i < pdos1.Count; i++)
            {
                if (pdos1[i].ToHashItem() != pdos2[i].ToHashItem())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same rule as the PDO overload: order-sensitive comparison by ToHashItem, and null lists
        /// are not allowed.
        /// </summary>
        private static bool isChanged(IList<EcSlaveCfgCoe.InitCmd> cmds1, IList<EcSlaveCfgCoe.InitCmd> cmds2)
        {
            if (cmds1.Count != cmds2.Count)
            {
                return true;
            }
            for (int i = 0; i < cmds1.Count; i++)
            {
                if (cmds1[i].ToHashItem() != cmds2[i].ToHashItem())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary> OnAfterUpdateDependency </summary>
        public virtual void OnAfterUpdateDependency() { }

        #endregion

        #region --- RebuildProcessImage methods ---

        /// <summary> OnRebuildProcessImage </summary>
        public virtual void OnRebuildProcessImage(bool force) { }

        #endregion

        #region --- Serialize/Deserialize methods ---

        /// <summary>Serialize the data.</summary>
        public string SerializeData()
        {
            object data = Serialize();
            // When there is nothing to serialise, this returns a localized placeholder rather than
            // null or an empty string.
            if (data == null) return LocaleKeys.cc_nul.AsLocalized();
            return EcTypeSerializer.Instance.Serialize(data);
        }

        /// <summary>Deserialize the data.</summary>
        /// <param name="data">is the string which contains the base64 encoded data</param>
        public void DeserializeData(string data)
        {
            // Null, empty or undecodable input leaves the current state untouched and is not
            // reported as an error.
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            object obj = EcTypeSerializer.Instance.Deserialize(data);
            if (obj == null)
            {
                return;
            }
            Deserialize(obj);
        }

        #endregion

        #region --- CanAppend/Append method ---

        /// <summary>Return true if eniDevice is appendable.</summary>
        public virtual bool CanAppend(EcTreeDevice parent, bool subModule)
        {
            return false;
        }

        /// <summary>Append an EtherCAT Catalog device to the tree below the selected parent. </summary>
        public virtual bool Append(EcTreeDevice parent, EcEniGateway.CatalogDevice[] devices, bool skipUpdateDependencies = false)
        {
            return false;
        }
        #endregion

        #region --- CanRemove method ---

        /// <summary>Return true when the gateway device can be removed.</summary>
        public virtual bool CanRemove(EcTreeDevice parent)
        {
            return false;
        }

        /// <summary>Remove the gateway device.</summary>
        public virtual bool Remove(EcTreeDevice device, bool skipUpdateDependencies = false)
        {
            return false;
        }
        #endregion

        #region --- CanMove method ---

        /// <summary>Return true if symbol src can be moved to dst.</summary>
        public virtual bool CanMove(EcTreeDevice src, EcTreeDevice dst)
        {
            return false;
        }

        /// <summary>Move the device from src to dst.</summary>
        public virtual bool Move(EcTreeDevice src, EcTreeDevice dst, bool skipUpdateDependencies = false)
        {
            return false;
        }

        #endregion

        #region --- CanCopy method ---

        /// <summary>Return true if symbol src can be copied to dst.</summary>
        public virtual bool CanCopy(EcTreeDevice src, EcTreeDevice dst)
        {
            return false;
        }

        /// <summary>Copy tree device</summary>
        public virtual bool Copy(EcTreeDevice src, EcTreeDevice dst, bool skipUpdateDependencies = false)
        {
            return false;
        }
        #endregion

        #region --- Notifier ObjectChanged method ---

        internal void RaiseObjectChanged(EcGateway.EObjectType type, object[] data)
        {
            if (IsSuppressed())
            {
                return;
            }
            OnObjectChanged(type, data);
        }

        /// <summary> Notify update pdos </summary>
        protected virtual void OnObjectChanged(EcGateway.EObjectType type, object[] data) { }
        #endregion

        #region --- Process Image methods ---

        /// <summary> Get pdos of slot module entry </summary>
        public virtual List<EcSlaveCfgPdo.Pdo> GetPdosOfSlotModuleEntry(EcTreeDevice device)
        {
            return new List<EcSlaveCfgPdo.Pdo>();
        }

        /// <summary>Retrieves the process image pdos related to the given <paramref name="gatewaySlave"/> based on the ENI.</summary>
        /// <param name="gatewaySlave">Gateway Slave</param>
        /// <returns> the process image pdos for the <paramref name="gatewaySlave"/></returns>
        public virtual List<EcEniSlavePdo.Pdo> GetProcessImagePdosOfSlave(EcGatewaySlave gatewaySlave)
        {
            return new List<EcEniSlavePdo.Pdo>();
        }

        /// <summary>Configure an ESI-based slave</summary>
        /// <param name="slave">The ENI slave.</param>
        /// <param name="skipUpdateDependencies">Skip update dependencies of the slaves PDO data layout.</param>
        public virtual void ConfigureEsiSlave(EcEniSlave slave, bool skipUpdateDependencies = false)
        { }

        /// <summary>Import ESI-based slave</summary>
        /// <param name="slave">The ENI slave.</param>        
        public virtual void ImportEniSlave(EcEniSlave slave) { }

        /// <summary>Import EBI-based slave</summary>
        /// <param name="slave">Ebi slave</param>
        /// <returns>true or false</returns>
        public virtual bool ImportEbiSlave(EcEbiSlave slave)
        {
            return true;
        }

        /// <summary>Retrieves the process variables for the <paramref name="gatewaySlave"/> from the device manager.</summary>
        /// <param name="gatewaySlave">The gateway slave</param>
        /// <param name="online"><c>true</c> if a Copro is running, <c>false</c> otherwise</param>
        /// <returns>the process variables or <c>null</c> if an error occurred</returns>
        public static List<EcSlaveCfgVariables.Variable> GetProcessVariables(EcGatewaySlave gatewaySlave, bool online)
        {
            // The assertion returns true when it fails, so a null slave gives null. An empty list
            // only means no variables matched.
            if (Logger.InternalError.AssertArgument(gatewaySlave != null, LocaleKeys.cc_mem_size.AsLocalized()))
            {
                return null;
            }

            List<EcSlaveCfgVariables.Variable> processVariables = new List<EcSlaveCfgVariables.Variable>();
            List<EcEniSlavePdo.Pdo> pdos = gatewaySlave.Gateway.GetProcessImagePdosOfSlave(gatewaySlave);
            var variables = online ? EcSlaveDiagVariables.CreateVariables(gatewaySlave.Gateway.Slave) : gatewaySlave.Gateway.Slave.VariablesData.Variables;
            foreach (var variable in variables)
            {
                foreach (var pdo in pdos)
                {
                    // A variable is kept when its PdoIndex equals the Index of any process-image
                    // PDO of this slave. If two PDOs share an index, the variable is added once
                    // per match.
                    if (variable.PdoIndex == pdo.Index)
                    {
                        processVariables.Add(variable);
                    }
                }
            }
            return processVariables;
        }
        /// <summary>Update the dependencies of the gateway's slave.</summary>
        public bool UpdateGatewayDependencies(bool skipUpdateDependencies = false)
        {
            // The ENI device is updated and verified before the change notice goes out. Only then
            // does the slave's own update run, so it sees the refreshed ENI state.
            Slave.EniSlave.Device.UpdateDependencies();
            Slave.EniSlave.Device.VerifyUpdateDependencies(false);
            Slave.Device.Notifier.Add(NotificationCode.EOnXmlSlaveChanged, Slave);
            
            Slave.UpdateSlaveDependencies(skipUpdateDependencies);            
            return true;
        }
        #endregion

        #region --- CopySerializedData ---
        /// <summary>Copy buildin serialized data by using Xml (De-)Serializer</summary>
        [Obsolete("Please use 'EcTypeSerializer.CopySerializedData' instead.")]
        public static object CopySerializedData(object data)
        {
            return EcTypeSerializer.Instance.CopySerializedData(data);
        }
        #endregion

        #region --- Move & Update methods ---

        /// <summary>Move all subsequent slaves in tree</summary>
        protected void MoveSubsequentSlaves(EcTreeDevice device, uint slotId, int steps)
        {
            // Shifts the slot number of every tree entry whose source has the same runtime type as
            // the device and whose slot is at or above slotId. A negative step is cast to uint and
            // wraps around. The final sum still equals slot plus steps, as long as the slot is at
            // least that far from zero.
            foreach (var treeEntry in Tree.Entries.Where(t =>
                t.Src.GetType() == device.GetType() && 
                t.TypeDataAsUint >= slotId))
            {
                Tree.GetEntry(treeEntry).TypeDataAsUint = treeEntry.TypeDataAsUint + (uint)steps;
            }
        }

        /// <summary>Move all subsequent modules in tree</summary>
        protected void MoveSubsequentModules(EcTreeDevice gatewaySlave, uint slotId, int steps)
        {
            // Like MoveSubsequentSlaves, but only for entries whose parent is the given gateway
            // slave.
            foreach (var treeEntry in Tree.Entries.Where(t =>
                t.Dst == gatewaySlave && 
                t.TypeDataAsUint >= slotId))
            {
                Tree.GetEntry(treeEntry).TypeDataAsUint = treeEntry.TypeDataAsUint + (uint)steps;
            }
        }

        /// <summary>Remove all children</summary>
        protected void RemoveChildren(EcTreeDevice device)
        {
            // The query is copied with ToList because the loop changes Tree. Child entries are
            // removed first, then the recursion removes their own descendants.
            foreach (var treeEntry in Tree.Entries.Where(t => t.Dst == device).ToList())
            {
                Tree.Remove(treeEntry);
                Children.Remove(treeEntry.Src);
                RemoveChildren(treeEntry.Src);
            }
        }

        /// <summary>Remove all children</summary>
        public void ClearChildren(bool skipUpdateDependencies = false)
        {
            // Clears both the child list and the tree, which must stay in step, and then updates
            // the slave dependencies. The id counter is not reset.
            Children.Clear();
            Tree.Clear();
            UpdateGatewayDependencies(skipUpdateDependencies);
        }

        #endregion

        #region --- EObjectType enum ---

        /// <summary> Possible values describing the change of an object </summary>
        public enum EObjectType
        {
            /// <summary> default/unknown object type </summary>
            EUnknown,

            /// <summary> changes the write pdos </summary>
            EWritePdos,

            /// <summary> changes the write cmds </summary>
            EWriteInitCmds,
        }
        #endregion
    }
}
