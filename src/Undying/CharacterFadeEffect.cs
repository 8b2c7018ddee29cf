/*
 * Fades a skinned mesh's shader "_Alpha" value from 1 to 0 over duration seconds with a DOTween
 * tween. Each step is written through a MaterialPropertyBlock rather than by editing the material.
 */
using Ludiq;
using UnityEngine;
using DG.Tweening;
using Undying.Service;

namespace Undying {
  using UnityEngine.Assertions;
  #pragma warning disable CS0414

  [RenamedFrom("Undying.FadeEffect")]
  public class CharacterFadeEffect : MonoBehaviour {
    [SerializeField] SkinnedMeshRenderer skin;
    [SerializeField] float               duration = 1;

    MaterialPropertyBlock _materialPropertyBlock;

    void Start() {
      _materialPropertyBlock = new MaterialPropertyBlock();
    }

    /// <summary>
    /// Needs Start to have run first, because the property block is created there. Each call starts
    /// a new tween from fully opaque.
    /// </summary>
    public void Play() {
      var alpha = 1f;
      DOTween.To(() => alpha, x => {
        alpha = x;
        _materialPropertyBlock.SetFloat("_Alpha", alpha);
        skin.SetPropertyBlock(_materialPropertyBlock);
      }, 0, duration);
    }
  }

  #pragma warning restore CS0414
}
