/*
 * Counts crafted units of two items. Each "CodyCraft" event carries an item id and a unit count;
 * every unit of a matching item adds one count under that item's counter key.
 */
using UnityEngine;
using Undying;
using Service = Undying.Service;

public class Craft_FlourAmmo : MonoBehaviour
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
        // Unboxing cast: args[1] must hold a boxed int, or the cast throws InvalidCastException.
        int productUnit = (int)args[1];
        // Records once per unit, so a batch of 3 iron ammo records three times; a count of zero or
        // less records nothing.
        for (int i = 0; i < productUnit; i++)
        {
            if (productItemId=="Item_Weapon_Ammo_Slingshot_IronAmmo")
            {
                GetComponent<SkillHandler>().RecordUnlockCounter("CodyCraftItemCount01_IronAmmo");
            }
            // The two checks are independent, but one id can match at most one of them.
            if (productItemId== "Item_Material_Flour_T01")
            {
                GetComponent<SkillHandler>().RecordUnlockCounter("CodyCraftItemCount02_Flour");
            }
        }
    }
}
