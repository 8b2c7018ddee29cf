/*
 * Drives every registered sprite icon once per system update. Unregistration is deferred into a
 * second set and applied after the loop, because icons unregister themselves from inside
 * IconUpdate while the main set is being enumerated. Changing a HashSet during a foreach throws.
 */
using System.Collections.Generic;
using Undying.GameSystem;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName="Undying/Systems/SpriteIconSystem")]
    public class SpriteIconSystem : GameSystemBase
    {
        private readonly HashSet<ISpriteIcon> _spriteIcons = new HashSet<ISpriteIcon>();
        private readonly HashSet<ISpriteIcon> _toRemove = new HashSet<ISpriteIcon>();
        
        protected override void OnUnload()
        {
            _spriteIcons.Clear();
            _toRemove.Clear();
        }
        
        protected override void OnUpdate()
        {
            foreach (var icon in _spriteIcons)
            {
                icon.IconUpdate();
            }

            foreach (var icon in _toRemove)
            {
                // Removals are applied only after all icons have updated this pass.
                _spriteIcons.Remove(icon);
            }
            
            _toRemove.Clear();
        }
        
        public void Register(ISpriteIcon spriteIcon)
        {
            // HashSet ignores repeat registration, so an icon is updated at most once per pass.
            _spriteIcons.Add(spriteIcon);
        }
        
        public void Unregister(ISpriteIcon spriteIcon)
        {
            _toRemove.Add(spriteIcon);
        }
    }
}
