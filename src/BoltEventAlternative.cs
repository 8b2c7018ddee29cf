/*
 * Connects Unity scripts and Bolt visual scripting. A MonoBehaviour fires Bolt custom events once
 * its object is active. Custom units darken the screen, play a PlayableDirector, queue a Bolt flow
 * machine as a performance, or show the NPC ending, each holding its flow until the awaited work
 * finishes. Bolt performances are driven through the graph variables Complete and CanSkip and the
 * custom events PerformanceStart and Skip.
 */
using System;
using Bolt;
using Cysharp.Threading.Tasks;
using Ludiq;
using Undying;
using Undying.GameCharacter.Performance;
using Undying.Service;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// 使得 bolt 中自定义事件可以通过 mono 脚本触发
/// </summary>
public class BoltEventBridge : MonoBehaviour
{
    private bool started;

    void Start()
    {
        started = true;
    }

    public async void TriggerBoltEvent(string eventName)
    {
        // Waits one frame at a time while the object is inactive. The this != null check uses
        // Unity's overloaded equality, so a destroyed component ends the loop.
        while (this != null && gameObject.activeInHierarchy == false)
        {
            await System.Threading.Tasks.Task.Yield();
        }

        // The component may have been destroyed during the wait, in which case nothing is
        // triggered.
        if (this == null) return;
        try
        {
            CustomEvent.Trigger(gameObject, eventName);
        }
        catch (Exception e)
        {
            Debug.LogError("执行CustomEvent遇到错误,name:" + gameObject.name + ",event:" + eventName, gameObject);
            Debug.LogException(e);
            // The error is logged with the object name and event name, then rethrown; because the
            // method is async void, it does not reach the caller.
            throw;
        }
    }
}

[UnitCategory("Custom")]
public class DarkScreen : WaitUnit
{
    protected override System.Collections.IEnumerator Await(Flow flow)
    {
        // Enters the dark screen and then exits it, polling each frame until each task completes
        // before it continues to the exit port.
        var enterTask = UIService.DarkScreen();
        while (!enterTask.IsCompleted)
        {
            yield return null;
        }

        var exitTask = UIService.ExitDarkScreen();
        while (!exitTask.IsCompleted)
        {
            yield return null;
        }
        yield return base.exit;
    }
}

[UnitCategory("Custom")]
public class Performance : Unit
{
    #region Variables

    [DoNotSerialize]
    [PortLabelHidden]
    public ControlInput enter { get; private set; }

    [DoNotSerialize]
    [PortLabelHidden]
    public ControlOutput exit { get; private set; }

    [DoNotSerialize]
    public ValueInput director { get; private set; }

    #endregion

    #region Port

    protected override void Definition()
    {
        // enter runs as a coroutine, and Succession declares that control passes from enter to
        // exit.
        enter = ControlInputCoroutine("enter", PlayPerformanceAsync);
        exit = ControlOutput("exit");
        director = ValueInput("director", (PlayableDirector)null);

        //Make the actions run in succession
        Succession(enter, exit);
    }

    #endregion

    #region Process Data

    System.Collections.IEnumerator PlayPerformanceAsync(Flow flow)
    {
        PlayableDirector m_director = flow.GetValue<PlayableDirector>(this.director);
        // The director must be non-null because its gameObject is read before any check. A missing
        // playableAsset is only logged, and playback is still requested.
        Debug.Log("Start Play " + m_director.gameObject.name);
        if (m_director.playableAsset == null)
        {
            Debug.Log("PlayableDirector.playableAsset is null");
        }

        var task = PerformanceService.PlayPerformance(m_director);
        // Waits while the UniTask is pending, so success, fault and cancellation all lead to the
        // exit port.
        while (task.Status == UniTaskStatus.Pending)
        {
            yield return null;
        }
        
        Debug.Log("Finish Play " + m_director.gameObject.name);
        yield return exit;
    }
    #endregion      
}

[UnitCategory("Custom")]
public class BoltPerformance : Unit
{
    #region Variables

    [DoNotSerialize]
    public ControlInput enter { get; private set; }

    [DoNotSerialize]
    public ControlOutput exit { get; private set; }

    public ValueInput performance { get; private set; }
    
    #endregion

    #region Port

    protected override void Definition()
    {
        enter = ControlInputCoroutine("enter", PlayAndWaitBoltPerformance);
        exit = ControlOutput("exit");
        performance = ValueInput<FlowMachine>("Performance", null);
        //Make the actions run in succession
        Succession(enter, exit);
    }

    #endregion

    #region Process Data

    System.Collections.IEnumerator PlayAndWaitBoltPerformance(Flow flow)
    {
        FlowMachine borPerformance = flow.GetValue<FlowMachine>(performance);
        var boltPerformance = EnqueueBoltPerformance(borPerformance);
        
        while (boltPerformance.Completed == false)
        {
            yield return null;
        }

        yield return exit;
    }
    
    public static CustomPerformance EnqueueBoltPerformance(FlowMachine flowMachine)
    {
        var graphReference = GraphReference.New(flowMachine, true);
        var graphVariables = Variables.Graph(graphReference);
        // There are four callbacks. The first resets Complete to false and raises PerformanceStart
        // on the machine's object. The second reads Complete. The third is true only when CanSkip
        // is defined and true. The fourth raises Skip.
        var boltPerformance = new CustomPerformance(
            () =>
            {
                graphVariables.Set("Complete", false);
                CustomEvent.Trigger(flowMachine.gameObject, "PerformanceStart");
            },
            () => { return graphVariables.Get<bool>("Complete"); },
            () => { return graphVariables.IsDefined("CanSkip") && graphVariables.Get<bool>("CanSkip"); },
            () => { CustomEvent.Trigger(flowMachine.gameObject, "Skip", null); }
        );
        // Without a performance system, the performance is returned without being queued.
        if (PerformanceSystem.Instance != null)
        {
            PerformanceSystem.Instance.AddPerformanceToQueue(boltPerformance);
        }
        return boltPerformance;
    }

    #endregion
}

[UnitCategory("Custom")]
[UnitTitle("ShowNpcEnding")]
public class ShowNpcEnding : WaitUnit
{
    protected override System.Collections.IEnumerator Await(Flow flow)
    {
        // Shows the NPC ending and holds the flow while the NpcEnding dialog is displayed.
        UIService.ShowNpcEnding();
        while (GameUI.Instance.Dialog.IsShow("NpcEnding"))
        {
            yield return null;
        }
        yield return base.exit;
    }
}
