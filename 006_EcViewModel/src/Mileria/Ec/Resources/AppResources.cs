namespace Mileria.Ec.Resources
{
    /// <summary>
    /// Resource values of this assembly's version information.
    /// </summary>
    internal static class AppResources
    {
        public const string EmptyTitle = "";
    }
}
