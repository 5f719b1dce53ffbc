/*
 * Maps each DateStamp value to display text: three members have their own Messages call and every
 * other value falls to the default branch.
 */
namespace App.Outline
{
    internal static class CategoryExtensions
    {
        public static string ToLabel(this DateStamp stamp)
        {
            switch (stamp)
            {
                case DateStamp.Warning: return Localization.Messages.OG();
                case DateStamp.Failure: return Localization.Messages.Og();
                case DateStamp.Pending: return Localization.Messages.OH();
                default: return Localization.Messages.Oh();
            }
        }
    }
}
