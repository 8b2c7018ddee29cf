/*
 * Relays search events to handlers set from outside: callers report targets and detectors being
 * added or removed, and a detector gaining or losing a target user. Each public method passes its
 * arguments to the delegate in the matching field. Because every call uses a null-conditional
 * invoke, any event reported before its field is assigned does nothing and is not queued.
 */
using System;
using UnityEngine;

namespace Undying.Service
{
    public static class SearchDetectService
    {
        //管理目标
        public static System.Action<SearchTarget> AddSearchTargetImpl;
        public static System.Action<SearchTarget> RemoveSearchTargetImpl;
        //侦测者
        public static System.Action<SearchDetect> AddSearchDetectImpl;
        public static System.Action<SearchDetect> RemoveSearchDetectImpl;

        /// <summary>
        /// These two delegates take the target user first and the detector second, matching the
        /// order of the wrapper methods below.
        /// </summary>
        public static System.Action<SearchTargetUser, SearchDetect> SearchDetectAddTargetImpl;
        public static System.Action<SearchTargetUser, SearchDetect> SearchDetectRemoveTargetImpl;

        public static void AddSearchTarget(SearchTarget target) 
        {
            AddSearchTargetImpl?.Invoke(target);
        }

        public static void RemoveSearchTarget(SearchTarget target)
        {
            RemoveSearchTargetImpl?.Invoke(target);
        }

        public static void AddSearchDetector(SearchDetect detect)
        {
            AddSearchDetectImpl?.Invoke(detect);
        }
        public static void RemoveSearchDetect(SearchDetect detect)
        {
            RemoveSearchDetectImpl?.Invoke(detect);
        }

        public static void SearchDetectAddTarget(SearchTargetUser targetUser, SearchDetect detector)
        {
            SearchDetectAddTargetImpl?.Invoke(targetUser, detector);
        }

        /// <summary>
        /// The method is named "Lose", but it invokes the Remove delegate.
        /// </summary>
        public static void SearchDetectLoseTarget(SearchTargetUser targetUser, SearchDetect detector)
        {
            SearchDetectRemoveTargetImpl?.Invoke(targetUser, detector);
        }
    }
}
