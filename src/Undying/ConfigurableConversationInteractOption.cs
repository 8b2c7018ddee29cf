/*
 * Conversation menu option whose text, availability and actions are driven by a Bolt flow graph on
 * the same GameObject. Awake caches the FlowMachine, an optional object variable named Available
 * and the translated text. The other members raise Bolt custom events for the graph to handle, and
 * the graph may call SetText to replace the text.
 */
using System;
using Bolt;
using Ludiq;
using UnityEngine;
using UnityEngine.Scripting;

namespace Undying {
public class ConfigurableConversationInteractOption : MonoBehaviour, IConversationInteractOption {
  const string AvailableString = "Available";

  [SerializeField] string textTerm;
  [SerializeField] string jumpToNodeName;
  [SerializeField] string IconName;

  public string Text {
    get { return _text; }
  }

  public string jumpToNode {
    get { return jumpToNodeName; }
  }

  public string iconName {
    get { return IconName; }
  }
  /// <summary>
  /// Hands out a delegate that raises the OnAction custom event on this GameObject when invoked.
  /// </summary>
  public Action ActionImmediately {
    get { return OnAction; }
  }

  public Action ActionAfterDialogueComplete {
    get { return OnActionAfterDialogueComplete; }
  }

  Bolt.VariableDeclaration _availableVariable;
  FlowMachine                  _flowMachine;
  string                       _text;

  /// <summary>
  /// Does nothing when the object has no FlowMachine.
  /// </summary>
  public void PreConvert() {
    if (_flowMachine == null) {
      return;
    }
    CustomEvent.Trigger(gameObject, "OnPreConvert");
  }

  /// <summary>
  /// False while the GameObject is inactive. With no Available variable declared, the option counts
  /// as available. Otherwise the variable's value is unboxed as a bool, so a non-bool value throws.
  /// </summary>
  public bool Available {
    get {
      if (gameObject.activeSelf == false) {
        return false;
      }
      return _availableVariable == null || (bool) _availableVariable.value;
    }
  }

  public string PreConvertEventName {
    get {
      return "OnPreConvert";
    }
  }

  public string ActionEventName {
    get {
      return "OnAction";
    }
  }

  public string ActionAfterDialogueCompleteEventName {
    get {
      return "OnActionAfterDialogueComplete";
    }
  }

  
  /// <summary>
  /// The text is translated once here, so it holds the language active at Awake until SetText
  /// replaces it.
  /// </summary>
  void Awake() {
    _flowMachine = GetComponent<FlowMachine>();
    var variableDeclarations = Bolt.Variables.Object(gameObject);
    if (variableDeclarations != null && variableDeclarations.IsDefined(AvailableString)) {
      _availableVariable = variableDeclarations.GetDeclaration(AvailableString);
    }
    _text = LanguageService.GetTranslation(textTerm);
  }

  /// <summary>
  /// Stores the NPC's GameObject in the object variable "Npc" so the graph can reach that NPC.
  /// </summary>
  public void Setup(NPCController npc) {
    Bolt.Variables.Object(gameObject).Set("Npc", npc.gameObject);
  }

  public void CheckAvailable() {
    CustomEvent.Trigger(gameObject, "OnCheckAvailable");
  }

  #region Bolt

  [Preserve]
  public void SetText(string input) {
    _text = input;
  }
  void OnAction() {
    CustomEvent.Trigger(gameObject, ActionEventName);
  }

  void OnActionAfterDialogueComplete() {
    CustomEvent.Trigger(gameObject, ActionAfterDialogueCompleteEventName);
  }
  
  #endregion
}
}
