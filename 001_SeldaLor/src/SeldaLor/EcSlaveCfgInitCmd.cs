/*
 * Holds one slave init command: the state transitions it applies to, its raw data bytes and an
 * optional comment. The nested TransitionHelper converts between ETransition values and their text
 * names, and both directions rely on EcSlaveCfgInitCmdHelper.GetTransitionName for that text.
 * TransitionToStr turns the transition list into text, which ToListItem and ToHashItem use to
 * build a list row and a hash. Subclasses supply a display name through GenerateName, and ToString
 * combines it with the comment.
 */
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;

namespace SeldaLor
{
    /// <summary>
    /// Implements EcListHelper.IItem, so a list can render the command as a separator-joined row
    /// and hash it.
    /// </summary>
    public class EcSlaveCfgInitCmd : EcListHelper.IItem 
    {
        /// <summary>
        /// EUndef is 0, so it is the default value of the enum and the fallback result of both
        /// GetName and Parse.
        /// </summary>
        public enum ETransition
        {
            EUndef = 0,
            InitToPreOp,
            PreOpToSafeOp,
            PreOpToInit,
            SafeOpToPreOp,
            SafeOpToOp,
            SafeOpToInit,
            OpToSafeOp,
            OpToPreOp,
            OpToInit,
            InitToBoot,
            BootToInit,
            InitToInit,
            PreOpToPreOp,
            SafeOpToSafeOp
        }
        public enum EType
        {
            Coe = 0,
            Aoe,
            Foe,
            Eoe
        }

        public class TransitionHelper
        {
            /// <summary>
            /// Each named member maps to the helper's name for that same member. EUndef and any
            /// out-of-range value cast to the enum fall to the EUndef name, so (ETransition)99
            /// returns the same text as EUndef.
            /// </summary>
            public static string GetName(ETransition input)
            {
                switch (input)
                {
                    case ETransition.InitToPreOp:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.InitToPreOp);
                    case ETransition.PreOpToSafeOp:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.PreOpToSafeOp);
                    case ETransition.PreOpToInit:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.PreOpToInit);
                    case ETransition.SafeOpToPreOp:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.SafeOpToPreOp);
                    case ETransition.SafeOpToOp:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.SafeOpToOp);
                    case ETransition.SafeOpToInit:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.SafeOpToInit);
                    case ETransition.OpToSafeOp:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.OpToSafeOp);
                    case ETransition.OpToPreOp:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.OpToPreOp);
                    case ETransition.OpToInit:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.OpToInit);
                    case ETransition.InitToBoot:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.InitToBoot);
                    case ETransition.BootToInit:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.BootToInit);
                    case ETransition.InitToInit:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.InitToInit);
                    case ETransition.PreOpToPreOp:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.PreOpToPreOp);
                    case ETransition.SafeOpToSafeOp:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.SafeOpToSafeOp);

                    case ETransition.EUndef:
                    default:
                        return EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.EUndef);
                }
            }

            /// <summary>
            /// Uses case-sensitive ordinal string equality and checks members in declaration order,
            /// so the first matching name wins. A null, unknown or EUndef-named string returns
            /// EUndef.
            /// </summary>
            public static ETransition Parse(string value)
            {
                if (value == EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.InitToPreOp))
                {
                    return ETransition.InitToPreOp;
                }
                if (value == EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.PreOpToSafeOp))
                {
                    return ETransition.PreOpToSafeOp;
                }
                if (value == EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.PreOpToInit))
                {
                    return ETransition.PreOpToInit;
                }
                if (value == EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.SafeOpToPreOp))
                {
                    return ETransition.SafeOpToPreOp;
                }
                if (value == EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.SafeOpToOp))
                {
                    return ETransition.SafeOpToOp;
                }
                if (value == EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.SafeOpToInit))
                {
                    return ETransition.SafeOpToInit;
                }
                if (value == EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.OpToSafeOp))
                {
                    return ETransition.OpToSafeOp;
                }
                if (value == EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.OpToPreOp))
                {
                    return ETransition.OpToPreOp;
                }
                if (value == EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.OpToInit))
                {
                    return ETransition.OpToInit;
                }
                if (value == EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.InitToBoot))
                {
                    return ETransition.InitToBoot;
                }
                if (value == EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.BootToInit))
                {
                    return ETransition.BootToInit;
                }
                if (value == EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.InitToInit))
                {
                    return ETransition.InitToInit;
                }
                if (value == EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.PreOpToPreOp))
                {
                    return ETransition.PreOpToPreOp;
                }
                if (value == EcSlaveCfgInitCmdHelper.GetTransitionName(ETransition.SafeOpToSafeOp))
                {
                    return ETransition.SafeOpToSafeOp;
                }

                return ETransition.EUndef;
            }
        }

        /// <summary>
        /// The constructor sets this to an empty list, but the public setter also accepts null.
        /// TransitionToStr tolerates a null list.
        /// </summary>
        private List<ETransition> m_Transition;
        private byte[] m_Data;
        private string m_Comment;

        public List<ETransition> Transition
        {
            get { return this.m_Transition; }
            set { m_Transition = value; }
        }

        public byte[] Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        public string Comment
        {
            get { return m_Comment; }
            set { m_Comment = value; }
        }

        public EcSlaveCfgInitCmd()
        {
            Transition = new List<ETransition>();
        }

        /// <summary>
        /// The base version returns an empty name, which makes ToString show only Comment.
        /// </summary>
        public virtual string GenerateName()
        {
            return string.Empty;
        }

        /// <summary>
        /// Concatenates the transition names in list order with no separator, so [InitToPreOp,
        /// PreOpToSafeOp] gives the first name followed directly by the second. An empty list gives
        /// an empty string. A null list gives null, which the string concatenation in the callers
        /// treats as empty.
        /// </summary>
        public static string TransitionToStr(List<ETransition> transition)
        {
            return transition == null ? null : transition.Aggregate(string.Empty, (current, tran) => current + TransitionHelper.GetName(tran));
        }

        #region EcListHelper.IItem Members

        /// <summary>
        /// Row layout is transitions, separator, data bytes as text, separator, comment. A null or
        /// empty Comment becomes an empty last field, so the row always has both separators.
        /// </summary>
        public virtual string ToListItem()
        {
            return string.Empty + TransitionToStr(Transition) + EcListHelper.ValueSeparator + EcTypeConverter.ConvertByteArrayToString(Data) + EcListHelper.ValueSeparator + (string.IsNullOrEmpty(Comment) ? string.Empty : Comment);
        }

        /// <summary>
        /// Hashes the same three parts as ToListItem, concatenated without the separators.
        /// </summary>
        public virtual int ToHashItem()
        {
            return (string.Empty + TransitionToStr(Transition) + EcTypeConverter.ConvertByteArrayToString(Data) + (string.IsNullOrEmpty(Comment) ? string.Empty : Comment)).GetHashCode();
        }

        #endregion

        /// <summary>
        /// A non-empty name with a comment gives "name - comment", and a name alone gives just the
        /// name. With an empty name the result is Comment itself, which may be null.
        /// </summary>
        public override string ToString()
        {
            string name = GenerateName();
            return !string.IsNullOrEmpty(name) ? (string.IsNullOrEmpty(Comment) ? name : name + " - " + Comment) : Comment;
        }
    }
}
