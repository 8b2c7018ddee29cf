/*
 * A delegated task that queues sub-tasks, each with fixed item outputs and time and energy costs.
 * When a sub-task finishes, each ItemMaterial becomes an ItemInfo created from its id and count
 * alone.
 */
using System;
using System.Linq;
using Undying.Item;
using Undying.Service;

namespace Undying {
[Serializable]
public class GetItemDelegatedTask : StackableDelegatedTask<GetItemDelegatedTask.SubTask> {
  public void AddSubTask(ItemMaterial[] outputs, int timeCost, int energyCost) {
    TaskQueue.Enqueue(new SubTask {
      targetOutputs   = outputs,
      remainTime      = timeCost,
      costEnergyValue = energyCost,
    });
  }

  [Serializable]
  public class SubTask : StackableSubTaskBase {
    public ItemMaterial[] targetOutputs;
    protected override void OnFinish() {
      outputs = targetOutputs.Select(x => ItemService.CreateItemInfo(x.itemId, x.count)).ToArray();
    }
  }
}
}
