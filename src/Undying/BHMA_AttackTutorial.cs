/*
 * Mission task that asks the first CompTutorial on this object or its children to start the
 * EquipWeapon tutorial.
 */
using Undying.Service;

namespace Undying
{
    public class BHMA_AttackTutorial : BHA_Base
    {
        public override void OnStart()
        {
            transform.GetComponentInChildren<CompTutorial>().TryStartTutorial(HUD_Tutorial.TutorialType.EquipWeapon);
        }
    }
}
