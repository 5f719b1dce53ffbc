/*
 * Three log levels, implicitly numbered 0 to 2, so EOff is the default.
 */
namespace SeldaLor
{
    public enum ELogLevel
    {
        EOff,
        EError,
        EFull
    }
}
