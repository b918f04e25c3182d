/*
 * Reads and writes saved prefs as int, float, bool or string through UnityEngine.PlayerPrefs,
 * choosing a path by the static isEncrypted flag. With the flag off, each call passes straight
 * through to the matching PlayerPrefs method. With it on, each value is turned into an
 * invariant-culture string and saved by SetScrambled under a scrambled key. GetScrambled reads it
 * back, and the typed getters parse it. Bools ride on the int path.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Gardavio
{
    /// <summary>
    /// Saved prefs on top of UnityEngine.PlayerPrefs. Values go straight to PlayerPrefs, and
    /// PlayerPrefs.Save() writes them out. While encryption is on, keys and values are stored
    /// scrambled (XOR with a fixed key, as hex), so the saved file is not readable as plain text.
    /// </summary>
    public static class PlayerPrefsFast
    {
        private const string SCRAMBLE_KEY = "Gardavio";

        /// <summary>
        /// Starts false and is changed only by EnableEncryption. A value saved in one mode reads as
        /// missing in the other, because the plain key and its scrambled form are different
        /// entries. The getter then returns defaultValue.
        /// </summary>
        private static bool isEncrypted;

        public static void EnableEncryption(bool enable)
        {
            isEncrypted = enable;
        }

        public static void DeleteAll()
        {
            // Clears every PlayerPrefs entry, plain and scrambled alike, not only keys written
            // through this class.
            PlayerPrefs.DeleteAll();
        }

        // Every Set already reaches PlayerPrefs, so nothing is left to hand over here.
        public static void Flush()
        {
        }

        public static int GetInt(string key, int defaultValue)
        {
            if (!isEncrypted)
            {
                return PlayerPrefs.GetInt(key, defaultValue);
            }

            int value;
            string stored = GetScrambled(key);
            // A missing entry or text that does not parse as an int gives defaultValue rather than
            // throwing.
            if (stored != null && int.TryParse(stored, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            if (!isEncrypted)
            {
                PlayerPrefs.SetInt(key, value);
                return;
            }
            SetScrambled(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key, float defaultValue)
        {
            if (!isEncrypted)
            {
                return PlayerPrefs.GetFloat(key, defaultValue);
            }

            float value;
            string stored = GetScrambled(key);
            if (stored != null && float.TryParse(stored, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            if (!isEncrypted)
            {
                PlayerPrefs.SetFloat(key, value);
                return;
            }
            // "R" writes enough digits for float.TryParse at the read to get back the same float.
            // The invariant culture keeps the decimal point a '.' whatever the device locale.
            SetScrambled(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        // Bools are stored as the ints 1 and 0.
        public static bool GetBool(string key, bool defaultValue)
        {
            // Passing the default as 1 or 0 makes a missing key return defaultValue. Any non-zero
            // stored int reads as true.
            return GetInt(key, defaultValue ? 1 : 0) != 0;
        }

        public static void SetBool(string key, bool value)
        {
            SetInt(key, value ? 1 : 0);
        }

        public static string GetString(string key, string defaultValue)
        {
            if (!isEncrypted)
            {
                return PlayerPrefs.GetString(key, defaultValue);
            }

            string stored = GetScrambled(key);
            return stored != null ? stored : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            if (!isEncrypted)
            {
                PlayerPrefs.SetString(key, value);
                return;
            }
            SetScrambled(key, value);
        }

        // Returns the unscrambled value of a scrambled key, or null when it was never saved.
        private static string GetScrambled(string key)
        {
            string scrambledKey = Scramble(key);
            if (!PlayerPrefs.HasKey(scrambledKey))
            {
                return null;
            }
            // The stored value is hex that was written by Scramble, so decoding the hex and XORing
            // again gives back the original UTF-8 text.
            return Unscramble(PlayerPrefs.GetString(scrambledKey));
        }

        private static void SetScrambled(string key, string value)
        {
            PlayerPrefs.SetString(Scramble(key), Scramble(value));
        }

        private static string Scramble(string text)
        {
            // The same text always scrambles to the same hex, which is what lets GetScrambled find
            // an entry by scrambling the plain key again. Each byte becomes two hex characters, so
            // a 3-byte key is stored as 6 characters.
            return Convert.ToHexString(XorWithKey(Encoding.UTF8.GetBytes(text)));
        }

        private static string Unscramble(string hex)
        {
            return Encoding.UTF8.GetString(XorWithKey(Convert.FromHexString(hex)));
        }

        private static byte[] XorWithKey(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                // The key's bytes repeat every SCRAMBLE_KEY.Length positions. XOR undoes itself,
                // so this one method both scrambles and unscrambles. It changes the given array in
                // place and returns that same array.
                bytes[i] ^= (byte)SCRAMBLE_KEY[i % SCRAMBLE_KEY.Length];
            }
            return bytes;
        }
    }
}
