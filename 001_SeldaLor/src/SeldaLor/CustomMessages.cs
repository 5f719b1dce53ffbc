namespace SeldaLor
{
    /// <summary>
    /// Assertion texts built from a name and a rule.
    /// </summary>
    public static class CustomMessages
    {
        public static string Create(string label, string permission)
        {
            return string.Concat(label, " ", permission);
        }
    }

    /// <summary>
    /// Names of checked arguments and members; each returns its own name.
    /// </summary>
    public static class Labels
    {
        public static string ArgModuleEntry => nameof(ArgModuleEntry);
        public static string ArgSlot => nameof(ArgSlot);
        public static string MemberSlave => nameof(MemberSlave);
        public static string ParamModuleEntry => nameof(ParamModuleEntry);
        public static string ParamSlave => nameof(ParamSlave);
        public static string ParamSlot => nameof(ParamSlot);
    }

    /// <summary>
    /// Rules of checked arguments; each returns its own name.
    /// </summary>
    public static class Permissions
    {
        public static string MayNotBeNull => nameof(MayNotBeNull);
    }
}
