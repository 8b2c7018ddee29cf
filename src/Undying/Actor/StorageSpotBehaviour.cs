/*
 * Runs a lootable storage spot bound to saved StorageSpot data. A fresh actor is seeded from the
 * authoring items; the spot then hands items out, reports emptiness to interaction and the
 * minimap, and can refill from the same list. Its opening animation depends on Start. SetModel
 * finds the authoring component, then BindingAnimationTrack records the model's starting
 * transform, takes its Animator and binds the timeline to the model. Only after that can the play
 * and stop methods reset and run the timeline. Opened state lives on the saved data and is set by
 * Open, which also raises OnOpened.
 */
using System;
using System.Collections.Generic;
using Bolt;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Cysharp.Threading.Tasks.Triggers;
using Ludiq;
using Sirenix.Serialization;
using Undying;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.Timeline;

namespace Undying.Actor
{
    public class StorageSpotBehaviour : MonoActorBehaviour<StorageSpot>, IStorageSpot, IItemContainer, IWorkTarget, IStudyTarget,IMinimapActor, global::IOpeningPerformance
    {
        /// <summary>
        /// Set by BindingAnimationTrack from the model; both opening methods do nothing while it is
        /// null.
        /// </summary>
        private Animator modelAnimator;

        /// <summary>
        /// Exposed through both NeedAnimation and NeedOpen.
        /// </summary>
        [SerializeField] 
        private bool needOpen = true;

        /// <summary>
        /// Copied into each new actor along with maxItemCount; the EnableRandom property edits only
        /// this authoring field.
        /// </summary>
        [SerializeField]
        private bool enableRandom = true;
        
        [SerializeField] 
        private Transform anchor;

        [SerializeField] 
        private OpenStorageSpotAnimationType openAnimationType;

        [SerializeField] 
        private Transform studyAnchor;
                
        [SerializeField]
        private PlayableDirector interactAnimation;

        /// <summary>
        /// Authoring contents: copied into a new actor's savedItems and used again by ReFill.
        /// </summary>
        [SerializeField] 
        private ItemDescription[] items;

        [SerializeField]
        private int maxItemCount = 1;

        [SerializeField] 
        private string interactOptionTitleTerm;

        [SerializeField] 
        private bool isCodySearchPointTarget;

        [SerializeField]
        private UnityEvent onBindEvent;

        [SerializeField]
        private UnityEvent onRandomEndEvent;
        
        [SerializeField]
        private UnityEvent onTakeEvent;

        private StorageSpot _storageSpot;
        
        /// <summary>
        /// When set, Start binds a freshly built actor, so the spot works without saved data.
        /// </summary>
        [SerializeField] private bool debug;
        
        /// <summary>
        /// When present, its Found value decides whether the spot counts as found; without one the
        /// spot is always found.
        /// </summary>
        [SerializeField] private SearchPointBehaviour searchPoint;

        /// <summary>
        /// Supplies the content object used as the animated model; SetModel fills it from this
        /// GameObject when unassigned.
        /// </summary>
        [SerializeField] private StorageSpotAuthoring connectObject;

        /// <summary>
        /// Shown on the minimap only while bound and holding at least one saved item.
        /// </summary>
        public bool MinimapProxyActive => _storageSpot == null ? false : _storageSpot.savedItems.Count > 0;

        /// <summary>
        /// Model's local transform captured by BindingAnimationTrack; both opening methods return
        /// the model to it.
        /// </summary>
        private Vector3 startPos;
        private Quaternion startRot;
        private Vector3 startScale;

        public override void Bind(StorageSpot actor)
        {
            // Progress starts at -1 on every bind.
            _Progress = -1;
            _storageSpot = actor;
            // The resource-info exclusion comes from whether a NotIncludedInResourceInfoTag sits
            // on this object, overwriting the saved value on each bind.
            _storageSpot.notIncludedInResourceInfo = TryGetComponent(out NotIncludedInResourceInfoTag _);

            // Found state is copied from the search point on each bind, so it follows the scene
            // rather than the save.
            if (searchPoint != null)
            {
                _storageSpot.isFound = searchPoint.Found;
            }
            else
            {
                _storageSpot.isFound = true;
            }
            
            onBindEvent?.Invoke();
        }

        public override StorageSpot Get_NewActor()
        {
            // A new actor starts with a copy of every authoring item, keeping its id, count and
            // endurance.
            var newActor = new StorageSpot()
            {
                SerializeIdBytes = this.GetSerializedId(),
                ActorIdHash = this.GetActorId(),
                notIncludedInResourceInfo = false,
                isFound = searchPoint == null ? true : searchPoint.Found,
                enableRandom= enableRandom,
                maxItemCount = maxItemCount
            };

            foreach (var itemDescription in items)
            {
                newActor.savedItems.Add(new ItemInfo()
                {
                    itemId = itemDescription.ItemId,
                    count = itemDescription.Count,
                    endurance = itemDescription.Endurance
                });
            }

            return newActor;
        }
        
        public Transform AnlingAnchor => anchor;
        public Transform CodyAnchor => anchor;

