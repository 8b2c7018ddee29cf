/*
 * Reload indicator built from sprites. SetProgress drives the "_Progress" shader property on the
 * bar's own material instance. Show and Hide toggle the GameObject active, and the Showing flag
 * makes repeated calls do nothing.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    public class ReloadProgressBar : MonoBehaviour
    {
        [FormerlySerializedAs("spriteRenderer")] 
        [SerializeField] private SpriteRenderer progressBar;
        [SerializeField] private SpriteRenderer icon;
        private Material progressMaterial;
        
        static int ProgressId = Shader.PropertyToID("_Progress");
        private bool _showAppeaseProgress;

        private bool _showing;
        public bool Showing { get => _showing; set => _showing = value; }
        
        private void Awake()
        {
            // Renderer.material gives a per-renderer instance, so progress changes do not reach
            // other bars that share the asset.
            progressMaterial = progressBar.material;
        }
        
        private void Start()
        {
            // Forcing Showing to true lets Hide pass its guard and actually deactivate the object
            // on startup.
            Showing = true;
            Hide();
        }
        
        public void SetProgress(float value)
        {
            // The value goes to the shader unclamped.
            progressMaterial.SetFloat(ProgressId, value);
        }

        public void Show()
        {
            if(Showing)
            {
                return;
            }
            Showing = true;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            if(!Showing)
            {
                return;
            }
            Showing = false;
            gameObject.SetActive(false);
        }

        public void SetIcon(Sprite sprite){
            icon.sprite = sprite;
        }

    }
}
