/*
 * Pairs a notification code with an untyped payload; ToString shows only the code.
 */
namespace SeldaLor
{
    public class NotificationElem
    {
        public NotificationCode Code;
        public object Data;

        public override string ToString() {
            return Code.ToString();
        }
    }
}
