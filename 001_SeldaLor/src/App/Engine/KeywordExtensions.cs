/*
 * Converts RegisterKind values to keyword text and back. ToKeyword picks a message from
 * Localization.Messages for each kind. For Register36 through Register42 it builds the text from a
 * prefix, a number derived from index, and a suffix. ParseKeyword reverses this: it trims and
 * upper-cases the input, tries exact matches through a hash switch, then falls back to prefix and
 * suffix tests for the numbered forms. The number inside a numbered keyword is not read back, so a
 * round trip keeps the kind but loses the index.
 */
using EcResources;

namespace App.Engine
{
	/// <summary>
	/// Both methods take their text from Localization.Messages, so each kind must use the same
	/// messages in both switches for parsing to undo formatting.
	/// </summary>
	internal static class KeywordExtensions
	{
		/// <summary>
		/// Returns the message text for kind; index is used only by Register36 through Register42
		/// and has no effect for any other kind.
		/// </summary>
		public static string ToKeyword(this RegisterKind kind, int index = 0)
		{
			switch (kind)
			{
				// Register2 through Register35 each map to one fixed message with no number, and
				// ParseKeyword compares against these same messages in its exact-match cases.
				case RegisterKind.Register2:
					return Localization.Messages.eQ();
				case RegisterKind.Register3:
					return Localization.Messages.eq();
				case RegisterKind.Register4:
					return Localization.Messages.eS();
				case RegisterKind.Register5:
					return Localization.Messages.eU();
				case RegisterKind.Register6:
					return Localization.Messages.nQ();
				case RegisterKind.Register7:
					return Localization.Messages.nq();
				case RegisterKind.Register8:
					return Localization.Messages.nR();
				case RegisterKind.Register9:
					return Localization.Messages.nr();
				case RegisterKind.Register10:
					return Localization.Messages.nS();
				case RegisterKind.Register11:
					return Localization.Messages.ns();
				case RegisterKind.Register12:
					return Localization.Messages.nT();
				case RegisterKind.Register13:
					return Localization.Messages.nt();
				case RegisterKind.Register14:
					return Localization.Messages.nU();
				case RegisterKind.Register15:
					return Localization.Messages.nu();
				case RegisterKind.Register16:
					return Localization.Messages.nV();
				case RegisterKind.Register17:
					return Localization.Messages.nv();
				case RegisterKind.Register18:
					return Localization.Messages.eu();
				case RegisterKind.Register19:
					return Localization.Messages.eV();
				case RegisterKind.Register20:
					return Localization.Messages.nW();
				case RegisterKind.Register21:
					return Localization.Messages.ev();
				case RegisterKind.Register22:
					return Localization.Messages.nw();
				case RegisterKind.Register23:
					return Localization.Messages.nX();
				case RegisterKind.Register24:
					return Localization.Messages.nx();
				case RegisterKind.Register25:
					return Localization.Messages.eW();
				case RegisterKind.Register26:
					return Localization.Messages.er();
				case RegisterKind.Register27:
					return Localization.Messages.et();
				case RegisterKind.Register28:
					return Localization.Messages.nY();
				case RegisterKind.Register29:
					return Localization.Messages.eT();
				case RegisterKind.Register30:
					return Localization.Messages.ny();
				case RegisterKind.Register31:
					return Localization.Messages.nZ();
				case RegisterKind.Register32:
					return Localization.Messages.nz();
				case RegisterKind.Register33:
					return Localization.Messages.ew();
				case RegisterKind.Register34:
					return Localization.Messages.eY();
				case RegisterKind.Register35:
					return Localization.Messages.OA();
				case RegisterKind.Register36:
					// Register36 inserts index unchanged between the Oa and KM messages, so index
					// 5 gives Oa + "5" + KM.
					return Localization.Messages.Oa() + index + Localization.Messages.KM();
				case RegisterKind.Register37:
					// Register37 through Register42 share the OB prefix and print index - 1, so
					// index 3 gives OB + "2" + Ob; only the suffix tells these six kinds apart,
					// and ParseKeyword relies on that.
					return Localization.Messages.OB() + (index - 1) + Localization.Messages.Ob();
				case RegisterKind.Register38:
					return Localization.Messages.OB() + (index - 1) + Localization.Messages.OC();
				case RegisterKind.Register39:
					return Localization.Messages.OB() + (index - 1) + Localization.Messages.Oc();
				case RegisterKind.Register40:
					return Localization.Messages.OB() + (index - 1) + Localization.Messages.OD();
				case RegisterKind.Register41:
					return Localization.Messages.OB() + (index - 1) + Localization.Messages.Od();
				case RegisterKind.Register42:
					return Localization.Messages.OB() + (index - 1) + Localization.Messages.OE();
				// Register0, Register1 and any kind not listed here fall through to the fP
				// message.
				default:
					return Localization.Messages.fP();
			}
		}

