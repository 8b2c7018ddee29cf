/*
 * Provides a hold-to-repair interaction for fixable objects. CheckInteract validates the target,
 * caches it in _fixableObjectCache, prepares the tip text and counts up to three required items.
 * OnInteract uses that cache rather than its argument, so it relies on an earlier successful
 * CheckInteract. OnFixConfirmed checks materials and skills, then pushes a RepairCommand whose
 * lazy task runs FixAsync. FixAsync uses a FixContext to take materials, drives the timeline, and
 * mirrors its progress to the worker and the target. It then either fixes the object or returns
 * the materials. Negative Progress values mark states: -1 idle or finished, -2 cancelled, -3
 * rewinding for a hold cancel.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Playables;

namespace Undying
{
public class CharacterTask
{
}

public class MainPlayerAnlingFixTask
{
}

public class PartnerCodyFixTask
{
}

/// <summary>
/// Holds one repair attempt: which object, which player, which storage levels to draw from, and the
/// items actually taken, so that a cancel can give back exactly those.
/// </summary>
public class FixContext
{
public event Action OnFixStart;
public event Action OnFixFinish;
public event Action OnFixCancel;
public IPlayer fixer;
    private IFixableObjectBehaviour beFixedObject;
    /// <summary>
    /// Filled by ProvideMaterials with one entry per requirement, in requirement order, and read
    /// back by ReturnMaterials.
    /// </summary>
    private List<ItemInfo> _providedItems;

    private string[] storageLevels;

    public FixContext(IFixableObjectBehaviour fixableObject, IPlayer player, string[] storageLevels = null)
    {
        beFixedObject = fixableObject;
        fixer = player;
        // Null is normalised to an empty array before being passed to the inventory calls.
        this.storageLevels = storageLevels ?? Array.Empty<string>();
        _providedItems = new List<ItemInfo>();
    }

    private void FixStart()
    {
        OnFixStart?.Invoke();
    }

    private void FixFinish()
    {
        OnFixFinish?.Invoke();
    }

    private void FixCancel()
    {
        OnFixCancel?.Invoke();
    }

    /// <summary>
    /// Takes each required item and count from the configured storage levels, records the returned
    /// info, then shows the consumed items at the object's position.
    /// </summary>
    public void ProvideMaterials()
    {
        foreach (var material in beFixedObject.ItemRequirement)
        {
            InventoryService.TryProvideInventoryItem(material.ItemId, material.Count, storageLevels, out var itemInfo);
            _providedItems.Add(itemInfo);
        }

        UIService.ShowConsumeItems(_providedItems.ToArray(), beFixedObject.GameObject.transform.position);
    }

    /// <summary>
    /// Hands each recorded item back to the fixer through ItemService. The list is then set to
    /// null.
    /// </summary>
    public void ReturnMaterials()
    {
        foreach (var item in _providedItems)
        {
            ItemService.ReturnItem(item, fixer);
        }

        _providedItems = null;
    }

    public void Fix()
    {
        beFixedObject.OnFixed();
    }
}

/// <summary>
/// The repair command pushed onto the player. The partner may assist, and FixAsync reads
/// PartnerJoined at completion to credit the interaction to both characters.
/// </summary>
public class RepairCommand : LearnableInterruptableGeneralCommand, IAssistableCommand
{
    /// <summary>
    /// Position and forward direction of the fixable object's anchor, set when the command is built
    /// in OnFixConfirmed.
    /// </summary>
    public (Vector3,Vector3) AssistAnchor { get; set; }
    public bool PartnerJoined { get; private set; }
    
    public void OnPartnerJoin()
    {
        PartnerJoined = true;
    }

    /// <summary>
    /// Mirrors CommandType, which OnFixConfirmed sets to the object's fix interact id.
    /// </summary>
    public string CommandId => CommandType;
    public bool Assistable { get; set; } = true;

    public RepairCommand(IPlayer owner, GameObject targetGameObject) : base(owner, targetGameObject)
    {
    }
}

/// <summary>
/// Also acts as an item provider for the interaction UI. It exposes up to three required item ids
/// and counts and the player's held amounts, all derived from the object cached by CheckInteract.
/// </summary>
public class HoldFixInteract : InteractOptionProvider, IProgressSource, IInteractItemProvider
{
    [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;

    private InteractTipGenerator _tipGenerator;
    private IWorker _mainPlayerCache;
    private IFixableObjectBehaviour _fixableObjectCache;
    private IProgressReader _readerCache;
    private FixContext _fixContext;
    
    /// <summary>
    /// Doors get a separate provide type; every other fixable object reports Repairing.
    /// </summary>
    public InteractItemProvideType Type => _fixableObjectCache is DoorBehaviour ? InteractItemProvideType.RepairingDoor : InteractItemProvideType.Repairing;
    public bool IsGroup => false;
    /// <summary>
    /// Reports only the first requirement. The second and third slots have their own properties,
    /// which return null and 0 when the requirement array is too short.
    /// </summary>
    public string NeedItemId => _fixableObjectCache?.ItemRequirement[0].ItemId;
    public int NeedCount => _fixableObjectCache.ItemRequirement[0].Count;
    public float EnduranceCost => 0;
    public string NeedItemId2 => _fixableObjectCache == null || _fixableObjectCache.ItemRequirement.Length <= 1 ? null : _fixableObjectCache.ItemRequirement[1].ItemId;
    public int NeedCount2 => _fixableObjectCache == null || _fixableObjectCache.ItemRequirement.Length <= 1 ? 0 : _fixableObjectCache.ItemRequirement[1].Count;
    public string NeedItemId3 => _fixableObjectCache == null || _fixableObjectCache.ItemRequirement.Length <= 2 ? null : _fixableObjectCache.ItemRequirement[2].ItemId;
    public int NeedCount3 => _fixableObjectCache == null || _fixableObjectCache.ItemRequirement.Length <= 2 ? 0 : _fixableObjectCache.ItemRequirement[2].Count;
    public bool Active => true;
    /// <summary>
    /// Fixed size of three, matching the three NeedItemId slots.
    /// </summary>
    private int[] itemHaveCount = new int[3];
    public int[] HaveCount => itemHaveCount;

    /// <summary>
    /// Fills itemHaveCount slot by slot from the matching NeedItemId property. It stops after the
    /// first slot whose id is null or empty. Example: with two requirements, slots 0 and 1 are
    /// counted, and the loop ends at slot 2.
    /// </summary>
    public void SetHaveItemCount(string[] storageLevels = null)
    {
        for (int i = 0; i < 3; i++)
        {
            string itemId;
            switch (i)
            {
                case 0:
                    itemId = NeedItemId;
                    // IsGroup is always false here, so the plain per-item count is used.
                    itemHaveCount[0] = IsGroup ? InventoryService.GetInventoryItemCountWithGroupId(itemId, storageLevels) : InventoryService.GetInventoryItemCount(itemId, storageLevels);
                    break;
                case 1:
                    itemId = NeedItemId2;
                    itemHaveCount[1] = IsGroup ? InventoryService.GetInventoryItemCountWithGroupId(itemId, storageLevels) : InventoryService.GetInventoryItemCount(itemId, storageLevels);
                    break;
                case 2:
                    itemId = NeedItemId3;
                    itemHaveCount[2] = IsGroup ? InventoryService.GetInventoryItemCountWithGroupId(itemId, storageLevels) : InventoryService.GetInventoryItemCount(itemId, storageLevels);
                    break;
                default: itemId = null; break;
            }
            if(string.IsNullOrEmpty(itemId)) break;
        }
    }

    public override bool IsHold => true;

    public override string Description => _tipGenerator.Result;

    /// <summary>
    /// Starts at -1, the idle marker.
    /// </summary>
    float _progress = -1;

    /// <summary>
    /// The setter pushes every value, including the negative markers, to the worker's WorkProgress
    /// and to the target if it reads progress.
    /// </summary>
    public float Progress
    {
        get { return _progress; }
        private set
        {
            _progress = value;
            // _mainPlayerCache must already be assigned, which is why FixAsync sets it before its
            // first Progress write.
            _mainPlayerCache.WorkProgress = _progress;
            if (_readerCache != null)
            {
                // The megaphone tower takes progress through its own field instead of the
                // IProgressReader property.
                if (_readerCache is MegaphoneTowerBehaviour e)
                {
                    e.fixedProgress = _progress;
                }
                else
                {
                    _readerCache._Progress = _progress;
                }
            }
        }
    }

    public IFixableObjectBehaviour FixTarget => _fixableObjectCache;

    /// <summary>
    /// The tip generator is created here, and CheckInteract and Description both depend on it.
    /// </summary>
    void Start()
    {
        _tipGenerator = new InteractTipGenerator();
    }

    public override string GetButtonString(Undying.Interaction.IInteractTarget interactTarget)
    {
        if (interactTarget is IFixableObjectBehaviour e)
        {
            // Car engines always use the first action button, whatever their interact id.
            if (e is CarEngineBehaviour)
            {
                return "FirstAction";
            }

            return InteractService.GetMainPlayerInteractButton(e.FixInteractId);
        }

        return "FirstAction";
    }

    /// <summary>
    /// Refuses targets with an open popup, with this provider's timeline still playing, water
    /// sources that cannot be fixed, and objects already fixed. Passing targets become the cached
    /// object used by every later step.
    /// </summary>
    public override bool CheckInteract(Undying.Interaction.IInteractTarget interactTarget)
    {
        if (interactTarget is IFixableObjectBehaviour e)
        {
            if (e.PopupWindow)
            {
                return false;
            }

            if (animationPlayer.Director != null && animationPlayer.Director.state == PlayState.Playing)
            {
                return false;
            }

            if (e is WaterSourceBehaviour waterSourceBehaviour)
            {
                if (waterSourceBehaviour.CanFix == false)
                {
                    return false;
                }
            }
            
            if (e.HasFixed)
            {
                return false;
            }

            // Objects without a UseHomeResources component count items with an empty storage level
            // list.
            var useResources = e.GameObject.GetComponent<UseHomeResources>();
            var storageLevels = useResources != null ? useResources.GetStoragesLevel() : Array.Empty<string>();
            _fixableObjectCache = e;
            _tipGenerator.MemberType = CharacterService.GetMainPlayer().GetMemberType();
            _tipGenerator.IsHold = IsHold;
            // The tip term comes either from the interact id or from the object's own name term,
            // as the object's flag chooses.
            _tipGenerator.Term = _fixableObjectCache.GetFixInteractNameTermByInteractId ? InteractService.GetInteractDescriptionTerm(_fixableObjectCache.FixInteractId) : _fixableObjectCache.FixInteractNameTerm;
            SetHaveItemCount(storageLevels);
            return true;
        }

        return false;
    }

    public override void OnInteract(Undying.Interaction.IInteractTarget interactTarget, System.Threading.CancellationTokenSource tokenSource)
    {
        if (_fixableObjectCache != null)
            OnFixConfirmed(_fixableObjectCache, tokenSource);
    }

    /// <summary>
    /// Lists every required item the player has too few of. If any are short, it shows them in one
    /// bubble and stops. Otherwise it builds and pushes the repair command.
    /// </summary>
    private void OnFixConfirmed(IFixableObjectBehaviour fixableObject, System.Threading.CancellationTokenSource tokenSource)
    {
        var useResources = fixableObject.GameObject.GetComponent<UseHomeResources>();
        // Null here, when no UseHomeResources exists, is what gets passed to the inventory count
        // and on to FixContext, which turns it into an empty array.
        string[] storageLevels = useResources?.GetStoragesLevel();
        var player = CharacterService.GetMainPlayer();
        var itemRequirement = fixableObject.ItemRequirement;
        List<string> lackMaterial = new List<string>();
        foreach (var material in itemRequirement)
        {
            if (InventoryService.GetInventoryItemCount(material.ItemId, storageLevels) < material.Count)
            {
                lackMaterial.Add(ItemService.GetItemName(material.ItemId));
            }
        }

        if (lackMaterial.Count > 0)
        {
            StringBuilder sb = new StringBuilder();
            // Missing item names are joined with ", " and wrapped in one bold, coloured rich-text
            // span. For example, two missing items give "<color=#D64C00><b>A, B</b></color>".
            sb.Append("<color=#D64C00><b>");
            for (int i = 0; i < lackMaterial.Count; i++)
            {
                if (i != 0)
                {
                    sb.Append(", ");
                }

                sb.Append(lackMaterial[i]);
            }

            sb.Append("</b></color>");
            DialogueService.ShowNeedItemBubble(player.GetMemberType(),
                new string[] { sb.ToString() });
            return;
        }
        // A Cody main player also needs the independent repair skill, and the check shows its own
        // tip when it fails.
        if (player is ICody cody)
        {
            if (!CodyService.CheckSkillUnlockedOrShowTip(CodyService.IndependentlyRepairUpgradeSkillLimit))
            {
                return;
            }
        }

        string interactId = fixableObject.FixInteractId;
        var token = tokenSource.Token;
        var repairCommand = new RepairCommand(player, fixableObject.GameObject)
        {
            CommandType = interactId,
            CancelTokenSource = tokenSource,
            AssistAnchor = (fixableObject.Anchor.position, fixableObject.Anchor.forward)
        };
        // UniTask.Lazy defers FixAsync until the command's task is first awaited, so nothing is
        // taken from the inventory unless the command is actually run.
        repairCommand.LazyTask = UniTask.Lazy(() => FixAsync(repairCommand, player, fixableObject, storageLevels, token));
        // The command is dropped without notice when the player refuses it.
        if (player.CheckCanPushCommand(repairCommand))
        {
            player.PushCommand(repairCommand);
        }
    }

    /// <summary>
    /// Runs one repair: it takes materials, plays the timeline at the player's action speed, and
    /// polls progress every yield until it reaches 1 or the token is cancelled. Cancellation gives
    /// the materials back; completion fixes the object and fires the fix interact event.
    /// </summary>
    async UniTask FixAsync(RepairCommand repairCommand, IMainPlayer mainPlayer, IFixableObjectBehaviour fixableObject,
        string[] storageLevels, System.Threading.CancellationToken token)
    {
        _fixContext = new FixContext(fixableObject, mainPlayer, storageLevels);
        _mainPlayerCache = mainPlayer as IWorker;
        // Reads the cached target from CheckInteract, not the fixableObject parameter.
        _readerCache = _fixableObjectCache as IProgressReader;
        Progress = 0f;
        // For the megaphone tower the player first turns toward the object and the animation gets
        // no anchor; other objects anchor the animation to their own transform.
        if (fixableObject is MegaphoneTowerBehaviour)
        {
            await mainPlayer.RotateToAsync(fixableObject.GameObject.transform.position, token);
            animationPlayer.SetAnchor(null);
        }
        else
        {
            animationPlayer.SetAnchor(fixableObject.Anchor);
        }
        // Materials are taken before the animation starts, so a cancel at any later point has
        // something to return.
        _fixContext.ProvideMaterials();
        animationPlayer.Play(default, mainPlayer);
        float speedRate = 1f;
        // Cody's speed is further scaled by BuildSpeedScale. For example, a rate of 1.2 and a
        // scale of 0.5 give 0.6.
        speedRate = mainPlayer.GetActionSpeedRate();
        if (mainPlayer is ICody)
        {
            speedRate *= CodyService.BuildSpeedScale;
        }

        animationPlayer.SetSpeed(speedRate);
        while (Progress < 1f)
        {
            if (token.IsCancellationRequested)
            {
                break;
            }

            // While a hold cancel has set -3, progress is not overwritten. The loop then keeps
            // waiting until the token is cancelled.
            if (Progress != -3f)
            {
                Progress = GetAnimationProgress();
            }

            await Task.Yield();
        }

        // The -2 marker is written before the animation stops and the materials are returned.
        if (token.IsCancellationRequested)
        {
            Progress = -2;
            animationPlayer.Stop();
            _fixContext.ReturnMaterials();
        }
        else
        {
            Progress = -1;
            _fixContext.Fix();
            // The event credits "Both" if the partner joined; otherwise it uses the main player's
            // member type name.
            EventService.TriggerInteract(InteractService.GetFixInteractId(fixableObject), repairCommand.PartnerJoined ? "Both" : mainPlayer.GetMemberType().ToString(), null);
        }
    }

    /// <summary>
    /// Cancelling at progress 0 cancels the command at once. Otherwise it marks -3, jumps the
    /// timeline to half a second before its end, and waits until the player's reported progress
    /// leaves the range from 0 to 0.98 before cancelling.
    /// </summary>
    private async System.Threading.Tasks.Task HoldCancel()
    {
        IWorker player = _mainPlayerCache;
        if (player is not IMainPlayer mainPlayer)
        {
            return;
        }

        if (Progress == 0)
        {
            mainPlayer.CancelCurrentCommand();
            return;
        }

        Progress = -3f;
        animationPlayer.Director.time = animationPlayer.Director.duration - 0.5;
        while (animationPlayer.GetProgress() > 0 && animationPlayer.GetProgress() < 0.98f)
        {
            await System.Threading.Tasks.Task.Yield();
        }

        mainPlayer.CancelCurrentCommand();
    }

    /// <summary>
    /// Reaches 1 at 90% of the timeline's duration. For example, with a duration of 10, a time of 9
    /// gives 9 / 9 = 1 and ends the FixAsync loop, while a time of 4.5 gives 0.5.
    /// </summary>
    private float GetAnimationProgress()
    {
        return (float)(animationPlayer.Director.time / (animationPlayer.Director.duration * 0.90f));
    }
    
    /// <summary>
    /// Asks a partner who is an IPartnerCody to help fix the cached object; any other partner is
    /// ignored.
    /// </summary>
    private void OnAssist()
    {
        if (CharacterService.GetPartnerPlayer() is IPartnerCody cody)
        {
            cody.BeCallToHelpFix(_fixableObjectCache.GameObject);
        }
    }
}
}
