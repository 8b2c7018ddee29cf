/*
 * Keeps a serialized list of renderers. QuickFind refills it from GetComponentsInChildren, which
 * includes this object's own renderers, and the static DoQuickFind lets other code trigger it.
 */
using System.Collections.Generic;
using UnityEngine;

public class OcclusionRendererReference : MonoBehaviour
 {
    [SerializeField]
    private List<Renderer> renderers=new();

    public List<Renderer> Renderers=>renderers;

    void QuickFind()
    {
        renderers.Clear();
        var foundRenderers = transform.GetComponentsInChildren<Renderer>();
        foreach (var renderer in foundRenderers)
            renderers.Add(renderer);
    }

    public static  void DoQuickFind(OcclusionRendererReference reference)
    {
        reference.QuickFind();
    }
}
