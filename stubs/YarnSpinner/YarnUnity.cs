// Stand-in for Yarn Spinner's Unity layer (namespace Yarn.Unity): DialogueRunner, the dialogue UI base, line localisation and variable storage.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Yarn.Unity
{
    public interface ILineLocalisationProvider
    {
        string GetLocalisedTextForLine(Line line);
    }

    /// <summary>Shows what the runner hands it; each call's callback lets the dialogue go on.</summary>
    public abstract class DialogueUIBehaviour : MonoBehaviour
    {
        public abstract Dialogue.HandlerExecutionType RunLine(Line line, ILineLocalisationProvider localisationProvider, Action onLineComplete);
        public abstract void RunOptions(OptionSet optionSet, ILineLocalisationProvider localisationProvider, Action<int> onOptionSelected);
        public abstract Dialogue.HandlerExecutionType RunCommand(Command command, Action onCommandComplete);
    }

    public abstract class VariableStorageBehaviour : MonoBehaviour, IVariableStorage
    {
        public abstract void SetValue(string variableName, Value value);
        public abstract Value GetValue(string variableName);
        public abstract void ResetToDefaults();

        public virtual void SetValue(string variableName, string stringValue) => SetValue(variableName, new Value(stringValue));
        public virtual void SetValue(string variableName, float floatValue) => SetValue(variableName, new Value(floatValue));
        public virtual void SetValue(string variableName, bool boolValue) => SetValue(variableName, new Value(boolValue));
    }

    /// <summary>Keeps variables in a dictionary; an unset variable reads as null.</summary>
    public class InMemoryVariableStorage : VariableStorageBehaviour
    {
        private readonly Dictionary<string, Value> variables = new Dictionary<string, Value>();

        public override void SetValue(string variableName, Value value) => variables[variableName] = value;
        public override Value GetValue(string variableName) => variables.TryGetValue(variableName, out Value v) ? v : Value.NULL;
        /// <summary>
        /// This only empties the dictionary; Yarn Spinner's InMemoryVariableStorage also sets its
        /// configured default variables again here, and this stub has no defaults to set.
        /// </summary>
        public override void ResetToDefaults() => variables.Clear();
    }

    /// <summary>
    /// Runs Yarn programs: loads their nodes and the text of their lines in
    /// <see cref="textLanguage"/>, hands lines, options and commands to <see cref="dialogueUI"/>,
    /// runs registered command handlers, and raises the node and dialogue events.
    /// </summary>
    public class DialogueRunner : MonoBehaviour, ILineLocalisationProvider
    {
        public delegate void CommandHandler(string[] parameters);
        public delegate void BlockingCommandHandler(string[] parameters, Action onComplete);

        [Serializable]
        public class StringUnityEvent : UnityEvent<string>
        {
        }

        public List<YarnProgram> yarnScripts = new List<YarnProgram>();
        public string textLanguage;
        public VariableStorageBehaviour variableStorage;
        public DialogueUIBehaviour dialogueUI;
        public string startNode = "Start";
        public bool startAutomatically;

        public StringUnityEvent onNodeStart = new StringUnityEvent();
        public StringUnityEvent onNodeComplete = new StringUnityEvent();
        public UnityEvent onDialogueComplete = new UnityEvent();

        private readonly Dictionary<string, Delegate> commandHandlers = new Dictionary<string, Delegate>();
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        private Dialogue dialogue;

        public bool IsDialogueRunning { get; private set; }

        public Dialogue Dialogue
        {
            get
            {
                if (dialogue == null) CreateDialogue();
                return dialogue;
            }
        }

        private void Awake() => EnsureVariableStorage();

        private void EnsureVariableStorage()
        {
            if (variableStorage == null) variableStorage = GetComponent<VariableStorageBehaviour>();
            if (variableStorage == null) variableStorage = gameObject.AddComponent<InMemoryVariableStorage>();
        }

        private void CreateDialogue()
        {
            EnsureVariableStorage();
            dialogue = new Dialogue(variableStorage)
            {
                lineHandler = HandleLine,
                optionsHandler = HandleOptions,
                commandHandler = HandleCommand,
                nodeStartHandler = node =>
                {
                    onNodeStart?.Invoke(node);
                    return Dialogue.HandlerExecutionType.ContinueExecution;
                },
                nodeCompleteHandler = node =>
                {
                    onNodeComplete?.Invoke(node);
                    return Dialogue.HandlerExecutionType.ContinueExecution;
                },
                dialogueCompleteHandler = () =>
                {
                    IsDialogueRunning = false;
                    onDialogueComplete?.Invoke();
                },
            };
            foreach (var program in yarnScripts)
            {
                if (program == null) continue;
                dialogue.AddNodes(program.Nodes);
                AddStringTable(program);
            }
        }

        private void Start()
        {
            if (startAutomatically && !string.IsNullOrEmpty(startNode)) StartDialogue(startNode);
        }

        /// <summary>Adds a program's nodes and its lines' text.</summary>
        public void Add(YarnProgram program)
        {
            if (program == null) return;
            if (dialogue != null) dialogue.AddNodes(program.Nodes);
            yarnScripts.Add(program);
            if (dialogue != null) AddStringTable(program);
        }

        /// <summary>Adds the text of a program's lines in <see cref="textLanguage"/>.</summary>
        public void AddStringTable(YarnProgram program)
        {
            var table = program?.GetStringTable(textLanguage);
            if (table == null) return;
            foreach (var kv in table) strings[kv.Key] = kv.Value;
        }

        public void ClearString() => strings.Clear();

        public void StartDialogue(string nodeName)
        {
            if (IsDialogueRunning) Dialogue.Stop();
            IsDialogueRunning = true;
            Dialogue.SetNode(nodeName);
            Dialogue.Continue();
        }

        public void Stop()
        {
            IsDialogueRunning = false;
            dialogue?.Stop();
        }

        public void AddCommandHandler(string commandName, CommandHandler handler) => commandHandlers[commandName] = handler;
        public void AddCommandHandler(string commandName, BlockingCommandHandler handler) => commandHandlers[commandName] = handler;

        public void AddFunction(string name, int parameterCount, ReturningFunction implementation) => Dialogue.AddFunction(name, parameterCount, implementation);

        public string GetLocalisedTextForLine(Line line)
        {
            if (line.ID == null || !strings.TryGetValue(line.ID, out string text)) return null;
            if (line.Substitutions != null)
                for (int i = 0; i < line.Substitutions.Length; i++)
                    text = text.Replace("{" + i + "}", line.Substitutions[i]);
            return Dialogue.Substitute(text);
        }

        private Dialogue.HandlerExecutionType HandleLine(Line line)
        {
            if (dialogueUI == null) return Dialogue.HandlerExecutionType.ContinueExecution;
            return dialogueUI.RunLine(line, this, ContinueDialogue);
        }

        private void HandleOptions(OptionSet options)
        {
            if (dialogueUI == null) throw new DialogueException("Options were offered, but the runner has no dialogue UI.");
            dialogueUI.RunOptions(options, this, id =>
            {
                Dialogue.SetSelectedOption(id);
                ContinueDialogue();
            });
        }

        private Dialogue.HandlerExecutionType HandleCommand(Command command)
        {
            string[] words = SplitCommand(command.Text);
            // Only handlers registered through AddCommandHandler are looked up, by the first word.
            // Yarn Spinner's runner also dispatches to [YarnCommand] methods on a named scene
            // object, but here a command with no registered handler goes straight to the dialogue
            // UI, or is passed over when there is none.
            if (words.Length > 0 && commandHandlers.TryGetValue(words[0], out Delegate handler))
            {
                string[] parameters = new string[words.Length - 1];
                Array.Copy(words, 1, parameters, 0, parameters.Length);
                if (handler is BlockingCommandHandler blocking)
                {
                    blocking(parameters, ContinueDialogue);
                    return Dialogue.HandlerExecutionType.PauseExecution;
                }
                ((CommandHandler)handler)(parameters);
                return Dialogue.HandlerExecutionType.ContinueExecution;
            }
            if (dialogueUI == null) return Dialogue.HandlerExecutionType.ContinueExecution;
            return dialogueUI.RunCommand(command, ContinueDialogue);
        }

        private void ContinueDialogue()
        {
            if (IsDialogueRunning && dialogue != null && dialogue.IsActive) dialogue.Continue();
        }

        /// <summary>Splits on spaces; text in double quotes stays one word.</summary>
        private static string[] SplitCommand(string text)
        {
            var words = new List<string>();
            var current = new System.Text.StringBuilder();
            bool quoted = false;
            foreach (char c in text ?? string.Empty)
            {
                if (c == '"') quoted = !quoted;
                else if (c == ' ' && !quoted)
                {
                    if (current.Length > 0) words.Add(current.ToString());
                    current.Clear();
                }
                else current.Append(c);
            }
            if (current.Length > 0) words.Add(current.ToString());
            return words.ToArray();
        }
    }
}
