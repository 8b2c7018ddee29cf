/*
 * Trigger volume laid over an enemy group's grid that tells LevelThemeSystem when the main player
 * enters or leaves. Entering sets the theme progress, or opens a threat area when the group holds
 * three or more enemies. Leaving restores the saved progress or closes the area. The enter flag
 * pairs each exit with one enter, and OnDisable closes an enter left open.
 */
using Undying.Service;
using UnityEngine;

namespace Undying.Sound
{
    [RequireComponent(typeof(EnemyGroupGenrator))]
    public class LevelThemeTriggerBox : MonoBehaviour
    {
        [SerializeField] private FMODParameter targetPara;
        [SerializeField] private float toNum = 1;

        private bool enter = false;

        [Header("Enemy")]
        private EnemyGroupGenrator enemyGroup;

        private void Awake()
        {
            enemyGroup = GetComponent<EnemyGroupGenrator>();
            if (enemyGroup != null)
            {
                // The box covers the group's grid: size times count along X and Z, and 1 unit
                // high. Example: size 2, xCount 3 and zCount 4 give a 6 by 1 by 8 box centred at
                // (-3, 0, 4), spanning local X from -6 to 0 and Z from 0 to 8.
                BoxCollider box = gameObject.AddComponent<BoxCollider>();
                box.isTrigger = true;
                float sizeX = enemyGroup._size * enemyGroup._xCount;
                float sizeZ = enemyGroup._size * enemyGroup._zCount;
                box.size = new Vector3(sizeX, 1, sizeZ);
                box.center = new Vector3(-sizeX / 2, 0, sizeZ / 2);
                // Any serialized choice is replaced by Threat whenever the group component is
                // found.
                targetPara = FMODParameter.Threat;
            }

            enter = false;
        }
        private void OnTriggerEnter(Collider other)
        {
            if (enter) return;

            // Requires the lowercase tag "player", and the collider's own GameObject must be the
            // main player's Entity, so a collider on a child object doesn't count.
            if (other.tag == "player")
            {
                var otherObject = other.gameObject;

                var mainPlayer = CharacterService.GetMainPlayer();

                if (mainPlayer != null && mainPlayer.Entity == otherObject)
                {
                    EnterTrigger();
                    // The flag is set even when EnterTrigger did nothing because the group had
                    // fewer than three enemies, so the matching exit still calls ExitThreatArea.
                    enter = true;
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!enter) return;

            if (other.tag == "player")
            {
                var otherObject = other.gameObject;
                if (CharacterService.GetMainPlayer().Entity == otherObject)
                {
                    ExitTrigger();
                    enter = false;
                }
            }
        }

        private void OnDisable()
        {
            // No exit event comes when the box goes away with the player inside, for example on
            // a level change, so the area is left here.
            if (!enter) return;
            ExitTrigger();
            enter = false;
        }

        private void EnterTrigger()
        {
            if (!enemyGroup) return;

            switch (targetPara)
            {
                case FMODParameter.Progress:
                    LevelThemeSystem.Instance.TriggerChangeParameters(targetPara, toNum);
                    break;
                case FMODParameter.Threat:
                    // Groups with fewer than three enemies never open a threat area.
                    if (enemyGroup.EnemyCount >= 3)
                        LevelThemeSystem.Instance.EnterThreatArea(enemyGroup);
                    break;
            }
        }

        private void ExitTrigger()
        {
            switch (targetPara)
            {
                case FMODParameter.Progress:
                    {
                        float saveNum = LevelThemeSystem.Instance.GetLevelSavedProgess();
                        // Restores the level's saved progress without writing it back again.
                        LevelThemeSystem.Instance.TriggerChangeParameters(targetPara, saveNum);
                        break;
                    }
                case FMODParameter.Threat:
                    LevelThemeSystem.Instance.ExitThreatArea();
                    break;
            }
        }
    }
}
