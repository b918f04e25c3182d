// Stand-in for the Unity engine (UnityEngine): Debug, SystemInfo, PlayerPrefs, WWW.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    // Log lines go to standard error.
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        /// <summary>
        /// Warnings, like errors below, are written exactly as Log lines with nothing marking their
        /// level, while Unity's log keeps each message's type.
        /// </summary>
        public static void LogWarning(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        /// <summary>
        /// Always "Desktop" here, whatever the machine; Unity reports the device's model name.
        /// </summary>
        public static string deviceModel { get { return "Desktop"; } }
    }

    // Saved preferences: an in-memory table read lazily from the file at PLAYERPREFS_PATH
    // (default "playerprefs.txt" in the current directory); Save writes it back.
    // Each line is: type (i, f or s), tab, key, tab, value; \, tab and newline are escaped.
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> prefs;

        private static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
                return string.IsNullOrEmpty(path) ? "playerprefs.txt" : path;
            }
        }

        private static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs == null)
                {
                    prefs = new Dictionary<string, object>();
                    Load();
                }
                return prefs;
            }
        }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { Prefs.Remove(key); }
        public static void DeleteAll() { Prefs.Clear(); }

        public static void SetInt(string key, int value) { Prefs[key] = value; }
        public static void SetFloat(string key, float value) { Prefs[key] = value; }
        public static void SetString(string key, string value) { Prefs[key] = value ?? string.Empty; }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object v;
            return Prefs.TryGetValue(key, out v) && v is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            object v;
            return Prefs.TryGetValue(key, out v) && v is float f ? f : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return Prefs.TryGetValue(key, out v) && v is string s ? s : defaultValue;
        }

        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Prefs)
            {
                string type;
                string value;
                if (pair.Value is int i)
                {
                    type = "i";
                    value = i.ToString(CultureInfo.InvariantCulture);
                }
                else if (pair.Value is float f)
                {
                    type = "f";
                    value = f.ToString("R", CultureInfo.InvariantCulture);
                }
                else
                {
                    type = "s";
                    value = (string)pair.Value;
                }
                sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            File.WriteAllText(FilePath, sb.ToString());
        }

        private static void Load()
        {
            if (!File.Exists(FilePath))
            {
                return;
            }

            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }

                string key = Unescape(parts[1]);
                string value = Unescape(parts[2]);
                if (parts[0] == "i")
                {
                    prefs[key] = int.Parse(value, CultureInfo.InvariantCulture);
                }
                else if (parts[0] == "f")
                {
                    prefs[key] = float.Parse(value, CultureInfo.InvariantCulture);
                }
                else
                {
                    prefs[key] = value;
                }
            }
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    i++;
                    char c = s[i];
                    sb.Append(c == 't' ? '\t' : c == 'r' ? '\r' : c == 'n' ? '\n' : c);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }
    }

    // An HTTP GET that runs in the background; isDone turns true when it has finished.
    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly Task<Tuple<string, string>> request;

        public string url { get; private set; }

        public WWW(string url)
        {
            this.url = url;
            request = Task.Run(() => Fetch(url));
        }

        public bool isDone { get { return request.IsCompleted; } }

        // null on success; the failure message otherwise (null while not done).
        public string error { get { return isDone ? request.Result.Item2 : null; } }

        public string text { get { return isDone ? request.Result.Item1 ?? string.Empty : string.Empty; } }

        public void Dispose()
        {
        }

        private static async Task<Tuple<string, string>> Fetch(string url)
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    string body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        return Tuple.Create(body, (int)response.StatusCode + " " + response.ReasonPhrase);
                    }
                    return Tuple.Create(body, (string)null);
                }
            }
            catch (Exception e)
            {
                return Tuple.Create((string)null, e.Message);
            }
        }
    }
}
