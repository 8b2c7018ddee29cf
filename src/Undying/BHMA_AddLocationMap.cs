/*
 * Unlocks the configured location ids through GameLocationService once, when the task starts.
 */
using BehaviorDesigner.Runtime.Tasks;
using DG.Tweening;
using Undying;
using Undying.Service;
using Undying.UI;
using UnityEngine;


namespace Undying
{
    [TaskName("UnlockLocation")]
    public class BHMA_AddLocationMap : BHA_Base
    {
        [SerializeField] private string[] locationIds;
        public override void OnStart()
        {
            GameLocationService.UnlockLocations(locationIds);
        }  
    }
}
