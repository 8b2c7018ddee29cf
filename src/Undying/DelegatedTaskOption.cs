/*
 * Shared settings for delegated NPC tasks: a base time and energy cost per sub-task, plus
 * per-relationship scale factors that derived options apply through GetTimeCost and GetEnergyCost.
 * Subclasses build the concrete DelegatedTask in GetTask, and NpcActor is assigned at runtime.
 */
using System;
using UnityEngine;

namespace Undying {
public abstract class DelegatedTaskOption : ScriptableObject {
  /// <summary>
  /// Not serialized, so it must be assigned at runtime before a derived option uses it.
  /// </summary>
  [NonSerialized] public NPCActor NpcActor;

  /// <summary>
  /// Base duration of one sub-task in hours, converted to seconds by GetTimeCost.
  /// </summary>
  [SerializeField] protected uint timeCostInHour     = 1;
  [SerializeField] protected uint energyCostPerSubTask = 10;
  /// <summary>
  /// Minimum relationship level needed, exposed through FriendShipRequired.
  /// </summary>
  [SerializeField] NpcRelationshipV2 friendShipRequired = NpcRelationshipV2.Neutral;

  /// <summary>
  /// Multipliers on the base time, chosen by relationship level in GetCraftTimeScale.
  /// </summary>
  [SerializeField] float hatredCraftTimeScale = 1f;
  [SerializeField] float hostilityCraftTimeScale = 1f;
  [SerializeField] float indifferenceCraftTimeScale = 1f;

  [SerializeField] float neutralCraftTimeScale = 1f;
  [SerializeField] float friendlyCraftTimeScale = 1f;
  [SerializeField] float respectCraftTimeScale = 1f;
  [SerializeField] float intimacyCraftTimeScale = 1f;

  /// <summary>
  /// Multipliers on the per-sub-task energy, chosen by relationship level in GetEnergyCostScale.
  /// </summary>
  [SerializeField] float hatredEnergyCostScale = 1f;
  [SerializeField] float hostilityEnergyCostScale = 1f;
  [SerializeField] float indifferenceEnergyCostScale = 1f;

  [SerializeField] float neutralEnergyCostScale = 1f;
  [SerializeField] float friendlyEnergyCostScale = 1f;
  [SerializeField] float respectEnergyCostScale = 1f;
  [SerializeField] float intimacyEnergyCostScale = 1f;

  public abstract DelegatedTask GetTask();

  public NpcRelationshipV2 FriendShipRequired => friendShipRequired;

  public virtual void Clear() { }

  /// <summary>
  /// Hours are converted to seconds, scaled, and then truncated to int. For example, 2 hours at
  /// scale 0.75 gives 7200 × 0.75 = 5400 seconds.
  /// </summary>
  protected int GetTimeCost(NpcRelationshipV2 friendShipType) {
    return (int) (timeCostInHour * 60 * 60 * GetCraftTimeScale(friendShipType));
  }

  /// <summary>
  /// Throws for any value outside the seven listed levels.
  /// </summary>
  float GetCraftTimeScale(NpcRelationshipV2 friendShipType) {
    switch (friendShipType) {
    case NpcRelationshipV2.Hatred:
      return hatredCraftTimeScale;
    case NpcRelationshipV2.Hostility:
      return hostilityCraftTimeScale;
    case NpcRelationshipV2.Indifference:
      return indifferenceCraftTimeScale;
    case NpcRelationshipV2.Neutral:
      return neutralCraftTimeScale;
    case NpcRelationshipV2.Friendly:
      return friendlyCraftTimeScale;
    case NpcRelationshipV2.Respect:
      return respectCraftTimeScale;
    case NpcRelationshipV2.Intimacy:
      return intimacyCraftTimeScale;
    default:
      throw new ArgumentOutOfRangeException(nameof(friendShipType), friendShipType, null);
    }
  }

  /// <summary>
  /// The scaled energy is truncated toward zero, so 10 at scale 1.25 gives 12.5, which becomes 12.
  /// </summary>
  protected int GetEnergyCost(NpcRelationshipV2 friendShipType) {
    return (int) (energyCostPerSubTask * GetEnergyCostScale(friendShipType));
  }

  /// <summary>
  /// Throws for any value outside the seven listed levels.
  /// </summary>
  float GetEnergyCostScale(NpcRelationshipV2 friendShipType) {
    switch (friendShipType) {
    case NpcRelationshipV2.Hatred:
      return hatredEnergyCostScale;
    case NpcRelationshipV2.Hostility:
      return hostilityEnergyCostScale;
    case NpcRelationshipV2.Indifference:
      return indifferenceEnergyCostScale;
    case NpcRelationshipV2.Neutral:
      return neutralEnergyCostScale;
    case NpcRelationshipV2.Friendly:
      return friendlyEnergyCostScale;
    case NpcRelationshipV2.Respect:
      return respectEnergyCostScale;
    case NpcRelationshipV2.Intimacy:
      return intimacyEnergyCostScale;
    default:
      throw new ArgumentOutOfRangeException(nameof(friendShipType), friendShipType, null);
    }
  }
}

/// <summary>
/// Adds no members. It only ties an option to the DelegatedTask type it produces.
/// </summary>
public abstract class DelegatedTaskOption<T> : DelegatedTaskOption where T : DelegatedTask { }
}
