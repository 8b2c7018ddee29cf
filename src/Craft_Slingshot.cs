/*
 * Counts crafted units of three items. Each "CodyCraft" event carries an item id and a unit count,
 * and every unit of a matching item adds one count under that item's own key on this object's
 * SkillHandler.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Craft_Slingshot : MonoBehaviour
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
        // args[1] must be a boxed int, or the unboxing cast throws InvalidCastException.
        int productUnit = (int)args[1];
        // Loops once per unit: crafting 5 cloth strips records "CodyCraftItemCount03_Strip" five
        // times, and a count of zero or less records nothing.
        for (int i = 0; i < productUnit; i++)
        {
            if (productItemId == "Item_Weapon_Melee_Baseball_Bat_T01")
            {
                GetComponent<SkillHandler>().RecordUnlockCounter("CodyCraftItemCount01_Bat");
            }
            // The three checks are independent, but one id can satisfy at most one of them.
            if (productItemId== "Item_Material_IronPlate_T01")
            {
                GetComponent<SkillHandler>().RecordUnlockCounter("CodyCraftItemCount02_IronPlate");
            }
            if (productItemId== "Item_Material_Cloth_Strip_T01")
            {
                GetComponent<SkillHandler>().RecordUnlockCounter("CodyCraftItemCount03_Strip");
            }
        }
    }
}
