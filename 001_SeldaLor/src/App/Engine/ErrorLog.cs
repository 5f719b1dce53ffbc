using System;
using System.Collections.Generic;
using EcResources.Logger;

namespace App.Engine
{
    // we may encounter errors while translating
    // instead of stopping it in the middle, finish the
    // TEC File, then give all the errors found
    internal class ErrorLog
    {
        /// <summary>
        /// One recorded translation error with its source location, kept so translation can
        /// continue.
        /// </summary>
        private class ErrorEntry
        {
            private int pos;
            private int line;
            private Exception ex;
            public int Position { get { return pos; } set { pos = value; } }
            public int Line { get { return line; } set { line = value; } }
            public Exception Error { get { return ex; } set { ex = value; } }
        }
        private readonly List<ErrorEntry> errorList_ = new List<ErrorEntry>();

        /// <summary>
        /// Entries keep insertion order, so GetFirst returns the earliest error added.
        /// </summary>
        public void Add(int line, int pos, Exception ex)
        {
            errorList_.Add(new ErrorEntry { Line = line, Position = pos, Error = ex });
        }

        public void GetFirst(out int line, out int pos, out Exception ex)
        {
            // Throws ArgumentOutOfRangeException when the log is empty; callers need at least one
            // Add first.
            line = errorList_[0].Line; 
            pos = errorList_[0].Position;
            ex = errorList_[0].Error;
        }

        public void Clear()
        {
            errorList_.Clear();
        }
    }
}
