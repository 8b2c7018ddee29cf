/*
 * Central static lookup for interaction ids. Some ids are fixed strings, some are chosen from the
 * target's attack type, and others are read from the target's own properties. Button, description,
 * category and experience lookups call Func fields that must be assigned before use; invoking one
 * while it is null throws NullReferenceException.
 */
using System;
using System.Collections.Generic;
using Undying.Actor;
using Undying;
using UnityEngine;

public static class InteractService
{
    /// <summary>
    /// Ids for opening jammed or hard-lidded objects and unlocking locked ones, including the coop
    /// unlocks.
    /// </summary>
    public static string[] OpenLockInteractIds = new[]
    {
        "InteractData_Open_HardLidTrashbin", "InteractData_Open_JammedDoor",
        "InteractData_Unlock_LockedSuitcase", "InteractData_Unlock_LockedDoor",
        "InteractData_Unlock_RvLockedDoor", "InteractData_Unlock_LockedStorageBox",
        "InteractData_Unlock_LockedToolKit", "InteractData_Unlock_LockedFireHoseBox",
        "InteractData_Unlock_LockedCabinet", "InteractData_Unlock_LockedDrawer", "InteractData_CoopUnlock_BarnDoor",
        "InteractData_CoopUnlock_LabDoor",
    };

    /// <summary>
    /// Ids for gather-style interactions: storage, water and fuel collection, collecting, branch
    /// breaking, harvesting and dismantling.
    /// </summary>
    private static List<string> GatherInteractIds = new List<string>()
    {
        "InteractData_Open_StoragePoint", "InteractData_GatherWater_WaterColletor", "InteractData_GatherWater_Faucet",
        "InteractData_GatherWater_RiverSide", "InteractData_GatherWater_Fountain", "InteractData_GatherWater_SeaSide",
        "InteractData_GatherWater_Well", "InteractData_GatherWater_GetGasoline", "InteractData_Collect",
        "InteractData_BreakBranch", "InteractData_Harvest_PotatoField", "InteractData_Harvest_Flowerpot",
        "InteractData_Harvest_HerbPlanter","InteractData_DismantleCar"
    };

    /// <summary>
    /// Level 0 selects FixInteractId. Any other level, a negative one included, selects
    /// UpgradeInteractId.
    /// </summary>
    public static string GetUpgradeInteractId(IUpgradable upgradable)
    {
        if (upgradable.GetCurrentLevel() != 0)
        {
            return upgradable.UpgradeInteractId;
        }
        else
        {
            return upgradable.FixInteractId;
        }
    }

    public static string GetPlantInteractId(IPlantPlatformBehaviour plantPlatformBehaviour)
    {
        return plantPlatformBehaviour.PlantInteractId;
    }

    public static string GetAttackInteractId(IAttackTarget attackTarget)
    {
        // Person and Enemy share one id. Unlisted types, such as Animal, fall back to the enemy
        // attack id.
        switch (attackTarget.AttackTargetType)
        {
            case AttackTargetType.Person:
            case AttackTargetType.Enemy:
            {
                return "InteractData_Battle_Attack_Enemy";
            }
            case AttackTargetType.Npc:
            {
                return "InteractData_Battle_Attack_Npc";
            }
            case AttackTargetType.Tree:
            {
                return "InteractData_Battle_Attack_Tree";
            }
            case AttackTargetType.LockedSuitcase:
            {
                return "InteractData_Battle_Attack_LockedSuitcase";
            }
            case AttackTargetType.LockedDoor:
            {
                return "InteractData_Battle_Attack_LockedDoor";
            }
            case AttackTargetType.HardLidTrashbin:
            {
                return "InteractData_Battle_Attack_HardLidTrashbin";
            }
            case AttackTargetType.BatDestructibleObstacle:
            {
                return "InteractData_Battle_Attack_Obstacle";
            }
            default:
            {
                return "InteractData_Battle_Attack_Enemy";
            }
        }
    }

    public static string GetKillInteractId(GameObject killTargetObj)
    {
        // Tree and obstacle share the destructible id. Attack-only types such as LockedDoor fall
        // to the default enemy kill id. An object with no IAttackTarget component throws.
        if (killTargetObj.TryGetComponent<IAttackTarget>(out var attack))
        {
            switch (attack.AttackTargetType)
            {
                case AttackTargetType.Person:
                case AttackTargetType.Enemy:
                {
                    return "InteractData_Battle_Kill_Enemy";
                }
                case AttackTargetType.Npc:
                {
                    return "InteractData_Battle_Kill_Npc";
                }
                case AttackTargetType.Tree:
                case AttackTargetType.BatDestructibleObstacle:
                {
                    return "InteractData_Battle_Destructible";
                }
                default:
                {
                    return "InteractData_Battle_Kill_Enemy";
                }
            }
        }
        else
        {
            throw new Exception($"{killTargetObj.name}上没有IAttackTarget组件");
        }
    }

