/*
 * Builds a flat list of per-slave rows for one device. CollectItems checks the argument, creates a
 * collector bound to that device and fills a new list in a single pass. Collect reads the master
 * unit's slave entries and copies selected properties of each entry into an Item. It also asks the
 * device's ESI manager for a type name through GetBusSlaveType. A progress bar with a single step
 * wraps the pass and is disposed on every exit path.
 */
using System.Collections.Generic;
using EcEniEngine;

namespace SeldaLor
{
    public class EcLineCrossedAnalyzer
    {
        /// <summary>
        /// Returns null when the device fails the argument check; otherwise returns a list, which
        /// may be empty.
        /// </summary>
        public static List<Item> Create(EcDevice device)
        {
            return ItemCollector.CollectItems(device);
        }

        public class Item
        {
            #region PUBLIC PROPERTIES
            public string AutoIncAddress { get; set; }
            public string BusSlaveType { get; set; }
            public bool LineCrossed { get; set; }
            public string StationAddress { get; set; }
            #endregion
        }

        private class ItemCollector
        {
            private readonly EcDevice device;
            private ItemCollector(EcDevice device)
            {
                this.device = device;
            }

            /// <summary>
            /// When AssertArgument reports true, the method returns null before any collector
            /// exists. Otherwise the list is created before Collect runs, so an early return inside
            /// Collect still yields an empty list rather than null.
            /// </summary>
            public static List<Item> CollectItems(EcDevice device)
            {
                if (EcResources.Logger.InternalError.AssertArgument(device != null, "device"))
                {
                    return null;
                }
                ItemCollector collector = new ItemCollector(device);
                List<Item> items = new List<Item>();
                collector.Collect(items);
                return items;
            }

            private void Collect(List<Item> items)
            {
                this.Collect(this.device, items);
            }

            private void Collect(EcDevice device, List<Item> items)
            {
                using (EcProgressBar progressBar = EcProgressBar.Create(1))
                {
                    List<EtherCatMaster.Master.SlaveInfo> slaves = device.GetMasterUnit().GetSlaveEntries();
                    // If Update returns false, no item is added, even though the slave entries
                    // were already read.
                    if (!progressBar.Update())
                    {
                        return;
                    }
                    foreach (EtherCatMaster.Master.SlaveInfo slave in slaves)
                    {
                        Item item = new Item()
                        {
                            AutoIncAddress = slave.GroupName,
                            BusSlaveType = this.GetBusSlaveType(device, slave.ReceiveOffset, slave.SendOffset, slave.MailboxSize),
                            LineCrossed = slave.IsEnabled,
                            StationAddress = slave.PhysicalAddress.ToString()
                        };
                        items.Add(item);
                    }
                }
            }

            /// <summary>
            /// Returns the ESI type name when the lookup finds one. Otherwise it returns an
            /// "Unknown" label with the first two values as eight-digit uppercase hex, so 2 and
            /// 0x12345 give "Unknown (00000002-00012345)". revisionNo affects only the lookup, not
            /// the fallback text.
            /// </summary>
            private string GetBusSlaveType(EcDevice device, uint vendorId, uint productCode, uint revisionNo)
            {
                string slaveType = device.AppInstance.EsiManager.GetSlaveType(vendorId, productCode, revisionNo);
                if (slaveType != null)
                {
                    return string.Format("{0}", slaveType);
                }
                return string.Format("Unknown ({0:X8}-{1:X8})", vendorId, productCode);
            }
        }
    }
}
