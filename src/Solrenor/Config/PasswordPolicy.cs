/*
 * Wraps a KavSet to read and write the system password policy: each property reads or writes one
 * fixed key held in F, and Access reports what KavSet.MinimumAccess gives for all five of those
 * keys together. Writes go straight into the wrapped set, and nothing is cached here.
 * UserManager.User reads F.passwordCount directly to decide whether a missing privacy password
 * forces a password change.
 */
using KAV;

namespace Solrenor.Config
{
    class PasswordPolicy
    {
        /// <summary>
        /// Shared with whoever built this object, so the setters change that caller's set in place.
        /// </summary>
        private KavSet data;

        internal PasswordPolicy(KavSet data)
        {
            this.data = data;
        }

        internal KavElement.AccessType Access => data.MinimumAccess(F.all());

        internal int NOfFour
        {
            get { return data.TryGetValue(F.nOfFour).Int32; }
            set { data.Set(F.nOfFour, value); }
        }

        internal bool CantContainUsername
        {
            get { return data.TryGetValue(F.cantContainUsername).Bool; }
            set { data.Set(F.cantContainUsername, value); }
        }

        internal int PasswordCount
        {
            get { return data.TryGetValue(F.passwordCount).Int32; }
            set { data.Set(F.passwordCount, value); }
        }

        internal int MinimumLength
        {
            get { return data.TryGetValue(F.minimumLength).Int32; }
            set { data.Set(F.minimumLength, value); }
        }

        internal int MaximumLength
        {
            get { return data.TryGetValue(F.maximumLength).Int32; }
            set { data.Set(F.maximumLength, value); }
        }

        internal class F
        {
            internal static string nOfFour = "system.security_policy.password.n_of_four";
            internal static string cantContainUsername = "system.security_policy.password.cant_contain_username";
            internal static string passwordCount = "system.security_policy.password_count";
            internal static string minimumLength = "system.security_policy.password.min_length";
            internal static string maximumLength = "system.security_policy.password.max_length";

            /// <summary>
            /// Builds a new array on each call, so callers may change it. A key added above must
            /// also be listed here, or Access will leave it out.
            /// </summary>
            internal static string[] all()
            {
                return new string[]
                {
                    nOfFour,
                    cantContainUsername,
                    passwordCount,
                    minimumLength,
                    maximumLength
                };
            }
        }
    }
}
