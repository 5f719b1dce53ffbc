/*
 * Converts DataKind values to display text and parses such text back into a DataKind.
 * ToDisplayString picks one Messages call per kind. For T and the six kinds t, U, u, V, v and W,
 * it also places a number taken from the size argument between a prefix text and a closing text.
 * ParseDataKind normalises the input and looks up fixed labels through a hash switch, confirming
 * each hit by string equality. Only after that does it try the prefix and suffix patterns. Both
 * methods use the same Messages calls for each kind, so changing a label on one side without the
 * other breaks the pairing.
 */
using System;

namespace App.Outline
{
    internal static class DataKindExtensions
    {
        /// <summary>
        /// Returns the text for a kind. The size argument is read only by the T case and the six
        /// prefix-and-suffix cases; every other case ignores it.
        /// </summary>
        public static string ToDisplayString(this DataKind kind, int size = 0)
        {
            switch (kind)
            {
                case DataKind.B:
                    return Localization.Messages.eQ();
                case DataKind.b:
                    return Localization.Messages.eq();
                case DataKind.C:
                    return Localization.Messages.eS();
                case DataKind.c:
                    return Localization.Messages.eU();
                case DataKind.D:
                    return Localization.Messages.nQ();
                case DataKind.d:
                    return Localization.Messages.nq();
                case DataKind.E:
                    return Localization.Messages.nR();
                case DataKind.e:
                    return Localization.Messages.nr();
                case DataKind.F:
                    return Localization.Messages.nS();
                case DataKind.f:
                    return Localization.Messages.ns();
                case DataKind.G:
                    return Localization.Messages.nT();
                case DataKind.g:
                    return Localization.Messages.nt();
                case DataKind.H:
                    return Localization.Messages.nU();
                case DataKind.h:
                    return Localization.Messages.nu();
                case DataKind.I:
                    return Localization.Messages.nV();
                case DataKind.i:
                    return Localization.Messages.nv();
                case DataKind.J:
                    return Localization.Messages.eu();
                case DataKind.j:
                    return Localization.Messages.eV();
                case DataKind.K:
                    return Localization.Messages.nW();
                case DataKind.k:
                    return Localization.Messages.ev();
                case DataKind.L:
                    return Localization.Messages.nw();
                case DataKind.l:
                    return Localization.Messages.nX();
                case DataKind.M:
                    return Localization.Messages.nx();
                case DataKind.m:
                    return Localization.Messages.eW();
                case DataKind.N:
                    return Localization.Messages.er();
                case DataKind.n:
                    return Localization.Messages.et();
                case DataKind.O:
                    return Localization.Messages.nY();
                case DataKind.o:
                    return Localization.Messages.eT();
                case DataKind.P:
                    return Localization.Messages.ny();
                case DataKind.p:
                    return Localization.Messages.nZ();
                case DataKind.Q:
                    return Localization.Messages.nz();
                case DataKind.r:
                    return Localization.Messages.ew();
                case DataKind.S:
                    return Localization.Messages.eY();
                case DataKind.s:
                    return Localization.Messages.OA();
                // The number is written as size itself, so size 16 places 16 between the two
                // texts.
                case DataKind.T:
                    return Localization.Messages.Oa()+size+Localization.Messages.KM();
                // These six kinds share the OB prefix and write size-1 rather than size, so size 8
                // yields 7 in the text and the default size 0 yields -1. Only the closing Messages
                // call differs between them.
                case DataKind.t:
                    return Localization.Messages.OB()+(size-1)+Localization.Messages.Ob();
                case DataKind.U:
                    return Localization.Messages.OB()+(size-1)+Localization.Messages.OC();
                case DataKind.u:
                    return Localization.Messages.OB()+(size-1)+Localization.Messages.Oc();
                case DataKind.V:
                    return Localization.Messages.OB()+(size-1)+Localization.Messages.OD();
                case DataKind.v:
                    return Localization.Messages.OB()+(size-1)+Localization.Messages.Od();
                case DataKind.W:
                    return Localization.Messages.OB()+(size-1)+Localization.Messages.OE();
                case DataKind.q:
                    return Localization.Messages.Oe();
                case DataKind.R:
                    return Localization.Messages.OF();
                // Kinds with no case here, A among them, get the fP text, which ParseDataKind
                // never compares against.
                default:
                    return Localization.Messages.fP();
            }
        }
        
