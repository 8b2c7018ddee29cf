using UnityEngine;
using Undying.Inventory;
using Undying.Item;

namespace Undying.GameCharacter
{
    /// <summary>
    /// The boy Cody, whether player-controlled or the partner.
    /// </summary>
    public interface ICody
    {
        bool CheckInHidePoint();
        float GetAttributeValue(string attributeId);
        bool NavmeshAgentEnable { get; set; }
        GameObject PrimaryTarget { get; }
        int GetExp(BasicAbilityType basicAbilityType);
        Vector3 Position { get; }
        bool IsSneaking { get; }
        void AddExp(BasicAbilityType basicAbilityType, int exp);
        void ShootEnterCoolDown();
        bool Appeasing { get; }
        bool IsWeak { get; }
        float RemainReloadTimeNormalized { get; }
        ItemReference GetEquipment(EquipmentSlotType slotType);
        bool InDanger { get; }
        ItemReference ThrowableItem { get; }
        (bool, string) WantSofaPlay { get; }

        /// <summary>
        /// Records entering or leaving a hide point; a Cody that reads it from its surroundings
        /// keeps nothing here.
        /// </summary>
        void SetInHidePoint(bool value)
        {
        }
    }
}
