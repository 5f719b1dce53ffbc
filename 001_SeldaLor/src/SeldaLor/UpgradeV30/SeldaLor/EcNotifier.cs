namespace SeldaLor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This class is used to manage notifications. Often several notifications are sent at the same time. If the client
    /// isn't able to process notifications fast enough several UI updates are done even if it isn't necessary. This class tackles this
    /// problem and allows to collect notifications throughout a method call and send them all at once.
    ///
    /// It is optimized in such a way that certain notifications will suppress other notifications like in the case the client should
    /// do an update of the whole tree. In this case all other notifications don't have to be sent. They will cause the same UI update as
    /// the EOnUpdateTree notification.
    /// </summary>
    public class EcNotifier
    {
        #region Members

        private readonly List<NotificationElem> _notifications;
        private readonly List<NotificationCode> _codes;
        private readonly EcDevice _device;
        private bool _suppressAll;

        #endregion

        ///<summary>
        /// Constructor
        ///</summary>
        public EcNotifier(EcDevice device)
        {
            // A null device is rejected here, so _device never needs a null check later.
            if (EcResources.Logger.InternalError.AssertArgument(device != null, "device"))
            {
                throw new ArgumentNullException("device");
            }

            _device = device;
            // Create notifications
            _notifications = new List<NotificationElem>();
            _codes = new List<NotificationCode>();
        }

        /// <summary>
        /// Removes all notifications.
        /// </summary>
        public void Clear()
        {
            // Only queued entries are dropped. The suppression flag keeps its state.
            _notifications.Clear();
        }

        /// <summary>
        /// Add a notification. Notifications that follow from the given code are queued as well.
        /// </summary>
        /// <param name="code"> The notification code. </param>
        /// <param name="data"> The data. </param>
        public void Add(NotificationCode code, object data = null)
        {
            _notifications.Add(new NotificationElem { Code = code, Data = data });
            // _codes holds this call's code and its follow-ups. Send empties it before Add
            // returns.
            _codes.Add(code);

            // Add the follow-up notifications; the order matters, as a code added here may trigger later ones.

            #region Moving And Assigning Modules

            Suppress(NotificationCode.EOnMdpTabChanged, new[]
            {
                NotificationCode.EOnAssignSlot,
                NotificationCode.EOnAssignAndMoveSlot,
                NotificationCode.EOnClearSlot,
                NotificationCode.EOnClearAndMoveSlot,
                NotificationCode.EOnMoveModule,
                NotificationCode.EOnCopyModule
            });

            // This runs before the EOnProcessDataChanged rule. So EOnEditPdo adds
            // EOnPdoTabChanged, which then adds EOnProcessDataChanged. Moving this rule below that
            // one would lose the second step.
            Suppress(
                NotificationCode.EOnPdoTabChanged,
                new[]
                {
                    NotificationCode.EOnEditPdo,
                    NotificationCode.EOnMdpTabChanged,
                    NotificationCode.EOnXmlSlaveChanged,
                    NotificationCode.EOnDcTabChanged
                });

            Suppress(
                NotificationCode.EProcessDataChanged, new[]
                {
                    NotificationCode.EOnAssignSlot,
                    NotificationCode.EOnAssignAndMoveSlot,
                    NotificationCode.EOnClearSlot,
                    NotificationCode.EOnClearAndMoveSlot,
                    NotificationCode.EOnPdoTabChanged,
                    NotificationCode.EOnXmlSlaveChanged
                });

            Suppress(
                NotificationCode.EOnCoeOdTabChanged,
                new[] { NotificationCode.EOnInitCmdTabChanged });

            Suppress(
                NotificationCode.EOnSoeOdTabChanged,
                new[] { NotificationCode.EOnInitCmdTabChanged });

            Suppress(
                NotificationCode.EOnHcTabChanged,
                new[] { NotificationCode.EOnEditGroup, NotificationCode.EOnRemoveGroup });

            #endregion

            #region Group Handling (OnEditGroup)

            // This is a chain: EOnHcTabChanged adds EOnVariablesTabChanged, which adds
            // EOnSettingsTabChanged, which adds EOnMappingChanged. Each rule must stay after the
            // ones whose codes it reacts to.
            Suppress(
                NotificationCode.EOnVariablesTabChanged,
                new[]
                {
                    NotificationCode.EOnPdoTabChanged,
                    NotificationCode.EOnHcTabChanged
                });

            // module related variables changed
            Suppress(
                NotificationCode.EOnSettingsTabChanged,
                new[] { NotificationCode.EOnVariablesTabChanged });

            Suppress(
                NotificationCode.EOnPdoTabChanged,
                new[] { NotificationCode.EOnSettingsTabChanged, NotificationCode.EOnVariablesTabChanged });

            // invoked when init command related stuff changed but command was not added
            Suppress(
                NotificationCode.EOnInitCmdTabChanged,
                new[] { NotificationCode.EOnInitCmdTabChanged });

            #endregion

            #region Slave Linking

            Suppress(
                NotificationCode.EOnHcTabChanged,
                new[] { NotificationCode.EOnAddGroup, NotificationCode.EOnEditGroup, NotificationCode.EOnRemoveGroup });

            Suppress(
                NotificationCode.EOnSlaveCopyTabChanged,
                new[] { NotificationCode.EOnApplySlaveLink, NotificationCode.EOnClearSlaveLink });

            Suppress(
                NotificationCode.EOnUpdateTree,
                new[] { NotificationCode.EOnAddSlave });

            Suppress(
                NotificationCode.EOnSlaveCopyTabChanged,
                new[] {  NotificationCode.EOnAddSlave,
                        NotificationCode.EOnMoveSlave,
                        NotificationCode.EOnRemoveSlave,
                        NotificationCode.EOnDisableSlave,
                        NotificationCode.EOnEnableSlave,
                        NotificationCode.EOnHcTabChanged,
                        NotificationCode.EOnMdpTabChanged,
                        NotificationCode.EOnSlaveCopyTabChanged,
                        NotificationCode.EOnGeneralTabChanged
                });

            #endregion

            // Send only queues entries. Nothing reaches the device until Notify or
            // SuppressAll(false).
            Send();
        }

        /// <summary>
        /// Despite its name, this adds code as a follow-up whenever any queued code is one of the
        /// given triggers. If code is already queued, nothing is added.
        /// </summary>
        private void Suppress(NotificationCode code, IList<NotificationCode> supressingCodes)
        {
            // Nothing to do if the code is already in the list
            if (_codes.Contains(code))
            {
                return;
            }

            // Add the code for every present code that is one of the triggering codes.
            var reserved = _codes.ToArray();
            foreach (var iReserved in reserved)
            {
                // Code is added once for each matching queued code, so it can appear several
                // times. SendAccumulated queues it only once.
                if (supressingCodes.Any(supp => supp == iReserved))
                    _codes.Add(code);
            }
        }

        private void Send()
        {
            // Queue the collected codes as notifications
            foreach (var code in _codes)
            {
                SendAccumulated(code, null);
            }
            // Ensure code is removed
            _codes.Clear();
        }

        private void SendAccumulated(NotificationCode code, IEnumerable<NotificationElem> data)
        {
            var tmp = _notifications.FirstOrDefault(n => n.Code == code);
            if (tmp == null)
            {
                // A missing code is put at the front of the queue. Follow-ups therefore come
                // before the entries added directly, in reverse order of their addition. The code
                // passed to Add is already queued, so it is not added again.
                _notifications.Insert(0, new NotificationElem { Code = code, Data = data });
            }
            else if (data != null)
            {
                var myData = new List<NotificationElem>();
                if (tmp.Data != null)
                {
                    // Merging assumes the existing Data is a NotificationElem array. Any other
                    // non-null type makes the cast throw.
                    myData.AddRange((NotificationElem[])tmp.Data);
                }
                myData.AddRange(data);
                tmp.Data = myData.ToArray();
            }
        }

        /// <summary>
        /// True only blocks Notify; Add still queues. False always sends one EOnUpdateTree carrying
        /// every pending entry except tree updates, even when nothing is pending.
        /// </summary>
        internal void DisableNotifications(bool state)
        {
            _suppressAll = state;
            if (!_suppressAll)
            {
                // in order to avoid problems with ongoing messages
                var updateTree = GetTreeNotifications(_notifications);
                _notifications.Clear();
                _device.SendGenericNotification(this, new GenericNotificationEventArgs()
                {
                    Code = NotificationCode.EOnUpdateTree,
                    Data = updateTree
                });
            }
        }

        /// <summary>
        /// Nothing happens When supressed.
        /// </summary>
        public void Notify()
        {
            // While suppressed, pending entries are kept. They go out later through
            // SuppressAll(false) or the next Notify.
            if (_suppressAll)
            {
                return;
            }
            // if no notification is pending send an update tree
            if (_notifications.Count == 0)
            {
                _device.SendGenericNotification(this, new GenericNotificationEventArgs()
                {
                    Code = NotificationCode.EOnUpdateTree
                });
            }
            else if (_notifications.Any(notif => notif.Code == NotificationCode.EOnUpdateTree))
            {
                var updateTree = GetTreeNotifications(_notifications);
                _notifications.Clear();
                _device.SendGenericNotification(this, new GenericNotificationEventArgs()
                {
                    Code = NotificationCode.EOnUpdateTree,
                    Data = updateTree
                });
            }
            else
            {
                // This sends entries in queue order and clears the queue only after all of them
                // are sent.
                foreach (var iEntry in _notifications)
                {
                    _device.SendGenericNotification(this, new GenericNotificationEventArgs()
                    {
                        Code = iEntry.Code,
                        Data = iEntry.Data
                    });
                }
                _notifications.Clear();
            }
        }

        private static NotificationElem[] GetTreeNotifications(List<NotificationElem> notifications)
        {
            // Tree updates are dropped so that the data of an EOnUpdateTree never contains another
            // one.
            return notifications.Where(notif => notif.Code != NotificationCode.EOnUpdateTree).ToArray();
        }

        /// <summary>
        /// Prepares a notification and data to be sent in case they are marshalled from the engine to the UI.
        /// </summary>
        /// <returns></returns>
        public static NotificationElem[] GetAllNotifications(NotificationCode code, object data)
        {
            var notifications = new List<NotificationElem>();

            if (code == NotificationCode.EOnUpdateTree)
            {
                // If the data of an EOnUpdateTree is null or not a NotificationElem array, the
                // result is the bare tree update.
                var dataArray = data as NotificationElem[];
                notifications.Add(new NotificationElem { Code = code, Data = null });
                if (dataArray != null)
                {
                    notifications.AddRange(dataArray);
                }
            }
            else
            {
                // Every other code gives a single entry carrying its data unchanged.
                notifications.Add(new NotificationElem { Code = code, Data = data });
            }

            return notifications.ToArray();
        }
    }
}
