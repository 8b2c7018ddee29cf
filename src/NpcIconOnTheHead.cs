/*
 * Shows a 3D icon above an NPC or object while any of its listed important tasks is running, and
 * highlights its minimap marker at the same time. OnEnable starts CheckWhere. CheckWhere waits for
 * the in-game state, classifies the host as a scene NPC, a local NPCController or a plain thing,
 * then spawns the icon and sets startUpdate. From then on, FixedUpdate reapplies visibility only
 * when the quest state changes. It also sets the icon's alpha from the player's horizontal
 * distance.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Undying;
using Undying.Service;
using UnityEngine;

public class NpcIconOnTheHead : MonoBehaviour
{
    IconOnTheHead icon;
    type whichType;
    private NPCController _controller;
    [SerializeField] private float _closeDistance;
    [SerializeField] private IconOnTheHead.iconHeight _height = IconOnTheHead.iconHeight.normal;
    [SerializeField] private string[] importantTaskId;

    private bool inited;
    private bool startUpdate;
    /// <summary>
    /// The last visibility that was applied. It is compared with the current quest state so that
    /// markers are rewritten only on a change.
    /// </summary>
    private bool showIconCache;
    enum type
    {
        AliveNpc,
        FakeNpc,
        Thing
    }
   

    private void OnEnable()
    {
        // The token ends on destroy, not on disable. A re-enable therefore starts CheckWhere
        // again, and the icon == null check there stops a second icon from being made.
        CheckWhere(gameObject.GetCancellationTokenOnDestroy()).Forget();
    }

    public void CreatIcon()
    {
        // The icon is parented to the controller's transform when there is one, otherwise to this
        // object.
        var bornTrans = _controller == null ? transform : _controller.transform;
        var obj = SF.PureSingleton<SF.SAssetsManager>.Instance.Instantiate("Assets/_GameAssets/Groups/UI/ui3d/UI3D_Icon/Icon3DOnthehead.prefab", bornTrans);
        icon = obj.GetComponent<IconOnTheHead>();
        icon.SetIconHeight(_height);
        startUpdate = true;
    }

    public void ShowIcon(bool isShow)
    {
        icon.gameObject.SetActive(isShow);
    }

    private float CalculatePlayerDistance()
    {
        var player = CharacterService.GetMainPlayer();
        if (player == null)
        {
            // With no main player, 999 is returned, which hides the icon unless _closeDistance is
            // at least 999.
            return 999f;
        }

        if (_controller == null)
        {
            var offset = player.Position - transform.position;
            // Height is ignored. A player 3 units above and 4 units across is at distance 4.
            offset.y = 0;
            return offset.magnitude;
        }
        else
        {
            var offset = player.Position - _controller.transform.position;
            offset.y = 0;
            return offset.magnitude;
        }
    }
    async UniTaskVoid CheckWhere(CancellationToken token)
    {
        // Waits, checking at FixedUpdate timing, until the game state is InGame.
        await UniTask.WaitUntil(() => GameStateService.CurrentGameState == GameState.InGame, PlayerLoopTiming.FixedUpdate, token);
        var mark=  GetComponent<SceneNPCMark>();
        var controller = GetComponent<NPCController>();
        if (mark != null)
        {
            whichType = type.AliveNpc;
            
            // The predicate also returns true when NPCSystem is missing, so the wait always ends.
            // The check below then returns without an icon, and startUpdate stays false.
            await UniTask.WaitUntil(
                () =>
                {
                    if (NPCSystem.instance != null == false)
                    {
                        return true;
                    }

                    return NPCSystem.instance.GetNPCController(mark._npcId) != null;
                }, PlayerLoopTiming.TimeUpdate,
                gameObject.GetCancellationTokenOnDestroy());
            if (NPCSystem.instance == null)
            {
                return;
            }

            _controller = NPCSystem.instance.GetNPCController(mark._npcId);
        }
        else if (controller != null)
        {
            
            // An object that carries its own NPCController uses that controller directly.
            whichType = type.FakeNpc;
            _controller = controller;
        }
        else
        {
            whichType = type.Thing;
            _controller = null;
        }

        if (icon == null)
        {
            CreatIcon();
        }
    }

    private void UpdateNpcIconOnTheHead()
    {
        if (!inited)
        {
            // The cache starts as the opposite of the current quest state, so the first update
            // always applies markers and visibility.
            showIconCache = !CheckHasQuest();
            inited = true;

        }
        if (_controller != null)
        {
            // A controller that is not alive or is dead hides the icon and skips marker changes.
            // The cache is left as it was.
            if (_controller.Actor.State_IsAlive == false)
            {
                ShowIcon(false);
                return;
            }
            if (_controller.Dead)
            {
                ShowIcon(false);
                return;
            }
        }
        bool showIcon = CheckHasQuest();
        if (showIcon != showIconCache)
        {
            MiniMapMarker marker = null;
            // A thing uses its own MiniMapMarker. NPC types use the marker on their controller.
            if (whichType == type.Thing)
            {
                marker = GetComponent<MiniMapMarker>();
            }
            else
            {
                if (_controller != null)
                {
                    marker = _controller.GetComponent<MiniMapMarker>();
                }
            }
            
            
            
            if (showIcon)
            {
                if (marker != null)
                {
                    // While a task is running, the marker is green, size 30 and important.
                    // Otherwise it is white, size 10 and not important.
                    marker.SetMarkerColor(Color.green);
                    marker.SetMarkerSize(30);
                    marker.isImportant = true; //标记为重要
                }
            }
            else
            {
                if (marker != null)
                {
                    marker.SetMarkerColor(Color.white);
                    marker.SetMarkerSize(10);
                    marker.isImportant = false;
                }
            }

            if (_controller != null)
            {
                if(marker!=null)  marker.SetName(_controller.NameTerm);
            }
        
        

            showIconCache = showIcon;
            ShowIcon(showIcon);
        }

    }

    private void FixedUpdate()
    {
        if (startUpdate == false)
        {
            return;
        }

        // NPC types do nothing until both the controller and its Actor exist. Things update at
        // once.
        if (whichType != type.Thing && (_controller == null || _controller.Actor == null))
        {
            return;
        }
        UpdateNpcIconOnTheHead();
     //距离
        if (CalculatePlayerDistance() <= _closeDistance)
        {
            // Alpha is 1 within _closeDistance, inclusive, and 0 beyond it. This is separate from
            // ShowIcon, which toggles the icon's active state.
            icon.SetAlpha(1);
        }
        else
        {
            icon.SetAlpha(0);
        }
    }

    private bool CheckHasQuest()
    {
        // An empty task list means the icon never shows.
        if (importantTaskId.Length == 0)
        {
            return false;
        }

        for (int i = 0; i < importantTaskId.Length; i++)
        {
            // A single running task in the list is enough.
            if (StorylineService.CheckTaskRunning(importantTaskId[i]))
            {
                return true;
            }
        }

        return false;
    }
}
