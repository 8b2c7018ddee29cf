/*
 * Waits until the game state reaches LoadingScene or later, then calls BindLocal on the
 * NpcGeneratorBehaviour on the same GameObject.
 */
using System.Collections;
using Undying.Service;
using UnityEngine;

public class NPCGeneratorBindLocal : MonoBehaviour
{
    IEnumerator Start()
    {
        yield return new WaitUntil(() => GameStateService.IsGameStateOrAfter(GameState.LoadingScene));
        GetComponent<Undying.NpcGeneratorBehaviour>().BindLocal ();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
