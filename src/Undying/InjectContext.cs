/*
 * Carries the state of one injection: the item, the injecting player and the injected player, plus
 * delegates that observers set for start, finish and cancel. InjectStart notifies both players
 * first and then the OnInjectStart delegate. InjectFinish and InjectCancel only invoke their
 * delegates and leave Finished unchanged.
 */
using System;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Item;

namespace Undying
{
    public class InjectContext : IInjectContext
    {
        public bool Finished { get; set; }

        public ItemInfo Item { get; set; }

        /// <summary>
        /// 注射器玩家
        /// </summary>
        public IPlayer InjectorPlayer { get; set; }

        /// <summary>
        /// 被注射玩家
        /// </summary>
        public IPlayer BeInjectedPlayer { get; set; }
        
        /// <summary>
        /// These are public delegate fields, so assigning with = replaces earlier handlers. Each is
        /// invoked only when set.
        /// </summary>
        public Action<InjectContext> OnInjectStart;
        public Action<InjectContext> OnInjectFinish;
        public Action<InjectContext> OnInjectCancel;
        
        
        private Action _action;
        
        public InjectContext(ItemInfo item, IPlayer injectorPlayer, IPlayer beInjectedPlayer)
        {
            Item = item;
            InjectorPlayer = injectorPlayer;
            BeInjectedPlayer = beInjectedPlayer;
        }

        /// <summary>
        /// The as casts require the injector to be a CodyMainCharacterController and the injected
        /// player an AnlingZombiePartnerController. Any other type yields null, and the call then
        /// throws NullReferenceException.
        /// </summary>
        public void InjectStart()
        {
            (InjectorPlayer as CodyMainCharacterController).OnInjectorInjectStart(this);
            (BeInjectedPlayer as AnlingZombiePartnerController).OnBeInjectedStart(this);
            
            OnInjectStart?.Invoke(this);
        }

        public void InjectFinish()
        {
            OnInjectFinish?.Invoke(this);
        }

        public void InjectCancel()
        {
            OnInjectCancel?.Invoke(this);
        }
    }
}
