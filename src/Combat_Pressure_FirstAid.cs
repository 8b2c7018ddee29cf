/*
 * Counts "UseFirstAidKit" on the sibling SkillHandler when an "EatFood" event names
 * Item_Medicine_External_T01 while Cody is in the current level.
 */
using UnityEngine;
using Undying;
using Undying.GameCharacter;

public class Combat_Pressure_FirstAid : MonoBehaviour
{
    private void Start()
    {
        Undying.Service.EventService.Register("EatFood", OnEatFood);
    }

    private void OnDestroy()
    {
        Undying.Service.EventService.UnRegister("EatFood", OnEatFood);
    }

    private void OnEatFood(object[] args)
    {
        // args[0] is read as the item id; any other item, or a non-string value, adds no count.
        string itemId = args[0] as string;
        if (CodyService.CheckCodyInCurrentLevel() && itemId == "Item_Medicine_External_T01")
        {
            GetComponent<SkillHandler>().RecordUnlockCounter("UseFirstAidKit");
        }
    }
}
