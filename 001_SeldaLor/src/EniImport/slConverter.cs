namespace EniImport
{
    /// <summary>
    /// Stands for the string-hiding helper the shipped build called; its text table is not part of
    /// the project. Like the other hidden-string tables, nothing is decoded: the text comes back as
    /// given.
    /// </summary>
    internal static class slConverter
    {
        public static string decodeBase64(string text)
        {
            return text;
        }
    }
}
