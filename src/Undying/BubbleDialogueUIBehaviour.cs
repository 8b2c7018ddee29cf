/*
 * Awake records the instance and binds a DialogueRunner to this UI, finding one on the object or
 * adding one. StartDialogue can then give that runner a program and a start node. Each line the
 * runner sends is split at its first colon into a speaker tag and the spoken text. The tag is
 * resolved to a GameObject, and DialogueService shows a timed bubble over it. The runner stays
 * paused until the bubble's time has passed. Commands are passed over without running.
 */
using System;
using System.Collections;
using Ludiq;
using Undying.Service;
using UnityEngine;
using Yarn;
using Yarn.Unity;

namespace Undying
{
    /// <summary>
    /// Plays a Yarn node as speech bubbles: each line shows for BubbleLifeTime seconds over the
    /// character its tag names ("A:", "C:", "Actor:", "Partner:" or a key of the character table),
    /// then the next line follows. Bubbles offer no choices, so the first option is taken.
    /// </summary>
    public class BubbleDialogueUIBehaviour : DialogueUIBehaviour
    {
        /// <summary>
        /// Each Awake overwrites this. OnDestroy clears it only while it still points at this
        /// object, so a newer instance is kept.
        /// </summary>
        public static BubbleDialogueUIBehaviour Instance { get; private set; }

        [SerializeField] private DialogueRunner dialogueRunner;
        [SerializeField] private Vector3 bubbleOffset = new Vector3(0f, 2f, 0f);
        [SerializeField] private float bubbleLifeTime = 3f;

        private AotDictionary _characterTable;

        public float BubbleLifeTime
        {
            get => bubbleLifeTime;
            set => bubbleLifeTime = value;
        }

        private void Awake()
        {
            Instance = this;
            if (dialogueRunner == null)
            {
                dialogueRunner = GetComponent<DialogueRunner>();
            }
            if (dialogueRunner == null)
            {
                dialogueRunner = gameObject.AddComponent<DialogueRunner>();
            }
            // This routes the runner's line, option and command calls to this component.
            dialogueRunner.dialogueUI = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Starts the node; a bubble talk still running is cut off.
        /// </summary>
        public void StartDialogue(YarnProgram yarnProgram, string startNode, AotDictionary characterTable)
        {
            if (yarnProgram == null || string.IsNullOrEmpty(startNode))
            {
                return;
            }

            // Stopping the pending DoRunLine waits means an old line never calls its
            // onLineComplete into the new talk.
            StopAllCoroutines();
            _characterTable = characterTable;
            // A program is added to the runner once; later starts with the same program reuse it.
            if (!dialogueRunner.yarnScripts.Contains(yarnProgram))
            {
                dialogueRunner.Add(yarnProgram);
            }
            dialogueRunner.StartDialogue(startNode);
        }

        public override Yarn.Dialogue.HandlerExecutionType RunLine(Line line, ILineLocalisationProvider localisationProvider,
            Action onLineComplete)
        {
            var text = localisationProvider.GetLocalisedTextForLine(line);
            // An empty localised line shows nothing and lets the runner go on at once, without
            // waiting BubbleLifeTime.
            if (string.IsNullOrEmpty(text))
            {
                return Yarn.Dialogue.HandlerExecutionType.ContinueExecution;
            }

            StartCoroutine(DoRunLine(text, onLineComplete));
            // Pausing makes the runner wait until DoRunLine calls onLineComplete.
            return Yarn.Dialogue.HandlerExecutionType.PauseExecution;
        }

        public override void RunOptions(OptionSet optionSet, ILineLocalisationProvider localisationProvider,
            Action<int> onOptionSelected)
        {
            if (optionSet.Options != null && optionSet.Options.Length > 0)
            {
                onOptionSelected(optionSet.Options[0].ID);
            }
        }

        public override Yarn.Dialogue.HandlerExecutionType RunCommand(Command command, Action onCommandComplete)
        {
            return Yarn.Dialogue.HandlerExecutionType.ContinueExecution;
        }

        private IEnumerator DoRunLine(string text, Action onLineComplete)
        {
            // The lifetime is read once, so changing BubbleLifeTime mid-line does not change this
            // line's bubble or its wait.
            var lifeTime = BubbleLifeTime;
            var speaker = FindSpeaker(GetCharacterTag(text));
            // When no speaker is found, no bubble shows, but the wait still runs, so the talk
            // keeps its timing.
            if (speaker != null)
            {
                DialogueService.ShowDialogueBubble(speaker, RemoveCharacterTag(text), bubbleOffset, lifeTime);
            }

            yield return new WaitForSeconds(lifeTime);
            onLineComplete?.Invoke();
        }

        private GameObject FindSpeaker(string characterTag)
        {
            switch (characterTag)
            {
                case "A":
                case "Anling":
                case "AnlingZ":
                    return CharacterService.GetByMemberType(MemberType.Anling)?.Entity;
                case "C":
                case "Cody":
                    return CharacterService.GetByMemberType(MemberType.Cody)?.Entity;
                case "Actor":
                    return CharacterService.GetByMemberType(WorldService.GetMainPlayerType())?.Entity;
                case "Partner":
                    // Partner is Anling when Cody is the main player, and Cody for any other main
                    // player type.
                    var partnerType = WorldService.GetMainPlayerType() == MemberType.Cody ? MemberType.Anling : MemberType.Cody;
                    return CharacterService.GetByMemberType(partnerType)?.Entity;
            }

            // Other tags, the empty tag included, are looked up in the table given to
            // StartDialogue; a value that is not a GameObject yields null.
            if (_characterTable != null && _characterTable.Contains(characterTag))
            {
                return _characterTable[characterTag] as GameObject;
            }
            return null;
        }

        // The speaker tag is the text before the first colon; a line without one has no speaker.
        private static string GetCharacterTag(string text)
        {
            int index = text.IndexOf(":", StringComparison.Ordinal);
            return index == -1 ? string.Empty : text.Substring(0, index);
        }

        /// <summary>
        /// Only the first colon splits the line, and the space after it is kept. For example, "A:
        /// time: 3" shows " time: 3", and a line with no colon shows whole.
        /// </summary>
        private static string RemoveCharacterTag(string text)
        {
            int index = text.IndexOf(":", StringComparison.Ordinal);
            return index == -1 ? text : text.Substring(index + 1);
        }
    }
}
