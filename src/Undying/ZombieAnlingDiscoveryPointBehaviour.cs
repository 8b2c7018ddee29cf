/*
 * Search point that keeps every live instance in a static list. It is available only after
 * SetActive has been called and before its point is found.
 */
using System.Collections.Generic;
using Undying.Actor;
using UnityEngine;

namespace Undying
{
    public class ZombieAnlingDiscoveryPointBehaviour : SearchPointBehaviour
    {
        /// <summary>
        /// Static, so the list outlives scenes; OnDestroy removes each entry.
        /// </summary>
        public static List<ZombieAnlingDiscoveryPointBehaviour> SceneActors = new List<ZombieAnlingDiscoveryPointBehaviour>();

        public override bool Available => base.Available && !searchPoint.found && IsActive;

        public bool CodyInvested => searchPoint.found;
        private bool IsActive { get; set; }

        private void Awake()
        {
            SceneActors.Add(this);
        }

        private void OnDestroy()
        {
            SceneActors.Remove(this);
        }

        public void SetActive()
        {
            IsActive = true;
        }
    }
}
