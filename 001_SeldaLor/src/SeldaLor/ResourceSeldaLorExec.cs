namespace SeldaLor
{
    /// <summary>
    /// Catalog group names of the CANopen gateway devices; each returns its own name.
    /// </summary>
    public static class ResourceSeldaLorExec
    {
        public static string GroupFilter => nameof(GroupFilter);
        public static string GroupInputs => nameof(GroupInputs);
        public static string GroupNode => nameof(GroupNode);
        public static string GroupPdo => nameof(GroupPdo);
        public static string GroupSdo => nameof(GroupSdo);
    }

    /// <summary>
    /// Texts of the gateway configuration; formats carry the placeholders their callers fill.
    /// </summary>
    public static class EcGuiResources
    {
        public static string EC_GUI_CFG_TAGATEWAYMDP_COMBOBOXMODULENAME_DEFAULT => nameof(EC_GUI_CFG_TAGATEWAYMDP_COMBOBOXMODULENAME_DEFAULT) + " {0} {1}";
    }
}
