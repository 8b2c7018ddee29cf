using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Undying.World;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Undying
{
    /// <summary>
    /// Note whose content comes from the plot database, either one fixed entry (loneName) or a
    /// random unread pick from loneNameGroup.
    /// </summary>
    public class PlotItemBehaviour : PlotBehaviourBase
    {
        [SerializeField] private string loneName;
        [SerializeField] private string[] loneNameGroup;

        // 如果多个npc身上都有相同的情报，那么这个值就是相同的
        [SerializeField] private string unCertainPlotName;

        [SerializeField] private bool isHide;

        private PlotItem plotItem;

        private Transform _modelPoint;
        private GameObject model;

        private ShinyController _shinyController;

        private AsyncOperationHandle<Sprite> _spriteHandle;
        private string _plotIdCache;

        public bool IsHide => isHide;

        /// <summary>
        /// loneName wins over the group; with a group only the first entry decides the model.
        /// Returns an empty string when neither is set, and null when the config is absent.
        /// </summary>
        private string ModelId
        {
            get
            {
                if (!string.IsNullOrEmpty(loneName))
                {
                    return SingletonData.PlotDatabase.GetData(loneName)?.ModelID;
                }
                else if (loneNameGroup.Length > 0)
                {
                    return SingletonData.PlotDatabase.GetData(loneNameGroup[0])?.ModelID;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Releases _spriteHandle only when valid; the handle loaded in ConvertPlotConfigToPlotInfo
        /// is a separate local and is left to the auto-release service.
        /// </summary>
        private void OnDestroy()
        {
            if (_spriteHandle.IsValid())
            {
                Addressables.Release(_spriteHandle);
            }
        }

        protected override void OnInit()
        {
            // When another copy of the same shared clue has been read, initialisation stops here
            // and no model is spawned.
            if (!string.IsNullOrEmpty(unCertainPlotName) && GameWorldBase.Instance.unCertainReadPlot.Contains(unCertainPlotName))
            {
                return;
            }
            
            // A saved taken flag with no matching diary entry is reset so the note can be
            // collected again.
            if (!GameWorldBase.Instance.noteBooks._diaryNotes.Exists(x => x._noteId == loneName) && note.taked)
            {
                note.taked = false;
                Debug.LogError("Note:" + loneName + "重新设为未拾取状态");
            }
            
            _modelPoint = transform.Find("modelNode");
            if (!note.taked && model == null && !string.IsNullOrEmpty(ModelId))
            {
                InitModel(ModelId);
                // The model gets a shine effect, enabled while the note is untaken.
                _shinyController = model.AddComponent<ShinyController>();
                _shinyController.TargetMeshRenderer = model.GetComponentInChildren<MeshRenderer>();
                _shinyController.ShinyEnable = !note.taked;
            }
        }

        public override PlotInfo GetPlotInfo()
        {
            PlotItem plotItem = null;
            if (loneNameGroup.Length > 0)
            {
                // Read and ConfirmInRandom entries are dropped; once none are left the fixed
                // ConfirmInRandom entry is shown.
                var randomGroup = CleanPlotGroup(out string lastPlot);
                if (randomGroup.Count > 0)
                {
                    int index = UnityEngine.Random.Range(0, randomGroup.Count);
                    plotItem = GetPlotConfig(randomGroup[index]);
                }
                else
                {
                    plotItem = GetPlotConfig(lastPlot);
                }
            }
            else
            {
                plotItem = GetPlotConfig(loneName);
            }

            // The chosen id is cached for OnTaken and also replaces loneName, so later reads and
            // the notebook entry use that pick.
            _plotIdCache = plotItem.GetId();
            loneName =  plotItem.GetId();

            return ConvertPlotConfigToPlotInfo(plotItem);
        }

        public override void OnTaken()
        {
            base.OnTaken();
            // OnTaken relies on GetPlotInfo having set _plotIdCache beforehand.
            GameWorldBase.Instance.readPlot.Add(_plotIdCache);
            if (GetPlotConfig(_plotIdCache).sendNote)
            {
                NoteBookSystem.Instance.AddNewNote(loneName, _plotIdCache, false, false);
            }

            if (model != null) { model.SetActive(false); }

            // The shared clue name is recorded once so other carriers of the same clue skip their
            // models.
            if (!string.IsNullOrEmpty(unCertainPlotName))
            {
                if (!GameWorldBase.Instance.unCertainReadPlot.Contains(unCertainPlotName))
                {
                    GameWorldBase.Instance.unCertainReadPlot.Add(unCertainPlotName);
                }
            }

            // The cache is cleared so a second take without a new read cannot reuse the id.
            _plotIdCache = null;
            note.taked = true;
        }

        public override string GetDialogTitle()
        {
            // Hidden items show no interaction title.
            if (IsHide)
            {
                return string.Empty;
            }
            else
            {
                return base.GetDialogTitle();
            }
        }

        public static PlotInfo ConvertPlotConfigToPlotInfo(PlotItem plotConfig)
        {
            var assetName = $"Plot/Plot.spriteatlas[{plotConfig.photo}]";
            Sprite tempSprite = null;

            // The literal "Null" also means no picture. Loading blocks until done, and a failed
            // load only logs, leaving the picture empty.
            if (!string.IsNullOrEmpty(plotConfig.photo) && plotConfig.photo != "Null")
            {
                AsyncOperationHandle<Sprite> _spriteHandle = Addressables.LoadAssetAsync<Sprite>(assetName);
                GameAssetService.RegisterAutoReleaseHandle(_spriteHandle);
                try
                {
                    tempSprite = _spriteHandle.WaitForCompletion();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }

            return new PlotInfo()
            {
                pages = new PlotPage[]
                {
                    new()
                    {
                        // infoType has to match a PlotInfoType name exactly or Enum.Parse throws.
                        pageType = System.Enum.Parse<PlotInfoType>(plotConfig.infoType),
                        picture = tempSprite,
                        text = LanguageService.GetTranslation(plotConfig.text),
                        pt_note = plotConfig.pt_note,
                        pt_explain = LanguageService.GetTranslation(plotConfig.pt_explain),
                        title = plotConfig.title,
                    }
                }
            };
        }

        /// <summary>
        /// 查看可用的剧情
        /// </summary>
        /// <returns>对应的无重复出现的剧情</returns>
        List<string> CleanPlotGroup(out string lastPlot)
        {
            // Works on a copy, so loneNameGroup itself is never changed.
            var _randomGroup = loneNameGroup.ToList();
            string noRandomIndex = string.Empty;
            for (int i = 0; i < loneNameGroup.Length; ++i)
            {
                var _data = SingletonData.PlotDatabase.GetData(loneNameGroup[i]);
                if (_data != null)
                {
                    if (_data.Tag == PlotTag.ConfirmInRandom || GameWorldBase.Instance.readPlot.Contains(loneNameGroup[i]))
                    {
                        _randomGroup.Remove(loneNameGroup[i]);
                    }
                }

                // With several ConfirmInRandom entries the last one wins; with none, lastPlot is
                // empty.
                if (_data != null && _data.Tag == PlotTag.ConfirmInRandom)
                {
                    noRandomIndex = loneNameGroup[i];
                }
            }

            lastPlot = noRandomIndex;
            return _randomGroup;
        }

        void InitModel(string modelId)
        {
            string address = $"Assets/_GameAssets/Groups/Actor/Collect/{modelId}.prefab";
            // Loads synchronously under modelNode and resets local position and rotation to sit on
            // the anchor.
            model = Addressables.InstantiateAsync(address, _modelPoint, instantiateInWorldSpace: false,trackHandle:true).WaitForCompletion();
            model.transform.localPosition = Vector3.zero;
            model.transform.localEulerAngles = Vector3.zero;
        }
    }
}