        /// <summary>
        /// Text that matches no fixed label and no pattern yields DataKind.A. That is the same
        /// result as rejected empty input, so the return value alone cannot tell the two apart.
        /// </summary>
        public static DataKind ParseDataKind(this DataKind kind, string text)
        {
            // Parsing stops with DataKind.A whenever the assertion call returns true; otherwise
            // the text is normalised and matched.
            if (EcResources.Logger.InternalError.Assert(!string.IsNullOrEmpty(text), Localization.Messages.Of())) return DataKind.A;
            // Trimming and upper-casing make ' abc ' and 'ABC' equivalent. The comparisons below
            // use ordinal ==, so a label can only match if its text is already upper-case with no
            // outer spaces.
            text = text.Trim().ToUpper();
            // The hash lets the switch jump to at most one candidate label before any string
            // comparison is made.
            var s_ = Topology.NameHash.Compute(text);
            // Each case confirms its hit with an exact string comparison, because different texts
            // can share a hash. A failed comparison breaks out to the pattern checks below instead
            // of returning.
            switch (s_)
            {
                // Each constant must equal NameHash.Compute of the matching label text. A constant
                // that no longer matches its label makes that label unreachable here.
                case 2991499325u:
                    if (text == Localization.Messages.eQ())
                        return DataKind.B;
                    break;
                case 3850499664u:
                    if (text == Localization.Messages.eq())
                        return DataKind.b;
                    break;
                case 225828767u:
                    if (text == Localization.Messages.eS())
                        return DataKind.C;
                    break;
                case 1828839741u:
                    if (text == Localization.Messages.eU())
                        return DataKind.c;
                    break;
                case 3639178927u:
                    if (text == Localization.Messages.nQ())
                        return DataKind.D;
                    break;
                case 2895567539u:
                    if (text == Localization.Messages.nq())
                        return DataKind.d;
                    break;
                case 2912345158u:
                    if (text == Localization.Messages.nR())
                        return DataKind.E;
                    break;
                case 2929122777u:
                    if (text == Localization.Messages.nr())
                        return DataKind.e;
                    break;
                case 2945900396u:
                    if (text == Localization.Messages.nS())
                        return DataKind.F;
                    break;
                case 2962678015u:
                    if (text == Localization.Messages.ns())
                        return DataKind.f;
                    break;
                case 2979455634u:
                    if (text == Localization.Messages.nT())
                        return DataKind.G;
                    break;
                case 2996233253u:
                    if (text == Localization.Messages.nt())
                        return DataKind.g;
                    break;
                case 3013010872u:
                    if (text == Localization.Messages.nU())
                        return DataKind.H;
                    break;
                case 1452339489u:
                    if (text == Localization.Messages.nu())
                        return DataKind.h;
                    break;
                case 3675583552u:
                    if (text == Localization.Messages.nV())
                        return DataKind.I;
                    break;
                case 3608178886u:
                    if (text == Localization.Messages.nv())
                        return DataKind.i;
                    break;
                case 1657016443u:
                    if (text == Localization.Messages.eu())
                        return DataKind.J;
                    break;
                case 3636696446u:
                    if (text == Localization.Messages.eV())
                        return DataKind.j;
                    break;
                case 2079741104u:
                    if (text == Localization.Messages.nW())
                        return DataKind.K;
                    break;
                case 843930396u:
                    if (text == Localization.Messages.ev())
                        return DataKind.k;
                    break;
                case 334574538u:
                    if (text == Localization.Messages.nw())
                        return DataKind.L;
                    break;
                case 200353586u:
                    if (text == Localization.Messages.nX())
                        return DataKind.l;
                    break;
                case 2146704485u:
                    if (text == Localization.Messages.nx())
                        return DataKind.M;
                    break;
                case 70147748u:
                    if (text == Localization.Messages.eW())
                        return DataKind.m;
                    break;
                case 3275176202u:
                    if (text == Localization.Messages.er())
                        return DataKind.N;
                    break;
                case 159923297u:
                    if (text == Localization.Messages.et())
                        return DataKind.n;
                    break;
                case 2487630119u:
                    if (text == Localization.Messages.nY())
                        return DataKind.O;
                    break;
                case 1573693125u:
                    if (text == Localization.Messages.eT())
                        return DataKind.o;
                    break;
                case 474713197u:
                    if (text == Localization.Messages.ny())
                        return DataKind.P;
                    break;
                case 340492245u:
                    if (text == Localization.Messages.nZ())
                        return DataKind.p;
                    break;
                case 2487777214u:
                    if (text == Localization.Messages.nz())
                        return DataKind.Q;
                    break;
                case 1304538349u:
                    if (text == Localization.Messages.ew())
                        return DataKind.r;
                    break;
                case 3560013981u:
                    if (text == Localization.Messages.eY())
                        return DataKind.S;
                    break;
                case 1711226743u:
                    if (text == Localization.Messages.OA())
                        return DataKind.s;
                    break;
                case 1338667225u:
                    if (text == Localization.Messages.Oe())
                        return DataKind.q;
                    break;
                case 724871814u:
                    if (text == Localization.Messages.OF())
                        return DataKind.R;
                    break;
            }

            // The pattern checks run only after every fixed label has failed. T needs only its
            // prefix, so any number after the Oa text is accepted and is neither parsed nor
            // returned. The trailing KM text written by ToDisplayString is not checked.
            if (text.StartsWith(Localization.Messages.Oa()))
                return DataKind.T;
            // The remaining six kinds share the OB prefix and are told apart by their closing text
            // alone. The number between is ignored, so text built with size 8 parses the same as
            // text built with size 2. The first matching check wins, and because the T check runs
            // earlier, text starting with the Oa text is returned as T even if it would also fit
            // one of these patterns.
            if (text.StartsWith(Localization.Messages.OB()) && text.EndsWith(Localization.Messages.Ob()))
                return DataKind.t;
            if (text.StartsWith(Localization.Messages.OB()) && text.EndsWith(Localization.Messages.OC()))
                return DataKind.U;
            if (text.StartsWith(Localization.Messages.OB()) && text.EndsWith(Localization.Messages.Oc()))
                return DataKind.u;
            if (text.StartsWith(Localization.Messages.OB()) && text.EndsWith(Localization.Messages.OD()))
                return DataKind.V;
            if (text.StartsWith(Localization.Messages.OB()) && text.EndsWith(Localization.Messages.Od()))
                return DataKind.v;
            if (text.StartsWith(Localization.Messages.OB()) && text.EndsWith(Localization.Messages.OE()))
                return DataKind.W;

            // Reached when nothing matched, including text that has the OB prefix but an unknown
            // closing text.
            return DataKind.A;
        }
    }
}
