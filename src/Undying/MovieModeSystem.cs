/*
 * Game system that copies MovieMask's movie-mode flag into a shared BoolVariable on every update.
 * While loaded, it publishes itself as a static Instance, which is cleared on unload.
 */
using UnityAtoms.BaseAtoms;
using Undying.GameSystem;
using UnityEngine;

namespace Undying {
  [CreateAssetMenu(menuName = "Undying/Systems/MovieModeSystem")]
  public class MovieModeSystem : GameSystemBase {
    [SerializeField] BoolVariable isMovieMode;
    public static MovieModeSystem Instance;

    public bool IsMovieMode {
      get { return isMovieMode.Value; }
    }

    #region GameSystemBase

    protected override void OnLoad() {
      Instance = this;
    }

    protected override void OnUnload() {
      Instance = null;
    }

    protected override void OnUpdate() {
      // Reads as false whenever no MovieMask instance exists.
      isMovieMode.Value = MovieMask.Instance != null && MovieMask.Instance.IsMovieMode;
    }

    #endregion
  }
}
