/*
 * A mutable result record of counts, flags and messages; its string fields start empty rather than
 * null, and Pages is a fixed reference to a list that callers append to.
 */
using System.Collections.Generic;

namespace GBTHelper.Core
{
    internal sealed class SkeletonReport
    {
        public int DateGroups;
        public bool TocFieldInserted;
        public bool Unprotected;
        public int TrimmedBlanks;
        public bool TocUpdated;
        public bool Locked;
        public string Template = string.Empty;
        public readonly List<string> Pages = new List<string>();
        public string PageNumberWarning = string.Empty;
        public string LockNote = string.Empty;
    }
}
