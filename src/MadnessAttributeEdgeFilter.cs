/*
 * Returns false for edges aimed at Anling's Hp when Anling is mad and its Hp is already 1 or
 * below; every other edge, including other characters' Hp, passes with true.
 */
using Ludiq;
using Undying;
using Undying.GameCharacter;
using Undying.GameData;
using Undying.Service;
using UnityEngine;

[CreateAssetMenu(menuName = "Undying/Character/Attribute/MadnessAttributeEdgeFilter")]
public class MadnessAttributeEdgeFilter : HitAttributeEdgeFilterBase
{
	public override bool Filter(IAttributeEdge edge)
	{
		if (edge.CharacterId == "Anling" && edge.TargetAttributeId == "Hp")
		{
			var anling = CharacterService.GetAnling();
            if (anling is IAnling anlingTarget && anlingTarget.IsMad && anling.GetAttributeValue("Hp") <= 1)
            {
                return false;
            }
		}
		
		return true;
	}
}
