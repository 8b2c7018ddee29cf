/*
 * Shows one sub-mission row: the title, plus a check or question-mark sprite picked from
 * isFinished. SubMissionItemData carries the values in. SetupData copies them to the UI only once,
 * so later changes to that object show only after calling it again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    /// <summary>
    /// 子任务UI
    /// </summary>
    public class UISubMissionItem : MonoBehaviour
    {
        [Header("引用")]
        [SerializeField] private Text titleText;      // 子任务标题
        [SerializeField] private Image isFinishImg;   // 是否完成标记

        [Header("图片")]
        [SerializeField] private Sprite finishSprite;         // 完成子任务 对号
        [SerializeField] private Sprite unFinishSprite;       // 未完成子任务 问号
        
        private SubMissionItemData data;
        
        public void SetupData(SubMissionItemData data)
        {
            this.data = data;
            titleText.text = data.title;
            isFinishImg.sprite = data.isFinished ? finishSprite : unFinishSprite;
        }
    }
    
    public class SubMissionItemData
    {
        public string missionId;
        public string title;
        public bool isFinished;
    }
}
