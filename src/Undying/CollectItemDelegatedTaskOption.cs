/*
 * Collects item-collection sub-tasks and hands them to an NPC as a delegated task. Add appends one
 * entry with rolled item counts and Neutral-level costs, and Remove drops the oldest. Assign
 * stores the summed energy on NpcActor, passes this option to NPCUpdateSystem and clears the list.
 * Receive collects the output and clears the NPC's task. GetTask turns the pending entries into a
 * GetItemDelegatedTask in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Item;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Undying {
[CreateAssetMenu(menuName = "Undying/NPC Delegated Task/Collect Item")]
public class CollectItemDelegatedTaskOption : DelegatedTaskOption<GetItemDelegatedTask> {
  /// <summary>
  /// Pending sub-tasks in the order they were added. Each entry holds its outputs, its time cost in
  /// seconds and its energy cost.
  /// </summary>
  readonly List<(ItemMaterial[] outputs, int timeCost, int energyCost)> _subTasks = new();

  /// <summary>
  /// Sums the entries' energy costs. For example, two entries of 10 give 20, and an empty list
  /// gives 0.
  /// </summary>
  public int EnergyCost {
    get {
      var result = 0;
      foreach (var (_, _, energyCost) in _subTasks) {
        result += energyCost;
      }
      return result;
    }
  }

  void AddSubTask(ItemMaterial[] outputs, int timeCost, int energyCost) {
    _subTasks.Add((outputs, timeCost, energyCost));
  }

  /// <summary>
  /// Removes the front, oldest entry. The result only signals whether anything was removed: an
  /// empty array if one was, null if the list was empty.
  /// </summary>
  ItemInfo[] RemoveSubTask() {
    if (_subTasks.Count > 0) {
      var computerItemInfos = _subTasks[0].outputs;
      _subTasks.RemoveAt(0);
      return Array.Empty<ItemInfo>();
    }
    else {
      return null;
    }
  }

  public override void Clear() {
    _subTasks.Clear();
  }

  /// <summary>
  /// Copies every pending entry into a new task without clearing the list, so calling it twice
  /// yields two tasks with the same sub-tasks.
  /// </summary>
  public override DelegatedTask GetTask() {
    var computerTask = new GetItemDelegatedTask();
    foreach (var (outputs, timeCost, energyCost) in _subTasks) {
      computerTask.AddSubTask(outputs, timeCost, energyCost);
    }
    return computerTask;
  }

  /// <summary>
  /// Per-item output count ranges, one for each relationship level. The x value is the minimum and
  /// y the maximum, both inclusive.
  /// </summary>
  [Serializable]
  public class CollectItemConfig {
    public ItemId             itemId;

    [SerializeField] Vector2Int hatredItemCount = new(1, 1);
    [SerializeField] Vector2Int hostilityItemCount = new(1, 1);
    [SerializeField] Vector2Int indifferenceItemCount = new(1, 1);
    [SerializeField] Vector2Int neutralItemCount = new (1, 1);
    [SerializeField] Vector2Int friendlyItemCount = new(1, 1);
    [SerializeField] Vector2Int respectItemCount = new(1, 1);
    [SerializeField] Vector2Int intimacyItemCount = new(1, 1);
    /// <summary>
    /// Throws for any value outside the seven listed levels.
    /// </summary>
    public Vector2Int           GetOutputItemCountRange(NpcRelationshipV2 friendShipType) {
      switch (friendShipType) {
      case NpcRelationshipV2.Hatred:
        return hatredItemCount;
      case NpcRelationshipV2.Hostility:
        return hostilityItemCount;
      case NpcRelationshipV2.Indifference:
        return indifferenceItemCount;
      case NpcRelationshipV2.Neutral:
        return neutralItemCount;
      case NpcRelationshipV2.Friendly:
        return friendlyItemCount;
      case NpcRelationshipV2.Respect:
        return respectItemCount;
      case NpcRelationshipV2.Intimacy:
        return intimacyItemCount;
      default:
        throw new ArgumentOutOfRangeException(nameof(friendShipType), friendShipType, null);
      }
    }

  }

  [FormerlySerializedAs("outputs")]
  [SerializeField] CollectItemConfig[] outputConfigs;
  #region UI Button

  /// <summary>
  /// Random.Range with ints excludes its maximum, hence y + 1. A range of (2, 4) can yield 2, 3 or
  /// 4. Counts and costs always use the Neutral level.
  /// </summary>
  void Add() {
    AddSubTask(outputConfigs.Select(x => {
      var range = x.GetOutputItemCountRange(NpcRelationshipV2.Neutral);
      var count = Random.Range(range.x, range.y + 1);
      return new ItemMaterial(x.itemId.StringItemId, count);
    }).ToArray(), GetTimeCost(NpcRelationshipV2.Neutral), GetEnergyCost(NpcRelationshipV2.Neutral));
  }

  void Remove() {
    RemoveSubTask();
  }

  /// <summary>
  /// EnergyCost must be read before Clear, since Clear empties the list it sums and the energy
  /// would become 0.
  /// </summary>
  void Assign() {
    NpcActor.energyValue = EnergyCost;
    NPCUpdateSystem.AssignDelegatedTask(NpcActor, this);
    Clear();
  }

  /// <summary>
  /// Collects the output first and only then clears the task, so the output is taken before the
  /// task is removed.
  /// </summary>
  void Receive() {
    NPCUpdateSystem.ReceiveDelegatedTaskOutput(NpcActor);
    NPCUpdateSystem.ClearDelegatedTask(NpcActor);
  }
  #endregion
}
}
