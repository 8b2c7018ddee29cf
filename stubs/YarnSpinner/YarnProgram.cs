// Stand-in for Yarn Spinner's imported program asset (global YarnProgram): nodes made from Yarn source text, and the string table of each language.
using System;
using System.Collections.Generic;
using UnityEngine;
using Yarn;

/// <summary>
/// A program: its nodes and its lines' text by language. <see cref="FromSource"/> reads the
/// Yarn text format: nodes of "title: Name", "---", body, "===". In a body, "&lt;&lt;cmd args&gt;&gt;"
/// is a command ("jump Node", "set $v to value" and "stop" are understood), "[[Text|Node]]"
/// adds an option offered at the end of the node, "[[Node]]" jumps, "//" starts a comment, and
/// every other line is a line of dialogue ("#line:id" gives its id).
/// </summary>
public class YarnProgram : ScriptableObject
{
    public string baseLocalisation = "en";

    private readonly List<Node> nodes = new List<Node>();
    private readonly Dictionary<string, Dictionary<string, string>> stringTables = new Dictionary<string, Dictionary<string, string>>();

    public IReadOnlyList<Node> Nodes => nodes;

    /// <summary>The names of the program's nodes, in the order they were written.</summary>
    public string[] nodeNames
    {
        get
        {
            var names = new string[nodes.Count];
            for (int i = 0; i < names.Length; i++) names[i] = nodes[i].name;
            return names;
        }
    }

    /// <summary>The line texts for a language, falling back to the base language; null when neither has a table.</summary>
    public IReadOnlyDictionary<string, string> GetStringTable(string language)
    {
        if (language != null && stringTables.TryGetValue(language, out var table)) return table;
        return stringTables.TryGetValue(baseLocalisation, out table) ? table : null;
    }

    /// <summary>Adds or replaces the text of lines for one language.</summary>
    public void SetLocalisation(string language, IDictionary<string, string> lines)
    {
        if (!stringTables.TryGetValue(language, out var table)) stringTables[language] = table = new Dictionary<string, string>();
        foreach (var kv in lines) table[kv.Key] = kv.Value;
    }

    public static YarnProgram FromSource(string name, string source, string language = "en")
    {
        var program = CreateInstance<YarnProgram>();
        program.name = name;
        program.baseLocalisation = language;
        var lines = new Dictionary<string, string>();
        Node node = null;
        bool inBody = false;
        List<KeyValuePair<string, string>> options = null;
        int lineNumber = 0;
        foreach (string raw in source.Replace("\r\n", "\n").Split('\n'))
        {
            lineNumber++;
            string text = raw.Trim();
            if (!inBody)
            {
                if (text.StartsWith("title:", StringComparison.Ordinal))
                    node = new Node { name = text.Substring(6).Trim() };
                else if (text == "---")
                {
                    if (node == null) throw new DialogueException($"{name}:{lineNumber}: a node body needs a title first.");
                    inBody = true;
                    options = new List<KeyValuePair<string, string>>();
                }
                continue;
            }
            if (text == "===")
            {
                if (options.Count > 0) node.instructions.Add(new Instruction { kind = Instruction.Kind.Options, options = options });
                program.nodes.Add(node);
                node = null;
                inBody = false;
                continue;
            }
            if (text.Length == 0 || text.StartsWith("//", StringComparison.Ordinal)) continue;
            if (text.StartsWith("<<", StringComparison.Ordinal) && text.EndsWith(">>", StringComparison.Ordinal))
            {
                string command = text.Substring(2, text.Length - 4).Trim();
                node.instructions.Add(ParseCommand(command));
            }
            else if (text.StartsWith("[[", StringComparison.Ordinal) && text.EndsWith("]]", StringComparison.Ordinal))
            {
                string link = text.Substring(2, text.Length - 4);
                int bar = link.IndexOf('|');
                if (bar < 0)
                {
                    node.instructions.Add(new Instruction { kind = Instruction.Kind.Jump, text = link.Trim() });
                }
                else
                {
                    string id = LineId(node, lines.Count, link.Substring(0, bar), out string optionText);
                    lines[id] = optionText;
                    options.Add(new KeyValuePair<string, string>(id, link.Substring(bar + 1).Trim()));
                }
            }
            else
            {
                string id = LineId(node, lines.Count, text, out string lineText);
                lines[id] = lineText;
                node.instructions.Add(new Instruction { kind = Instruction.Kind.Line, text = id });
            }
        }
        if (inBody) throw new DialogueException($"{name}: node {node.name} has no closing ===.");
        program.SetLocalisation(language, lines);
        return program;
    }

    private static Instruction ParseCommand(string command)
    {
        string[] words = command.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        string keyword = words.Length > 0 ? words[0] : string.Empty;
        string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
        switch (keyword)
        {
            case "stop":
                return new Instruction { kind = Instruction.Kind.Stop };
            case "jump":
                return new Instruction { kind = Instruction.Kind.Jump, text = rest };
            case "set":
            {
                string[] parts = rest.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 3 && (parts[1] == "to" || parts[1] == "="))
                    return new Instruction { kind = Instruction.Kind.Set, text = parts[0], value = parts[2] };
                throw new DialogueException($"Cannot read <<set {rest}>>");
            }
            default:
                return new Instruction { kind = Instruction.Kind.Command, text = command };
        }
    }

    /// <summary>The id from a "#line:id" tag on the text, or one made from the node and a counter.</summary>
    private static string LineId(Node node, int counter, string text, out string withoutTag)
    {
        int tag = text.IndexOf("#line:", StringComparison.Ordinal);
        if (tag >= 0)
        {
            withoutTag = text.Substring(0, tag).Trim();
            string id = text.Substring(tag + 6).Trim();
            int space = id.IndexOf(' ');
            return "line:" + (space < 0 ? id : id.Substring(0, space));
        }
        withoutTag = text.Trim();
        return $"line:{node.name}-{counter}";
    }
}
