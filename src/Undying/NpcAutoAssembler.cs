/*
 * Assembles a scene NPC once the game reaches the Playing state and wires it into the NPC system.
 * The coroutine builds the NPC from the template and binds the controller to either the world's
 * runtime data for the template's NPC id or a freshly set-up local NPCActor. It then registers a
 * scene proxy. After that it copies optional setup from sibling components: extra interact
 * targets, conversation interactions, the hp-lock marker, help data and dialogue bubble behaviour.
 * A dead actor's parent object is deactivated.
 */
using System.Collections;
using UnityAtoms;
using UnityAtoms.Tags;
using UnityEngine;
using Undying.Service;
using Action = System.Action;

namespace Undying
{
    public class NpcAutoAssembler : MonoBehaviour
    {
        [SerializeField]
        private NPCTemplate template;
        [SerializeField]
        private GameObject parent;
        [SerializeField]
        private GameObject controller;
        [SerializeField]
        private GameObject skin;
        /// <summary>
        /// Chooses where the actor data comes from: World reads it from NPCSystem, and Local builds
        /// a new actor from the template.
        /// </summary>
        [SerializeField]
        private ActorSourceType actorSourceType;
        
        public enum ActorSourceType
        {
            World,
            Local
        }

        private IEnumerator Start()
        {
            // Everything below waits until the game state is Playing, so nothing is assembled
            // before then.
            yield return new WaitUntil(() => GameStateService.CurrentGameState == GameState.Playing);

            NPCSpawnHelper.Assemble(template, parent, controller, skin);

            
            var cachedController = controller.GetComponent<NPCController>();
            // The assembler's own position becomes the controller's normal wander point.
            cachedController.SetNormalWanderPoint(transform.position);

            // The escape point is optional; without a tagged object, the controller's EscapePoint
            // is left as it was.
            var escapePointVariable = AtomTags.FindByTag("EscapePoint");
            if (escapePointVariable != null)
            {
                cachedController.EscapePoint = escapePointVariable.transform;
            }
            
            switch (actorSourceType)
            {
                case ActorSourceType.World:
                    cachedController.Bind(NPCSystem.instance.GetNPC_RTDData(template._npcId));
                    break;
                case ActorSourceType.Local:
                    var data = new NPCActor();
                    template.InitActor(data);

                    // 默认值
                    GenderType genderType = GenderType.Male;
                    // Male defaults apply when no skin is assigned; with a skin, gender and both
                    // voices are taken from it instead.
                    string deadVoice = "event:/VO/NPC/Male/Male_Died";
                    string hurtVoice = "event:/VO/NPC/Male/Male_Hurt";
                    if (skin != null)
                    {
                        // Gender
                        genderType = NPCSpawnHelper.GetGenderTypeFromSkin(skin);
                        // Dead Voice
                        deadVoice = NPCSpawnHelper.GetDeadVoiceFromSkin(skin);
                        // Hurt Voice
                        hurtVoice = NPCSpawnHelper.GetHurtVoiceFromSkin(skin);
                    }
            
                    template.SetupActor(data, genderType, deadVoice, hurtVoice);
                    cachedController.Bind(data);
                    break;
            }

            // Built after Bind, so it reads the controller's NpcSave at that point.
            var proxy = new NPCSystemCore.NPCSceneProxy(cachedController.NpcSave)
            {
                _controller = cachedController
            };
            NPCSystem.instance.GetNPCSystemSceneContext().AddSceneProxy(proxy);
            
            var subInteractTargets = GetComponents<AddNpcInteract>();
            if (subInteractTargets != null)
            {
                foreach (var x in subInteractTargets)
                {
                    var interactTarget = x.GetInteractTarget().GetComponent<Undying.Interaction.IInteractTarget>();
                    cachedController.AddSubInteractTarget(interactTarget);
                }
            }

            var conversationInteraction = GetComponents<AddNpcConversationInteract>();
            if (conversationInteraction != null)
            {
                foreach (var x in conversationInteraction)
                {
                    x.Setup(cachedController);
                }
            }
            
            // Add lock hp comp from template
            if (TryGetComponent(out LockNpcHp lockNpcHp))
            {
                // The marker moves from the assembler to the parent: a new LockNpcHp is added
                // there and this one is destroyed.
                parent.AddComponent<LockNpcHp>();
                Destroy(lockNpcHp);
            }

            if (transform.TryGetComponent(out HelpDataProvider helpdataProvider))
            {
                cachedController.HelpData = helpdataProvider.data;
            }

            // Checked after binding, since the alive state comes from the bound actor.
            if (!cachedController.Actor.State_IsAlive)
            {
                parent.gameObject.SetActive(false);
            }
            
            if (transform.TryGetComponent(out AddDialogueBubbleBehaviour dialogueBubbleBehaviour))
            {
                if (dialogueBubbleBehaviour.Behaviour != null)
                {
                    cachedController.AddDialogueBubbleBehaviour(dialogueBubbleBehaviour.Behaviour);
                }
            }
        }
    }
}
