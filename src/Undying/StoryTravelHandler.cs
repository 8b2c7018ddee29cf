/*
 * Takes over travel to one configured location while a chosen story task runs: it enters that
 * location's scene from the world map, marks another task passed and closes the map dialog.
 */
using UnityEngine;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// 根据 storyline 接管前往指定地点的旅行
    /// </summary>
    public class StoryTravelHandler : MonoBehaviour,ITravelHandler
    {
        [SerializeField] private string locationId;
        [SerializeField] private string checkTaskId;
        [SerializeField] private string passTaskId;
        
        /// <summary>
        /// Returns false without side effects when the destination differs or the check task is not
        /// running, and true once it has acted.
        /// </summary>
        public bool TryHandle(string toLocationId, bool costTime, System.Action closeDialogMap)
        {
            if (toLocationId != locationId)
                return false;
            
            if (!StorylineService.CheckTaskRunning(checkTaskId))
                return false;
            
            var locationDefine = GameLocationService.GetLocationDefineByLocationId(toLocationId);
            LevelService.GoToLevelFromWorldMap(LevelService.GetCurrentLevelId(), "WorldMap", locationDefine.sceneId);
            StorylineService.SetTaskState(string.Empty, passTaskId, QuestState.Passed);
            closeDialogMap?.Invoke();

            return true;
        }

    }
}
