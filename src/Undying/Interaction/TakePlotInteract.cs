/*
 * Offers a pick-up action for plot items that have not been taken yet. It opens the story dialog
 * unless the main player carries a buff that forbids it. CheckInteract fills a tip generator whose
 * result becomes the option's description, so the description follows the last accepted target.
 */
using System;
using System.Threading;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying.Interaction
{
    public class TakePlotInteract : InteractOptionProvider
    {
        /// <summary>
        /// Created in Start, so Description and CheckInteract rely on Start having run first.
        /// </summary>
        private InteractTipGenerator _tipGenerator;
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_Pick");
        public override string Description => _tipGenerator.Result;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is PlotBehaviourBase plot)
            {
                // Taken plots are never offered again.
                if (plot.Taked)
                {
                    return false;
                }

                // Updated only when the check passes; a rejected target leaves the previous
                // description in place.
                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Common_Pick");
                
                return true;
            }
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is PlotBehaviourBase plot)
            {
                // With the "CantTalk" buff, the player gets a notice built from the buff's source
                // and level instead of the dialog.
                var buff = CharacterService.GetMainPlayer().GetBuff("CantTalk");
                if (buff != null)
                {
                    var levelSource = buff.BuffSource;
                    var levelType = AnlingService.GetBuffSourceLevel(buff);
                    AnlingService.ShowBanBehaviourInform(levelSource, levelType);
                }
                else
                {
                    var plotInfo = plot.GetPlotInfo();
                    // The plot is marked taken only when the dialog calls back, not when it opens;
                    // the cast picks the Action form of the argument.
                    GameUI.Instance.Dialog.Show("Dialog_Plot").SendData(OpenPlotType.Story, plotInfo, (Action)(() =>
                    {
                        plot.OnTaken();
                    }));
                }
            }
        }
    }
}
