namespace EcResources.Properties
{
    /// <summary>
    /// Resource texts of the slave tree nodes; each returns its own name.
    /// </summary>
    public static class Resources
    {
        public static string EcSlTrNodeFlatten => nameof(EcSlTrNodeFlatten);
        public static string EcSlTrNodeView => nameof(EcSlTrNodeView);
        public static string NullPointer => nameof(NullPointer);
    }

    /// <summary>
    /// Names of the CAN gateway devices; each returns its own name.
    /// </summary>
    public static class Strings
    {
        public static string EcGatewayEl67520010Module_Name => nameof(EcGatewayEl67520010Module_Name);
        public static string EcGatewayEl67520010Slave_Name => nameof(EcGatewayEl67520010Slave_Name);
        public static string EcGatewayEl67520010_TreeName => nameof(EcGatewayEl67520010_TreeName);
        public static string EcGatewayModule_Name => nameof(EcGatewayModule_Name);
        public static string EcGatewayModule_TreeName => nameof(EcGatewayModule_TreeName);
        public static string EcGatewayModule_TreeName2 => nameof(EcGatewayModule_TreeName2);
        public static string Error_InvalidParameter => nameof(Error_InvalidParameter);
    }
}
