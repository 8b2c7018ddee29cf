/*
 * Serializable holder for an inspector-assigned array of delegated-task options, exposed through a
 * read-only property.
 */
using System;
using UnityEngine;

namespace Undying
{
    [Serializable]
    public class NPCDelegatedTaskOptionConfig
    {
        [SerializeField]
        private DelegatedTaskOption[] delegatedTaskOptions;
        public DelegatedTaskOption[] DelegatedTaskOptions => delegatedTaskOptions;
    }

}
