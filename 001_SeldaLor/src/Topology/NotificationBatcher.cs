/*
 * Collects notification codes and their data for an EcDevice and sends them later in batches. Each
 * Notify queues the element and then expands its code through a fixed table of dependent codes,
 * merging in any derived code not already queued. Flush sends the queue to the device one element
 * at a time or, when a tree refresh is among them, as a single EOnUpdateTree notification whose
 * data is the other elements. BuildElems turns such a notification back into a flat list. While
 * suspended, Flush sends nothing and elements keep collecting until SetSuspended(false) sends them
 * packed into a tree refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaLor.UpgradeV30.SeldaLor;
using EcResources.Logger;
using Localization;

namespace Topology
{
    internal class NotificationBatcher
    {
        /// <summary>
        /// Elements waiting to be sent, in the order Flush sends them; directly notified elements
        /// are appended and derived ones are inserted at the front.
        /// </summary>
        private readonly List<NotificationElem> pendingElems;

        /// <summary>
        /// Working list for a single Notify call: it holds the notified code plus the codes derived
        /// from it, and MergePendingCodes empties it before Notify returns, so it is empty between
        /// calls.
        /// </summary>
        private readonly List<NotificationCode> pendingCodes;

        private readonly EcDevice device;

        /// <summary>
        /// When true, Flush returns without sending and notifications keep collecting in
        /// pendingElems.
        /// </summary>
        private bool suspended;

        public NotificationBatcher(EcDevice device)
        {
            if (InternalError.AssertArgument(device != null, Messages.Fg())) {
                throw new ArgumentNullException(Messages.FH());
            }
            this.device = device;
            pendingElems = new List<NotificationElem>();
            pendingCodes = new List<NotificationCode>();
        }

        public void ClearPending()
        {
            // Only the queued elements need dropping; pendingCodes is always empty outside Notify.
            pendingElems.Clear();
        }

        public void Notify(NotificationCode code, object obj = null)
        {
            // Always appended, even if the same code is already queued, so notifying a code twice
            // sends it twice on an unpacked Flush.
            pendingElems.Add(new NotificationElem {Code = code, Data = obj});
            pendingCodes.Add(code);
            // Derivation has to finish before merging, because merging walks pendingCodes and then
            // clears it.
            PropagateDependencies();
            MergePendingCodes();
        }

        /// <summary>
        /// Each rule adds its first code when any listed parent is in pendingCodes. Rules run once,
        /// top to bottom, so a code added by one rule can only trigger rules further down. For
        /// example, EOnAssignSlot adds EOnMdpTabChanged, which then fires the PDO, init-command,
        /// variables, settings and cyclic-task rules and finally EOnUpdateTree.
        /// </summary>
        private void PropagateDependencies()
        {
            AddIfParentPending(NotificationCode.EOnMdpTabChanged, new[] {
                NotificationCode.EOnAssignSlot,
                NotificationCode.EOnAssignAndMoveSlot,
                NotificationCode.EOnClearSlot,
                NotificationCode.EOnClearAndMoveSlot,
                NotificationCode.EOnMoveModule,
                NotificationCode.EOnCopyModule
            });
            AddIfParentPending(NotificationCode.EOnPdoTabChanged, new[] {
                NotificationCode.EOnEditPdo,
                NotificationCode.EOnMdpTabChanged,
                NotificationCode.EOnXmlSlaveChanged,
                NotificationCode.EOnDcTabChanged
            });
            AddIfParentPending(NotificationCode.EOnInitCmdTabChanged, new[] {
                NotificationCode.EOnAssignSlot,
                NotificationCode.EOnAssignAndMoveSlot,
                NotificationCode.EOnClearSlot,
                NotificationCode.EOnClearAndMoveSlot,
                NotificationCode.EOnPdoTabChanged,
                NotificationCode.EOnXmlSlaveChanged
            });
            AddIfParentPending(NotificationCode.EOnCoeOdTabChanged, new[] {NotificationCode.EOnInitCmdTabChanged});
            AddIfParentPending(NotificationCode.EOnSoeOdTabChanged, new[] {NotificationCode.EOnInitCmdTabChanged});
            AddIfParentPending(NotificationCode.EOnHcTabChanged, new[] {
                NotificationCode.EOnEditGroup,
                NotificationCode.EOnRemoveGroup
            });
            AddIfParentPending(NotificationCode.EOnVariablesTabChanged, new[] {
                NotificationCode.EOnPdoTabChanged,
                NotificationCode.EOnHcTabChanged
            });
            AddIfParentPending(NotificationCode.EOnSettingsTabChanged, new[] {NotificationCode.EOnVariablesTabChanged});
            AddIfParentPending(NotificationCode.EOnCyclicTasksTabChanged, new[] {
                NotificationCode.EOnSettingsTabChanged,
                NotificationCode.EOnVariablesTabChanged
            });
            AddIfParentPending(NotificationCode.EOnXmlSlaveChanged, new[] {NotificationCode.EOnInitCmdTabChanged});
            AddIfParentPending(NotificationCode.EOnHcTabChanged, new[] {
                NotificationCode.EOnAddGroup,
                NotificationCode.EOnEditGroup,
                NotificationCode.EOnRemoveGroup
            });
            AddIfParentPending(NotificationCode.EOnSlaveCopyTabChanged, new[] {
                NotificationCode.EOnApplySlaveLink,
                NotificationCode.EOnClearSlaveLink
            });
            AddIfParentPending(NotificationCode.EOnGeneralTabChanged, new[] {NotificationCode.EOnAddSlave});
            // Slave add, move, remove, enable or disable, or an EOnHcTabChanged, EOnMdpTabChanged,
            // EOnSlaveCopyTabChanged or EOnGeneralTabChanged that has reached this point, pulls in
            // a tree refresh, which makes Flush pack the whole queue into one notification.
            AddIfParentPending(NotificationCode.EOnUpdateTree, new[] {
                NotificationCode.EOnAddSlave,
                NotificationCode.EOnMoveSlave,
                NotificationCode.EOnRemoveSlave,
                NotificationCode.EOnDisableSlave,
                NotificationCode.EOnEnableSlave,
                NotificationCode.EOnHcTabChanged,
                NotificationCode.EOnMdpTabChanged,
                NotificationCode.EOnSlaveCopyTabChanged,
                NotificationCode.EOnGeneralTabChanged
            });
        }

        private void AddIfParentPending(NotificationCode code, IList<NotificationCode> parents)
        {
            // The code is already pending for this call, so the parents need no scan.
            if (pendingCodes.Contains(code)) {
                return;
            }
            // This snapshot lets the loop add to pendingCodes without enumerating the list it
            // changes. Each matching parent adds the code again, so it can appear more than once;
            // MergeElem still queues it only once.
            NotificationCode[] registeredEvents = pendingCodes.ToArray();
            for (int i = 0; i < registeredEvents.Length; i++) {
                var matcher = new CodeMatcher {Code = registeredEvents[i]};
                if (parents.Any(matcher.Matches)) {
                    pendingCodes.Add(code);
                }
            }
        }

        /// <summary>
        /// Each derived code that is not yet queued is inserted at the front of pendingElems with
        /// null data. Codes that are already queued, including the one just notified, stay as they
        /// are. Because every insert goes to index 0, the derived codes end up ahead of older
        /// entries, in the reverse of the order they were derived.
        /// </summary>
        private void MergePendingCodes()
        {
            foreach (NotificationCode notificationCode in pendingCodes) {
                MergeElem(notificationCode, null);
            }
            pendingCodes.Clear();
        }

        /// <summary>
        /// Finds the first queued element with the same code. A missing code is inserted at the
        /// front with the given data. An existing element gets the new data appended to its own,
        /// which must then be null or a NotificationElem array for the cast to succeed. With null
        /// data, as MergePendingCodes passes, an existing element is left unchanged.
        /// </summary>
        private void MergeElem(NotificationCode code, IEnumerable<NotificationElem> data)
        {
            var matcher = new ElemCodeMatcher {TargetCode = code};
            
            NotificationElem notificationElem = pendingElems.FirstOrDefault(matcher.MatchesCode);

            if (notificationElem == null) {
                pendingElems.Insert(0, new NotificationElem {Code = matcher.TargetCode, Data = data});
                return;
            }
            if (data == null) {
                return;
            }
            var list = new List<NotificationElem>();
            if (notificationElem.Data != null) {
                list.AddRange((NotificationElem[]) notificationElem.Data);
            }
            list.AddRange(data);
            notificationElem.Data = list.ToArray();
        }

        internal void SetSuspended(bool suspended)
        {
            this.suspended = suspended;
            // Suspending only sets the flag. Resuming sends the whole queue, minus any
            // EOnUpdateTree entries, as one tree refresh, even when the queue is empty, in which
            // case the data is an empty array.
            if (!this.suspended) {
                object data = WithoutUpdateTree(pendingElems);
                pendingElems.Clear();
                device.SendGenericNotification(this,
                    new GenericNotificationEventArgs {Code = NotificationCode.EOnUpdateTree, Data = data});
            }
        }

        public void Flush()
        {
            if (suspended) {
                return;
            }
            // An empty queue still produces a tree refresh, but with null data rather than an
            // empty array.
            if (pendingElems.Count == 0) {
                device.SendGenericNotification(this, new GenericNotificationEventArgs
                                                      {
                                                          Code = NotificationCode.EOnUpdateTree
                                                      });
                return;
            }
            // A pending tree refresh absorbs every other element as its data, so the device gets
            // one notification. The refresh entries themselves are filtered out so that none is
            // nested in its own data.
            if (pendingElems.Any((NotificationElem elem) => elem.Code == NotificationCode.EOnUpdateTree)) {
                object data = WithoutUpdateTree(pendingElems);
                pendingElems.Clear();
                device.SendGenericNotification(this, new GenericNotificationEventArgs
                                                      {
                                                          Code = NotificationCode.EOnUpdateTree,
                                                          Data = data
                                                      });
                return;
            }
            // When no refresh is pending, each element is sent separately in queue order, and the
            // queue is cleared only afterwards.
            foreach (NotificationElem notificationElem in pendingElems) {
                device.SendGenericNotification(this, new GenericNotificationEventArgs
                                                      {
                                                          Code = notificationElem.Code,
                                                          Data = notificationElem.Data
                                                      });
            }
            pendingElems.Clear();
        }

        /// <summary>
        /// Used by both Flush and SetSuspended; it returns a new array, so clearing the list
        /// afterwards leaves the sent data intact.
        /// </summary>
        private static NotificationElem[] WithoutUpdateTree(List<NotificationElem> events)
        {
            return events.Where((NotificationElem elem) => elem.Code != NotificationCode.EOnUpdateTree).ToArray();
        }

        /// <summary>
        /// This is the inverse of the tree-refresh packing. It yields the tree code first, followed
        /// by the carried elements. For a tree refresh whose data is not a NotificationElem array,
        /// the result is the tree code alone.
        /// </summary>
        public static NotificationElem[] BuildElems(NotificationCode code, object obj)
        {
            var list = new List<NotificationElem>();
            if (code == NotificationCode.EOnUpdateTree) {
                var array = obj as NotificationElem[];
                list.Add(new NotificationElem {
                                                  Code = code,
                                                  Data = null
                                              });
                // Packed data [A, B] gives [EOnUpdateTree, A, B]; the null data from an
                // empty-queue Flush, or any non-array object, gives [EOnUpdateTree] alone.
                if (array != null) {
                    list.AddRange(array);
                }
            } else {
                // Any other code becomes one element that carries obj unchanged.
                list.Add(new NotificationElem {Code = code, Data = obj});
            }
            return list.ToArray();
        }

        /// <summary>
        /// Holds a code so that Matches can serve as the predicate for Any in AddIfParentPending.
        /// </summary>
        private sealed class CodeMatcher
        {
            public NotificationCode Code;

            public CodeMatcher()
            {
            }

            internal bool Matches(NotificationCode code)
            {
                return code == Code;
            }
        }

        /// <summary>
        /// Holds a code so that MatchesCode can serve as the FirstOrDefault predicate in MergeElem.
        /// </summary>
        private sealed class ElemCodeMatcher
        {
            public NotificationCode TargetCode;

            public ElemCodeMatcher()
            {
            }

            internal bool MatchesCode(NotificationElem elem)
            {
                return elem.Code == TargetCode;
            }
        }
    }
}
