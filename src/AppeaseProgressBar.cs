/*
 * Drives a sprite progress bar. Awake takes the bar renderer's material, and SetProgress writes
 * into that material's _Progress shader property. Show and Hide switch the whole GameObject on or
 * off. The Showing flag guards both, so a repeated Show or Hide call does nothing.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class AppeaseProgressBar : MonoBehaviour
{
    [FormerlySerializedAs("spriteRenderer")]

    [SerializeField]
    private SpriteRenderer progressBar;

    [SerializeField]
    private SpriteRenderer icon;

    private Material progressMaterial;

    private bool _showAppeaseProgress;

    public bool Showing
    {
        get => _showing;
        set => _showing = value;
    }

    private bool _showing;

    private static readonly int ProgressId = Shader.PropertyToID("_Progress");

    void Awake()
    {
        this.progressMaterial = this.progressBar.material;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Showing is forced true first so that the guard in Hide lets it run, and the bar starts
        // deactivated.
        Showing = true;
        this.Hide();
    }

    public void SetProgress(float value)
    {
        progressMaterial.SetFloat(ProgressId, value);
    }

    public void Show()
    {
        if (this.Showing)
        {
            return;
        }

        Showing = true;
        this.gameObject.SetActive(true);
    }

    public void Hide()
    {
        if (!this.Showing)
        {
            return;
        }

        Showing = false;
        this.gameObject.SetActive(false);
    }
    
    public void SetIcon(Sprite sprite)
    {
        icon.sprite = sprite;
    }
}
