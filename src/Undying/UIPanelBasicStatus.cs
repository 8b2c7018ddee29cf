/*
 * Refreshes a status panel for one party member chosen in the inspector. It draws the vital bars
 * first, masking hunger, thirst and health when that member is not the main player's. The member
 * type then picks a branch. Anling gets six combat modifiers, each a translated label with a value
 * colored by sign. Cody gets up to four buff slots built from its active effects. Other member
 * types get only the bars.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Undying.GameCharacter.Player;
using Undying.Service;
using Undying.GameCharacter;
using Undying.Item;

namespace Undying
{
    public class UIPanelBasicStatus : MonoBehaviour
    {
        [SerializeField] private CodyBuffSlot[] buffSlots = new CodyBuffSlot[4];
        [SerializeField] MemberType memberType;
        [SerializeField] private UIStatusBar bar_hp;
        [SerializeField] private UIStatusBar bar_hunger;
        [SerializeField] private UIStatusBar bar_thirst;
        [SerializeField] private UIStatusBar bar_health;
        [SerializeField] private UIEquipSlot equipSlot_weapon;
        [SerializeField] private UIEquipSlot equipSlot_sub;
        [SerializeField] Text text_baseDamage, textValue_baseDamage;
        [SerializeField] Text text_baseArmor, textValue_baseArmor;
        [SerializeField] Text text_atkSpeedUp, textValue_atkSpeedUp;
        [SerializeField] Text text_moveSpeedUp, textValue_moveSpeedUp;
        [SerializeField] Text text_damageTaken, textValue_damageTaken;
        [SerializeField] Text text_causeDamage, textValue_causeDamage;
        [SerializeField] Text buffText;

        public void Refresh()
        {
        
            //不是自己的档案，hide
            bool _hide = CharacterService.GetMainPlayer().GetMemberType() != memberType;

            //生理值还是看的出来
            bar_hp.RefreshValue(memberType, "Hp", false);
            bar_hunger.RefreshValue(memberType, "Hunger", _hide);
            bar_thirst.RefreshValue(memberType, "Thirsty", _hide);

            // The health bar is optional, so a panel laid out without one still refreshes.
            if (bar_health != null)
            {
                bar_health.RefreshValue(memberType, "Health", _hide);
            }

            switch (memberType)
            {
                case MemberType.Anling:
                    string colorStr = "#FFFFFF";
                    float baseAttack = AnlingService.GetAttackPower ();
                    // Every Anling row uses this color rule: zero is white, positive uses the same
                    // green as UIStatusBar's color_green, and negative uses its color_red.
                    colorStr = (baseAttack == 0) ? "#FFFFFF" : baseAttack > 0 ? "#94C793" : "#D54343";
                    text_baseDamage.text = Language.GetTheTranslation("UI/Status/BaseAtk");
                    textValue_baseDamage.text = string.Format("<color={0}>{1:F1}</color>", colorStr, baseAttack);

                    float baseArmor = AnlingService.GetDamageTakenAdjustValue();
                    // The sign is flipped so that reduction reads as positive. An adjust value of
                    // 2 shows as -2.0 in red, and -3 shows as 3.0 in green.
                    baseArmor = baseArmor * -1;
                    colorStr = (baseArmor == 0) ? "#FFFFFF" : baseArmor > 0 ? "#94C793" : "#D54343";
                    text_baseArmor.text = Language.GetTheTranslation("UI/Status/BaseDmgReduce");
                    textValue_baseArmor.text = string.Format("<color={0}>{1:F1}</color>", colorStr, baseArmor);

                    float atkSpeedUp = AnlingService.GetAttackSpeed() * 100;
                    // Speed is a percentage of normal, so the neutral point is 100, not 0.
                    // Rounding first keeps near-neutral values white, e.g. 99.96 rounds to 100. A
                    // factor of 1.25 shows 125.0% in green.
                    colorStr = Mathf.RoundToInt(atkSpeedUp) == 100 ? "#FFFFFF" : atkSpeedUp > 100 ? "#94C793" : "#D54343";
                    text_atkSpeedUp.text = Language.GetTheTranslation("UI/Status/AtkSpd");
                    textValue_atkSpeedUp.text = string.Format("<color={0}>{1:F1}%</color>", colorStr, atkSpeedUp);
                    
                    IPlayer anling = CharacterService.GetAnling();
                    // The adjust percent is an offset from normal, so -0.2 gives 80.0% in red.
                    // With no Anling character the value is 0, which shows as 0.0% in red.
                    float moveSpeedUp = anling == null ? 0 : 100f + (anling.GetMovementSpeedAdjustPercent() * 100f);
                    colorStr = Mathf.RoundToInt(moveSpeedUp) == 100 ? "#FFFFFF" : moveSpeedUp > 100 ? "#94C793" : "#D54343";
                    text_moveSpeedUp.text =Language.GetTheTranslation("UI/Status/MoveSpd");
                    textValue_moveSpeedUp.text = string.Format("<color={0}>{1:F1}%</color>", colorStr, moveSpeedUp);
                    
                    float damageTaken = AnlingService.GetDamageTakenAdjustPercent() * 100;
                    // This row is flipped like the armor row, so a damage-taken adjust of -0.15
                    // shows 15.0% in green.
                    damageTaken = damageTaken * -1;
                    colorStr = (damageTaken == 0) ? "#FFFFFF" : damageTaken > 0 ? "#94C793" : "#D54343";
                    text_damageTaken.text =Language.GetTheTranslation("UI/Status/Damage_ReduceRate");
                    textValue_damageTaken.text = string.Format("<color={0}>{1:F1}%</color>", colorStr, damageTaken);
                    
                    float causeDamage = AnlingService.GetCauseDamageAdjustPercent() * 100;
                    colorStr = (causeDamage == 0) ? "#FFFFFF" : causeDamage > 0 ? "#94C793" : "#D54343";
                    text_causeDamage.text = Language.GetTheTranslation("UI/Status/Damage_IncreaseRate");
                    textValue_causeDamage.text = string.Format("<color={0}>{1:F1}%</color>", colorStr, causeDamage);
                    break;
                case MemberType.Cody:
                    //coy的buff逻辑
                    CodyEffectBase[] effects = CodyService.GetEffects();

                    //默认隐藏
                    for (int i = 0; i < buffSlots.Length; i++)
                    {
                        // All slots and the caption are hidden first, so slots left from an
                        // earlier refresh with more effects do not stay visible.
                        buffSlots[i].gameObject.SetActive(false);
                    }
                    buffText.gameObject.SetActive(false);

                    //刷新锁内容相关
                    int count = Math.Min(effects.Length, 4);
                    // At most four effects are shown; any effects past the fourth are ignored.
                    for (int i = 0; i < count; ++i)
                    {
                        string _name = effects[i].Name;
                        string _txt = effects[i].GetBuffDescription();
                        // Integer division gives whole hours: 7199 gives 1, and anything under
                        // 3600 gives 0.
                        int hours = effects[i].RemainTime / 3600;
                        string icon = effects[i].IconName;

                        // The icon is found by name inside the book-effects sprite atlas.
                        // WaitForCompletion is called on the load before the sprite is used.
                        Sprite iconSprite = SF.PureSingleton<SF.SAssetsManager>.Instance.LoadAsset<Sprite>("BookEffectsIcon/BookEffects.spriteatlas[" + icon + "]").WaitForCompletion();
                        buffSlots[i].SetCodyBookBuff(iconSprite, _name, hours, _txt);
                        buffSlots[i].gameObject.SetActive(true);
                        // The caption appears only if the loop runs at least once, so an empty
                        // effect list leaves it hidden.
                        buffText.gameObject.SetActive(true);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