        /// <summary>
        /// Falls back to the spot's own transform when no study anchor is set.
        /// </summary>
        public Transform StudyAnchor => studyAnchor ? studyAnchor : transform;

        public GameObject GameObject => gameObject;
        public PlayableDirector openingAnimate
        {
            get
            {
                return interactAnimation;
            }

            set
            {
                interactAnimation = value;
            }
        }

        public bool NeedAnimation => needOpen;

        /// <summary>
        /// The content object of connectObject; null when either is missing, which turns the
        /// opening animation off.
        /// </summary>
        public Transform model
        {
            get
            {
                if (connectObject == null || connectObject.ContentObj == null)
                {
                    return null;
                }

                return connectObject.ContentObj.transform;
            }
        }

        /// <summary>
        /// Restores the captured start transform and turns root motion on before playing, so each
        /// play starts from the same pose.
        /// </summary>
        public void PlayOpeningAnimation()
        {
            if (openingAnimate != null && model != null && modelAnimator != null)
            {
                modelAnimator.applyRootMotion = true;
                model.localPosition = startPos;
                model.localRotation = startRot;
                model.localScale = startScale;

                openingAnimate.Play();
            }
        }

        /// <summary>
        /// Stops first, then restores the start transform and turns root motion off, leaving the
        /// model where it began.
        /// </summary>
        public void StopPlayOpeningAnimation()
        {
            if (openingAnimate != null && model != null && modelAnimator != null)
            {
                modelAnimator.applyRootMotion = false;
                openingAnimate.Stop();
                model.localPosition = startPos;
                model.localRotation = startRot;   
                model.localScale = startScale;
            }
        }

        public void SetModel()
        {
            if (connectObject == null)
            {
                connectObject= GetComponent<StorageSpotAuthoring>();
            }
        }

        public void BindingTimeline(object timeline)
        {
            // A non-timeline object leaves playableAsset null through the as-cast.
            openingAnimate.playableAsset = (timeline as TimelineAsset);
        }

        /// <summary>
        /// Needs connectObject and a model and returns early otherwise, which is why SetModel has
        /// to run before it.
        /// </summary>
        public void BindingAnimationTrack()
        {
            if (connectObject == null)
            {
                return;

            }
            if (model == null)
            {
                return;

            }

            // Captured before any playback so the opening methods' restore returns to this pose.
            startPos = model.localPosition;
            startRot = model.localRotation;
            startScale = model.localScale;

            if (model != null)
            {
                modelAnimator = model.GetComponent<Animator>();
            }
            // Binds the output named Opening to the model's Animator and points each control
            // clip's source object at the model. This way the timeline drives this spot's own
            // model.
            if (openingAnimate != null)
            {
                foreach (var output in openingAnimate.playableAsset.outputs)
                {
                    if (output.streamName == "Opening")
                    {
                        openingAnimate.SetGenericBinding(output.sourceObject, model.GetComponent<Animator>());
                    }

                    if (output.sourceObject is ControlTrack controlTrack)
                    {
                        foreach (var clip in controlTrack.GetClips())
                        {
                            var controlPlayableAsset = clip.asset as ControlPlayableAsset;
                            openingAnimate.SetReferenceValue(controlPlayableAsset.sourceGameObject.exposedName,
                                                model.gameObject);
                        }
                    }
                }

            }
        }

        public IEnumerable<ItemReference> GetAllItemReference()
        {
            return _storageSpot.GetAllItemReference();
        }

        public bool TryProvideItem(string itemId, int count, out ItemInfo item)
        {
            // onTakeEvent fires after every attempt, whether or not the item was provided.
            var provided = _storageSpot.TryProvideItem(itemId, count, out item);
           onTakeEvent?.Invoke();
            return provided;
        }

        public bool TryProvideItem(ItemReference itemRef, out ItemInfo item)
        {
            var provided =  _storageSpot.TryProvideItem(itemRef, out item);
           onTakeEvent?.Invoke();
           return provided;
        }

        public int GetCanProvideCount(string itemId)
        {
            throw new NotImplementedException();
        }

        public bool TryReceiveItem(ItemInfo item, out ItemReference[] result)
        {
            throw new NotImplementedException();
        }

        public ItemInfo GetItemInfo(ItemReference itemRef)
        {
            throw new NotImplementedException();
        }

        public ItemReference GetItemReference(Guid guid)
        {
            throw new NotImplementedException();
        }

        public void SetItemId(ItemReference itemRef, string itemId)
        {
            throw new NotImplementedException();
        }

        public void UpdateEndurance(uint timeStamp, float globalRate)
        {
        }

        public void SetItemEndurance(ItemReference itemRef, float endurance)
        {
            throw new NotImplementedException();
        }

        public void ChangeItemEndurance(ItemReference itemRef, float enduranceDelta)
        {
            throw new NotImplementedException();
        }

        public void ChangeItemCount(ItemReference itemRef, int countDelta)
        {
            throw new NotImplementedException();
        }

        public void SetMutableProperties(ItemReference itemRef, List<PropertyData> properties)
        {
            throw new NotImplementedException();
        }

