// Stand-in for the script host's API (ScriptHookVDotNet v3), not the library itself: the script
// base class, whose events the stand-in host raises, and an INI file reader and writer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event EventHandler Aborted;

        protected Script()
        {
            // Here, constructing a script is enough for Host to tick it. In the game, the script
            // host finds and constructs Script subclasses itself.
            Host.Scripts.Add(this);
        }

        internal void OnTick() => Tick?.Invoke(this, EventArgs.Empty);
        internal void OnKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
        internal void OnAborted() => Aborted?.Invoke(this, EventArgs.Empty);
    }

    public class ScriptSettings
    {
        readonly string path;
        readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        ScriptSettings(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// A missing file gives an empty set of settings that Save creates.
        /// </summary>
        public static ScriptSettings Load(string path)
        {
            var ini = new ScriptSettings(path);
            if (!File.Exists(path))
                return ini;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (eq > 0 && !line.StartsWith(";"))
                    ini.SetValue(section, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
            }
            return ini;
        }

        /// <summary>
        /// Enums are read by name, other types with the invariant culture; an absent or
        /// unparsable value gives defaultValue.
        /// </summary>
        public T GetValue<T>(string section, string name, T defaultValue)
        {
            if (!sections.TryGetValue(section, out var keys) || !keys.TryGetValue(name, out string raw))
                return defaultValue;
            try
            {
                if (typeof(T).IsEnum)
                    return (T)Enum.Parse(typeof(T), raw, true);
                return (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                return defaultValue;
            }
        }

        public void SetValue<T>(string section, string name, T value)
        {
            if (!sections.TryGetValue(section, out var keys))
                sections[section] = keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            keys[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public bool Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var text = new StringBuilder();
            foreach (var section in sections)
            {
                text.AppendLine("[" + section.Key + "]");
                foreach (var key in section.Value)
                    text.AppendLine(key.Key + "=" + key.Value);
            }
            File.WriteAllText(path, text.ToString());
            return true;
        }
    }
}
