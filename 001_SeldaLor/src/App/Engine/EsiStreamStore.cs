/*
 * Keeps named streams in a map that ignores case, and finds them by full name or by the end of a
 * stored name. Add, Contains and the indexer all pass the name through FixSeparatorIfNeeded first,
 * so keys and lookups use the same separator form.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Localization;
using EcResources;
using EcResources.Logger;

namespace App.Engine
{
    internal class EsiStreamStore
    {
        /// <summary>
        /// Keys compare ignoring case under the current culture, while the suffix scans below use
        /// the invariant culture.
        /// </summary>
        private readonly Dictionary<string, Stream> vfileMap_ = new Dictionary<string, Stream>(System.StringComparer.CurrentCultureIgnoreCase);

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "required for interoperability")]
        private string FixSeparatorIfNeeded(string name)
        {
            // convert fwd slash to back-slash
            if (name.IndexOf('/') != -1)
            {
                // Runs only when the name holds a '/'; any other name comes back unchanged.
                name = name.Replace(Messages.Ps(), Messages.qa());
            }
            return name;
        }


        public Stream this[string name]
        {
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "required for interoperability")]
            get
            {
                // When AssertArgument returns true for the null check, the getter returns null
                // without a lookup.
                if (EcResources.Logger.InternalError.AssertArgument(name != null, Messages.qB())) return null;

                name = FixSeparatorIfNeeded(name);

                var name1 = name;
                // Suffix match: a stored "dir\a.xml" answers a request for "a.xml". If several
                // keys end with the name, the first one the dictionary enumerates wins.
                string name2 = vfileMap_.Keys.FirstOrDefault(s => s.EndsWith(name1, System.StringComparison.InvariantCultureIgnoreCase));
                if (name2 != null)
                    return vfileMap_[name2];
                // Reached when no key ends with the name, so the dictionary indexer normally
                // throws KeyNotFoundException here.
                return vfileMap_[name];
            }
        }

        public string[] Names
        {
            get { return vfileMap_.Keys.ToArray(); }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "required for interoperability")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "required for interoperability")]
        public bool Contains(string name)
        {
            if (EcResources.Logger.InternalError.AssertArgument(name != null, Messages.qb())) return false;

            name = FixSeparatorIfNeeded(name);
            // Tries the hash lookup first, and scans every key for a matching ending only when
            // that misses.
            if (vfileMap_.ContainsKey(name))
            {
                return true;
            }

            // on the fly name resolution
            var name1 = name;
            return vfileMap_.Keys.FirstOrDefault(s => s.EndsWith(name1, System.StringComparison.InvariantCultureIgnoreCase)) != null;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "required for interoperability")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "required for interoperability")]
        public void Add(string name, Stream str)
        {
            if (EcResources.Logger.InternalError.AssertArgument(name!=null, Messages.Jy())) return;
            if (EcResources.Logger.InternalError.AssertArgument(str !=null, Messages.JZ())) return;

            name = FixSeparatorIfNeeded(name);

            // Dictionary.Add throws ArgumentException when a key equal ignoring case already
            // exists.
            vfileMap_.Add(name, str);
        }
    }
}
