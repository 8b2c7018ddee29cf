/*
 * Lets other code read Anling's state, health, position and attributes by id, change attributes,
 * interrupt her madness and trigger applause; it declares members only.
 */
using UnityEngine;

namespace Undying.GameCharacter
{
    /// <summary>
    /// The mother Anling, who may turn mad.
    /// </summary>
    public interface IAnling
    {
        bool IsMad { get; }
        /// <summary>
        /// An omitted change type is recorded as AttributeChangeType.GM, with a null detail.
        /// </summary>
        void AddAttributeValue(string attributeId, float deltaValue,
            AttributeChangeType _attributeChangeType = AttributeChangeType.GM, string detail = null);
        bool Dead { get; }
        bool BeRescuing { get; }
        float BaseAttackPower { get; }
        int Hp { get; }
        Vector3 Position { get; }
        GameObject Entity { get; }
        void ForceInterruptMad();
        float GetAttributeValue(string attributeId);
        bool InDanger { get; }
        void Applause();
    }
}
