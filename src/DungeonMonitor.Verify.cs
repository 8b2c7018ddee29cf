/*
 * Checks whether a GameObject stands for a given resource, interactable or enemy type. Each check
 * returns true only on a match and then hands back the matched component through its out
 * parameter; on any failure that parameter stays null. A match needs the right component on the
 * GameObject and, for some types, a word in the GameObject's name or in the item id a gatherer
 * outputs. The two static helpers at the end do those word tests, ignoring letter case.
 */
using System;
using Undying;
using Undying.Actor;
using UnityEngine;


public partial class DungeonMonitor
{
    // Verify Condition ======================================================================

    /// <summary>
    /// A GameObject matches a resource type when it holds the component class of that type
    /// (GetType_Resource). The gather types are told apart by the item they give, the nests by the
    /// name of their GameObject.
    /// </summary>
    private bool VerifyCondition_Resource(ResourceType type, GameObject go, out Component component)
    {
        // The out parameter is cleared first, so every early false return leaves it null.
        component = null;
        var componentType = GetType_Resource(type);
        // A null GameObject, or a resource type that GetType_Resource maps to no component class,
        // cannot match.
        if (go == null || componentType == null)
        {
            return false;
        }

        var found = go.GetComponent(componentType);
        if (found == null)
        {
            return false;
        }

        // Starts true, so a resource type without a case below matches on the component alone.
        bool match = true;
        switch (type)
        {
            case ResourceType.GatherGasoline:
                // The four gather types share one component class, so the item id tells them
                // apart: an id containing "gasoline" in any letter case counts as GatherGasoline.
                match = OutputContains(found, "Gasoline");
                break;
            case ResourceType.GatherMushroom:
                match = OutputContains(found, "Mushroom");
                break;
            case ResourceType.GatherWildgreen:
                match = OutputContains(found, "WildGreen");
                break;
            case ResourceType.GatherHerb:
                match = OutputContains(found, "Herb");
                break;
            // The nests are told apart by the GameObject's name only; the component found above is
            // not inspected further.
            case ResourceType.RabbitNest:
                match = NameContains(go, "Rabbit");
                break;
            case ResourceType.RavenNest:
                match = NameContains(go, "Raven");
                break;
        }

        // A component that is found but fails the word test is not handed out, so the out value is
        // null whenever the result is false.
        if (match)
        {
            component = found;
        }
        return match;
    }

    /// <summary>
    /// Luggage, ToolBox, LockerDoor and ArmyCrate all carry a Lock; the name of the GameObject
    /// tells which one it is.
    /// </summary>
    private bool VerifyCondition_Interactable(InteractActorType type, GameObject go, out Component component)
    {
        component = null;
        if (go == null)
        {
            return false;
        }

        Component found = null;
        switch (type)
        {
            case InteractActorType.ExploreHole:
                found = go.GetComponent<ExploreHoleBehaviour>();
                break;
            case InteractActorType.Luggage:
            case InteractActorType.ToolBox:
            case InteractActorType.LockerDoor:
            case InteractActorType.ArmyCrate:
                // type.ToString() gives the enum member's name, so a GameObject named "toolbox_2"
                // matches ToolBox. The Lock is looked up only after the name matches.
                if (NameContains(go, type.ToString()))
                {
                    found = go.GetComponent<Lock>();
                }
                break;
            case InteractActorType.FixablePlank:
                found = go.GetComponent<FixableObjectBehaviour>();
                break;
        }

        // Types with no case above leave found null, so they never match.
        if (found == null)
        {
            return false;
        }
        component = found;
        return true;
    }

    /// <summary>
    /// Both enemy kinds are group generators: a generator whose name says Zombie counts as
    /// EnemyZombie, any other as EnemyNPC.
    /// </summary>
    private bool VerifyCondition_Enemy(EnemyType type, GameObject go, out Component component)
    {
        component = null;
        if (go == null)
        {
            return false;
        }

        Component found = null;
        switch (type)
        {
            case EnemyType.EnemyNPC:
                // The same name test splits the generators: a name containing "Zombie" can only
                // ever be EnemyZombie, never EnemyNPC.
                if (!NameContains(go, "Zombie"))
                {
                    found = go.GetComponent<EnemyGroupGenrator>();
                }
                break;
            case EnemyType.EnemyZombie:
                if (NameContains(go, "Zombie"))
                {
                    found = go.GetComponent<EnemyGroupGenrator>();
                }
                break;
            // EvilVine is matched by its component alone, with no name test.
            case EnemyType.EvilVine:
                found = go.GetComponent<EvilVineBehaviour>();
                break;
        }

        if (found == null)
        {
            return false;
        }
        component = found;
        return true;
    }

    private static bool NameContains(GameObject go, string word)
    {
        // Ordinal comparison that ignores case; a null name never matches.
        return go.name != null && go.name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private static bool OutputContains(Component component, string word)
    {
        // A component that is not a GatherObjectBehaviour fails every gather test, as does a null
        // itemId on its Output.
        var gather = component as GatherObjectBehaviour;
        if (gather == null)
        {
            return false;
        }
        var itemId = gather.Output.itemId;
        return itemId != null && itemId.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
