// Stand-in for the Yarn Spinner runtime (namespace Yarn): values, lines, options, commands and the Dialogue that runs a program's nodes step by step.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Yarn
{
    /// <summary>A Yarn value: a string, a number, a bool or null.</summary>
    public class Value
    {
        public static readonly Value NULL = new Value(null);

        private readonly object backing;

        public Value(object value)
        {
            if (value is Value other) value = other.backing;
            if (value is int || value is long || value is double || value is short || value is byte || value is decimal)
                value = Convert.ToSingle(value, CultureInfo.InvariantCulture);
            backing = value;
        }

        public float AsNumber => backing switch
        {
            null => 0f,
            float f => f,
            bool b => b ? 1f : 0f,
            _ => float.TryParse(backing.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f,
        };

        public bool AsBool => backing switch
        {
            null => false,
            bool b => b,
            float f => f != 0f && !float.IsNaN(f),
            _ => backing.ToString().Length > 0,
        };

        public string AsString => backing switch
        {
            null => "null",
            bool b => b ? "True" : "False",
            float f => f.ToString(CultureInfo.InvariantCulture),
            _ => backing.ToString(),
        };

        public override string ToString() => AsString;
    }

    /// <summary>A line to show: its id in the string table and the values substituted into it.</summary>
    public struct Line
    {
        public string ID;
        public string[] Substitutions;

        public Line(string id)
        {
            ID = id;
            Substitutions = Array.Empty<string>();
        }
    }

    public struct OptionSet
    {
        public struct Option
        {
            public Line Line;
            public int ID;
            public string DestinationNode;

            public Option(Line line, int id, string destinationNode)
            {
                Line = line;
                ID = id;
                DestinationNode = destinationNode;
            }
        }

        public Option[] Options;

        public OptionSet(Option[] options) { Options = options; }
    }

    public struct Command
    {
        public string Text;

        public Command(string text) { Text = text; }
    }

    public class DialogueException : Exception
    {
        public DialogueException(string message) : base(message) { }
    }

    /// <summary>One step of a node.</summary>
    public sealed class Instruction
    {
        public enum Kind
        {
            Line,
            Options,
            Command,
            Jump,
            Set,
            Stop,
        }

        public Kind kind;
        /// <summary>Line: the line id; Command: the command text; Jump: the node; Set: the variable.</summary>
        public string text;
        /// <summary>Set: the value's source text.</summary>
        public string value;
        /// <summary>Options: (line id, destination node) pairs.</summary>
        public List<KeyValuePair<string, string>> options;
    }

    /// <summary>A node: a title and its steps.</summary>
    public sealed class Node
    {
        public string name;
        public readonly List<Instruction> instructions = new List<Instruction>();
    }

    /// <summary>Where Yarn variables live ("$name").</summary>
    public interface IVariableStorage
    {
        void SetValue(string variableName, Value value);
        Value GetValue(string variableName);
    }

    public delegate object ReturningFunction(Value[] parameters);

    /// <summary>
    /// Runs nodes. Each step is handed to a handler: lines, option sets and commands go out,
    /// and a handler that returns PauseExecution holds the dialogue until <see cref="Continue"/>
    /// is called. The end of a node without a jump ends the dialogue.
    /// </summary>
    public class Dialogue
    {
        public enum HandlerExecutionType
        {
            PauseExecution,
            ContinueExecution,
        }

        public delegate HandlerExecutionType LineHandler(Line line);
        public delegate void OptionsHandler(OptionSet options);
        public delegate HandlerExecutionType CommandHandler(Command command);
        public delegate HandlerExecutionType NodeStartHandler(string startedNodeName);
        public delegate HandlerExecutionType NodeCompleteHandler(string completedNodeName);
        public delegate void DialogueCompleteHandler();

        private enum State
        {
            Stopped,
            Running,
            Suspended,
            WaitingOnOptionSelection,
        }

        private readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();
        private readonly Dictionary<string, (int count, ReturningFunction function)> functions = new Dictionary<string, (int, ReturningFunction)>();
        private State state = State.Stopped;
        private Node node;
        private int pc;
        private OptionSet.Option[] currentOptions;
        private bool inLoop;
        private bool resumeRequested;

        public IVariableStorage variableStorage { get; set; }
        public LineHandler lineHandler;
        public OptionsHandler optionsHandler;
        public CommandHandler commandHandler;
        public NodeStartHandler nodeStartHandler;
        public NodeCompleteHandler nodeCompleteHandler;
        public DialogueCompleteHandler dialogueCompleteHandler;

        public Dialogue(IVariableStorage variableStorage) { this.variableStorage = variableStorage; }

        public string currentNode => node?.name;
        public bool IsActive => state != State.Stopped;

        public bool NodeExists(string nodeName) => nodeName != null && nodes.ContainsKey(nodeName);

        public void AddNodes(IEnumerable<Node> source)
        {
            foreach (var n in source)
            {
                if (nodes.ContainsKey(n.name)) throw new DialogueException($"Duplicate node name {n.name}");
                nodes[n.name] = n;
            }
        }

        public void AddFunction(string name, int parameterCount, ReturningFunction implementation) => functions[name] = (parameterCount, implementation);

        public bool TryCallFunction(string name, Value[] parameters, out Value result)
        {
            result = Value.NULL;
            if (!functions.TryGetValue(name, out var f)) return false;
            if (f.count >= 0 && f.count != parameters.Length)
                throw new DialogueException($"Function {name} takes {f.count} parameters, got {parameters.Length}");
            result = new Value(f.function(parameters));
            return true;
        }

        /// <summary>Moves to the start of a node; the dialogue goes on from there at the next Continue.</summary>
        public void SetNode(string nodeName)
        {
            if (!NodeExists(nodeName)) throw new DialogueException($"No node named {nodeName} has been loaded.");
            node = nodes[nodeName];
            pc = 0;
            currentOptions = null;
            if (state == State.Stopped || state == State.WaitingOnOptionSelection) state = State.Suspended;
            nodeStartHandler?.Invoke(nodeName);
        }

        public void SetSelectedOption(int selectedOptionID)
        {
            if (state != State.WaitingOnOptionSelection || currentOptions == null)
                throw new DialogueException("SetSelectedOption was called, but Dialogue wasn't waiting for a selection.");
            string destination = null;
            foreach (var option in currentOptions)
                if (option.ID == selectedOptionID) destination = option.DestinationNode;
            if (destination == null) throw new DialogueException($"{selectedOptionID} is not a valid option ID.");
            currentOptions = null;
            nodeCompleteHandler?.Invoke(node.name);
            SetNode(destination);
        }

        public void Stop()
        {
            state = State.Stopped;
            node = null;
            currentOptions = null;
        }

        /// <summary>Runs steps until a handler pauses, options are offered, or the dialogue ends.</summary>
        public void Continue()
        {
            if (node == null) throw new DialogueException("Cannot continue running dialogue. No node has been selected.");
            if (state == State.WaitingOnOptionSelection) throw new DialogueException("Cannot continue running dialogue. Still waiting on option selection.");
            if (inLoop)
            {
                resumeRequested = true;
                state = State.Running;
                return;
            }
            inLoop = true;
            try
            {
                state = State.Running;
                while (state == State.Running && node != null)
                {
                    resumeRequested = false;
                    if (pc >= node.instructions.Count)
                    {
                        string finished = node.name;
                        nodeCompleteHandler?.Invoke(finished);
                        EndDialogue();
                        break;
                    }
                    var step = node.instructions[pc++];
                    HandlerExecutionType result = HandlerExecutionType.ContinueExecution;
                    switch (step.kind)
                    {
                        case Instruction.Kind.Line:
                            result = lineHandler?.Invoke(new Line(step.text)) ?? HandlerExecutionType.ContinueExecution;
                            break;
                        case Instruction.Kind.Command:
                            result = commandHandler?.Invoke(new Command(Substitute(step.text))) ?? HandlerExecutionType.ContinueExecution;
                            break;
                        case Instruction.Kind.Options:
                            var options = new OptionSet.Option[step.options.Count];
                            for (int i = 0; i < options.Length; i++)
                                options[i] = new OptionSet.Option(new Line(step.options[i].Key), i, step.options[i].Value);
                            currentOptions = options;
                            state = State.WaitingOnOptionSelection;
                            optionsHandler?.Invoke(new OptionSet(options));
                            continue;
                        case Instruction.Kind.Jump:
                            nodeCompleteHandler?.Invoke(node.name);
                            SetNode(step.text);
                            state = State.Running;
                            continue;
                        case Instruction.Kind.Set:
                            variableStorage?.SetValue(step.text, Evaluate(step.value));
                            continue;
                        case Instruction.Kind.Stop:
                            nodeCompleteHandler?.Invoke(node.name);
                            EndDialogue();
                            continue;
                    }
                    if (result == HandlerExecutionType.PauseExecution && !resumeRequested && state == State.Running)
                        state = State.Suspended;
                }
            }
            finally
            {
                inLoop = false;
            }
        }

        private void EndDialogue()
        {
            Stop();
            dialogueCompleteHandler?.Invoke();
        }

        /// <summary>Replaces each {expression} in the text with its value.</summary>
        public string Substitute(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('{') < 0) return text;
            var sb = new System.Text.StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                int open = text.IndexOf('{', i);
                int close = open < 0 ? -1 : text.IndexOf('}', open);
                if (open < 0 || close < 0)
                {
                    sb.Append(text, i, text.Length - i);
                    break;
                }
                sb.Append(text, i, open - i);
                sb.Append(Evaluate(text.Substring(open + 1, close - open - 1)).AsString);
                i = close + 1;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Evaluates a simple expression: a literal (number, true/false, "text"), a $variable,
        /// or a call Name(arg, ...) of a registered function with such arguments.
        /// </summary>
        public Value Evaluate(string expression)
        {
            // Only a literal, a $variable or a single function call is understood here; unlike
            // Yarn Spinner, operators are not evaluated. For <<set $x to $x + 1>> the text "$x +
            // 1" starts with "$", so the storage is asked for a variable with that whole name. "1
            // + 2" fails the number parse and has no parenthesis, so it comes back as the string
            // "1 + 2".
            string e = expression.Trim();
            if (e.Length == 0) return Value.NULL;
            if (e.StartsWith("$")) return variableStorage?.GetValue(e) ?? Value.NULL;
            if (e.Length >= 2 && e[0] == '"' && e[e.Length - 1] == '"') return new Value(e.Substring(1, e.Length - 2));
            if (string.Equals(e, "true", StringComparison.OrdinalIgnoreCase)) return new Value(true);
            if (string.Equals(e, "false", StringComparison.OrdinalIgnoreCase)) return new Value(false);
            if (float.TryParse(e, NumberStyles.Float, CultureInfo.InvariantCulture, out float number)) return new Value(number);
            int paren = e.IndexOf('(');
            if (paren > 0 && e.EndsWith(")"))
            {
                string name = e.Substring(0, paren).Trim();
                string inner = e.Substring(paren + 1, e.Length - paren - 2);
                var args = new List<Value>();
                foreach (string part in SplitArguments(inner)) args.Add(Evaluate(part));
                if (TryCallFunction(name, args.ToArray(), out Value result)) return result;
                throw new DialogueException($"No function named {name} has been registered.");
            }
            return new Value(e);
        }

        private static IEnumerable<string> SplitArguments(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) yield break;
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    yield return text.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return text.Substring(start);
        }
    }
}
