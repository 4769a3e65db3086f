// Stand-in for the game and its script host: only what src/, stubs/ and the example host call.
// The game is not rebuilt; drawing goes to UI.Frame as text and subtitles to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace GTA
{
    public enum Control { Jump, Cover, SelectWeapon, FrontendUp, FrontendDown, FrontendAccept, FrontendCancel }

    public enum Font { ChaletLondon }

    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;

        // Called by the host on a key press.
        public void DoKeyDown(Keys key)
        {
            KeyDown?.Invoke(this, new KeyEventArgs(key));
        }

        // Called by the host once a frame.
        public void DoTick()
        {
            UI.Frame.Clear();
            Tick?.Invoke(this, EventArgs.Empty);
            Game.Pressed.Clear();
        }
    }

    public static class Game
    {
        internal static readonly HashSet<Control> Pressed = new HashSet<Control>();

        // Holds the control down for the next tick.
        public static void Press(Control control) { Pressed.Add(control); }

        public static bool IsControlJustPressed(int index, Control control) { return Pressed.Contains(control); }
    }

    public static class UI
    {
        // What was drawn during the current tick, one line a draw.
        public static List<string> Frame = new List<string>();

        public static void ShowSubtitle(string text) { Console.WriteLine("Subtitle: " + text); }

        public static void ShowSubtitle(string text, int duration) { ShowSubtitle(text); }
    }

    public class ScriptSettings
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static ScriptSettings Load(string filename)
        {
            var settings = new ScriptSettings();
            string[] lines;
            try
            {
                // File.Exists would not see a backslash path under Mono's IO mapping; reading does.
                lines = File.ReadAllLines(filename);
            }
            catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
            {
                return settings;
            }
            string section = "";
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith(";") && eq > 0)
                    settings.values[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return settings;
        }

        public T GetValue<T>(string section, string name, T defaultValue)
        {
            string value;
            if (!values.TryGetValue(section + "\n" + name, out value))
                return defaultValue;
            try
            {
                if (typeof(T).IsEnum)
                    return (T)Enum.Parse(typeof(T), value, true);
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return defaultValue;
            }
        }
    }
}

namespace GTA.Native
{
}
