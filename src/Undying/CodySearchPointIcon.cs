/*
 * Puts a fading 3D icon above a search point for the main player when that player is Cody. Start
 * loads the icon asynchronously. Each FixedUpdate checks eligibility: the point is available, the
 * player is within 5 units, and the type can be discovered. Eligible icons compete for a static
 * set shared by every instance and capped at MaxActiveIcon (2). Only icons in that set get _show.
 * Update eases the icon's alpha toward 1 or 0 each frame.
 */
namespace Undying
{
    using Cysharp.Threading.Tasks;
    using SF;
    using System.Collections.Generic;
    using System.Threading;
    using Undying.Actor;
    using Undying.GameCharacter;
    using Undying.Service;
    using Undying.UI;
    using UnityEngine;
    using UnityEngine.Serialization;

    public class CodySearchPointIcon : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances. It never holds more than MaxActiveIcon members. A member leaves
        /// when it becomes ineligible, when it is evicted by a closer icon, or when it is
        /// destroyed.
        /// </summary>
        private static HashSet<CodySearchPointIcon> _activeIcons = new HashSet<CodySearchPointIcon>();

        [SerializeField]
        private Vector3 offset;

        private Icon3D _icon3d;
        
        private bool _show;
        
        private SearchPointBehaviour searchPoint;

        void Start()
        {
            this.searchPoint = this.GetComponent<SearchPointBehaviour>();
            // The token is tied to this GameObject's destruction, so a pending icon load is
            // cancelled if the search point goes away first.
            this.SpawnIcon(this.gameObject.GetCancellationTokenOnDestroy());
        }

        void Update()
        {
            if (this._icon3d == null)
            {
                return;
            }
            this._icon3d.DefaultSpriteAlpha = 0f;
            // The blend factor is frame-rate based. At 60 fps it is about 4/60, so each frame
            // closes roughly 6.7% of the remaining gap to the target alpha.
            this._icon3d.Alpha = Mathf.Lerp(this._icon3d.Alpha, this._show ? 1 : 0, Time.deltaTime * 4f);
        }
        
        private void FixedUpdate()
        {
            if (this._icon3d == null)
            {
                return;
            }

            if (CheckShouldShow())
            {
                if (!this._icon3d.gameObject.activeSelf)
                {
                    this._icon3d.gameObject.SetActive(true);
                }

                // When the set is full, it is searched in enumeration order. The first member
                // farther from the player than this icon is evicted, and it is not necessarily the
                // farthest one. If none is farther, this icon stays out.
                if (!_activeIcons.Contains(this))
                {
                    if (_activeIcons.Count < MaxActiveIcon)
                    {
                        _activeIcons.Add(this);
                    }
                    else
                    {
                        CodySearchPointIcon icon = null;
                        foreach (var i in _activeIcons)
                        {
                            //当超出最大展示数，找出一个比自己离Cody更远的图标进行替换.
                            var codyPos = CharacterService.GetMainPlayer().Position;
                            if (Vector3.Distance(this.transform.position, codyPos) < Vector3.Distance(i.transform.position, codyPos))
                            {
                                icon = i;
                                break;
                            }
                        }

                        if (icon != null)
                        {
                            _activeIcons.Remove(icon);
                            _activeIcons.Add(this);
                        }
                    }
                }
                // An active but unlisted icon keeps its GameObject on and fades to alpha 0. An
                // evicted icon can win a slot back on a later tick.
                _show = _activeIcons.Contains(this);
            }
            else
            {
                // When it becomes ineligible, the icon is hidden at once with no fade, and its
                // slot is freed for another icon.
                if (this._icon3d.gameObject.activeSelf)
                {
                    this._icon3d.gameObject.SetActive(false);
                }
                if (_activeIcons.Contains(this))
                {
                    _activeIcons.Remove(this);
                }
                _show = false;
            }
        }

        private void OnBecameVisible()
        {

        }

        private void OnBecameInvisible()
        {
        }

        private void OnDestroy()
        {
            if (_activeIcons.Contains(this))
            {
                _activeIcons.Remove(this);
            }
        }

        private async void SpawnIcon(CancellationToken token)
        {
            // _icon3d stays null until this await completes, so Update and FixedUpdate return
            // early until then.
            this._icon3d = await Icon3D.CreateIcon3D(token);
            // The icon starts inactive and fully transparent. It only appears after FixedUpdate
            // activates it, and then Update fades it in.
            this._icon3d.gameObject.SetActive(false);
            const float scale = 0.5f;
            var scaleVec = new Vector3(scale, scale, scale);
            _icon3d.Show().SetScale(scaleVec); 
            this._icon3d.Alpha = 0f;
            var iconTransform = this._icon3d.transform;
            var ownerT = this.transform;
            // Parenting makes the icon follow the search point. The offset is added in world
            // space, once, at spawn.
            iconTransform.parent = ownerT;
            iconTransform.position = ownerT.position + offset;
            // The sprite load is blocked on with WaitForCompletion, so it is set right after the
            // icon is created.
            var sprite = LoadArtSpriteUI("tips_Icon_Collection_Other");
            this._icon3d.SetSprite(sprite);
        }
        
        private const int MaxActiveIcon = 2;

        private bool CheckShouldShow()
        {
            if (this.searchPoint == null || !this.searchPoint.Available)
            {
                return false;
            }
            var player = CharacterService.GetMainPlayer();
            if (player == null)
            {
                return false;
            }
            if (player.GetMemberType() != MemberType.Cody)
            {
                return false;
            }

            // Eligibility radius: a point 5.1 units from the player fails, and one at 5 units
            // passes.
            if (Vector3.Distance(transform.position, player.Position) > 5f)
            {
                return false;
            }

            // The discoverability check runs only when the player is ICody. A Cody-type player
            // without that interface passes this step.
            if (player is ICody && !CodyService.CheckCanDiscoverSearchPoint(this.searchPoint.SearchPointType))
            {
                return false;
            }
            
            return true;
        }

        private static Sprite LoadArtSpriteUI(string name)
        {
            return PureSingleton<SAssetsManager>.Instance
                .LoadAsset<Sprite>("Assets/_GameAssets/arts/sprites/ui/interact/" + name + ".png")
                .WaitForCompletion();
        }
        
    }
}
