/*
 * Holds assembly metadata strings as compile-time constants. Version and FileVersion are written
 * in different formats, and Title is empty.
 */
using System.Resources;

namespace Mileria.Version
{
    internal static class AppVersion
    {
        internal const string Title = "";
    internal const string Company = "Northwind Automation Works";
    internal const string Product = "EtherCAT Configuration";
    internal const string Copyright = "Copyright(C) 2024 Northwind Automation Works";
    internal const string Version = "1.2.0.1";
    internal const string FileVersion = "1.02.0.1";
    }
}
