/* Generated file. Do not edit. */

namespace Mileria.Version
{
  static class AppVersion
  {
    internal const string Title = "";
    internal const string Company = "Sample Industries Ltd.";
    internal const string Product = "EtherCAT Configuration";
    internal const string Copyright = "Copyright(C) 2024 Sample Industries Ltd.";
    internal const string Version = "1.2.0.1";
    internal const string FileVersion = "1.02.0.1";
  }
}
