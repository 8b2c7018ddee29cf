/*
 * Shows queued notifications in a fixed set of UI slots. Start clears every slot. Each Update
 * empties slots whose item reports it is out of date, then, outside a performance, fills at most
 * one free slot with the next inform popped from InformSystem.
 */
using Cinemachine;
using System.Collections.Generic;
using Undying;
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;
namespace Undying {
    public class HUD_InformTip : HUDBase
    {
        [Header("引用")]
        [SerializeField] private List<UIInformItem> shows;

        private void Start()
        {
            foreach (var show in shows)
            {
                show.SetInformData(InformData.NULL, true);
            }
        }

        private void Update()
        {
            foreach (var show in shows)
            {
                if (show.CheckOutOfDate())
                {
                    show.SetInformData(InformData.NULL);
                }
            }

            if (!PerformanceService.InPerformance)
            {
                if (CheckCanShowNext(out var outInformShow))
                {
                    // A free slot is found before popping, so an inform is never taken from the
                    // queue without a slot to receive it.
                    if (InformSystem.Instance!=null && InformSystem.Instance.PopInform(out InformData inform))
                    {
                        outInformShow.SetInformData(inform);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first slot, in list order, that is not currently showing.
        /// </summary>
        private bool CheckCanShowNext(out UIInformItem outShow)
        {
            foreach (var show in shows)
            {
                if (!show.CheckIsShow())
                {
                    outShow = show;
                    return true;
                }
            }

            outShow = null;
            return false;
        }
        
       
    }
}
