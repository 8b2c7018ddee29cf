using System;
using System.Collections.Generic;
using Undying.Service;
using UnityEngine;

namespace Undying.Actor
{
    /// <summary>
    /// Plays the effect an interaction has on its object (a hit, for example): the FX configured
    /// for that kind, at the configured point.
    /// </summary>
    public class InteractEffectCtrl : MonoBehaviour
    {
        [Serializable]
        public class EffectItem
        {
            public InteractEffectType type;
            public string fxId;
        }

        [SerializeField] private List<EffectItem> effects = new List<EffectItem>();
        [SerializeField] private Transform fxPoint;

        public void PlayInteractEffect(InteractEffectType type)
        {
            foreach (var effect in effects)
            {
                if (effect.type == type && !string.IsNullOrEmpty(effect.fxId))
                {
                    FXService.CreateAnyFX(effect.fxId, (fxPoint != null ? fxPoint : transform).position);
                }
            }
        }
    }
}
