/*
 * Waits until the game enters the Play state, then drops count items at random points within
 * radius of this object, picking each item at random from the item database. The drops are spread
 * over several frames, and the radius is drawn as a wire sphere in the editor.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class ItemDressTest : MonoBehaviour
{
	[SerializeField]
	private int count = 100;

	[SerializeField]
	private float radius = 5f;

	[SerializeField]
	private int countPerFrame = 1;

	private int currentCount;

	private void Start()
	{
		SpawnAsync(this.GetCancellationTokenOnDestroy()).Forget();
	}

	private void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(base.transform.position, radius);
	}

	private async UniTaskVoid SpawnAsync(System.Threading.CancellationToken token)
	{
		await UniTask.WaitUntil(() => Undying.Service.GameStateService.CurrentGameState == Undying.Service.GameState.Play, PlayerLoopTiming.Update, token);
		var itemIds = Undying.Item.ItemDatabase.ItemIds;
		int counter = 0;
		for (int i = 0; i < count; i++)
		{
			Undying.Service.ItemService.DropItemAtCircleRandom(
				Undying.Service.ItemService.CreateItemInfo(itemIds[UnityEngine.Random.Range(0, itemIds.Length)]),
				this.transform.position, radius);
			currentCount++;
			// With countPerFrame 3, three drops happen, the counter resets and the loop yields one
			// frame, so 100 items take 34 batches. If countPerFrame is 0 or less the test is
			// always true, so the loop yields after every drop.
			if (++counter >= countPerFrame)
			{
				counter = 0;
				await UniTask.Yield();
			}
		}
	}
}
