/*
 * Helpers that build event parameters: a threshold-crossing test for attribute changes and
 * mappings from attribute names and member types to GameEventEnum values. Its 50, 20 and 5
 * thresholds are the same lines that attribute_level uses in GameEventProcessor.
 */
using SF;
using Undying.Service;
using UnityEngine;
using UnityEngine.Events;

namespace Undying
{
    public static class GameEventTalkService
    {
        public enum CheckAttribute
        {
            Up,
            Down,
        }
        /// <summary>
        /// Up returns true when the new value rises past 50 or past 20 from at or below that line,
        /// and for any new value of 20 or less; 45 to 55 is true, 30 to 40 is false. Down returns
        /// true when the value drops to 50, 20 or 5 or below from above that same line; 25 to 18 is
        /// true, 18 to 10 is false, and any new value above 50 is false.
        /// </summary>
        public static bool CheckAttributeChange(float oldValue, float newValue,CheckAttribute check)
        {
            bool crossed = false;

            switch (check)
            {
                case CheckAttribute.Up:
                    if(newValue > 50)
                    {
                        if(oldValue <= 50)
                        {
                            crossed = true;
                        }
                    }
                    else if(newValue > 20)
                    {
                        if(oldValue <= 20)
                        {
                            crossed = true;
                        }
                    }
                    else
                    {
                        crossed = true;
                    }

                    break;
                case CheckAttribute.Down:
                    if(newValue <= 5)
                    {
                        if(oldValue > 5)
                        {
                            crossed = true;
                        }
                    }
                    else if(newValue <= 20)
                    {
                        if(oldValue > 20)
                        {
                            crossed = true;
                        }
                    }
                    else if(newValue <= 50)
                    {
                        if(oldValue > 50)
                        {
                            crossed = true;
                        }
                    }
                    break;
            }

            return crossed;
        }




        /// <summary>
        /// Matches exact, case-sensitive names; anything else, including null, maps to NA.
        /// </summary>
        public static GameEventEnum.AttributeType GetAtt(string t)
        {
            switch (t)
            {
                case "Mood":
                    return GameEventEnum.AttributeType.Mood;
                case "Thirsty":
                    return GameEventEnum.AttributeType.Thirsty;
                case "Hunger":
                    return GameEventEnum.AttributeType.Hunger;
                case "Hp":
                    return GameEventEnum.AttributeType.Hp;
                case "Ap":
                    return GameEventEnum.AttributeType.Ap;
                case "Health":
                    return GameEventEnum.AttributeType.Health;
                case "Virus":
                    return GameEventEnum.AttributeType.Virus;
                case "Pressure":
                    return GameEventEnum.AttributeType.Pressure;
                default:
                    return GameEventEnum.AttributeType.NA;
            }
        }
        /// <summary>
        /// Only Anling and Cody map across; every other member type becomes NA.
        /// </summary>
        public static GameEventEnum.MemberType GetMemberType(Undying.MemberType _type)
        {
            switch (_type)
            {
                case Undying.MemberType.Anling:
                    return GameEventEnum.MemberType.Anling;
                case Undying.MemberType.Cody:
                    return GameEventEnum.MemberType.Cody;

                default: return GameEventEnum.MemberType.NA;
            }
        }

    }

}
