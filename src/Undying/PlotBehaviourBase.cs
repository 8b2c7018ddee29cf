/*
 * Base for interactable plot pickups, backed by a saved Note. Bind stores the note and runs Init,
 * which calls the OnInit hook. It also hides the object when the note is already taken, so a
 * collected pickup stays hidden after loading. Available is true only while a note is bound and
 * not taken. OnTaken marks the note as taken and deactivates the GameObject. GetPlotInfo returns a
 * placeholder page that subclasses replace.
 */
using SF;
using Undying.Actor;
using Undying.Interaction;
using UnityEngine;

namespace Undying
{
    public abstract class PlotBehaviourBase : MonoActorBehaviour<Note>, IInteractTarget
    {
        /// <summary>
        /// FormerlySerializedAs keeps values that were saved under the old name titleTerm.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("titleTerm")] [SerializeField]
        private string interactTitleTerm;

        protected Note note;

        public override void Bind(Note actor)
        {
            note = actor;
            
            Init();
            if (Taked)
            {
                SetInActive();
            }
        }

        public override Note Get_NewActor()
        {
            return new Note()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                
            };
        }

        /// <summary>
        /// Taked reads note directly and fails before Bind, unlike Available, which checks for
        /// null.
        /// </summary>
        public bool Taked => note.taked;

        protected virtual void OnInit()
        {
        }

        public virtual PlotInfo GetPlotInfo()
        {
            return new PlotInfo()
            {
                pages = new PlotPage[]
                {
                    new()
                    {
                        pageType = PlotInfoType.ArabicWord,
                        text = "**************",
                    }
                }
            };
        }
  
        /// <summary>
        /// Overrides call this first, so the note is marked as taken and hidden before their own
        /// work runs.
        /// </summary>
        public virtual void OnTaken()
        {
            note.taked = true;
            SetInActive();
        }

        private void SetInActive()
        {
            gameObject.SetActive(false);
        }

        protected virtual void Init()
        {
            OnInit();
        }

        /// <summary>
        /// Looks up the plot's config row in the PlotDatabase singleton by id.
        /// </summary>
        protected PlotItem GetPlotConfig(string plotId)
        {
            return SingletonData.PlotDatabase.GetData(plotId);
        }

        public bool Available => note != null && !note.taked;

        public float InteractDistance => 10;
        public int Priority => 0;

        public virtual string GetDialogTitle()
        {
            return LanguageService.GetTranslation(interactTitleTerm);
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Always reports no match and sets target to null.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }
    }
}
