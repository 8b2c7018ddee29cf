/*
 * Serializable state for one queued craft: recipe, consumed materials, assigned worker, timing and
 * progress flags.
 */
using System;
using System.Collections.Generic;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;
using Undying.Item;

namespace Undying
{
    [Serializable]
    public struct CraftTask
    {
        public string id;
        public float startTime;
        public float lastUpdateProgressTime;
        public float progress;
        public CraftDataAsset recipe;
        public List<ItemInfo> mats;
        public MemberType worker;
        public bool codyHelping;
        public bool finished;
        public bool started;
        /// <summary>
        /// A new task starts unstarted and unfinished at zero progress, with its last progress
        /// update time equal to its start time.
        /// </summary>
        public CraftTask(string id, CraftDataAsset recipe, float startTime, List<ItemInfo> items, MemberType worker)
        {
            this.id = id;
            this.recipe = recipe;
            this.startTime = startTime;
            lastUpdateProgressTime = startTime;
            mats = items;
            this.worker = worker;
            progress = 0f;
            codyHelping = false;
            started = false;
            finished = false;
        }
        /// <summary>
        /// Returns every field to an empty value and leaves no worker assigned. Because this is a
        /// struct, Reset changes only the variable it is called on, not other copies.
        /// </summary>
        public void Reset()
        {
            id = string.Empty;
            recipe = null;
            startTime = 0f;
            lastUpdateProgressTime = 0f;
            mats = null;
            worker = MemberType.None;
            progress = 0f;
            codyHelping = false;
            started = false;
            finished = false;
        }
    }
}
