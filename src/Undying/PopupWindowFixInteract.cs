/*
 * Repair option for fixable objects that are flagged for a popup window and not yet fixed.
 * OnInteract lists the required items, with counts that may include home storages, then opens an
 * upgrade panel for a car engine or a material window for anything else. Confirming pushes an
 * interruptable command. Its task provides the materials, plays the repair animation until it ends
 * or is cancelled, and then either fixes the object or returns the materials. Progress is mirrored
 * to the target when it implements IProgressReader.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.Actor;
using Undying.Interaction;
using Undying.Service;
using Undying.UI;
using CancellationToken = System.Threading.CancellationToken;

namespace Undying
{
    public class PopupWindowFixInteract : InteractOptionProvider
    {
        [SerializeField] private AnimationPlayer animationPlayer;

        private InteractTipGenerator _tipGenerator;
        /// <summary>
        /// Set by the most recent OnInteract and read by FixAsync to pick the progress reader and
        /// car mode.
        /// </summary>
        private IFixableObjectBehaviour _fixableObjectCache = null;
        private IProgressReader _readerCache = null;
        /// <summary>
        /// -1 means no repair is running.
        /// </summary>
        private float _progress = -1f;

        protected override string ButtonString => "FirstAction";

        public override string Description => _tipGenerator.Result;
            
        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IFixableObjectBehaviour fixable)
            {
                if (!fixable.PopupWindow)
                    return false;

                // Water sources must also report CanFix.
                if (fixable is WaterSourceBehaviour water && !water.CanFix)
                    return false;
                
                if(fixable.HasFixed) return false;
                
                //添加Tip內容
                _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
                _tipGenerator.IsHold = IsHold;
                _tipGenerator.Term = "Fix";
                
                return true;
            }

            return false;
        }

        public float Progress
        {
            get => _progress;
            private set
            {
                // Writing through the setter keeps the cached target's _Progress equal to this
                // value.
                _progress = value;
                if (_readerCache != null)
                {
                    _readerCache._Progress = _progress;
                }
            }

        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IFixableObjectBehaviour fixableObject)
            {
                _fixableObjectCache = fixableObject;
                // Null when the target has no UseHomeResources component; the count lookup then
                // receives null.
                string[] storageLevels = fixableObject.GameObject.GetComponent<UseHomeResources>()?.GetStoragesLevel();
                // Each requirement becomes consume data that pairs the held count with the needed
                // count.
                var costItems = fixableObject.ItemRequirement.Select(x => new ConsumeItemData(x.itemId, InventoryService.GetInventoryItemCount(x.itemId, storageLevels), x.count)).ToArray();
                if (interactTarget is CarEngineBehaviour)
                {
                    StringBuilder carName = new StringBuilder();
                    carName.Append(Language.GetTheTranslation("garage_car"));
                    carName.Append($"Lv.{PlayerCarService.GetCurrentLevel() + 2}");
                    string carTitle = carName.ToString();
                    UpgradeInfoPack pack = new UpgradeInfoPack()
                    {
                        _upgradeType = CommonUpgradableType.PartScrap,
                        _disable = false,
                        _title = carTitle,
                        _subTitle = Language.GetTheTranslation("garage_car_repair_des"),
                        _list = costItems.ToArray(),
                        _costTime = 10f,
                        _costPwr = 0
                    };

                    // Both windows confirm through OnOk with the same target and storage levels.
                    var action = new Action(() => OnOk(fixableObject, storageLevels));
                    
                    GameUI.Instance.Dialog.Show("Dialog_UpgradePanel").SendData(
                        PlatformUpgradeType.Partship,
                        interactTarget,
                        "garage_car_repair_Title",
                        action,
                        null,
                        null,
                        pack
                    );
                    return;
                }

                UIService.OpenProvideMaterialWindow(costItems, interactTarget.GetDialogTitle(), string.Empty, () => OnOk(fixableObject, storageLevels), OnCancel);
            }
        }

        void OnOk(IFixableObjectBehaviour fixableObject, string[] storageLevels)
        {
            Debug.Log("OK");
            var mainPlayer = CharacterService.GetMainPlayer();
            // Each confirmed repair gets its own token source, owned by the command.
            var tokenSource = new CancellationTokenSource();
            var command = new LearnableInterruptableGeneralCommand(mainPlayer, fixableObject.GameObject)
            {
                CommandType = "InteractData_Repair_Plat_Disassemble",
                LazyTask = UniTask.Lazy(() =>
                {
                    return FixAsync(mainPlayer, fixableObject, storageLevels, tokenSource.Token);
                }),
                CancelTokenSource = tokenSource
            };
            // The command is pushed only when the player accepts it; otherwise nothing happens.
            if (mainPlayer.CheckCanPushCommand(command)) mainPlayer.PushCommand(command);
        }
        
        void OnCancel()
        {
            Debug.Log("Cancel");
        }

        private async UniTask FixAsync(IMainPlayer mainPlayer, IFixableObjectBehaviour fixableObject, string[] storageLevels, CancellationToken token)
        {
            var fixContext = new FixContext(fixableObject, mainPlayer, storageLevels);
            // Materials are taken before the animation starts, so cancelling hands them back
            // through ReturnMaterials.
            fixContext.ProvideMaterials();

            _readerCache = _fixableObjectCache as IProgressReader;
            // Only a car engine gets live progress; other targets keep 0 while the animation
            // plays.
            Progress = 0f;

            animationPlayer.SetAnchor(fixableObject.Anchor);
            animationPlayer.Play(default, mainPlayer);

            bool fixCar = _fixableObjectCache is CarEngineBehaviour;
            
            // Polls once per frame until the animation stops playing or the token is cancelled.
            while (animationPlayer.Playing)
            {
                if (token.IsCancellationRequested)
                {
                    animationPlayer.Stop();

                    // On cancel, only a car engine has its progress reset to -1.
                    if (!fixCar) break;
                    
                    Progress = -1f;
                    break;
                }

                if (fixCar)
                {
                    Progress = animationPlayer.GetProgress();
                }

                await UniTask.Yield();
            }

            // Ending without cancellation means the animation finished, so the repair is applied.
            if (token.IsCancellationRequested)
            {
                fixContext.ReturnMaterials();
            }
            else
            {
                fixContext.Fix();
            }
        }
    }
}
