/*
 * Maps a SourceKind to its XML value string from Messages. Source1 to Source4 each have their own
 * string, and any other value falls to the default string.
 */
using Messages = Localization.Messages;

namespace Topology {
	internal static class EnumExtensions {
		public static string ToXmlName(this SourceKind sourceKind) {
			switch (sourceKind) {
				case SourceKind.Source1:
					return Messages.Source1Value();
				case SourceKind.Source2:
					return Messages.Source2Value();
				case SourceKind.Source3:
					return Messages.Source3Value();
				case SourceKind.Source4:
					return Messages.Source4Value();
				default:
					return Messages.DefaultSourceValue();
			}
		}
	}
}
