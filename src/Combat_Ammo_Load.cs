/*
 * Adds one to the "CodyCostBullet" unlock counter on the sibling SkillHandler for each
 * "CodyCostBullet" event received between Start and OnDestroy.
 */
using UnityEngine;
using Undying;

public class Combat_Ammo_Load : MonoBehaviour
{
    private void Start()
    {
        Undying.Service.EventService.Register("CodyCostBullet", OnCodyCostBullet);
    }

    private void OnDestroy()
    {
        Undying.Service.EventService.UnRegister("CodyCostBullet", OnCodyCostBullet);
    }

    private void OnCodyCostBullet(object[] args)
    {
        GetComponent<SkillHandler>().RecordUnlockCounter("CodyCostBullet");
    }
}
