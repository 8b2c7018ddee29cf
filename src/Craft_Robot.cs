/*
 * Counts crafted mechanical suits. Each "CodyCraft" event whose item id matches adds one
 * "CodyCraftItemCount01_MechSuit" count per produced unit on this object's SkillHandler.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Craft_Robot : MonoBehaviour
{
    void Start()
    {
        Service.EventService.Register("CodyCraft", OnCodyCraft);
    }

    private void OnDestroy()
    {
        Service.EventService.UnRegister("CodyCraft", OnCodyCraft);
    }

    private void OnCodyCraft(object[] args)
    {
        string productItemId = args[0] as string;
        // args[1] must be a boxed int, or the unboxing cast throws.
        int productUnit = (int)args[1];
        // Two units record twice; zero or negative units record nothing.
        for (int i = 0; i < productUnit; i++)
        {
            if (productItemId == "Item_Material_Mechanical_Suit_T01")
            {
                GetComponent<SkillHandler>().RecordUnlockCounter("CodyCraftItemCount01_MechSuit");
            }
        }
    }
}
