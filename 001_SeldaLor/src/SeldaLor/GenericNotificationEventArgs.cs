/*
 * Event data carrying a notification code, an untyped payload and message strings.
 */
using System;

namespace SeldaLor
{
    public class GenericNotificationEventArgs : EventArgs
    {
        #region PUBLIC PROPERTIES
        public NotificationCode Code { get; set; }
        public object Data { get; set; }
        public string[] Msgs { get; set; }
        #endregion
    }
}
