/*
 * Counts crafted units of two items. Each "CodyCraft" event carries an item id and a unit count;
 * every unit of a matching item adds one count under that item's key.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Craft_IronAmmo : MonoBehaviour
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
        // One call per unit: 4 gears produce four "CodyCraftItemCount02_Gear" counts, and zero
        // units produce none.
        for (int i = 0; i < productUnit; i++)
        {
            if (productItemId == "Item_Weapon_Range_Slingshot_T01")
            {
                GetComponent<SkillHandler>().RecordUnlockCounter("CodyCraftItemCount01_Slingshot");
            }
            if (productItemId== "Item_Material_Gear_T01")
            {
                GetComponent<SkillHandler>().RecordUnlockCounter("CodyCraftItemCount02_Gear");
            }
        }
    }
}
