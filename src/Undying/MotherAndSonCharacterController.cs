/*
 * Character controllers for the mother-and-son pair, plus a helper that tracks global event
 * subscriptions so they can be dropped together. The non-generic base supplies default actor
 * binding and poisoning, reads Hp from AnlingService, and listens for game-state changes that pull
 * a dying character out of that state. The generic subclass binds a PlayerCharacter of type T,
 * forwards poisoning and equipment to it, and builds a dying sub-state machine whose transitions
 * read the bound character's isDying flag. A character must be bound before those transitions,
 * DyingProgress or SetPoisoned run, since they dereference it.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using Sirenix.OdinInspector;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Service;
using Undying.HFSM;

namespace Undying
{
    /// <summary>
    /// Keeps each event id and callback pair it registers with EventService, so Dispose can
    /// unregister the same delegates; listening twice with one pair records it twice.
    /// </summary>
    public class GlobalEventListener
    {
        private List<(string, Action<object[]>)> _registed = new List<(string, Action<object[]>)>();

        public void Listen(string eventId, Action<object[]> callback)
        {
            (string, Action<object[]>) key = (eventId, callback);
            EventService.Register(key.Item1, key.Item2);
            _registed.Add(key);
        }

        public void Dispose()
        {
            foreach (var key in _registed)
            {
                EventService.UnRegister(key.Item1, key.Item2);
            }
        }
    }

    public class MotherAndSonCharacterController : Character, IActorBehaviour, IPoisonable, IExistable
    {
        private GlobalEventListener _globalEventListener;

        /// <summary>
        /// Hashes the member type's enum name, so every controller of the same member type shares
        /// one id.
        /// </summary>
        public int GetActorId()
        {
            return Animator.StringToHash(GetMemberType().ToString());
        }

        public virtual IActor GetNewActor()
        {
            return null;
        }

        public virtual bool TryBind(IActor actor)
        {
            return false;
        }

        public byte[] GetSerializedId()
        {
            Guid guid = Guid.Empty;
            return guid.ToByteArray();
        }

        public virtual bool Bound => false;

        #region IPoisonable implementation

        public virtual bool Poisoned => false;

        public virtual void SetPoisoned(bool value)
        {
            
        }

        #endregion

        /// <summary>
        /// Rounds the float attribute to the nearest int: 12.4 gives 12 and 12.6 gives 13.
        /// </summary>
        public override int Hp => Mathf.RoundToInt(AnlingService.GetAttributeValue("Hp"));

        public override void Initialize()
        {
            base.Initialize();
            _globalEventListener = new GlobalEventListener();
            _globalEventListener.Listen("GameStateChange", OnGameStateChanged);
        }

        private void OnGameStateChanged(object[] args)
        {
            _ = args[0];
            // Expects at least two arguments and ignores the first; a non-string second argument
            // becomes null and never matches, and nothing happens unless the character is
            // currently dying.
            if (args[1] as string == "EndingSpecial" &&  IsDying)
            {
                RecoverFromDying();
            }
        }

        public virtual MemberType GetMemberType()
        {
            return default;
        }

        /// <summary>
        /// Only the right-hand slot is acted on at this level; any other slot passes through with
        /// no effect.
        /// </summary>
        protected virtual void Equip(ItemReference itemRef, EquipmentSlotType slot)
        {
            switch (slot)
            {
                case EquipmentSlotType.RightHand:
                    EquipRightHand(itemRef);
                    break;
            }
        }

        /// <summary>
        /// Speech is blocked in a dream and on the level with id "AnLing_Choice", and allowed
        /// everywhere else.
        /// </summary>
        public override bool CanSpeak
        {
            get
            {
                if(LevelService.CheckInDream()) {
                    return false;
                }
                if(LevelService.GetCurrentLevelId() == "AnLing_Choice") {
                    return false;
                }
                return true;
            }
        }
    }

    /// <summary>
    /// Binds a concrete PlayerCharacter of type T and drives it through _stateMachine, which has to
    /// exist before DyingStateSetup is called.
    /// </summary>
    public abstract class MotherAndSonCharacterController<T> : MotherAndSonCharacterController, IActorBehaviour<T> where T : PlayerCharacter
    {
        public class MotherAndSonStates
        {
            public const string DriveRailCart = "DriveRailCart";
        }
        [SerializeField] protected DyingCommandState dyingCommandState;

        [SerializeField] protected DyingLoopState dyingLoopState;

        [SerializeField] protected DyingExitingState dyingExitingState;

        protected T _character;
        protected StateMachine _stateMachine;
        protected CharacterStateMachine normalStateMachine;
        public abstract T Get_NewActor();

        /// <summary>
        /// The item in the character's equipment slot, as each kind of character keeps it.
        /// </summary>
        public abstract ItemReference GetEquipment(EquipmentSlotType slotType);

        public override IActor GetNewActor()
        {
            return Get_NewActor();
        }

        /// <summary>
        /// Accepts only actors of type T; any other actor, or null, returns false and leaves the
        /// current binding untouched.
        /// </summary>
        public override bool TryBind(IActor actor)
        {
            if (actor is T character)
            {
                Bind(character);
                return true;
            }

            return false;
        }

        public void Bind(T actor)
        {
            _character = actor;
            OnBind();
        }

        public override bool Bound => _character != null;

        /// <summary>
        /// Gives "Parent/Child" when the active state is itself a nested machine, for example
        /// "Dying/Loop", otherwise the single state name, or null before the machine or its active
        /// state exists.
        /// </summary>
        public string CurrentState
        {
            get
            {
                if (_stateMachine == null)
                    return null;
                if (_stateMachine.ActiveState == null)
                    return null;

                if (_stateMachine.ActiveState is StateMachine subFsm) {
                    return $"{_stateMachine.ActiveState.name}/{subFsm.ActiveState.name}";
                }

                return _stateMachine.ActiveState.name;
            }
        }


        public T Character => _character;

        /// <summary>
        /// Fraction of the dying timer still left, computed in float: 3 remaining out of 10 total
        /// gives 0.3.
        /// </summary>
        public override float DyingProgress => (float)_character.dyingRemainTime / _character.dyingTotalTime;

        public override bool Poisoned => Character?.Poisoned ?? false;

        /// <summary>
        /// Unlike Poisoned, which yields false with no bound character, this dereferences the
        /// character; any non-null charm slot leaves its poison state unchanged.
        /// </summary>
        public override void SetPoisoned(bool value)
        {
            //对方有护身符
            if (this.Character.GetEquipmentItemReference(EquipmentSlotType.Charm) != ItemReference.Null) return;
            this.Character.SetPoisoned(value);
        }

        /// <summary>
        /// Nests a "Dying" machine in _stateMachine that starts in Loop, moves to Exiting once the
        /// character is no longer dying, then to Exit, whose action asks the parent machine to
        /// return to "Normal".
        /// </summary>
        protected void DyingStateSetup()
        {
            var dyingFsm = dyingCommandState.State;
            _stateMachine.AddState("Dying", dyingFsm);
            dyingFsm.PrintLog = true;

                            dyingFsm.AddState("Loop", dyingLoopState.State);
                dyingFsm.AddState("Exiting", dyingExitingState.State);
                
                dyingFsm.AddState("Exit", (state) => {
                    _stateMachine.RequestStateChange("Normal", false);
                });
                // The condition also shows the exit-dying notice, at the moment it first returns
                // true.
                dyingFsm.AddTransition("Loop", "Exiting", t =>
                {
                    if (!Character.isDying)
                    {
                        UIService.ShowExitDyingInform(this.GetMemberType());
                        return true;
                    }
                    return false;
                }, true);
                dyingFsm.AddTransition("Exiting", "Exit");
                dyingFsm.SetStartState("Loop");

                                // Any state except "Dead" switches into Dying while the character
                                // is flagged dying, so a dead character stays dead.
                                _stateMachine.AddTransitionFromAny("Dying", t =>
                {
                    return _stateMachine.ActiveState.name != "Dead" && Character.isDying;
                }, true);

        }

        protected virtual void OnBind()
        {
        }
        /// <summary>
        /// The base runs first so the right hand is equipped before the slot is recorded on the
        /// character, the shared inventory is marked dirty and the UI events fire with the new item
        /// id.
        /// </summary>
        protected override void Equip(ItemReference itemRef, EquipmentSlotType slot)
        {

            base.Equip(itemRef, slot);

            Character.SetEquipment(slot, itemRef);
            InventoryService.CommonInventory.MarkDirty();
            SF.SEventManager.Instance.TriggerEvent("UI_WeaponEquip", itemRef.ItemId);
            SF.SEventManager.Instance.TriggerEvent("Weapon_Change");

        }
    }
}
