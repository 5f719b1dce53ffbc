/*
 * Holds notification data: event arguments carry a NotificationCode, message strings and an
 * untyped payload, and NotificationElem pairs a code with data and prints as that code.
 */
namespace SeldaLor.UpgradeV30.SeldaLor
{
    using System;

    public class GenericNotificationEventArgs : EventArgs
    {
        public NotificationCode Code { get; set; }
        public string[] Msgs { get; set; }
        public object Data { get; set; }
    }

    public class NotificationElem
    {
        public NotificationCode Code;
        public object Data;

        public override string ToString()
        {
            return Code.ToString();
        }
    }
}
