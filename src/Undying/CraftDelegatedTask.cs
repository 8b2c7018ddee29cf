using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;

namespace Undying {
[Serializable]
public class CraftDelegatedTask : StackableDelegatedTask<CraftDelegatedTask.SubTask> {
  /// <summary>
  /// The queue and finished list are created anew, so a fresh task starts empty.
  /// </summary>
  public CraftDelegatedTask() : base() {
    TaskQueue     = new();
    FinishedTasks = new();
  }

  public void AddSubTask(SubTask subTask) {
    TaskQueue.Enqueue(subTask);
  }

  /// <summary>
  /// Cancelling refunds the materials of every sub task still in the queue; finished sub tasks give
  /// nothing back.
  /// </summary>
  public override DelegatedTaskCancelResult Cancel() {
    base.Cancel();
    var items = new List<ItemInfo>();
    foreach (var subTask in TaskQueue) {
      items.AddRange(subTask.materials);
    }
    return new() {
      ReturnMaterials = items.ToArray(),
    };
  }

  [Serializable]
  public class SubTask : StackableSubTaskBase {
    public ItemInfo[] materials;
    public ItemInfo[] targetOutputs;
    protected override void OnFinish() {
      var itemInfos = new List<ItemInfo>();
      foreach (var outputInfo in targetOutputs) {
        // Endurance and the mutable properties (the relationship's endurance bonus among them) are
        // carried over from the target output, unlike item collection, which passes only id and count.
        var itemInfo = ItemService.CreateItemInfo(outputInfo, outputInfo.count);
        itemInfos.Add(itemInfo);
      }
      outputs = itemInfos.ToArray();
    }
  }
}
}
