/*
 * A byte of bit flags that uses all eight bits, one bit for each member, so members combine with
 * |.
 */
using System;

namespace App.Outline
{
    [Flags]
    enum AccessFlags : byte
    {
        Read = 1,
        Write = 2,
        Execute = 4,
        Delete = 8,
        Admin = 16,
        Audit = 32,
        Hidden = 64,
        Special = 128
    }
}
