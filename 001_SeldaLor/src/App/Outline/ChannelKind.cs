/*
 * Four kinds stored as a byte and numbered 1 to 4, so a zero byte matches no member.
 */
namespace App.Outline
{
    enum ChannelKind : byte
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4
    }
}
