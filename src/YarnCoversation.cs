/*
 * Visual scripting wait unit that opens the yarn conversation dialog with a program, start node
 * and optional character table, then holds the flow until that dialog closes before leaving
 * through exit.
 */
using Bolt;
using Ludiq;
using Undying;
using UnityEngine;
using IEnumerator = System.Collections.IEnumerator;

[UnitCategory("Custom")]
[UnitTitle("YarnConversation")]
public class YarnCoversation: WaitUnit
{
    [DoNotSerialize] [PortLabel("yarnProgram")]
    public ValueInput yarnProgram { get; private set; }
    
    [DoNotSerialize] [PortLabel("startNode")]
    public ValueInput startNode { get; private set; }

    [PortLabel("characterTable")]
    public ValueInput characterTable { get; private set; }

    protected override void Definition()
    {
        base.Definition();
        yarnProgram = ValueInput<YarnProgram>("yarnProgram", null);
        startNode = ValueInput("startNode", string.Empty);
        characterTable = ValueInput(typeof(AotDictionary), "characterTable");
        characterTable.SetDefaultValue(null);
    }
    
    protected override IEnumerator Await(Flow flow)
    {
        AotDictionary characterTableData = null;
        // An unconnected character table is sent as null instead of being read from the port.
        if (characterTable.hasValidConnection)
        {
            characterTableData = flow.GetValue<AotDictionary>(characterTable);
        }

        GameUI.Instance.Dialog.Show("Dialog_YarnConversation")
              .SendData(flow.GetValue<YarnProgram>(yarnProgram),
                        flow.GetValue<string>(startNode),
                        characterTableData);
        // Polls once per frame; exit fires only after the dialog is no longer shown.
        while (GameUI.Instance.Dialog.IsShow("Dialog_YarnConversation"))
            yield return null;
        yield return exit;
    }
}