        public bool CheckItemReferenceAvailable(ItemReference itemRef)
        {
            throw new NotImplementedException();
        }

        public void SetItemTimeStamp(ItemReference itemRef, uint timeStamp)
        {
            throw new NotImplementedException();
        }

        public int GetCanReceiveCount(string itemId)
        {
            throw new NotImplementedException();
        }

        public ItemInfo[] GetAllItem()
        {
            return _storageSpot.GetAllItem();
        }
        
        public void GetAllItemsNoAlloc(List<ItemInfo> list)
        {
            throw new NotImplementedException();
        }

        public void SetTempLock(string guid, bool lockState)
        {
            throw new NotImplementedException();
        }

        bool IItemContainer.IsEmpty()
        {
            // This explicit form reads the saved data directly and so needs a bound actor, unlike
            // the public IsEmpty.
            return _storageSpot.IsEmpty;
        }

        public bool IsDirty { get; }

        public void ClearDirtyFlag()
        {
            throw new NotImplementedException();
        }

        public void MarkDirty()
        {
            throw new NotImplementedException();
        }

        public void SetMutablePropertyValue(ItemReference itemReference, string propertyKey, Property value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Unbound spots count as empty and a bound spot with a null list counts as not empty;
        /// otherwise empty means no saved items.
        /// </summary>
        public bool IsEmpty => _storageSpot == null ? true : (_storageSpot.savedItems == null ? false : _storageSpot.savedItems.Count == 0);

        public event Action OnOpened;
        public event Action OnClosed;
        public bool EnableRandom { get => enableRandom; set => enableRandom = value; }
        /// <summary>
        /// ToArray returns a new array on each call, so edits to it leave the saved items
        /// unchanged.
        /// </summary>
        public ItemInfo[] Items => _storageSpot.savedItems.ToArray();
        public bool IsCodySearchPointTarget => isCodySearchPointTarget;
        public OpenStorageSpotAnimationType OpenAnimationType
        {
            get
            {
                // With a StorageSpotModel component the pose depends on height over the main
                // player. A spot at y 1.2 with the player at 0.5 gives 0.7, which is above 0.5, so
                // Stand; a gap of 0.3 gives Crouch. Without that component the serialized type is
                // used.
                if (TryGetComponent(out StorageSpotModel _))
                {
                    return transform.position.y - CharacterService.GetMainPlayer().Position.y > 0.5f ? OpenStorageSpotAnimationType.Stand : OpenStorageSpotAnimationType.Crouch;
                }
            
                return openAnimationType;
            }
        }
        public bool Opened => _storageSpot.opened;
        public GameObject Entity => gameObject;
        public bool NeedOpen => needOpen;

        public ItemDescription[] AuthoringItems
        {
            get => items;
            set => items = value;
        }

        public int MaxItemCount
        {
            get => maxItemCount;
            set => maxItemCount = value;
        }

        private void Start()
        {
            // Binds a freshly built actor only in debug mode.
            if (debug)
            {
                Bind(Get_NewActor());
            }

            // SetModel runs before BindingAnimationTrack because the latter needs connectObject.
            SetModel();
            BindingAnimationTrack();
            // A GlowController is added only when the model has none, so an existing one is kept.
            if(model!=null&&!model.TryGetComponent(out GlowController _))
            {
                model.gameObject.AddComponent<GlowController>();
            }
            
        }

        public void SetAnchor(Transform anchor)
        {
            this.anchor= anchor;
        }

        public Transform GetAnchor()
        {
            return anchor;
        }

        public void Open()
        {
            // The open flag is stored on the saved data, then listeners are told.
            _storageSpot.opened = true;
            OnOpened?.Invoke();
        }

        public void AddItem(ItemInfo item)
        {
            _storageSpot.AddItem(item);
        }

        public void OnRandomEnd()
        {
            onRandomEndEvent?.Invoke();
        }

        /// <summary>
        /// Discards every saved item and rebuilds the contents from the authoring list, each item
        /// made through ItemService and added with AddItem.
        /// </summary>
        public void ReFill()
        {
            _storageSpot.savedItems.Clear();
            foreach (var item in items)
            {
                AddItem(ItemService.CreateItemInfo(item.ItemId, item.Count, item.Endurance));
            }
        }

        public void RandomReFill()
        {
        }

        /// <summary>
        /// Marks the spot opened when the opening animation ends.
        /// </summary>
        void OnAnimationEnd()
        {
            Open();
        }

        public Transform GetTransform()
        {
            return transform;
        }

        public void OpenDialog()
        {
            // Shows the storage spot dialog and passes this behaviour to it as data.
            GameUI.Instance.Dialog.Show("Dialog_StorageSpot").SendData(this);
        }

        /// <summary>
        /// Offered for interaction only while not empty, which also excludes unbound spots.
        /// </summary>
        public bool Available => !IsEmpty;
        public float InteractDistance => 10;
        public int Priority => 0;

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        public string GetDialogTitle()
        {
            return Language.GetTheTranslation(interactOptionTitleTerm);
        }

        public float _Progress { get; set; }
    }
}
