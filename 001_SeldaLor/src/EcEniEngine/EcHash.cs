using System;
using System.Text;
using System.Security.Cryptography;
using Topology;
using Microsoft.Win32;

namespace EcEniEngine
{
    /// <summary>Hash calculator</summary>
    public class EcHash
    {
        // Default algorithm
        private static IAlgorithm m_algorithm;

        /// <summary>
        /// Hash Algorithm
        /// </summary>
        public static EcHash.IAlgorithm Algorithm
        {
            get
            {
                if (m_algorithm == null)
                {
                    // Created lazily on first use and then cached; the check is not locked, so two
                    // threads may each create one, which yields the same algorithm either way.
                    m_algorithm = DeaultAlgorithmCreator.Create();
                }

                return m_algorithm;
            }
            set
            {
                // Setting null makes the next read pick the default algorithm again.
                m_algorithm = value;
            }
        }

        /// <summary>
        /// Compute hash values
        /// </summary>
        /// <param name="data">original data</param>
        /// <returns>compuetd hash data</returns>
        public static byte[] Compute(byte[] data)
        {
            // A true result from AssertArgument is taken as a failed check, so null input gives
            // null instead of a hash.
            if (EcResources.Logger.InternalError.AssertArgument(data != null, "Internal error"))
            {
                return null;
            }

            return Algorithm.ComputeHash(data);
        }

        /// <summary>
        /// compute hash value
        /// </summary>
        /// <param name="data">original data</param>
        /// <returns>computed hash data</returns>
        public static string Compute(string data)
        {
            if (EcResources.Logger.InternalError.AssertArgument(data != null, "Internal error"))
            {
                return null;
            }

            // Text is hashed as UTF-8 and returned as a hex string, so the same text always gives
            // the same string for a given algorithm.
            return ValueConverter.ToHexString(Compute(Encoding.UTF8.GetBytes(data)));
        }

        /// <summary>
        /// Algorithm interface
        /// </summary>
        public interface IAlgorithm
        {
            /// <summary>
            /// Compute Hash value
            /// </summary>
            /// <param name="data">original data</param>
            /// <returns>Hash value</returns>
            byte[] ComputeHash(byte[] data);
        }

        /// <summary>
        /// Md5 algorithm
        /// </summary>
        public class Md5Algorithm : IAlgorithm
        {
            /// <summary>
            /// Compute hash value
            /// </summary>
            /// <param name="data">original data</param>
            /// <returns>computed hash data</returns>
            public byte[] ComputeHash(byte[] data)
            {
                // A new instance is made per call and disposed, so instances are never shared
                // between threads.
                using (MD5 algo = MD5.Create())
                {
                    return algo.ComputeHash(data);
                }
            }
        }

        /// <summary>
        /// SHA1 algorithm
        /// </summary>
        public class Sha1Algorithm : IAlgorithm
        {
            /// <summary>
            /// Compute hash value
            /// </summary>
            /// <param name="data">original data</param>
            /// <returns>computed hash data</returns>
            public byte[] ComputeHash(byte[] data)
            {
                using (SHA1 algo = SHA1.Create())
                {
                    return algo.ComputeHash(data);
                }
            }
        }

        /// <summary>
        /// Default algorithm selector
        /// </summary>
        public class DeaultAlgorithmCreator
        {
            static bool IsFipsEnabled()
            {
                try
                {
                    // The third argument is only used when the value is missing under an existing
                    // key; if the key itself is missing, null is returned.
                    Object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy", "Enabled", 0);

                    // Only a stored integer 1 counts as enabled; a value of another type throws on
                    // the cast and is caught below.
                    if (value != null && ((int)value) == 1)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    // Any failure to read the policy counts as not enabled, which selects MD5.
                    return false;
                }
            }
            /// <summary>
            /// Create default algorithm
            /// </summary>
            public static EcHash.IAlgorithm Create()
            {
                // MD5 is not allowed under FIPS policy, so SHA1 is used there; hashes made under
                // the two settings never match.
                if (!IsFipsEnabled())
                {
                    return new Md5Algorithm();
                }
                else
                {
                    return new Sha1Algorithm();
                }
            }
        }
    }
}
