/*
 * Dresses one character model with head, body and suit costumes and tracks which ids are attached.
 * A head is parented under HeadParent in place of DefaultHead. A body or suit lends its skinned
 * mesh, which is rebound to the model's bones, and DefaultSkinnedMesh is hidden. The parts exclude
 * each other: a suit clears the head and body, a head clears a worn suit, and a body clears a suit
 * and resets the head. Agents that register on Awake are re-dressed by the manager on every load
 * or save, and the preview calls AttachAll, Apply and HasChanged directly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Undying.Costumes
{
    public class CostumeTargetAgent : MonoBehaviour
    {
        public Transform HeadParent;
        public GameObject DefaultHead;
        public SkinnedMeshRenderer DefaultSkinnedMesh;
        public Animator TargetAnimator;
        public CostumeCharacterType CharacterType;

        /// <summary>
        /// When this is false the agent neither registers nor dresses itself on Awake, so its owner
        /// has to call AttachAll.
        /// </summary>
        public bool RegistOnAwake = true;

        /// <summary>
        /// The attached ids are not serialized, so every new instance starts from the default ids.
        /// </summary>
        [System.NonSerialized, HideInInspector] 
        public string AttachedHeadId = CharacterCostumes.DefaultHeadId;
        
        [System.NonSerialized, HideInInspector]
        public string AttachedBodyId = CharacterCostumes.DefaultBodyId;
        
        [System.NonSerialized, HideInInspector]
        public string AttachedSuitId = CharacterCostumes.DefaultSuitId;
        
        /// <summary>
        /// The spawned head, and the skinned mesh taken from a body or suit. Body and suit share
        /// this one mesh slot.
        /// </summary>
        GameObject AttachedHead;
        GameObject AttachedSkinnedMesh;

        void Awake()
        {
            if (RegistOnAwake)
            {
                CostumeManager.AddAgent(this);
                // Dresses the agent immediately; if no manager exists yet, it stays in its default
                // parts until the next load or save notifies it.
                AttachCurrent();
            }
        }

        void OnDestroy()
        {
            if (RegistOnAwake)
            {
                CostumeManager.RemoveAgent(this);
            }
        }

        public void AttachCurrent()
        {
            // Every type other than Anling dresses in the Cody selection.
            if (CostumeManager.Instance != null)
            {
                AttachAll(CharacterType == CostumeCharacterType.Anling
                    ? CostumeManager.Instance.AnlingCostumes
                    : CostumeManager.Instance.CodyCostumes);
            }
        }

        /// <summary>
        /// Copies the attached ids into the given selection, which turns a preview try-on into the
        /// selection that gets saved.
        /// </summary>
        public void Apply(CharacterCostumes costumes)
        {
            costumes.HeadId = AttachedHeadId;
            costumes.BodyId = AttachedBodyId;
            costumes.SuitId = AttachedSuitId;
        }

        /// <summary>
        /// True if any attached id differs from the selection, for example an attached head "000_H"
        /// against a saved "A01_H".
        /// </summary>
        public bool HasChanged(CharacterCostumes costume)
        {
            return AttachedHeadId != costume.HeadId || 
                AttachedBodyId != costume.BodyId || 
                AttachedSuitId != costume.SuitId;
        }

        public bool IsDefaultItem(string costumeId)
        {
            return CharacterCostumes.IsDefaultItem(costumeId);
        }

        /// <summary>
        /// The suit goes first because attaching it resets head and body. For a selection saved
        /// while a suit is worn, head and body are defaults that already match and are skipped. The
        /// animator rebinds once at the end.
        /// </summary>
        public void AttachAll(CharacterCostumes costumes)
        {
            AttachCostume(CostumeType.Suit, costumes.SuitId, false);
            AttachCostume(CostumeType.Head, costumes.HeadId, false);
            AttachCostume(CostumeType.Body, costumes.BodyId, false);
            if (TargetAnimator != null)
                TargetAnimator.Rebind();
        }

        public void AttachCostume(CostumeType type, string costumeId, bool rebindAnim = true)
        {
            switch (type)
            {
                case CostumeType.Head:
                    // An id equal to the one already attached is skipped, so re-dressing with the
                    // same selection spawns nothing.
                    if (costumeId != AttachedHeadId)
                    {
                        AttachHead(costumeId);
                    }
                    break;
                case CostumeType.Body:
                    if (costumeId != AttachedBodyId)
                    {
                        AttachBody(costumeId);
                    }
                    break;
                case CostumeType.Suit:
                    if (costumeId != AttachedSuitId)
                    {
                        AttachSuit(costumeId);
                    }
                    break;
            }

            // Rebind makes the animator resolve its bindings again after parts change; AttachAll
            // passes false so this happens only once.
            if (TargetAnimator != null & rebindAnim == true)
                TargetAnimator.Rebind();
        }

        void AttachHead(string costumeId)
        {
            CostumeInstance instance = null;
            //是默认值时不加载实际资源
            var isDefault = IsDefaultItem(costumeId);
            if (!isDefault)
            {
                instance = CostumeManager.Instance.CreateCostumeInstance(CharacterType, costumeId, gameObject.layer);
                //创建失败了则按默认值代替
                if (instance == null)
                    isDefault = true;
            }

            if(instance != null)
                ActivePreviewMaterialIfNeed(instance.costumeObj);

            // The old head is removed even when the new one failed to spawn, so a failed load ends
            // on DefaultHead.
            if (AttachedHead != null)
            {
                Destroy(AttachedHead);
                AttachedHead = null;
                AttachedHeadId = CharacterCostumes.DefaultHeadId;
            }
            //换头则换衣
            if (!IsDefaultItem(AttachedSuitId))
            {
                // A worn suit's mesh is removed and the default body shown; the suit and body ids
                // both go back to their defaults.
                if (AttachedSkinnedMesh != null)
                {
                    Destroy(AttachedSkinnedMesh);
                    AttachedSkinnedMesh = null;
                }
                DefaultSkinnedMesh.gameObject.SetActive(true);

                AttachedSuitId = CharacterCostumes.DefaultSuitId;
                AttachedBodyId = CharacterCostumes.DefaultBodyId;
            }

            //切换为默认头部
            if (isDefault)
            {
                DefaultHead.SetActive(true);
                AttachedHeadId = CharacterCostumes.DefaultHeadId;
                return;
            }

            // For example, attaching "A01_H" over a suit removes the suit mesh, hides DefaultHead
            // and parents the new head, leaving the ids A01_H, 000_B and 000_S. The stored id
            // comes from the config entry.
            DefaultHead.SetActive(false);
            instance.costumeObj.transform.SetParent(HeadParent, false);
            AttachedHead = instance.costumeObj;
            AttachedHeadId = instance.costumeInfo.Id;
        }

        void AttachBody(string costumeId)
        {
            CostumeInstance instance = null;
            //是默认值时不加载实际资源
            var isDefault = IsDefaultItem(costumeId);
            if (!isDefault)
            {
                instance = CostumeManager.Instance.CreateCostumeInstance(CharacterType, costumeId, gameObject.layer);
                //创建失败了则按默认值代替
                if (instance == null)
                    isDefault = true;
            }
            
            if(instance != null)
                ActivePreviewMaterialIfNeed(instance.costumeObj);

            //换身则移除配套身
            if (!IsDefaultItem(AttachedBodyId))
            {
                // The previous body mesh leaves the shared slot before the new body fills it.
                if (AttachedSkinnedMesh != null)
                {
                    Destroy(AttachedSkinnedMesh);
                    AttachedSkinnedMesh = null;
                }
                AttachedBodyId = CharacterCostumes.DefaultBodyId;
            }
            //换身则换头和衣服
            if (!IsDefaultItem(AttachedSuitId))
            {
                // Here the slot holds a suit mesh, which is removed; DefaultHead is shown and the
                // head id reset.
                if (AttachedSkinnedMesh != null)
                {
                    Destroy(AttachedSkinnedMesh);
                    AttachedSkinnedMesh = null;
                }
                DefaultHead.gameObject.SetActive(true);

                AttachedSuitId = CharacterCostumes.DefaultSuitId;
                AttachedHeadId = CharacterCostumes.DefaultHeadId;
            }

            //切换为默认身体
            if (isDefault)
            {
                // The model's own mesh is shown again; any body or suit mesh was already destroyed
                // above.
                DefaultSkinnedMesh.gameObject.SetActive(true);
                
                AttachedBodyId = CharacterCostumes.DefaultBodyId;
                return;
            }

            // Only the first skinned mesh found in the spawned copy is used. It is rebound to the
            // model's bones and reparented next to DefaultSkinnedMesh.
            var skinFromHeroNode = instance.costumeObj.GetComponentInChildren<SkinnedMeshRenderer>();

            ReplaceSkinnedMesh(DefaultSkinnedMesh, skinFromHeroNode);
            DefaultSkinnedMesh.gameObject.SetActive(false);
            AttachedSkinnedMesh = skinFromHeroNode.gameObject; 
            AttachedBodyId = costumeId;
            // The reparented mesh survives because it is no longer under the root being destroyed.
            instance.Destroy();
        }

        void AttachSuit(string costumeId)
        {
            CostumeInstance instance = null;
            //是默认值时不加载实际资源
            var isDefault = IsDefaultItem(costumeId);
            if (!isDefault)
            {
                instance = CostumeManager.Instance.CreateCostumeInstance(CharacterType, costumeId, gameObject.layer);
                //创建失败了则按默认值代替
                if (instance == null)
                    isDefault = true;
            }
            
            if(instance != null)
                ActivePreviewMaterialIfNeed(instance.costumeObj);

            //换衣则移除配套身
            if (!IsDefaultItem(AttachedSuitId))
            {
                // Body and suit share AttachedSkinnedMesh, so whichever of these two branches runs
                // first destroys it.
                if (AttachedSkinnedMesh != null)
                {
                    Destroy(AttachedSkinnedMesh);
                    AttachedSkinnedMesh = null;
                }
                AttachedSuitId = CharacterCostumes.DefaultSuitId;
            }

            if (!IsDefaultItem(AttachedBodyId))
            {
                if (AttachedSkinnedMesh != null)
                {
                    Destroy(AttachedSkinnedMesh);
                    AttachedSkinnedMesh = null;
                }
                AttachedBodyId = CharacterCostumes.DefaultBodyId;
            }

            //换衣则换头
            if (AttachedHead != null)
            {
                // A custom head is removed as well.
                Destroy(AttachedHead);
                AttachedHead = null;
                AttachedHeadId = CharacterCostumes.DefaultHeadId;
            }

            //切换为默认衣服
            if (isDefault)
            {
                // A default suit brings back both the default head and the default body.
                DefaultHead.SetActive(true);
                AttachedHeadId = CharacterCostumes.DefaultHeadId;
                DefaultSkinnedMesh.gameObject.SetActive(true);
                AttachedBodyId = CharacterCostumes.DefaultBodyId;
                return;
            }
            
            // A custom suit covers the head and the body: DefaultHead is hidden and the suit's
            // mesh takes the body slot.
            DefaultHead.SetActive(false);
            
            var skinFromHeroNode = instance.costumeObj.GetComponentInChildren<SkinnedMeshRenderer>();

            ReplaceSkinnedMesh(DefaultSkinnedMesh, skinFromHeroNode);
            DefaultSkinnedMesh.gameObject.SetActive(false);
            AttachedSkinnedMesh =skinFromHeroNode.gameObject;
            AttachedSuitId = costumeId;
            instance.Destroy();
        }

        /// <summary>
        /// Moves destSkin onto srcSkin's skeleton by bone name. Array order is kept so the mesh's
        /// bone weights still index correctly. For example, dest bones [Hip, Spine, Tail] with src
        /// holding Hip and Spine become [src Hip, src Spine, dest Tail], with one warning. If src
        /// has duplicate names, the last one wins.
        /// </summary>
        private void ReplaceSkinnedMesh(SkinnedMeshRenderer srcSkin, SkinnedMeshRenderer destSkin)
        {
            var srcBones = srcSkin.bones;
            Dictionary<string, Transform> targetBoneDict = new Dictionary<string, Transform>();
            for (int i = 0; i < srcBones.Length; i++) 
            {
                var bone = srcBones[i];
                targetBoneDict[bone.name] = bone;
            }

            var bonesArr = new List<Transform>();
            bonesArr.AddRange(destSkin.bones);
            for (int i = 0; i < bonesArr.Count; i++) 
            {
                string targetBoneName = bonesArr[i].name;
                if (targetBoneDict.ContainsKey(targetBoneName)) 
                {
                    bonesArr[i] = targetBoneDict[targetBoneName];
                }
                else 
                {
                    Debug.LogWarning("Can not find bone with name " + targetBoneName);
                }
            }
            destSkin.bones = bonesArr.ToArray();
            destSkin.rootBone = srcSkin.rootBone;
            // worldPositionStays is false, so the mesh takes its local placement beside the
            // default mesh in the hierarchy.
            destSkin.transform.SetParent(srcSkin.transform.parent, false);
        }

        /// <summary>
        /// Toggles whichever head and body are showing: the attached part if there is one,
        /// otherwise the default. If DefaultHead has no Renderer of its own, its head is left as it
        /// is.
        /// </summary>
        public void SetRendererEnable(bool enable)
        {
            if (AttachedHead != null && AttachedHead.TryGetComponent<Renderer>(out var head))
            {
                head.enabled = enable;
            }
            else if (DefaultHead.TryGetComponent<Renderer>(out var defaultHead))
            {
                defaultHead.enabled = enable;
            }

            if (AttachedSkinnedMesh != null && AttachedSkinnedMesh.TryGetComponent<Renderer>(out var body))
            {
                body.enabled = enable;
            }
            else
            {
                DefaultSkinnedMesh.enabled = enable;
            }
        }

        /// <summary>
        /// Only agents whose GameObject name contains "Preview" turn on the keyword for spawned
        /// parts, matching what CostumePreviewManager turns on for the model.
        /// </summary>
        private void ActivePreviewMaterialIfNeed(GameObject root)
        {
            if (gameObject.name.Contains("Preview"))
            {
                var renderers = root.GetComponentsInChildren<Renderer>();
                foreach (var renderer in renderers)
                {
                    foreach (var material in renderer.materials)
                    {
                        material.EnableKeyword("_COSTUME_PREVIEW");
                    }
                }
            }
        }
    }
}
