/*
 * Drives a trap mine's light through shader float properties on a per-instance material.
 */
using UnityEngine;
using DG.Tweening;

public class TrapMineLightController : MonoBehaviour
{
    [SerializeField] private MeshRenderer light;
    private Material mat;

    void Awake()
    {
        // Copies the material so property changes affect only this renderer.
        mat = new Material(this.light.material);
        this.light.material = this.mat;
    }

    public void PowerOn()
    {
        mat.SetFloat("_IsBroken", 0);
    }

    public void PowerOff()
    {
        mat.SetFloat("_IsBroken",1);
    }

    public void BlinkFast()
    {
        mat.SetFloat("_HasPower", 1);
    }

    public void BlinkSlow()
    {
        mat.SetFloat("_HasPower", 0);
    }
}
