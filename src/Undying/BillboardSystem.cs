/*
 * Keeps a list of registered billboard elements and, once per late update, gives every one the
 * same rotation built from the main camera's forward and up vectors. All billboards therefore line
 * up with the camera's view plane rather than each turning toward the camera position. OnLoad
 * publishes the system as Instance for elements that have no assigned reference, and OnUnload
 * empties the list.
 */
using System.Collections.Generic;
using UnityAtoms;
using UnityEngine;
using UnityEngine.Rendering;
using Undying.GameSystem;
using Debug = UnityEngine.Debug;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/BillboardSystem")]
    public class BillboardSystem : GameSystemBase
    {
        public static BillboardSystem Instance;

        [SerializeField] private CameraVariable mainCamera;
        
        protected override void OnLoad()
        {
            Instance = this;
        }

        protected override void OnLateUpdate()
        {
            Transform camReference = mainCamera.Value.transform;
            
            Vector3 camUp = camReference.up;
            Vector3 camForward = camReference.forward;
            foreach (BillboardElement element in _billboardElements)
            {
                // Passing the negated camera forward makes each element's forward axis point back
                // toward the viewer.
                element.SetRotation(-camForward, camUp);
            }
        }

        protected override void OnUnload()
        {
            _billboardElements.Clear();
        }

        private readonly List<BillboardElement> _billboardElements = new List<BillboardElement>();

        public void Register(BillboardElement billboardElement)
        {
            _billboardElements.Add(billboardElement);
        }

        public void Unregister(BillboardElement billboardElement)
        {
            _billboardElements.Remove(billboardElement);
        }
    }
}
