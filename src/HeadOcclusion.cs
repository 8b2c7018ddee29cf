/*
 * On each physics step, casts a ray from the main camera to the head anchor against wallLayer.
 * When a wall blocks the ray, this GameObject moves to the "Character" layer; otherwise it returns
 * to layer 0. In the editor, a gizmo line shows the same test, drawn red while occluded.
 */
using UnityEngine;
using Undying;

public class HeadOcclusion : MonoBehaviour
{
    [SerializeField] private Transform headAnchor;
    [SerializeField] private LayerMask wallLayer;
    [SerializeField] private bool showGizmos;

    private int _characterLayer;
    private bool _occlusion;
    private GameObject _occlusionObject;
    
    private void Start()
    {
        // The layer index is looked up once and cached. NameToLayer returns -1 if no layer has
        // that name.
        _characterLayer = LayerMask.NameToLayer("Character");
    }

    private void FixedUpdate()
    {
        var camera = CameraGameSystem.GetMainCamera();
        if (camera == null)
        {
            return;
        }
        
        _occlusion = false;
        var cameraPos = camera.transform.position;
        var toHead = headAnchor.position - cameraPos;
        // The ray length is capped at the camera-to-head distance, so walls behind the head are
        // not counted.
        var mag = toHead.magnitude;
        if (Physics.Raycast(cameraPos, toHead, out var hit, mag, wallLayer))
        {
            _occlusion = true;
            _occlusionObject = hit.collider.gameObject;
        }
        else
        {
            _occlusionObject = null;
        }

        // The layer is written only when it changes, and only on this GameObject, not its
        // children.
        if (_occlusion && gameObject.layer != _characterLayer)
        {
            gameObject.layer = _characterLayer;
            return;
        }
        if (!_occlusion && gameObject.layer != 0)
        {
            gameObject.layer = 0;
            return;
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (showGizmos)
        {
            var camera = CameraGameSystem.GetMainCamera();
            if (camera == null)
            {
                return;
            }
            var cameraPos = camera.transform.position;
            // The colour reflects the result of the last FixedUpdate, not a new raycast.
            Gizmos.color = _occlusion ? Color.red : Color.white;
            Gizmos.DrawLine(cameraPos, headAnchor.position);
        }
    }
}
