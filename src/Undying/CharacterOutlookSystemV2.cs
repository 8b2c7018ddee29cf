/*
 * On load, this system installs its headset check and headset change as the implementations behind
 * CharacterOutLookService. The check accepts exactly one headset ID. That ID must equal the one
 * stored in the public save and, unless HalloweenOnlyCheckSave is set, the Halloween reward must
 * also have been obtained; every other ID returns false. A change stores the ID in the save first
 * and then raises the service's change event.
 */
using UnityEngine;
using Undying.GameSystem;
using Undying.GameCharacter;
using Undying.Service;
using Undying.World;
using Undying.Save;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/CharacterOutLookSystemV2")]
    public class CharacterOutlookSystemV2 : GameSystemBase
    {
        [SerializeField]
        private bool HalloweenOnlyCheckSave = false;
        
        protected override void OnLoad()
        {
            CharacterOutLookService.CheckHeadSetEnableImpl = CheckHeadSetEnable;
            CharacterOutLookService.ChangeHeadSetStateImpl = ChangeHeadSetState;
        }

        private bool CheckHeadSetEnable(string headSetId)
        {
            // 萬聖節南瓜頭
            if (headSetId == "HeadSet_Cody_Halloween_Pumpkin")
            {
                var idMatch = PublicSaveService.GetHeadSetId() == headSetId;

                if (HalloweenOnlyCheckSave)
                {
                    return idMatch;
                }
                
                return idMatch && HalloweenService.RewardGeted();
            }
            return false;
        }

        private void ChangeHeadSetState(string headSetId)
        {
            PublicSaveService.SetHeadSetId(headSetId);
            TriggerChangeHeadSetEvent(headSetId);
        }

        private void TriggerChangeHeadSetEvent(string headSetId)
        {
            CharacterOutLookService.TriggerChangeHeadSetEvent(headSetId);
        }
    }
}
