/*
 * Runs the costume preview. It spawns a preview copy of the chosen character under this object,
 * dresses it in that character's saved selection and lets parts be tried on it. Save copies the
 * preview's attached ids into the manager's selection and persists them, while HasPreviewChanged
 * only compares them. OnOpen must run before Save or HasPreviewChanged, because both use the
 * current agent.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace Undying.Costumes
{
    public class CostumePreviewManager : MonoBehaviour
    {
        public GameObject PrefabPreviewAnling;
        public GameObject PrefabPreviewCody;

        GameObject _characterPreview;
        public GameObject PreviewCharacter
        {
            get { return _characterPreview; }
        }

        CostumeTargetAgent _curAgent;
        public CostumeTargetAgent CurrentAgent
        {
            get { return _curAgent; }
        }

        public void OnOpen(CostumeCharacterType charType)
        {
            ChooseCharacter(charType);
        }

        /// <summary>
        /// Destroys the preview copy first, so the cache release keeps only the parts in the saved
        /// selections and frees any part that was only tried on.
        /// </summary>
        public void ReleaseAddressableAssets()
        {
            if (_characterPreview != null)
            {
                Destroy(_characterPreview);
            }

            CostumeManager.Instance.ReleaseCostumePrefabCache();
        }

        void ChooseCharacter(CostumeCharacterType charType)
        {
            // Any other character type leaves the previous preview and agent in place.
            switch (charType)
            {
                case CostumeCharacterType.Anling:
                    CreateCharacterPreviewObject(PrefabPreviewAnling, CostumeManager.Instance.AnlingCostumes);
                    break;
                case CostumeCharacterType.Cody:
                    CreateCharacterPreviewObject(PrefabPreviewCody, CostumeManager.Instance.CodyCostumes);
                    break;
            }
        }

        void CreateCharacterPreviewObject(GameObject previewPrefab, CharacterCostumes costumes)
        {
            // A missing preview prefab also leaves the previous preview untouched.
            if (previewPrefab != null)
            {
                if (_characterPreview != null)
                {
                    Destroy(_characterPreview);
                }

                _characterPreview = Instantiate(previewPrefab);
                var renderers = _characterPreview.GetComponentsInChildren<Renderer>();
                foreach (var renderer in renderers)
                {
                    // renderer.materials returns per-renderer material instances, so turning on
                    // the preview keyword does not change shared materials.
                    foreach (var material in renderer.materials)
                    {
                        material.EnableKeyword("_COSTUME_PREVIEW");
                    }
                }
                // worldPositionStays is false, so the copy keeps its prefab local placement
                // relative to this object.
                _characterPreview.transform.SetParent(this.transform, false);
                // The preview prefab must carry a CostumeTargetAgent; it is dressed here
                // explicitly with the given selection.
                var agent = _characterPreview.GetComponent<CostumeTargetAgent>();
                agent.AttachAll(costumes);
                _curAgent = agent;
            }
        }
        
        public void Save()
        {
            if (_curAgent.CharacterType == CostumeCharacterType.Anling)
            {
                _curAgent.Apply(CostumeManager.Instance.AnlingCostumes);
            }
            else
            {
                _curAgent.Apply(CostumeManager.Instance.CodyCostumes);
            }
            
            CostumeManager.Instance.SaveCharacterCostumes();
        }

        public bool HasPreviewChanged()
        {
             if (_curAgent.CharacterType == CostumeCharacterType.Anling)
             {
                 return _curAgent.HasChanged(CostumeManager.Instance.AnlingCostumes);
             }
             return _curAgent.HasChanged(CostumeManager.Instance.CodyCostumes);
        }
    }
}
