/*
 * Adds a builder overload that sets the bubble's target from a party member type instead of a
 * GameObject.
 */
using Undying;
using Undying.Service;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Undying.Dialogue
{
    public static class DialogueBubbleBuilderExtension
    {
        public static DialogueBubbleSystem.DialogBubbleBuilder WithTarget(
            this DialogueBubbleSystem.DialogBubbleBuilder builder, MemberType memberType)
        {
            builder._target = CharacterService.GetByMemberType(memberType).GetTransform();
            return builder;
        }
    }
}
