/*
 * Spawns the partner character at the main player's position once both the spawn system and the
 * main player exist. The async start polls for them once per frame, and the task reports Running
 * until the spawn has been requested.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Service;
using Undying.Systems;
using System.Threading.Tasks;
using System.Threading;
using Task = System.Threading.Tasks.Task;
using TaskStatus = BehaviorDesigner.Runtime.Tasks.TaskStatus;

[TaskCategory("Undying/Cody")]
public class SpawnPartnerCody : Action
{
    private TaskStatus result;
    private CancellationTokenSource _tokenSource;

    public override async void OnStart()
    {
        result = TaskStatus.Running;
        
        _tokenSource = new CancellationTokenSource();
        var token = _tokenSource.Token;
        while (PlayerSpawnSystem.Instance == null || CharacterService.GetMainPlayer() == null)
        {
            // Cancelling in OnEnd makes this throw, which stops the wait when the task ends before
            // the prerequisites appear.
            token.ThrowIfCancellationRequested();
            await Task.Yield();
        }
        
        PlayerSpawnSystem.Instance.SpawnPartnerCody(CharacterService.GetMainPlayer().Position, UnityEngine.Vector3.forward);
        result = TaskStatus.Success;
    }

    public override TaskStatus OnUpdate()
    {
        return result;
    }

    public override void OnEnd()
    {
        _tokenSource?.Cancel();
        _tokenSource = null;
    }
}
