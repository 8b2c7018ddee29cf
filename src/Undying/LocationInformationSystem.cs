/*
 * Builds a readable text for one piece of location information from the map generator conditions
 * held by the referenced MapSystem. A distance request finds the first DistanceCondition relevant
 * to the location, resolves the other location and reports the grid distance between their
 * positions. A direction request does the same with a DirectionCondition and reports a compass
 * direction. A missing condition or an unhandled information type throws.
 */
using System;
using System.Linq;
using Sirenix.OdinInspector;
using Undying.Service;
using Undying.World;
using UnityEngine;
namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/LocationInformationSystem")]
    public class LocationInformationSystem : Undying.GameSystem.GameSystemBase
    {
        [SerializeField] private MapSystem mapSystem;
        public MapSystem MapSystem => mapSystem;


        public string GetInformationText(string locationId, LocationInformationType informationType)
        {
            MapGenerator mapGenerator = this.MapSystem.MapGenerator;
            switch (informationType)
            {
                case LocationInformationType.Distance:

                    // Only the first relevant condition is used; any others involving this
                    // location are ignored.
                    var condition = mapGenerator.Conditions.FirstOrDefault(x =>
                        x is MapGenerator.DistanceCondition d && d.IsRelevantToLocation(locationId)) as
                        MapGenerator.DistanceCondition;
                    if (condition == null)
                    {
                        throw new Exception($"未找到Condition,locationId:{locationId},informationType:{informationType}");
                    }

                    var another = condition.GetAnotherLocation(locationId);
                    var a = GameLocationService.GetPositionByLocationId(locationId);
                    var b = GameLocationService.GetPositionByLocationId(another);
                    var delta = (a - b).Value;
                    // Manhattan distance: positions (2,3) and (5,1) give delta (-3,2) and distance
                    // 3 + 2 = 5.
                    var distance = Mathf.Abs(delta.x) + Mathf.Abs(delta.y);
                    return $"{locationId}与{another}的距离为{distance}";

                case LocationInformationType.Direction:
                    var condition2 = mapGenerator.Conditions.FirstOrDefault(x => x is MapGenerator.DirectionCondition d && d.IsRelevantToLocation(locationId)) as MapGenerator.DirectionCondition;
                    
                    if (condition2 == null)
                    {
                        throw new Exception($"未找到Condition,locationId:{locationId},informationType:{informationType}");
                    }
                    
                    var another2 = condition2.GetAnotherLocation(locationId);

                    var a2 = GameLocationService.GetPositionByLocationId(locationId);
                    var b2 = GameLocationService.GetPositionByLocationId(another2);
                    var delta2 = (a2 - b2).Value;

                    // x is tested before y, so a diagonal offset is reported only as east or west;
                    // e.g. a2 (1,1) and b2 (3,4) give delta (-2,-3) and the east text.
                    if (delta2.x < 0)
                    {
                        return $"{b2}在{a2}的东方";
                    }
                    else if (delta2.x > 0)
                    {
                        return $"{b2}在{a2}的西方";
                    }
                    else if (delta2.y < 0)
                    {
                        return $"{b2}在{a2}的南方";
                    }
                    else if (delta2.y > 0)
                    {
                        return $"{b2}在{a2}的北方";
                    }
                    // Reached only when both positions coincide, so the text just lists the ids
                    // and positions.
                    return $"{locationId}{a2} {another2}{b2}";
            }

            throw  new Exception("InformationType错误");
        }
    }
}
