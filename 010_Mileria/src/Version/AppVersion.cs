namespace Mileria.Version
{
  /// <summary>
  /// Version infotmation
  /// </summary>
  static class AppVersion
  {
     /// <summary>
     /// Title
     /// </summary>
     internal const string Title = @"";

     /// <summary>
     /// Company
     /// </summary>
     internal const string Company = @"EXAMPLE INDUSTRIES CORPORATION";

     /// <summary>
     /// Product
     /// </summary>
     internal const string Product = @"EtherCAT Configuration";

     /// <summary>
     /// Copyright
     /// </summary>
     internal const string Copyright = @"Copyright(C) 2024 EXAMPLE INDUSTRIES CORPORATION";

     /// <summary>
     /// Version
     /// </summary>
     internal const string Version = @"1.2.0.1";

     /// <summary>
     /// FileVersion
     /// </summary>
     internal const string FileVersion = @"1.02.0.1";
  }
}
