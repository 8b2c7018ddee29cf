// Stand-in for the in-game debug console add-on (namespace IngameDebugConsole): the command table and the console window's manager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace IngameDebugConsole
{
    /// <summary>
    /// Commands by name. A command runs when its name and arguments are entered through
    /// <see cref="ExecuteCommand"/>; arguments are split on spaces ("quoted text" stays one) and
    /// converted to the method's parameter types.
    /// </summary>
    public static class DebugLogConsole
    {
        private sealed class Command
        {
            public string Name;
            public string Description;
            public Delegate Method;
        }

        private static readonly SortedDictionary<string, Command> commands = new SortedDictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        private static void Add(string command, string description, Delegate method)
        {
            if (string.IsNullOrEmpty(command) || method == null) return;
            commands[command] = new Command { Name = command, Description = description, Method = method };
        }

        public static void AddCommand(string command, string description, Action method) => Add(command, description, method);
        public static void AddCommand<T1>(string command, string description, Action<T1> method) => Add(command, description, method);
        public static void AddCommand<T1, T2>(string command, string description, Action<T1, T2> method) => Add(command, description, method);
        public static void AddCommand<T1, T2, T3>(string command, string description, Action<T1, T2, T3> method) => Add(command, description, method);

        public static void RemoveCommand(string command)
        {
            if (command != null) commands.Remove(command);
        }

        /// <summary>The first command whose name starts with the text, or null.</summary>
        public static string GetAutoCompleteCommand(string commandStart)
        {
            if (string.IsNullOrEmpty(commandStart)) return null;
            return commands.Keys.FirstOrDefault(k => k.StartsWith(commandStart, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Runs the command named by the first word, with the rest as its arguments; false when no such command or the arguments do not fit.</summary>
        public static bool ExecuteCommand(string command)
        {
            var words = Split(command);
            if (words.Count == 0 || !commands.TryGetValue(words[0], out Command cmd))
            {
                Debug.LogWarning("Can't find command: " + command);
                return false;
            }
            var parameters = cmd.Method.Method.GetParameters();
            if (words.Count - 1 != parameters.Length)
            {
                Debug.LogWarning($"Command {cmd.Name} takes {parameters.Length} argument(s)");
                return false;
            }
            var args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                if (!TryParse(words[i + 1], parameters[i].ParameterType, out args[i]))
                {
                    Debug.LogWarning($"Couldn't parse {words[i + 1]} as {parameters[i].ParameterType.Name}");
                    return false;
                }
            }
            cmd.Method.DynamicInvoke(args);
            return true;
        }

        private static List<string> Split(string text)
        {
            var words = new List<string>();
            if (string.IsNullOrWhiteSpace(text)) return words;
            int i = 0;
            while (i < text.Length)
            {
                while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
                if (i >= text.Length) break;
                if (text[i] == '"')
                {
                    int end = text.IndexOf('"', i + 1);
                    if (end < 0) end = text.Length;
                    words.Add(text.Substring(i + 1, end - i - 1));
                    i = end + 1;
                }
                else
                {
                    int start = i;
                    while (i < text.Length && !char.IsWhiteSpace(text[i])) i++;
                    words.Add(text.Substring(start, i - start));
                }
            }
            return words;
        }

        private static bool TryParse(string text, Type type, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(string)) value = text;
                else if (type.IsEnum) value = Enum.Parse(type, text, true);
                else if (type == typeof(bool)) value = text == "1" || bool.Parse(text);
                else value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>The console window: one instance, shown as a log window or as a small popup.</summary>
    public class DebugLogManager : MonoBehaviour
    {
        public static DebugLogManager instance { get; private set; }

        public bool isLogWindowVisible { get; private set; }

        private void Awake()
        {
            if (instance == null) instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        public void ShowLogWindow() => isLogWindowVisible = true;
        public void ShowPopup() => isLogWindowVisible = false;
    }
}
