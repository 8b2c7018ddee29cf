/*
 * Compares a player attribute with value using the chosen operation. OnAwake caches the
 * attribute's name. OnStart decides which member to read: a shared GameObject first, then a shared
 * Transform, then memberType. OnUpdate fetches the current value from AnlingService or CodyService
 * and returns Success when the comparison holds, Failure otherwise.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Attribute;
using BehaviorDesigner.Runtime.Tasks.Unity.Math;
using SF;
namespace Undying
{

    /// <summary>
    /// 比较当前属性值与目标值
    /// </summary>
    [TaskCategory("Undying/Attribute")]
    public class CheckAttribute : Conditional
    {
        /// <summary>
        /// Checked first in OnStart; its AnlingMainCharacterController supplies the member type.
        /// </summary>
        public SharedGameObject playerGameObject;
        /// <summary>
        /// Used only when playerGameObject is empty.
        /// </summary>
        public SharedTransform playerTransform;
        /// <summary>
        /// Used only when neither shared reference is set.
        /// </summary>
        public MemberType memberType;
        public GameUserAttributesTypeEnumWarp attributeType;
        public FloatComparison.Operation operation;

        //目标值
        public float value;
        /// <summary>
        /// Cached once in OnAwake, so the lookup key stays the attribute that was chosen when the
        /// task awoke.
        /// </summary>
        private string attributeStr;
        private MemberType targetMember;

        public override void OnAwake()
        {
            attributeStr = attributeType.ToString();
        }
        
        public override void OnStart()
        {
            if (playerGameObject.Value != null)
            {
                //获取角色类型
                var cmc = playerGameObject.Value.GetComponent<AnlingMainCharacterController>();
                targetMember = cmc.GetMemberType();
            }
            else if (playerTransform.Value != null)
            {
                //获取角色类型
                var cmc = playerTransform.Value.GetComponent<AnlingMainCharacterController>();
                targetMember = cmc.GetMemberType();
            }
            else
            {
                targetMember = memberType;
            }

        }

        public override TaskStatus OnUpdate()
        {
            // A member that is neither Anling nor Cody leaves this at 0, so it is compared as 0.
            float realValue = 0;
            if (targetMember == MemberType.Anling)
            {
                realValue = AnlingService.GetAttributeValue(attributeStr);
            }
            else if (targetMember == MemberType.Cody)
            {
                realValue = CodyService.GetAttributeValue(attributeStr);
            }


            // An operation outside the six cases keeps this Failure.
            var result = TaskStatus.Failure;
            float targetValue = value;
            switch (operation)
            {
                //realValue < targetValue
                case FloatComparison.Operation.LessThan:
                {
                    // The negated test means a NaN attribute fails, because every ordered
                    // comparison with NaN is false. For example, an attribute of 30 against a
                    // value of 50 succeeds here.
                    if (!(realValue < targetValue))
                    {
                        result = TaskStatus.Failure;
                    }
                    else
                    {
                        result = TaskStatus.Success;
                    }

                    break;
                }
                //realValue <= targetValue
                case FloatComparison.Operation.LessThanOrEqualTo:
                {
                    if (!(realValue <= targetValue))
                    {
                        result = TaskStatus.Failure;
                    }
                    else
                    {
                        result = TaskStatus.Success;
                    }

                    break;
                }
                //realValue == targetValue
                case FloatComparison.Operation.EqualTo:
                {
                    // Mathf.Approximately allows a tiny relative tolerance, so values that differ
                    // only by float rounding count as equal.
                    if (!Mathf.Approximately(realValue, targetValue))
                    {
                        result = TaskStatus.Failure;
                    }
                    else
                    {
                        result = TaskStatus.Success;
                    }

                    break;
                }
                //realValue != targetValue
                case FloatComparison.Operation.NotEqualTo:
                {
                    // The same tolerance applies here, so NotEqualTo is exactly the inverse of
                    // EqualTo.
                    if (Mathf.Approximately(realValue, targetValue))
                    {
                        result = TaskStatus.Failure;
                    }
                    else
                    {
                        result = TaskStatus.Success;
                    }

                    break;
                }
                //realValue >= targetValue
                case FloatComparison.Operation.GreaterThanOrEqualTo:
                {
                    // With an attribute of 50 and a value of 50 this succeeds, while GreaterThan
                    // below fails.
                    if (!(realValue >= targetValue))
                    {
                        result = TaskStatus.Failure;
                    }
                    else
                    {
                        result = TaskStatus.Success;
                    }

                    break;
                }
                //realValue > targetValue
                case FloatComparison.Operation.GreaterThan:
                {
                    if (!(realValue > targetValue))
                    {
                        result = TaskStatus.Failure;
                    }
                    else
                    {
                        result = TaskStatus.Success;
                    }

                    break;
                }
            }

            return result;
        }
    }
}
