using System;
using System.Security.Cryptography;
using System.Text;

namespace BRATAVIK.Skald
{
    /// <summary>
    /// Keeps a server password somewhere other than <c>servers.json</c> in plain text.
    ///
    /// The platform's own answer is DPAPI, bound to the current Windows account. Where that is not
    /// available it falls back to an obfuscation that is clearly labelled as such: AES under a key derived
    /// from things on the same machine, so it stops a casual read of the file and nothing more.
    ///
    /// Which one is in use is decided once, by actually round-tripping a probe rather than by looking at
    /// the operating system.
    /// </summary>
    internal static class Secret
    {
        /// <summary>
        /// The prefix of a stored value records which method wrote it, so a value stays readable
        /// even if a later session resolves to the other method.
        /// </summary>
        private const string DpapiTag = "d1:";
        private const string WeakTag = "o1:";

        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("BRATAVIK.Skald/serverpass/v1");

        private static Backend _backend = Backend.Unknown;

        internal static bool IsStrong
        {
            get { return Resolve() == Backend.Dpapi; }
        }

        /// <summary>
        /// The answer is cached for the whole session. A probe that throws or fails the round-trip
        /// settles on Weak and is never retried.
        /// </summary>
        private static Backend Resolve()
        {
            if (_backend != Backend.Unknown)
            {
                return _backend;
            }

            try
            {
                byte[] probe = Encoding.UTF8.GetBytes("probe");
                byte[] back = ProtectedData.Unprotect(ProtectedData.Protect(probe, Entropy, DataProtectionScope.CurrentUser), Entropy, DataProtectionScope.CurrentUser);
                if (back is not null && back.Length == probe.Length && Encoding.UTF8.GetString(back) == "probe")
                {
                    _backend = Backend.Dpapi;
                    SkaldPlugin.Log?.LogInfo("Skald: saved server passwords are protected with the Windows user key.");
                    return _backend;
                }
                _backend = Backend.Weak;
            }
            catch (Exception ex)
            {
                _backend = Backend.Weak;
                SkaldPlugin.Log?.LogWarning("Skald: the Windows password store is unavailable here (" + ex.GetType().Name + "), so saved server passwords are obfuscated rather than encrypted. They are not readable at a glance, but they are not secure either. Do not save a password you use anywhere else.");
            }

            return _backend;
        }

        internal static string Protect(string plain)
        {
            // Null or empty input is stored as null, which HasPassword reads as "no password".
            if (string.IsNullOrEmpty(plain))
            {
                return null;
            }

            try
            {
                byte[] data = Encoding.UTF8.GetBytes(plain);
                if (Resolve() == Backend.Dpapi)
                {
                    byte[] protectedData = ProtectedData.Protect(data, Entropy, DataProtectionScope.CurrentUser);
                    return DpapiTag + Convert.ToBase64String(protectedData);
                }

                // The same machine name and user name are needed to read this back. A value
                // written on another machine or account fails in Unprotect and is dropped there.
                return WeakTag + Convert.ToBase64String(Transform(data, true));
            }
            catch (Exception ex)
            {
                SkaldPlugin.Log?.LogError("Skald: could not store a server password (" + ex.GetType().Name + "). It has not been saved.");
                return null;
            }
        }

        internal static string Unprotect(string stored)
        {
            if (string.IsNullOrEmpty(stored))
            {
                return null;
            }

            try
            {
                if (stored.StartsWith(DpapiTag, StringComparison.Ordinal))
                {
                    byte[] blob = Convert.FromBase64String(stored.Substring(DpapiTag.Length));
                    byte[] data = ProtectedData.Unprotect(blob, Entropy, DataProtectionScope.CurrentUser);
                    return Encoding.UTF8.GetString(data);
                }

                if (stored.StartsWith(WeakTag, StringComparison.Ordinal))
                {
                    byte[] blob = Convert.FromBase64String(stored.Substring(WeakTag.Length));
                    return Encoding.UTF8.GetString(Transform(blob, false));
                }

                // An untagged value is never written by this version, so refusing to guess is right: the
                // alternative would be reading something that "looked like" a password as one.
                Safety.Warn("Secret.Untagged", "a saved server password is not in a form this version understands, so it has been ignored. Save it again from the browser.");
                return null;
            }
            catch (Exception)
            {
                // A different Windows account, a different machine, or a corrupted value all land here,
                // and the player is simply asked again.
                SkaldPlugin.Log?.LogInfo("Skald: a saved server password could not be read on this account and has been ignored.");
                return null;
            }
        }

        /// <summary>
        /// The key is the SHA-256 hash of the text built from the machine and user names. The IV is
        /// the first 16 bytes of the hash of that key, so equal input always gives equal output.
        /// </summary>
        private static byte[] Transform(byte[] input, bool encrypt)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // The key is not stored anywhere; it is derived from this machine and account. It is
                // obfuscation, and what it defends against is only a casual read.
                byte[] material = Encoding.UTF8.GetBytes("BRATAVIK.Skald/o1/" + Environment.MachineName + "/" + Environment.UserName);
                byte[] key = sha.ComputeHash(material);
                // AES takes a 32-byte key and a 16-byte IV: the SHA-256 hash is used whole as the
                // key, and the IV takes the first half of its own hash.
                byte[] iv = new byte[16];
                Array.Copy(sha.ComputeHash(key), iv, 16);

                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    using (ICryptoTransform t = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                    {
                        return t.TransformFinalBlock(input, 0, input.Length);
                    }
                }
            }
        }

        private enum Backend
        {
            Unknown,
            Dpapi,
            Weak,
        }
    }
}
