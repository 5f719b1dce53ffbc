/*
 * Maps each OptionKind to its notation text from Localization.Messages, returning Oh for any value
 * other than Option1, Option2 or Option3.
 */
using EcResources;

namespace App.Engine
{
	internal static class NotationExtensions
	{
		public static string ToNotation(this OptionKind option)
		{
			switch (option)
			{
				case OptionKind.Option1:
					return Localization.Messages.OG();
				case OptionKind.Option2:
					return Localization.Messages.Og();
				case OptionKind.Option3:
					return Localization.Messages.OH();
				default:
					return Localization.Messages.Oh();
			}
		}
	}
}
