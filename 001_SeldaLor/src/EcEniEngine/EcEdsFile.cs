namespace EcEniEngine
{
    /// <summary>
    /// A CANopen electronic data sheet (EDS) of a device behind an EL6752 gateway; the gateway
    /// slaves carry it along with their settings.
    /// </summary>
    public class EcEdsFile
    {
    }
}
