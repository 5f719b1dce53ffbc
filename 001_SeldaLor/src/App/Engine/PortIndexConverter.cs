/*
 * Maps ResultKind positions and PhaseKind kinds to localized texts and one-letter codes, and
 * converts between ResultKind positions and ChannelKind channels. The text and code methods run a
 * range check through the internal-error logger before their switch. ToPortIndex and ToPosition
 * pair Result2 with Channel1, Result3 with Channel2 and Result4 with Channel0, and any other
 * channel maps back to Result0.
 */
using Localization;

namespace App.Engine
{
	internal static class PortIndexConverter
	{
		public static string GetPositionText(this ResultKind position)
		{
			// The check's result is not used here, so when the call returns the switch still runs;
			// positions other than Result2 to Result5 get the default text.
			EcResources.Logger.InternalError.AssertArgument((int)position >= 10 && (int)position <= 187, Messages.Pu());
			switch (position)
			{
			case ResultKind.Result2:
				return Messages.Kw();
			case ResultKind.Result3:
				return Messages.KX();
			case ResultKind.Result4:
				return Messages.Kx();
			case ResultKind.Result5:
				return Messages.PV();
			default:
				return Messages.KW();
			}
		}

		public static string GetPositionDescription(this ResultKind position)
		{
			return Messages.Pv() + position.GetPositionText();
		}

		public static string GetKindName(this PhaseKind kind)
		{
			EcResources.Logger.InternalError.AssertArgument((int)kind >= 0 && (int)kind <= 4, Messages.PW());
			switch (kind)
			{
			case PhaseKind.Phase1:
				return Messages.Pw();
			case PhaseKind.Phase2:
				return Messages.PX();
			case PhaseKind.Phase3:
				return Messages.Px();
			case PhaseKind.Phase4:
				return Messages.PY();
			default:
				return Messages.Py();
			}
		}

		/// <summary>
		/// Phase3 and any kind other than Phase1, Phase2 and Phase4 yield a space, which
		/// PortPhysicsString.ToCode trims when it ends the code.
		/// </summary>
		public static char GetKindCode(this PhaseKind kind)
		{
			EcResources.Logger.InternalError.AssertArgument((int)kind >= 0 && (int)kind <= 4, Messages.PZ());
			switch (kind)
			{
			case PhaseKind.Phase1:
				return 'K';
			case PhaseKind.Phase2:
				return 'Y';
			case PhaseKind.Phase4:
				return 'H';
			default:
				return ' ';
			}
		}

		/// <summary>
		/// Any position other than Result2 and Result3 becomes Channel0, so ToPosition turns it
		/// back into Result4.
		/// </summary>
		public static ChannelKind ToPortIndex(this ResultKind position)
		{
			EcResources.Logger.InternalError.AssertArgument((int)position >= 11 && (int)position <= 13, Messages.Pz());
			switch (position)
			{
			case ResultKind.Result2:
				return ChannelKind.Channel1;
			case ResultKind.Result3:
				return ChannelKind.Channel2;
			default:
				return ChannelKind.Channel0;
			}
		}

		public static ResultKind ToPosition(this ChannelKind channel)
		{
			switch (channel)
			{
			case ChannelKind.Channel1:
				return ResultKind.Result2;
			case ChannelKind.Channel2:
				return ResultKind.Result3;
			case ChannelKind.Channel0:
				return ResultKind.Result4;
			default:
				return ResultKind.Result0;
			}
		}
	}
}
