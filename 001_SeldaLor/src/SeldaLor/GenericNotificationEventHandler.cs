/*
 * Event handler signature taking a sender and GenericNotificationEventArgs and returning nothing.
 */
namespace SeldaLor
{
    public delegate void GenericNotificationEventHandler(object sender, GenericNotificationEventArgs e);
}
