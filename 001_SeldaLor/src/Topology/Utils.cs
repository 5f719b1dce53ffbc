/*
 * Tracks nested progress for a global Profiler. Each ProfileScope pushes a Range onto one static
 * stack shared by every scope, and only the innermost scope reports progress. ReportProgress folds
 * each range's share into one 0–100 percentage and passes it to Profiler.Current. Dispose pops
 * ranges, so scopes should be disposed innermost first, for example through using. KindExtensions
 * maps BlockKind values to localized labels and back.
 */
using System.Collections.Generic;
using EcResources;
using Logger = EcResources.Logger;

namespace Topology
{
    /// <summary>
    /// Every method checks Profiler.Current again on each call, so setting or clearing it while a
    /// scope is open changes what that scope does.
    /// </summary>
    internal class ProfileScope : System.IDisposable
    {
        private readonly int index;
        /// <summary>
        /// Minimum counts steps done and Maximum the total number of steps; Minimum starts at 0.
        /// </summary>
        private class Range
        {
            private int minimum;

            private int maximum;

            public int Minimum
            {
                get
                {
                    return this.minimum;
                }
                set
                {
                    this.minimum = value;
                }
            }

            public int Maximum
            {
                get
                {
                    return this.maximum;
                }
                set
                {
                    this.maximum = value;
                }
            }
        }

        private static readonly List<Range> ranges = new List<Range>();

        /// <summary>
        /// With no profiler nothing is pushed and index stays 0. The first scope on an empty stack
        /// sets the profiler range to 0..100, the scale ReportProgress reports on.
        /// </summary>
        private ProfileScope(int value)
        {
            if (Profiler.Current == null)
            {
                return;
            }

            if (ranges.Count == 0)
            {
                Profiler.Current.SetRange(0, 100);
            }

            List<Range> list = ranges;
            Range range = new Range();
            range.Maximum = value;
            list.Add(range);
            this.index = ranges.Count - 1;
        }

