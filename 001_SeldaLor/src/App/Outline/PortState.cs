/*
 * Three ushort-backed codes with the fixed values 288, 304 and 308.
 */
namespace App.Outline
{
    internal enum PortState : ushort
    {
        First = 288,
        Second = 304,
        Third = 308
    }
}
