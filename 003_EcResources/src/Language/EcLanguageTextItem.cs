namespace EcResources.Language
{
    /// <summary>
    /// One translated text. Items the indexer creates for unknown ids carry only Text.
    /// </summary>
    public class EcLanguageTextItem
    {
        /// <summary>
        /// Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Text
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Tooltip
        /// </summary>
        public string Tooltip { get; set; }

        /// <summary>
        /// TooltipCaption
        /// </summary>
        public string TooltipCaption { get; set; }
    }
}
