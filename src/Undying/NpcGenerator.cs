/*
 * Creates an NPC's data once for each generator actor and later spawns its scene object. Bind and
 * OnEnable call TryGenerate, which takes characteristics from SetResult or the fallback generator.
 * It builds an NPCActor, stores it in the global npc table or on the generator actor, and marks
 * the actor generated. A coroutine then waits until the game reaches StartAfterLoaded and runs
 * Spawn. Spawn finds the NPCActor again, builds the NPC through NPCSpawnHelper, and wires its
 * scene proxy, interactions and flags from sibling components. _generating holds the one pending
 * coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bolt;
using Undying.Actor;
using Undying.EventBus;
using Undying.Service;
using Undying.World;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityAtoms.Tags;
using Undying.Interaction;

namespace Undying
{
    /// <summary>
    /// Saved state for each generator. generated stops a second NPC from being created.
    /// generatedNpcId finds a global NPC in the npc table, and embedNpcActor holds the NPC data
    /// when the NPC is not global.
    /// </summary>
    [Serializable]
    public class NpcGeneratorActor : GameActor
    {
        public bool generated;
        public string generatedNpcId;
        public NPCActor embedNpcActor = null;
    }
    
    public class NpcGeneratorBehaviour : MonoActorBehaviour<NpcGeneratorActor>
    {                
        [SerializeField]
        private bool isGlobalNpc = true;

        [SerializeField] private GameObject root;
        
        [SerializeField] private GameObject controller;
        
        [SerializeField] private GameObject controllerPrefab;
        
        [Obsolete] [SerializeField]
        private NpcCharacteristicsGenerator characteristicsGenerator;

        [SerializeField]
        private float weaponDropProbability = 1f;

        private NPCController _spawnedNpc;

        public NPCController SpawnedNpc => _spawnedNpc;

        private NpcGeneratorActor _actor;

        private GameObject _npc;
        private NpcCharacteristics _result = null;

        private FaceDownFaceUpData _faceDownFaceUpData;

        private bool _initialized;

        private Coroutine _generating;

        /// <summary>
        /// Only the first actor is accepted; later calls return at once. Generation always runs,
        /// but spawning waits for OnEnable when the object is inactive, because Unity cannot start
        /// coroutines on an inactive GameObject. Any pending spawn is stopped first, so only one
        /// WaitAndSpawn runs.
        /// </summary>
        public override void Bind(NpcGeneratorActor actor)
        {
            if (_actor != null)
            {
                return;
            }

            _actor = actor;
            TryGenerate();
            
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (_generating != null)
            {
                StopCoroutine(_generating);
                _generating = null;
            }
            _generating = StartCoroutine(WaitAndSpawn());
        }

        public override NpcGeneratorActor Get_NewActor()
        {
            return new NpcGeneratorActor()
            {
                SerializeIdBytes = GetSerializedId(),
                ActorIdHash = GetActorId(),
                generated = false,
            };
        }

        /// <summary>
        /// Restarts a spawn that OnDisable may have cancelled. This happens only when an actor is
        /// bound, generation succeeded, and no NPC has been spawned yet.
        /// </summary>
        private void OnEnable()
        {
            if (_actor != null)
            {
                TryGenerate();
                if (!_actor.generated)
                {
                    return;
                }
                
                if (SpawnedNpc != null)
                {
                    return;
                }
                
                if (_generating != null)
                {
                    StopCoroutine(_generating);
                    _generating = null;
                }

                _generating = StartCoroutine(WaitAndSpawn());
            }
        }

        private void OnDisable()
        {
            if (_generating != null)
            {
                StopCoroutine(_generating);
                _generating = null;
            }
        }

        /// <summary>
        /// Editor validation adds a FlowMachine when none is present. The Generate and AfterSpawn
        /// custom events are triggered on this GameObject.
        /// </summary>
        private void OnValidate()
        {
            if (!TryGetComponent<FlowMachine>(out var graphMachine))
            {
                gameObject.AddComponent<FlowMachine>();
            }
        }

        /// <summary>
        /// Spawning waits until GameStateService reports StartAfterLoaded or a later state;
        /// WaitUntil checks this every frame.
        /// </summary>
        private IEnumerator WaitAndSpawn()
        {
            yield return new WaitUntil(() =>
                GameStateService.IsGameStateOrAfter(GameState.StartAfterLoaded));
            
            Spawn();
        }

        private void Spawn()
        {
            NPCActor tempActor = null;
            
            if (isGlobalNpc)
            {
                // Global NPCs are found by generatedNpcId. If nothing matches, tempActor stays
                // null and Spawn does nothing.
                tempActor = GameWorldBase.Instance.npcTable.npsList.FirstOrDefault(x => x.NpcId == _actor.generatedNpcId);
            }
            else
            {
                tempActor = _actor.embedNpcActor;
            }

            if (tempActor != null)
            {
                // A maxHp of 0 is replaced by 300 before the NPC is built, and the change stays on
                // the stored actor.
                if (tempActor.characteristics.maxHp == 0)
                {
                    tempActor.characteristics.maxHp = 300;
                }
                
                GameObject tempController = null;
                
                if (controller != null)
                {
                    tempController = controller;
                }

                // When both are set, the prefab instance replaces the scene controller. When
                // neither is set, null is passed on.
                if (controllerPrefab != null)
                {
                    tempController = Instantiate(controllerPrefab);
                }
                
                _npc = NPCSpawnHelper.CreateNPC(tempActor.characteristics, tempActor, transform, root, tempController);
                var controllerTemp = _npc.GetComponent<Enemy>().thisCharacter as NPCController;
                _spawnedNpc = controllerTemp;
                
                if (controllerTemp.ModelTransform != null && controllerTemp.ModelTransform.TryGetComponent<RoleSpriteConfig>(out var roleSpriteConfig))
                {
                    controllerTemp.RoleSprite = roleSpriteConfig.RoleSprite;
                }

                controllerTemp.SetPosition(transform.position);
                _npc.transform.localRotation = Quaternion.identity;

                // EscapePoint is searched by tag on every spawn. Without a tagged object, the
                // controller's escape point is left unchanged.
                var escapePoint = AtomTags.FindByTag("EscapePoint");
                if (escapePoint != null)
                {
                    controllerTemp.EscapePoint = escapePoint.transform;
                }
                
                // The generator's own position serves as both the spawn position and the normal
                // wander point.
                controllerTemp.SetNormalWanderPoint(transform.position);
                
                // _faceDownFaceUpData comes from SetFaceDownFaceUpData and is applied only if that
                // call came before spawning.
                if (_faceDownFaceUpData != null)
                {
                    controllerTemp.FaceDownFaceUpData = _faceDownFaceUpData;
                }

                // Registers the controller with the NPC system's scene context through a proxy
                // built from its save data.
                var tempSceneProxy = new NPCSystemCore.NPCSceneProxy(controllerTemp.NpcSave)
                {
                    _controller = controllerTemp
                };
                
                NPCSystem.instance.GetNPCSystemSceneContext().AddSceneProxy(tempSceneProxy);

                if (transform.TryGetComponent<HelpDataProvider>(out var helpDataProvider))
                {
                    controllerTemp.HelpData = helpDataProvider.data;
                }

                // Each AddNpcInteract and AddNpcConversationInteract component on this generator
                // is linked to the new controller.
                var npcInteractTargets = GetComponents<AddNpcInteract>();

                if (npcInteractTargets != null)
                {
                    foreach (var npcInteractTarget in npcInteractTargets)
                    {
                        var target = npcInteractTarget.GetInteractTarget().GetComponent<IInteractTarget>();
                        controllerTemp.AddSubInteractTarget(target);
                    }
                }
                
                var convInteractTarget = GetComponents<AddNpcConversationInteract>();

                if (convInteractTarget != null)
                {
                    foreach (var convInteract in convInteractTarget)
                    {
                        convInteract.Setup(controllerTemp);
                    }
                }
                
                if (transform.TryGetComponent<AddDialogueBubbleBehaviour>(out var addDialogueBubbleBehaviour))
                {
                    if (addDialogueBubbleBehaviour.Behaviour != null)
                    {
                        controllerTemp.AddDialogueBubbleBehaviour(addDialogueBubbleBehaviour.Behaviour);   
                    }
                }

                // NpcTalkTypeConfig and NpcGrayName act as marker components. Their presence alone
                // switches the talk type to bubble talk or sets the gray-name flag.
                if (TryGetComponent<NpcTalkTypeConfig>(out var bubbleConfig))
                {
                    controllerTemp.TalkType = TalkType.BubbleTalk;
                }
                
                if (TryGetComponent<NpcGrayName>(out var npcGrayName))
                {
                    controllerTemp.IsGrayName = true;
                }
                
                // Fired last, after all wiring, so a graph listening for AfterSpawn sees a fully
                // set-up NPC.
                CustomEvent.Trigger(gameObject, "AfterSpawn");
            }
        }

        /// <summary>
        /// Fires the Generate custom event first, then uses _result as set by SetResult. Only when
        /// _result is still null does characteristicsGenerator produce one. Each call gives the
        /// result a new Guid npcId, replacing any earlier id on the same object.
        /// </summary>
        public NpcCharacteristics GenerateCharacteristics()
        {
            CustomEvent.Trigger(gameObject, "Generate");
            if (_result == null && characteristicsGenerator != null)
            {
                _result = characteristicsGenerator.Generate();
            }

            if (_result != null)
            {
                _result.npcId = Guid.NewGuid().ToString();
            }
            
            return _result;
        }

        public void SetResult(NpcCharacteristics characteristics)
        {
            _result = characteristics;
        }

        public void SetFaceDownFaceUpData(FaceDownFaceUpData faceDownFaceUpData)
        {
            _faceDownFaceUpData = faceDownFaceUpData;
        }

        /// <summary>
        /// Returns without change when no actor is bound, the actor is already generated, or no
        /// characteristics are available. Generation therefore runs at most once per saved actor.
        /// </summary>
        private void TryGenerate()
        {
            if (_actor == null)
            {
                return;
            }
            
            if (_actor.generated)
            {
                return;
            }

            var characteristics = GenerateCharacteristics();
            
            if (characteristics == null)
            {
                return;
            }

            var actor = new NPCActor
            {
                characteristics = characteristics,
                _friendshipLv       = characteristics.hostileAtFirst ? 0 : 4,
                _isBadGuy           = characteristics.isBadGuyAtFirst
            };

            if (isGlobalNpc)
            {
                GameWorldBase.Instance.npcTable.npsList.Add(actor);               
            }
            else
            {
                _actor.embedNpcActor = actor;
            }

            _actor.generatedNpcId = characteristics.npcId;
            _actor.generated = true;
        }

        /// <summary>
        /// Binds a fresh, ungenerated actor from Get_NewActor. It has no effect if an actor is
        /// already bound.
        /// </summary>
        public void BindLocal()
        {
            Bind(Get_NewActor());
        }
    }
}
