using System.Collections.Generic;
using System.Linq;
using EcEniEngine;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Lets the user pick what a slave is changed to: another revision of the same device from the
    /// ESI cache, or a matching slave of a project template.
    /// </summary>
    public class ChangeSlaveDialogViewModel : DialogViewModelBase
    {
        private readonly EcAppInstance _templateInstance;

        /// <summary>
        /// A revision, or a template slave, the slave can be changed to.
        /// </summary>
        public class Item
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public uint Revision { get; set; }
            public int DeviceId { get; set; }

            /// <summary>
            /// The template slave; null for an ESI revision.
            /// </summary>
            public EcSlave Slave { get; set; }
        }

        /// <summary>
        /// Offers every other revision of the slave's device found in the ESI cache.
        /// </summary>
        public ChangeSlaveDialogViewModel(EcSlave slave)
        {
            CurrentSlave = slave;
            EcEsiManager.Device[] devices = slave.Device.AppInstance.EsiManager.GetDevices(slave.VendorId, slave.ProductCode, null);
            Items = (devices ?? new EcEsiManager.Device[0])
                .Where(d => d.RevisionNo != slave.RevisionNo)
                .OrderBy(d => d.RevisionNo)
                .Select(d => new Item { Name = d.Name, Description = d.Description, Revision = d.RevisionNo, DeviceId = d.Id })
                .ToList();
            SelectedItem = Items.FirstOrDefault();
        }

        /// <summary>
        /// Offers the slaves of the project template with the same vendor and product code (and the
        /// same revision unless ignoreRevision).
        /// </summary>
        public ChangeSlaveDialogViewModel(EcSlave slave, string templatePath, bool ignoreRevision)
        {
            CurrentSlave = slave;
            Items = new List<Item>();
            _templateInstance = new EcAppInstance(null, null);
            if (_templateInstance.Configuration.Load(templatePath, string.Empty))
            {
                foreach (EcDevice device in _templateInstance.Configuration.Devices)
                {
                    foreach (EcSlave templateSlave in device.Slaves)
                    {
                        if (templateSlave.VendorId == slave.VendorId && templateSlave.ProductCode == slave.ProductCode &&
                            (ignoreRevision || templateSlave.RevisionNo == slave.RevisionNo))
                        {
                            Items.Add(new Item { Name = templateSlave.Name, Description = templateSlave.Type, Revision = templateSlave.RevisionNo, Slave = templateSlave });
                        }
                    }
                }
            }
            SelectedItem = Items.FirstOrDefault();
        }

        /// <summary>
        /// The slave that is changed.
        /// </summary>
        public EcSlave CurrentSlave { get; private set; }

        public List<Item> Items { get; private set; }

        public Item SelectedItem { get; set; }

        public override bool CanOk
        {
            get { return SelectedItem != null; }
        }

        protected override void OnDispose()
        {
            if (_templateInstance != null)
                _templateInstance.Dispose();
        }
    }
}
