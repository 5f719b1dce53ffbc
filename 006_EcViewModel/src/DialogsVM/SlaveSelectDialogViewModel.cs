using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using EcEniEngine;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Lets the user pick what to append: in ESlave mode a device of the ESI cache (by vendor, with
    /// a search text and optionally all revisions) and the output port of Slave it goes to, in EMdp
    /// mode a module for an MDP slot (SlotVm) or a catalog device of a gateway (GatewayDevice).
    /// NumberOfAddedSlaves copies are appended.
    /// </summary>
    public class SlaveSelectDialogViewModel : DialogViewModelBase
    {
        private readonly EcEsiManager _esiManager;
        private SlaveSelectDialogVendor _selectedVendor;
        private SlaveSelectDialogDevice _selectedDevice;
        private SlaveSelectDialogPort _selectedOutputPort;
        private List<SlaveSelectDialogDevice> _devices = new List<SlaveSelectDialogDevice>();
        private string _searchText;
        private bool _showHiddenDevices;

        public enum EMode
        {
            ESlave,
            EMdp
        }

        /// <summary>
        /// A vendor of the ESI cache.
        /// </summary>
        public class SlaveSelectDialogVendor
        {
            private BitmapImage _image;

            public uint Id { get; set; }
            public string Name { get; set; }
            public byte[] ImageData { get; set; }

            public BitmapImage Image
            {
                // The image is decoded on first read and cached, so a later change of ImageData is
                // not shown.
                get { return _image ?? (_image = ImageData != null ? EcUtility.ArrayToImage(ImageData) : null); }
            }
        }

        /// <summary>
        /// A selectable entry: an ESI device, an MDP module entry or a gateway catalog device.
        /// </summary>
        public class SlaveSelectDialogDevice
        {
            private BitmapImage _image;

            public string Name { get; set; }
            public string Description { get; set; }
            public byte[] ImageData { get; set; }
            public EcEsiManager.Device EsiDevice { get; set; }
            public EcGatewayMdp.ModuleEntry ModuleEntry { get; set; }
            public EcEniGateway.CatalogDevice GatewayDevice { get; set; }

            public BitmapImage Image
            {
                get { return _image ?? (_image = ImageData != null ? EcUtility.ArrayToImage(ImageData) : null); }
            }
        }

        /// <summary>
        /// An output port of Slave the new slaves can be appended to.
        /// </summary>
        public class SlaveSelectDialogPort
        {
            public EcSlave.SlavePort Port { get; set; }
            public string Name { get; set; }
        }

        public SlaveSelectDialogViewModel(EcEsiManager esiManager)
        {
            _esiManager = esiManager;
            Vendors = new List<SlaveSelectDialogVendor>();
            OutputPorts = new List<SlaveSelectDialogPort>();
            // Starts at one copy so OK can be pressed without editing the count.
            NumberOfAddedSlaves = 1;
        }

        public EMode Mode { get; set; }

        /// <summary>
        /// The slave the new slaves are appended to, or whose MDP slot or gateway is filled.
        /// </summary>
        public EcSlave Slave { get; set; }

        public EcGatewayMdp.Slot SlotVm { get; set; }

        public EcTreeDevice GatewayDevice { get; set; }

        public bool GatewaySubModules { get; set; }

        /// <summary>
        /// Vendors are offered in ESlave mode only.
        /// </summary>
        public bool IsVendorSelectionVisible
        {
            get { return Mode == EMode.ESlave; }
        }

        public List<SlaveSelectDialogVendor> Vendors { get; private set; }

        public SlaveSelectDialogVendor SelectedVendor
        {
            get { return _selectedVendor; }
            set
            {
                if (_selectedVendor == value)
                    return;
                _selectedVendor = value;
                OnPropertyChanged("SelectedVendor");
                // Changing the vendor, the search text or ShowHiddenDevices rebuilds the device
                // list and preselects its first entry. The user's device choice is dropped.
                UpdateDevices();
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText == value)
                    return;
                _searchText = value;
                OnPropertyChanged("SearchText");
                UpdateDevices();
            }
        }

        /// <summary>
        /// True lists every revision, not only the latest of each device.
        /// </summary>
        public bool ShowHiddenDevices
        {
            get { return _showHiddenDevices; }
            set
            {
                if (_showHiddenDevices == value)
                    return;
                _showHiddenDevices = value;
                OnPropertyChanged("ShowHiddenDevices");
                UpdateDevices();
            }
        }

        public List<SlaveSelectDialogDevice> Devices
        {
            get { return _devices; }
            private set
            {
                _devices = value;
                OnPropertyChanged("Devices");
            }
        }

        public SlaveSelectDialogDevice SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                if (_selectedDevice == value)
                    return;
                _selectedDevice = value;
                OnPropertyChanged("SelectedDevice");
            }
        }

        public int NumberOfAddedSlaves { get; set; }

        /// <summary>
        /// The output ports of Slave (ESlave mode); a free one is preselected.
        /// </summary>
        public List<SlaveSelectDialogPort> OutputPorts { get; private set; }

        public SlaveSelectDialogPort SelectedOutputPort
        {
            get { return _selectedOutputPort; }
            set
            {
                if (_selectedOutputPort == value)
                    return;
                _selectedOutputPort = value;
                OnPropertyChanged("SelectedOutputPort");
            }
        }

        public override bool CanOk
        {
            // In ESlave mode an output port is also required. The count must be at least 1.
            get { return SelectedDevice != null && NumberOfAddedSlaves > 0 && (Mode != EMode.ESlave || SelectedOutputPort != null); }
        }

        /// <summary>
        /// Fills the vendor and device lists for the mode; call after Mode, Slave and SlotVm or
        /// GatewayDevice are set.
        /// </summary>
        public void Init()
        {
            if (Mode == EMode.ESlave)
            {
                OutputPorts = Slave.Ports.Where(p => p.IsOutput)
                    .Select(p => new SlaveSelectDialogPort { Port = p, Name = EcSlave.SlavePort.GetPortShortName(p.Name) })
                    .ToList();
                OnPropertyChanged("OutputPorts");
                // The first output port with no slave connected is preferred. If all are in use
                // the first port is taken, so the selection is null only when Slave has no output
                // ports.
                SelectedOutputPort = OutputPorts.FirstOrDefault(p => Slave.Device.Tree.GetConnectedSlave(Slave, p.Port.Name) == null) ?? OutputPorts.FirstOrDefault();
                // Without an ESI manager or any ESI device, vendors and devices stay empty and OK
                // stays blocked.
                if (_esiManager == null || !_esiManager.IsAnyDeviceAvailable)
                    return;
                Vendors = (_esiManager.GetAllVendors() ?? new EcEsiManager.Vendor[0])
                    .Select(v => new SlaveSelectDialogVendor { Id = v.Id, Name = v.Name, ImageData = v.ImageData })
                    .ToList();
                OnPropertyChanged("Vendors");
                // The remembered vendor is matched by Id, because the vendor objects are rebuilt
                // on every Init. If the ESI cache no longer has it, the first vendor is taken.
                SlaveSelectDialogVendor last = ViewModelSettings.LastSelectedVendorOfSlaveSelectDialog;
                // Setting the vendor fills the device list. With no vendors the selection stays
                // null and the device list stays empty.
                SelectedVendor = (last != null ? Vendors.FirstOrDefault(v => v.Id == last.Id) : null) ?? Vendors.FirstOrDefault();
                return;
            }
            // The MDP and gateway modes have no vendor step, so the devices are built directly.
            UpdateDevices();
        }

        /// <summary>
        /// One ESI slave per appended slave (NumberOfAddedSlaves times the selected device).
        /// </summary>
        public List<EcEniSlave> GetSelectedEsiSlaves()
        {
            var esiSlaves = new List<EcEniSlave>();
            if (SelectedDevice == null || SelectedDevice.EsiDevice == null)
                return esiSlaves;
            EcEsiManager.Device esiDevice = SelectedDevice.EsiDevice;
            // One ESI slave is created and added repeatedly. For NumberOfAddedSlaves 3 the list
            // holds three references to the same object. It is empty without an ESI device or when
            // creation returns null.
            EcEniSlave esiSlave = Slave.Device.CreateEsiSlave(esiDevice.VendorId, esiDevice.ProductCode, esiDevice.RevisionNo);
            if (esiSlave == null)
                return esiSlaves;
            for (int i = 0; i < NumberOfAddedSlaves; i++)
            {
                esiSlaves.Add(esiSlave);
            }
            return esiSlaves;
        }

        protected override bool OnOk()
        {
            if (Mode == EMode.ESlave)
                ViewModelSettings.LastSelectedVendorOfSlaveSelectDialog = SelectedVendor;
            return true;
        }

        private void UpdateDevices()
        {
            var devices = new List<SlaveSelectDialogDevice>();
            if (Mode == EMode.ESlave)
            {
                // ESlave mode without a vendor gives an empty device list.
                if (SelectedVendor != null)
                {
                    // An empty search text is passed as null, so it does not filter.
                    EcEsiManager.Device[] esiDevices = _esiManager.GetDevicesBySearchCriterion(SelectedVendor.Id, ShowHiddenDevices, null, null, string.IsNullOrEmpty(SearchText) ? null : SearchText);
                    if (esiDevices != null)
                    {
                        // Sorted by name, then by revision, so the revisions of one device sit
                        // together in ascending order.
                        devices.AddRange(esiDevices.OrderBy(d => d.Name).ThenBy(d => d.RevisionNo)
                            .Select(d => new SlaveSelectDialogDevice { Name = d.Name, Description = d.Description, ImageData = d.ImageData, EsiDevice = d }));
                    }
                }
            }
            else if (SlotVm != null)
            {
                var mdp = Slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
                if (mdp != null)
                {
                    foreach (EcGatewayMdp.Module module in mdp.Modules)
                    {
                        // OfType skips module entries of any other type.
                        foreach (EcGatewayMdp.ModuleEntry moduleEntry in ((EcEniGatewayDevice.GatewayModule)module).ModuleEntries.OfType<EcGatewayMdp.ModuleEntry>())
                        {
                            // An entry is offered only if it is allowed in SlotVm and matches the
                            // search text.
                            if (mdp.IsModuleAllowed(SlotVm, moduleEntry) && Matches(moduleEntry.ModuleName, moduleEntry.Description))
                                devices.Add(new SlaveSelectDialogDevice { Name = ((EcEniGatewayDevice.GatewayModuleEntry)moduleEntry).Name, Description = moduleEntry.Description, ImageData = moduleEntry.ImageData, ModuleEntry = moduleEntry });
                        }
                    }
                }
            }
            else if (GatewayDevice != null && Slave.Gateway != null)
            {
                foreach (EcEniGateway.CatalogDevice catalogDevice in Slave.Gateway.EniGateway.GetCatalogDevices())
                {
                    // A catalog device is offered only if the gateway allows it under
                    // GatewayDevice (with or without submodules) and it matches the search text.
                    if (Slave.Gateway.IsCatalogDeviceAllowed(GatewayDevice, catalogDevice, GatewaySubModules) && Matches(catalogDevice.Name, catalogDevice.Description))
                        devices.Add(new SlaveSelectDialogDevice { Name = catalogDevice.Name, Description = catalogDevice.Description, ImageData = catalogDevice.Image, GatewayDevice = catalogDevice });
                }
            }
            Devices = devices;
            // The first device is preselected. An empty list leaves it null, which blocks OK.
            SelectedDevice = devices.FirstOrDefault();
        }

        private bool Matches(string name, string description)
        {
            // An empty search matches everything. Otherwise it is a case-insensitive substring
            // test on the name or the description, so "abc" matches "xABCy".
            if (string.IsNullOrEmpty(SearchText))
                return true;
            string search = SearchText.ToLowerInvariant();
            return (name != null && name.ToLowerInvariant().Contains(search)) ||
                   (description != null && description.ToLowerInvariant().Contains(search));
        }
    }
}
