/*
 * Defines operations that buffs run on an Effect, usually a Symptom. The caller sets Target, then
 * Do changes game state and PostOperation can report the result. GetTipContent builds localized
 * tip text; the duration operations read PendingTarget instead of the target argument. The removal
 * operations can remove one extra random symptom and then raise the heal event. The duration
 * operations convert hours to a RemainTime change of hours × 3600.
 */
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// 对 Buff 的操作
    /// </summary>
    public abstract class EffectOperationBase
    {
        //当该Buff有可能在被最终选定之前，应该在最终选定的症状上执行的操作。
        public Effect PendingTarget {get; set;}
        
        //目标
        public Effect Target {get; set;}

        /// <summary>
        /// When true and the CureAdditionalSymptom buff exists, the removal operations also remove
        /// one random removable symptom.
        /// </summary>
        public bool RandomSelect {get;set;} = false;

        /// <summary>
        /// Subclasses act on Target, so Target must be set before Do is called.
        /// </summary>
        public abstract void Do();

        /// <summary>
        /// Runs after Do; the default does nothing, and the duration subclasses use it to show an
        /// inform message.
        /// </summary>
        public virtual void PostOperation() { }

        //获得效果的描述文本
        public virtual string GetTipContent(Effect target)
        {
            return string.Empty;
        }
    }


    /// <summary>
    /// Same flow as RemoveSymptomBuff, but passes false as RemoveSymptom's second argument and uses
    /// its own tip key.
    /// </summary>
    public class RemoveSymptomBuffAndAdditionEffectBuff : EffectOperationBase
    {
        /// <summary>
        /// Null when Target is not a Symptom.
        /// </summary>
        public Symptom Symptom { get => Target as Symptom; }

        public override string GetTipContent(Effect target)
        {
            Symptom symptom = target as Symptom;
            // Placeholder {0} gets the symptom's title at its own level, and {1} gets the related
            // addition effect's title.
            string content = Language.GetTheTranslation("UI/Symptom/Med/SymptomAndAdditionEffect");
            string symptomTitle = AnlingService.GetSymptomPlainTitle(symptom.id, symptom.SymptomLevel);
            // The addition effect's title is always looked up at the High level, whatever the
            // symptom's level is.
            string aFitleTitle = AnlingService.GetSymptomPlainTitle(AnlingService.GetSymptomRelatedAdditionEffect(symptom).id, SymptomLevelType.High);
            return string.Format(content, symptomTitle, aFitleTitle);
        }

        public override void Do()
        {
            //1.移除症状本身
            CharacterAttributeSystem.RemoveSymptom(Target as Symptom, false);

            //2.最终选定的症状应该移除 1 个附加效果
            if(RandomSelect && AnlingService.GetBuff("CureAdditionalSymptom") != null)
            {
                // The extra removal happens only when a removable symptom is returned.
                if (CharacterAttributeSystem.GetRandomRemovableSymptom() is Symptom aSymptom)
                {
                    CharacterAttributeSystem.RemoveSymptom(aSymptom, false);
                }
            }

            // Fires once per Do, whether or not an extra symptom was removed.
            EventService.TriggerHealSymptomEvent();
        }

    }

    /// <summary>
    /// 移除症状相关的 Buff
    /// </summary>
    public class RemoveSymptomBuff : EffectOperationBase
    {
        /// <summary>
        /// Null when Target is not a Symptom.
        /// </summary>
        public Symptom Symptom { get => Target as Symptom; }

        public override string GetTipContent(Effect target)
        {
            Symptom symptom = target as Symptom;
            string content = Language.GetTheTranslation("UI/Symptom/Med/Symptom");
            string symptomTitle = AnlingService.GetSymptomPlainTitle(symptom.id, symptom.SymptomLevel);
            // Fills {1} with the related addition effect's title at the High level.
            string aFitleTitle = AnlingService.GetSymptomPlainTitle(AnlingService.GetSymptomRelatedAdditionEffect(symptom).id, SymptomLevelType.High);
            return string.Format(content, symptomTitle, aFitleTitle);
        }

        public override void Do()
        {
            //1.移除症状本身
            CharacterAttributeSystem.RemoveSymptom(Target as Symptom, true);

            //2.最终选定的症状应该移除 1 个附加效果
            if(RandomSelect && AnlingService.GetBuff("CureAdditionalSymptom") != null)
            {
                if (CharacterAttributeSystem.GetRandomRemovableSymptom() is Symptom aSymptom)
                {
                    // Passes true here as well, matching the primary removal.
                    CharacterAttributeSystem.RemoveSymptom(aSymptom, true);
                }
            }

            EventService.TriggerHealSymptomEvent();
        }

    }

    /// <summary>
    /// Buff 延长症状作用时间。
    /// </summary>
    public class ProlongedDuration : EffectOperationBase
    {
        //延时的时间(单位: 小时)
        public int ProlongedDurationTimeInHour { get; private set; }
        public Symptom Symptom { get => Target as Symptom; }

        /// <summary>
        /// time is in hours.
        /// </summary>
        public ProlongedDuration(int time)
        {
            this.ProlongedDurationTimeInHour = time;
        }

        public override string GetTipContent(Effect target)
        {
            // Reads PendingTarget rather than the target argument, so PendingTarget must hold a
            // Symptom.
            Symptom aSymptom = PendingTarget as Symptom;
            string content = Language.GetTheTranslation("UI/Symptom/Med/ProlongedDuration");
            string symptomTitle = AnlingService.GetSymptomTitle(aSymptom.id, aSymptom.SymptomLevel);
            string aFitleTitle = AnlingService.GetSymptomPlainTitle(AnlingService.GetSymptomRelatedAdditionEffect(aSymptom).id, SymptomLevelType.High);
            // {2} is the hour count as an int.
            return string.Format(content, symptomTitle, aFitleTitle, this.ProlongedDurationTimeInHour);
        }

        public override void Do()
        {
            // Example: 2 hours adds 7200 to RemainTime.
            this.Symptom.RemainTime += (this.ProlongedDurationTimeInHour * 3600);
        }

        public override void PostOperation()
        {
            var symptom = Symptom;
            string symptomTitle = AnlingService.GetSymptomTitle(symptom.id, symptom.SymptomLevel);
            // Sends the symptom title and the hour count as text.
            UIService.ShowInform("BuffCauseSymptoms_Med_ExtendDuration", symptomTitle, this.ProlongedDurationTimeInHour.ToString());
        }
    }


    /// <summary>
    /// Buff 减少症状作用时间。
    /// </summary>
    public class ReducedDuration : EffectOperationBase
    {
        //时间(单位: 小时)
        public int ProlongedDurationTimeInHour { get; private set; }
        public Symptom Symptom { get => Target as Symptom; }

        /// <summary>
        /// time is in hours and is stored in ProlongedDurationTimeInHour, even though Do subtracts
        /// it.
        /// </summary>
        public ReducedDuration(int time)
        {
            this.ProlongedDurationTimeInHour = time;
        }

        public override string GetTipContent(Effect target)
        {
            Symptom aSymptom = PendingTarget as Symptom;

            string content = Language.GetTheTranslation("UI/Symptom/Med/ReducedDuration");
            string symptomTitle = AnlingService.GetSymptomTitle(aSymptom.id, aSymptom.SymptomLevel);
            string aFitleTitle = AnlingService.GetSymptomPlainTitle(AnlingService.GetSymptomRelatedAdditionEffect(aSymptom).id, SymptomLevelType.High);
            return string.Format(content, symptomTitle, aFitleTitle, ProlongedDurationTimeInHour);
        }

        public override void Do()
        {
            // Example: 3 hours subtracts 10800 from RemainTime.
            this.Symptom.RemainTime -= (this.ProlongedDurationTimeInHour * 3600);
        }

        public override void PostOperation()
        {
            var symptom = Symptom;
            string symptomTitle = AnlingService.GetSymptomTitle(symptom.id, symptom.SymptomLevel);
            // Uses the ReducedDuration inform key with the title and the hour count.
            UIService.ShowInform("BuffCauseSymptoms_Med_ReducedDuration", symptomTitle, this.ProlongedDurationTimeInHour.ToString());
        }

    }

    /// <summary>
    /// Buff 使得症状暂时停止不变化。
    /// </summary>
    public class PauseDecline : EffectOperationBase
    {
        /// <summary>
        /// Null when Target is not a Decline.
        /// </summary>
        public Decline Decline { get => Target as Decline; }

        public override string GetTipContent(Effect target)
        {
            // Casts the target argument to Decline and formats only {0} with its High-level plain
            // title.
            string symptomTitle = AnlingService.GetSymptomPlainTitle((target as Decline).id, SymptomLevelType.High);
            string content = Language.GetTheTranslation("UI/Symptom/Med/Decline");
            return string.Format(content, symptomTitle);
        }

        public override void Do() { }

    }
}
