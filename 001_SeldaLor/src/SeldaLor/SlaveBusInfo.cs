/*
 * Holds a single system time difference value for one slave.
 */
namespace SeldaLor
{
    public class SlaveBusInfo
    {
        public uint SystemTimeDifference;
    }
}
