/*
 * Opens the help dialog with an NPC, its help data and the static item type.
 */
using Undying;

public static class HelpSystem
{
    public static string _helpItemType = null;

    public static void ShowHelpPanel(NPCController npc)
    {
        GameUI.Instance.Dialog.Show("Dialog_Help").SendData(npc, npc.HelpData, _helpItemType);
    }
}
