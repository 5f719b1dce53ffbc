/*
 * Event handler signature, with the missing-XML-comment warning 1591 suppressed for this file.
 */
#pragma warning disable 1591

namespace SeldaLor.UpgradeV30.SeldaLor
{
    public delegate void GenericNotificationEventHandler(object sender, GenericNotificationEventArgs e);
}
