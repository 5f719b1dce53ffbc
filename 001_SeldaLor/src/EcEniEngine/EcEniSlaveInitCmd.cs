/*
 * Models one slave init command as a list of state transitions, a data byte array and a comment,
 * and renders it as text for display and hashing through EcListHelper's item interface.
 * ETransitionHelper maps each transition to a resource string with GetName and maps such a string
 * back with Parse, which first switches on a hash of the text and then confirms an exact string
 * match. TransitionToStr joins the names of a command's transitions, and both ToListItem and
 * ToHashItem build on it. Subclasses such as the EoE init command can therefore override either
 * method and still fall back to the base text.
 */
namespace EcEniEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Topology;
    using ResourceStrings = SeldaLor.AppStrings.ResourceStrings;

    public class EcEniSlaveInitCmd : EcListHelper.IItem
    {
        /// <summary>
        /// Command kinds with fixed numeric values 0 to 3.
        /// </summary>
        public enum EType
        {
            ECoe = 0,
            EAoe = 1,
            EFoe = 2,
            EEoe = 3
        }

        /// <summary>
        /// EcEniSlaveEoe.Read casts page values to this type, so these numbers must stay fixed.
        /// EUndef is 0, which is also the default of an unset value and what Parse returns for
        /// unrecognized text.
        /// </summary>
        public enum ETransition
        {
            EUndef = 0x0,
            InitToPreOp = 0x1,
            PreOpToSafeOp = 0x2,
            PreOpToInit = 0x3,
            SafeOpToPreOp = 0x4,
            SafeOpToOp = 0x5,
            SafeOpToInit = 0x6,
            OpToSafeOp = 0x7,
            OpToPreOp = 0x8,
            OpToInit = 0x9,
            InitToBootstrap = 0xA,
            BootstrapToInit = 0xB,
            InitToInit = 0xC,
            PreOpToPreOp = 0xD,
            SafeOpToSafeOp = 0xE
        }

        /// <summary>
        /// Created empty by the constructor but publicly settable, so it may become null;
        /// TransitionToStr returns null in that case.
        /// </summary>
        public List<ETransition> Transition { get; set; }
        public byte[] Data { get; set; }
        public string Comment { get; set; }

        public EcEniSlaveInitCmd()
        {
            Transition = new List<ETransition>();
        }

        /// <summary>
        /// Folds the transitions from left to right, appending each GetName result to the running
        /// text with nothing inserted between them. An empty list yields just the seed string, and
        /// a null list yields null.
        /// </summary>
        public static String TransitionToStr(List<ETransition> transition)
        {
            return transition == null ? null : transition.Aggregate(ResourceStrings.N(), (text, item) => text + ETransitionHelper.GetName(item));
        }

        public virtual string ToListItem()
        {
            // Label layout: the joined transition names, a JF separator, the data as hex, another
            // JF, then the comment, or the N string when the comment is null or empty.
            return (ResourceStrings.N() + TransitionToStr(Transition) + ResourceStrings.JF() + ValueConverter.ToHexString(Data) + ResourceStrings.JF()) + (String.IsNullOrEmpty(Comment) ? ResourceStrings.N() : Comment);
        }

        public virtual int ToHashItem()
        {
            // Uses the same pieces as ToListItem but without the separators, hashed with
            // string.GetHashCode, so a change to the transitions, data or comment normally changes
            // the value.
            return (ResourceStrings.N() + TransitionToStr(Transition) + ValueConverter.ToHexString(Data) + (String.IsNullOrEmpty(Comment) ? ResourceStrings.N() : Comment)).GetHashCode();
        }

        public override string ToString()
        {
            // Returns the comment, which is null for a command whose comment was never set.
            return Comment;
        }

        public class ETransitionHelper
        {
            /// <summary>
            /// One resource string per named transition; EUndef and any number outside the enum
            /// fall through to the default string.
            /// </summary>
            public static String GetName(EcEniSlaveInitCmd.ETransition input)
            {
                switch (input)
                {
                    case ETransition.InitToPreOp:
                        {
                            return ResourceStrings.jt();
                        }

                    case ETransition.PreOpToSafeOp:
                        {
                            return ResourceStrings.jU();
                        }

                    case ETransition.PreOpToInit:
                        {
                            return ResourceStrings.Uc();
                        }

                    case ETransition.SafeOpToPreOp:
                        {
                            return ResourceStrings.UD();
                        }

                    case ETransition.SafeOpToOp:
                        {
                            return ResourceStrings.ju();
                        }

                    case ETransition.SafeOpToInit:
                        {
                            return ResourceStrings.Ud();
                        }

                    case ETransition.OpToSafeOp:
                        {
                            return ResourceStrings.UE();
                        }

                    case ETransition.OpToPreOp:
                        {
                            return ResourceStrings.la();
                        }

                    case ETransition.OpToInit:
                        {
                            return ResourceStrings.Ue();
                        }

                    case ETransition.InitToBootstrap:
                        {
                            return ResourceStrings.UF();
                        }

                    case ETransition.BootstrapToInit:
                        {
                            return ResourceStrings.Uf();
                        }

                    case ETransition.InitToInit:
                        {
                            return ResourceStrings.UG();
                        }

                    case ETransition.PreOpToPreOp:
                        {
                            return ResourceStrings.Ug();
                        }

                    case ETransition.SafeOpToSafeOp:
                        {
                            return ResourceStrings.UH();
                        }

                    default:
                        return ResourceStrings.SD();
                }
            }

            public static EcEniSlaveInitCmd.ETransition Parse(string value)
            {
                // Narrows the candidates by hash first. Each case then compares the text with the
                // exact string GetName returns for its transition, so a string whose hash collides
                // with a case still fails the equality check.
                uint hash = NameHash.Compute(value);

                switch (hash)
                {
                    case 1793657564u:
                        {
                            if (value == ResourceStrings.jt()) return ETransition.InitToPreOp;
                            break;
                        }

                    case 1040194900u:
                        {
                            if (value == ResourceStrings.jU()) return ETransition.PreOpToSafeOp;
                            break;
                        }

                    case 671087282u:
                        {
                            if (value == ResourceStrings.Uc()) return ETransition.PreOpToInit;
                            break;
                        }

                    case 1728224374u:
                        {
                            if (value == ResourceStrings.UD()) return ETransition.SafeOpToPreOp;
                            break;
                        }

                    case 1644336279u:
                        {
                            if (value == ResourceStrings.ju()) return ETransition.SafeOpToOp;
                            break;
                        }

                    case 1610781041u:
                        {
                            if (value == ResourceStrings.Ud()) return ETransition.SafeOpToInit;
                            break;
                        }

                    case 2112138135u:
                        {
                            if (value == ResourceStrings.UE()) return ETransition.OpToSafeOp;
                            break;
                        }

                    case 2128915754u:
                        {
                            if (value == ResourceStrings.la()) return ETransition.OpToPreOp;
                            break;
                        }

                    case 2279914325u:
                        {
                            if (value == ResourceStrings.Ue()) return ETransition.OpToInit;
                            break;
                        }

                    case 1558770898u:
                        {
                            if (value == ResourceStrings.UF()) return ETransition.InitToBootstrap;
                            break;
                        }

                    case 601711140u:
                        {
                            if (value == ResourceStrings.Uf()) return ETransition.BootstrapToInit;
                            break;
                        }

                    case 1676214231u:
                        {
                            if (value == ResourceStrings.UG()) return ETransition.InitToInit;
                            break;
                        }

                    case 1090527757u:
                        {
                            if (value == ResourceStrings.Ug()) return ETransition.PreOpToPreOp;
                            break;
                        }

                    case 1711446755u:
                        {
                            if (value == ResourceStrings.UH()) return ETransition.SafeOpToSafeOp;
                            break;
                        }
                }

                // Reached when no case both matches the hash and equals that transition's name.
                return ETransition.EUndef;
            }
        }
    }
}
