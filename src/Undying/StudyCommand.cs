/*
 * Study command with two constructors. The partner-owned one leaves LearnableCommand null. The
 * player-owned one stores the learnable command whose StudyKey supplies StudyCommandType, so
 * reading that property needs the second constructor. TargetGameObject is always null, and Target
 * may be left unset.
 */
using JetBrains.Annotations;
using UnityEngine;
using Undying.Actor;
using Undying.GameCharacter.Player;

namespace Undying
{
    public class StudyCommand : CharacterCommandBase
    {
        [CanBeNull] public IStudyTarget Target;
        
        public StudyCommand(IPartner owner, GameObject targetGameObject)
            : base(owner, targetGameObject)
        {
        }

        public override GameObject TargetGameObject
        {
            get { return null; }
        }

        protected override void BeforeAccept()
        {
            var codyPartner = Owner as CodyPartnerController;
            if (codyPartner != null)
            {
                codyPartner.ForceRePlan();
            }
        }

        /// <summary>
        /// Throws when LearnableCommand is null, as it is after the partner-owned constructor.
        /// </summary>
        public string StudyCommandType => LearnableCommand.StudyKey;

        public ILearnableCommand LearnableCommand { get; private set; }

        public StudyCommand(IPlayer owner, GameObject targetGameObject, ILearnableCommand learnableCommand)
            : base(owner, targetGameObject)
        {
            LearnableCommand = learnableCommand;
        }
    }
}