        public void Dispose()
        {
            this.ReleaseRanges(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Pops until Count equals index, which removes this scope's range and any deeper ones
        /// still open. Does nothing when value is false or no profiler is set.
        /// </summary>
        protected virtual void ReleaseRanges(bool value)
        {
            if (!value)
            {
                return;
            }

            if (Profiler.Current == null)
            {
                return;
            }
            while (ranges.Count > this.index)
            {
                ranges.RemoveAt(ranges.Count - 1);
            }
        }

        public static ProfileScope Begin(int value)
        {
            return new ProfileScope(value);
        }

        public static bool IsProfiling()
        {
            // True only when a profiler exists and its ShouldStop returns true.
            return Profiler.Current != null && Profiler.Current.ShouldStop();
        }

        /// <summary>
        /// Calls Advance on the profiler directly; the ranges are not touched.
        /// </summary>
        public void Step()
        {
            if (Profiler.Current == null)
            {
                return;
            }
            Profiler.Current.Advance();
        }

        /// <summary>
        /// Returns the range only when this scope is the innermost. It returns null when a deeper
        /// scope is open, when there is no profiler, or when the assert call reports Minimum above
        /// Maximum.
        /// </summary>
        private Range CurrentRange()
        {
            if (Profiler.Current == null)
            {
                return null;
            }
            if (ranges.Count != this.index + 1)
            {
                return null;
            }
            if (Logger.InternalError.Assert(ranges[ranges.Count - 1].Minimum <= ranges[ranges.Count - 1].Maximum, Localization.Messages.Ub()))
            {
                return null;
            }
            return ranges[ranges.Count - 1];
        }

        /// <summary>
        /// Returns true without reporting when there is no current range or when value is below the
        /// current Minimum. Otherwise it returns the profiler's answer.
        /// </summary>
        public bool ReportProgress(int value)
        {
            Range range = this.CurrentRange();
            if (range == null)
            {
                return true;
            }
            if (Logger.InternalError.Assert(range.Minimum <= value, Localization.Messages.UC()))
            {
                return true;
            }
            range.Minimum = value;
            double progress = 0.0;
            // Works outward: each level takes 100/Maximum per finished step and adds the inner
            // result scaled by 1/Maximum. Example: inner 5 of 10 gives 50; outer 1 of 4 then gives
            // 25 + 12.5 = 37.5, which reports as 37.
            for (int i = ranges.Count - 1; i >= 0; i--)
            {
                Range current = ranges[i];
                double nested = (progress <= 0.0) ? 0.0 : (100.0 / current.Maximum / 100.0 * progress);
                progress = 100.0 / current.Maximum * current.Minimum + nested;
            }
            return Profiler.Current.ReportProgress((int)progress);
        }

        public bool Next()
        {
            Range range = this.CurrentRange();
            if (range == null)
            {
                return true;
            }
            // Advances this scope by exactly one step.
            return this.ReportProgress(range.Minimum + 1);
        }
    }

    /// <summary>
    /// Exactly one profiler instance is shared through the static Current, and null means profiling
    /// is off.
    /// </summary>
    internal abstract class Profiler
    {
        private static Profiler current;

        public abstract void SetRange(int minimum, int maximum);

        public abstract bool ReportProgress(int progress);

        public abstract bool IsActive();

        public abstract bool ShouldStop();

        public abstract void Advance();

        public static Profiler Current
        {
            get
            {
                return current;
            }
            set
            {
                current = value;
            }
        }

        public static bool HasInstance()
        {
            return Profiler.Current != null;
        }
    }

    internal static class KindExtensions
    {
        /// <summary>
        /// Block1 to Block14 each map to their own message; any other value, Block0 included, gets
        /// the default message.
        /// </summary>
        public static string ToLabel(this BlockKind kind)
        {
            switch (kind)
            {
                case BlockKind.Block1:
                    return Localization.Messages.jt();
                case BlockKind.Block2:
                    return Localization.Messages.jU();
                case BlockKind.Block3:
                    return Localization.Messages.Uc();
                case BlockKind.Block4:
                    return Localization.Messages.UD();
                case BlockKind.Block5:
                    return Localization.Messages.ju();
                case BlockKind.Block6:
                    return Localization.Messages.Ud();
                case BlockKind.Block7:
                    return Localization.Messages.UE();
                case BlockKind.Block8:
                    return Localization.Messages.la();
                case BlockKind.Block9:
                    return Localization.Messages.Ue();
                case BlockKind.Block10:
                    return Localization.Messages.UF();
                case BlockKind.Block11:
                    return Localization.Messages.Uf();
                case BlockKind.Block12:
                    return Localization.Messages.UG();
                case BlockKind.Block13:
                    return Localization.Messages.Ug();
                case BlockKind.Block14:
                    return Localization.Messages.UH();
                default:
                    return Localization.Messages.SD();
            }
        }
        
        /// <summary>
        /// Compares strings with ==, which is ordinal and case-sensitive. The checks follow
        /// ToLabel's case order, so the first matching label wins, and a label that matches none
        /// gives Block0.
        /// </summary>
        public static BlockKind ParseLabel(this BlockKind kind, string label)
        {
            if (label == Localization.Messages.jt())
            {
                return BlockKind.Block1;
            }
            if (label == Localization.Messages.jU())
            {
                return BlockKind.Block2;
            }
            if (label == Localization.Messages.Uc())
            {
                return BlockKind.Block3;
            }
            if (label == Localization.Messages.UD())
            {
                return BlockKind.Block4;
            }
            if (label == Localization.Messages.ju())
            {
                return BlockKind.Block5;
            }
            if (label == Localization.Messages.Ud())
            {
                return BlockKind.Block6;
            }
            if (label == Localization.Messages.UE())
            {
                return BlockKind.Block7;
            }
            if (label == Localization.Messages.la())
            {
                return BlockKind.Block8;
            }
            if (label == Localization.Messages.Ue())
            {
                return BlockKind.Block9;
            }
            if (label == Localization.Messages.UF())
            {
                return BlockKind.Block10;
            }
            if (label == Localization.Messages.Uf())
            {
                return BlockKind.Block11;
            }
            if (label == Localization.Messages.UG())
            {
                return BlockKind.Block12;
            }
            if (label == Localization.Messages.Ug())
            {
                return BlockKind.Block13;
            }
            if (label == Localization.Messages.UH())
            {
                return BlockKind.Block14;
            }
            return BlockKind.Block0;
        }
    }
}