		/// <summary>
		/// Returns the kind whose keyword matches the text, or Register0 when none does.
		/// </summary>
		public static RegisterKind ParseKeyword(this RegisterKind kind, string keyword)
		{
			// When the Assert call on the non-empty condition returns true, Register0 is returned
			// before the keyword is trimmed or hashed.
			if (EcResources.Logger.InternalError.Assert(!string.IsNullOrEmpty(keyword), Localization.Messages.Qj()))
			{
				return RegisterKind.Register0;
			}

			// Trimming and upper-casing with the current culture let " abc " and "Abc" reach the
			// same comparisons; a match still needs the message text itself to equal that
			// upper-case form.
			keyword = keyword.Trim().ToUpper();

			// The hash of the normalized keyword selects at most one candidate case. Each case
			// still compares the full string, so a different keyword with the same hash breaks out
			// of the switch and goes on to the prefix tests instead of returning a wrong kind.
			switch (Topology.NameHash.Compute(keyword))
			{
				case 2991499325:
					if (keyword == Localization.Messages.eQ()) return RegisterKind.Register2;
					break;

				case 3850499664:
					if (keyword == Localization.Messages.eq()) return RegisterKind.Register3;
					break;

				case 225828767:
					if (keyword == Localization.Messages.eS()) return RegisterKind.Register4;
					break;

				case 1828839741:
					if (keyword == Localization.Messages.eU()) return RegisterKind.Register5;
					break;

				case 3639178927:
					if (keyword == Localization.Messages.nQ()) return RegisterKind.Register6;
					break;

				case 2895567539:
					if (keyword == Localization.Messages.nq()) return RegisterKind.Register7;
					break;

				case 2912345158:
					if (keyword == Localization.Messages.nR()) return RegisterKind.Register8;
					break;

				case 2929122777:
					if (keyword == Localization.Messages.nr()) return RegisterKind.Register9;
					break;

				case 2945900396:
					if (keyword == Localization.Messages.nS()) return RegisterKind.Register10;
					break;

				case 2962678015:
					if (keyword == Localization.Messages.ns()) return RegisterKind.Register11;
					break;

				case 2979455634:
					if (keyword == Localization.Messages.nT()) return RegisterKind.Register12;
					break;

				case 2996233253:
					if (keyword == Localization.Messages.nt()) return RegisterKind.Register13;
					break;

				case 3013010872:
					if (keyword == Localization.Messages.nU()) return RegisterKind.Register14;
					break;

				case 1452339489:
					if (keyword == Localization.Messages.nu()) return RegisterKind.Register15;
					break;

				case 3675583552:
					if (keyword == Localization.Messages.nV()) return RegisterKind.Register16;
					break;

				case 3608178886:
					if (keyword == Localization.Messages.nv()) return RegisterKind.Register17;
					break;

				case 1657016443:
					if (keyword == Localization.Messages.eu()) return RegisterKind.Register18;
					break;

				case 3636696446:
					if (keyword == Localization.Messages.eV()) return RegisterKind.Register19;
					break;

				case 2079741104:
					if (keyword == Localization.Messages.nW()) return RegisterKind.Register20;
					break;

				case 843930396:
					if (keyword == Localization.Messages.ev()) return RegisterKind.Register21;
					break;

				case 334574538:
					if (keyword == Localization.Messages.nw()) return RegisterKind.Register22;
					break;

				case 200353586:
					if (keyword == Localization.Messages.nX()) return RegisterKind.Register23;
					break;

				case 2146704485:
					if (keyword == Localization.Messages.nx()) return RegisterKind.Register24;
					break;

				case 70147748:
					if (keyword == Localization.Messages.eW()) return RegisterKind.Register25;
					break;

				case 3275176202:
					if (keyword == Localization.Messages.er()) return RegisterKind.Register26;
					break;

				case 159923297:
					if (keyword == Localization.Messages.et()) return RegisterKind.Register27;
					break;

				case 2487630119:
					if (keyword == Localization.Messages.nY()) return RegisterKind.Register28;
					break;

				case 1573693125:
					if (keyword == Localization.Messages.eT()) return RegisterKind.Register29;
					break;

				case 474713197:
					if (keyword == Localization.Messages.ny()) return RegisterKind.Register30;
					break;

				case 340492245:
					if (keyword == Localization.Messages.nZ()) return RegisterKind.Register31;
					break;

				case 2487777214:
					if (keyword == Localization.Messages.nz()) return RegisterKind.Register32;
					break;

				case 1304538349:
					if (keyword == Localization.Messages.ew()) return RegisterKind.Register33;
					break;

				case 3560013981:
					if (keyword == Localization.Messages.eY()) return RegisterKind.Register34;
					break;

				case 1711226743:
					if (keyword == Localization.Messages.OA()) return RegisterKind.Register35;
					break;
			}

			// These tests are reached only when no exact match was found. Register36 is decided by
			// the Oa prefix alone: the KM suffix and the digits are not checked. This test runs
			// before the OB tests, so text starting with Oa always becomes Register36.
			if (keyword.StartsWith(Localization.Messages.Oa()))
			{
				return RegisterKind.Register36;
			}
			else if (keyword.StartsWith(Localization.Messages.OB()) && keyword.EndsWith(Localization.Messages.Ob()))
			{
				// Each OB branch needs both the prefix and its own suffix. The branches are tried
				// in the order Ob, OC, Oc, OD, Od, OE, and the first that fits wins; the text
				// between prefix and suffix is not checked.
				return RegisterKind.Register37;
			}
			else if (keyword.StartsWith(Localization.Messages.OB()) && keyword.EndsWith(Localization.Messages.OC()))
			{
				return RegisterKind.Register38;
			}
			else if (keyword.StartsWith(Localization.Messages.OB()) && keyword.EndsWith(Localization.Messages.Oc()))
			{
				return RegisterKind.Register39;
			}
			else if (keyword.StartsWith(Localization.Messages.OB()) && keyword.EndsWith(Localization.Messages.OD()))
			{
				return RegisterKind.Register40;
			}
			else if (keyword.StartsWith(Localization.Messages.OB()) && keyword.EndsWith(Localization.Messages.Od()))
			{
				return RegisterKind.Register41;
			}
			else if (keyword.StartsWith(Localization.Messages.OB()) && keyword.EndsWith(Localization.Messages.OE()))
			{
				return RegisterKind.Register42;
			}
			else
			{
				// Text that fits neither an exact keyword nor a numbered pattern yields Register0,
				// the same value returned for empty input, so the result alone does not show which
				// case occurred.
				return RegisterKind.Register0;
			}
		}
	} // class KeywordExtensions
} // namespace App.Engine
