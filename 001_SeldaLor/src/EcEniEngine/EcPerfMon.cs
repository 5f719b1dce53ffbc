using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// Measures how long named sections take. Sections nest per thread; when Enabled, each closed
    /// section is written to the debug log with its time in milliseconds.
    /// </summary>
    public static class EcPerfMon
    {
        public static bool Enabled = false;

        [ThreadStatic]
        private static Stack<KeyValuePair<string, Stopwatch>> s_Sections;

        private static readonly ConditionalWeakTable<object, string> s_Names = new ConditionalWeakTable<object, string>();

        /// <summary>
        /// Names the sections entered with the owner object after the given name and the method
        /// skipFrames levels up the call stack (the one that created the owner).
        /// </summary>
        public static void SetMethodName(object owner, string name, int skipFrames)
        {
            if (owner == null)
                return;

            var method = new StackFrame(skipFrames).GetMethod();
            string caller = method == null ? string.Empty : (method.DeclaringType == null ? method.Name : method.DeclaringType.Name + "." + method.Name);
            s_Names.Remove(owner);
            s_Names.Add(owner, name + ":" + caller);
        }

        public static void Enter(object section)
        {
            string name;
            if (section == null || !s_Names.TryGetValue(section, out name))
            {
                name = section == null ? string.Empty : section.ToString();
            }
            if (s_Sections == null)
            {
                s_Sections = new Stack<KeyValuePair<string, Stopwatch>>();
            }
            s_Sections.Push(new KeyValuePair<string, Stopwatch>(name, Stopwatch.StartNew()));
        }

        /// <summary>
        /// Closes the section entered last; without an open section nothing happens.
        /// </summary>
        public static void Leave()
        {
            if (s_Sections == null || s_Sections.Count == 0)
                return;

            var section = s_Sections.Pop();
            section.Value.Stop();
            if (Enabled)
            {
                LogManager.GlobalLogger.LogDebug(section.Key + ": " + section.Value.Elapsed.TotalMilliseconds + " ms");
            }
        }

        public static void Trace(string name, Action action)
        {
            Enter(name);
            try
            {
                action();
            }
            finally
            {
                Leave();
            }
        }
    }
}
