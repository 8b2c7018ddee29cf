using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The tricks of the card game: the trick handlers placed under this object (a handler's id is
/// its GameObject name; active tricks are launched by hand, passive ones fire by themselves), and
/// the effect each trick runs for the side that uses it, wired per trick id in the scene.
/// </summary>
public class FDFUSkillHandlerCenter : MonoBehaviour
{
    public enum TrickUser
    {
        player,
        npc
    }

    [Serializable]
    public class TrickEffect : UnityEvent<TrickUser>
    {
    }

    [Serializable]
    private class SkillEntry
    {
        public string skillId;
        public TrickEffect effect = new TrickEffect();
    }

    [SerializeField] private List<SkillEntry> skills = new List<SkillEntry>();

    private static FDFUSkillHandlerCenter _instance;
    private readonly Dictionary<string, FDFUSkillHandler> _handlers = new Dictionary<string, FDFUSkillHandler>();

    private void Awake()
    {
        _instance = this;
        _handlers.Clear();
        foreach (var handler in GetComponentsInChildren<FDFUSkillHandler>(true))
        {
            _handlers[handler.SkillId] = handler;
        }
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// The handler of a trick, active or passive; null for an unknown id.
    /// </summary>
    public static FDFUSkillHandler GetHandler(string skillId)
    {
        if (_instance == null || skillId == null)
        {
            return null;
        }
        return _instance._handlers.TryGetValue(skillId, out var handler) ? handler : null;
    }

    public static FDFUSkillHandler GetActiveHandler(string skillId)
    {
        var handler = GetHandler(skillId);
        return handler != null && handler._launchConditions.isActive ? handler : null;
    }

    public static FDFUSkillHandler GetPassiveHandler(string skillId)
    {
        var handler = GetHandler(skillId);
        return handler != null && !handler._launchConditions.isActive ? handler : null;
    }

    /// <summary>
    /// The effect of a trick for the side that uses it; a trick with no effect wired does nothing.
    /// </summary>
    public static Action<TrickUser> GetSkills(string skillId)
    {
        if (_instance != null)
        {
            foreach (var entry in _instance.skills)
            {
                if (entry.skillId == skillId)
                {
                    return entry.effect.Invoke;
                }
            }
        }

        Debug.LogWarning("[FDFUSkillHandlerCenter] no effect for trick " + skillId);
        return user => { };
    }
}