    public static string GetCodyPutDownInteractId(GameObject putDownTarget)
    {
        if (putDownTarget.TryGetComponent<IAttackTarget>(out var attack))
        {
            var attackTargetType = attack.AttackTargetType;
            // Unlike the attack and kill lookups, this one maps Animal to its own id and returns
            // an empty string for unlisted types such as LockedDoor. A missing IAttackTarget
            // component still throws.
            switch (attackTargetType)
            {
                case AttackTargetType.Person:
                case AttackTargetType.Enemy:
                {
                    return "InteractData_Battle_KickOut_Enemy";
                }
                case AttackTargetType.Npc:
                {
                    return "InteractData_Battle_KickOut_Npc";
                }
                case AttackTargetType.Animal:
                {
                    return "InteractData_Battle_Kill_Animal";
                }
                case AttackTargetType.Tree:
                case AttackTargetType.BatDestructibleObstacle:
                {
                    return "InteractData_Battle_Destructible";
                }
                default:
                {
                    return string.Empty;
                }
            }
        }
        else
        {
            throw new Exception($"{putDownTarget.name}上没有IAttackTarget");
        }
    }

    /// <summary>
    /// These getters return the id stored on the target without any mapping.
    /// </summary>
    public static string GetGatherInteractId(IGatherableObject gatherObject)
    {
        return gatherObject.InteractId;
    }

    public static string GetReclaimInteractId(IPlantPlatformBehaviour plantPlatform)
    {
        return plantPlatform.ReclaimInteractId;
    }

    public static string GetWateringInteractId(IPlantPlatformBehaviour plantPlatform)
    {
        return plantPlatform.WateringInteractId;
    }

    /// <summary>
    /// The rabbit-hole watering id is fixed and needs no target.
    /// </summary>
    public static string GetNestWateringInteractId()
    {
        return "InteractData_PourWater_RabbitHole";
    }

    public static string GetHarvestInteractId(IPlantPlatformBehaviour plantPlatformBehaviour)
    {
        return plantPlatformBehaviour.HarvestInteractId;
    }

    public static string GetOpenLockInteractId(ILock lockBehaviour)
    {
        return lockBehaviour.InteractId;
    }

    public static string GetFixInteractId(IFixableObjectBehaviour fixableObject)
    {
        return fixableObject.FixInteractId;
    }

    public static string GetCraftInteractId(ICraftPlatform craftPlatform)
    {
        return craftPlatform.InteractId;
    }

    /// <summary>
    /// Holds the implementation that maps an interaction id to the main player's button string. It
    /// is null until assigned, and the wrapper below calls it without a null check.
    /// </summary>
    public static Func<string, string> GetMainPlayerInteractButtonByInteractIdImpl;

    public static string GetMainPlayerInteractButton(string interactId)
    {
        return GetMainPlayerInteractButtonByInteractIdImpl(interactId);
    }

    /// <summary>
    /// The partner's counterpart of the main-player button lookup, with the same assignment
    /// requirement.
    /// </summary>
    public static Func<string,string> GetPartnerInteractButtonByInteractIdImpl;

    public static string GetPartnerInteractButton(string interactId)
    {
        return GetPartnerInteractButtonByInteractIdImpl(interactId);
    }

    /// <summary>
    /// Maps an interaction id to its description term. The wrapper below calls it with no null
    /// check.
    /// </summary>
    public static Func<string, string> GetInteractDescriptionTermImpl;

    public static string GetInteractDescriptionTerm(string interactId)
    {
        return GetInteractDescriptionTermImpl(interactId);
    }

    /// <summary>
    /// No wrapper exists for this delegate, so callers invoke the field directly.
    /// </summary>
    public static Func<string, string> GetAbilityLimitImpl;
    
    /// <summary>
    /// Delegate that maps an interaction id to its InteractCategory. The wrapper below calls it
    /// with no null check.
    /// </summary>
    public static Func<string, InteractCategory> GetInteractCategoryImpl;

    public static InteractCategory GetInteractCategory(string interactId)
    {
        return GetInteractCategoryImpl(interactId);
    }

    /// <summary>
    /// Delegate that maps an interaction id to its experience value. The wrapper below calls it
    /// with no null check.
    /// </summary>
    public static Func<string, float> GetTakePartExpImpl;

    public static float GetTakePartExp(string interactId)
    {
        return GetTakePartExpImpl(interactId);
    }
}
