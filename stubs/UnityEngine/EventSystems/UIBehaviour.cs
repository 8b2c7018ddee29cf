// Stand-in for UnityEngine.EventSystems.UIBehaviour: the base of the UI components.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        // UI components sit on a RectTransform; the event system and its input module on a plain one.
        internal virtual bool OnRect => true;

        protected virtual void Awake()
        {
            if (OnRect) RectTransform.Ensure(gameObject);
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
