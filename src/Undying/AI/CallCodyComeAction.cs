/*
 * AI action that moves the agent to a discovery point for Cody. It also makes the daily care
 * choice shared with GiveCodyItemAction through desiredCareBehaviour: -1 means undecided, 0 means
 * this action and 1 means giving an item. FixedUpdate makes the choice once a game day has passed
 * since the stored care time, and drives dialogue while the action is queued. IsUsable needs
 * choice 0 and a point, PrePerform activates the point, Perform runs until Cody has invested it,
 * and PostPerform resets the choice to -1.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Undying.Constants;
using Undying.GameCharacter;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying.AI
{
    public class CallCodyComeAction: SGoap.Action, IPerformingAction, IDataBind<CharacterAIAgent>
    {
        private CharacterAIAgent _aiAgent;
        
        [SerializeField]
        private YarnProgram conversation;
        
        [SerializeField]
        private IntVariable desiredCareBehaviour;

        [SerializeField]
        private BoolVariable inBattle;
        
        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor 
        {
            get
            {
                if (_zombieAnlingDiscoveryPoint == null)
                {
                    return (transform.position, transform.forward, 0.5f);
                }
                var anchor = _zombieAnlingDiscoveryPoint.transform;
                return (anchor.position, anchor.forward, 1f);
            }
        }

        public float MoveSpeed => 2;
        public bool SetDestinationContinuously => false;

        private ZombieAnlingDiscoveryPointBehaviour _zombieAnlingDiscoveryPoint;

        private Stopwatch _dialogueCooldown;

        private bool _yarnShowed;

        public void Bind(CharacterAIAgent context)
        {
            _aiAgent = context;
        }

        private void Start()
        {
            _dialogueCooldown = new Stopwatch();
            _dialogueCooldown.Start();
            
            // Starts undecided, so the first choice waits for FixedUpdate's day check.
            desiredCareBehaviour.Value = -1;
        }

        private void FixedUpdate()
        {
            if (!SaveService.SaveLoaded)
            {
                return;
            }
            var currentTotalSeconds = TimeService.GetGameTotalSeconds();

            var lastCareCodyTotalSeconds = AnlingService.GetZombieAnlingCareCodyTime();
            // Decides only while undecided, so a pending choice is never re-rolled.
            if (desiredCareBehaviour.Value == -1)
            {
                // At most one choice per game day: 86400 game seconds since the last care.
                if (currentTotalSeconds - lastCareCodyTotalSeconds > TimeService.SecondsPerDay)
                {
                    _zombieAnlingDiscoveryPoint = FindRandomDiscoveryPoint();
                    if (_zombieAnlingDiscoveryPoint != null)
                    {
                        // Random.Range with int bounds excludes 2, giving 0 or 1 with equal odds.
                        desiredCareBehaviour.Value = UnityEngine.Random.Range(0, 2);
                        if (desiredCareBehaviour.Value == 0)
                        {
                            // Choice 0 records the care time now; choice 1 leaves it for
                            // GiveCodyItemAction's PostPerform to record.
                            AnlingService.SetZombieAnlingCareCodyTime(currentTotalSeconds);
                        }
                    }
                    else
                    {
                        // With no reachable point, the item-giving behaviour is chosen.
                        desiredCareBehaviour.Value = 1;
                    }
                }
            }

            // Dropping a point Cody has invested makes IsUsable false and lets Perform report
            // success.
            if (_zombieAnlingDiscoveryPoint != null && _zombieAnlingDiscoveryPoint.CodyInvested)
            {
                _zombieAnlingDiscoveryPoint = null;
            }

            if (_aiAgent == null)
            {
                return;
            }
            
            // Dialogue runs only while this action is queued in the agent.
            if (!_aiAgent.StoredActionQueue.Contains(this))
            {
                return;
            }

            // The full conversation plays once per component lifetime, the first time Cody is
            // zombie-weak. Otherwise a bubble talk is tried when the stopwatch's Elapsed.Seconds
            // exceeds 3, and the stopwatch then restarts.
            if (CodyService.IsZombieWeak && !_yarnShowed)
            {
                DialogueService.StartConversation(conversation, "ComeHereCody");
                _yarnShowed = true;
            }
            else
            {
                if (_dialogueCooldown.Elapsed.Seconds > 3)
                {
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CodyRelated, "Come",null);
                    _dialogueCooldown.Restart();
                }
            }
        }

        public override bool IsUsable()
        {
            if (inBattle.Value)
            {
                return false;
            }
            if (desiredCareBehaviour.Value != 0)
            {
                return false;
            }
            if (_zombieAnlingDiscoveryPoint == null)
            {
                return false;
            }
            return base.IsUsable();
        }
        
        public override bool PrePerform()
        {
            // Marks the chosen point active; IsUsable has already ensured it isn't null.
            _zombieAnlingDiscoveryPoint.SetActive();
            
            return true;
        }

        public override SGoap.EActionStatus Perform()
        {
            // A point cleared by FixedUpdate after Cody's investment also ends the action with
            // success.
            if (_zombieAnlingDiscoveryPoint != null && !_zombieAnlingDiscoveryPoint.CodyInvested)
            {
                return SGoap.EActionStatus.Running;
            }
            return SGoap.EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            // Resetting to -1 lets FixedUpdate choose again once a game day has passed since the
            // recorded care time.
            _zombieAnlingDiscoveryPoint = null;
            desiredCareBehaviour.Value = -1;
            return true;
        }

        private static ZombieAnlingDiscoveryPointBehaviour FindRandomDiscoveryPoint()
        {
            if (ZombieAnlingDiscoveryPointBehaviour.SceneActors == null || ZombieAnlingDiscoveryPointBehaviour.SceneActors.Count == 0)
            {
                return null;
            }

            var anling = CharacterService.GetAnling();
            if (anling == null)
            {
                return null;
            }

            // Keeps only points whose Anling anchor the Anling can reach, then picks one at
            // random. Range's upper bound is exclusive, so the index stays in range.
            var workTimes =
                ZombieAnlingDiscoveryPointBehaviour.SceneActors.Where(x => anling.CheckCanArrive(x.AnlingAnchor.position)).ToArray();
            
            if (workTimes.Length == 0)
            {
                return null;
            }
            
            return workTimes[UnityEngine.Random.Range(0, workTimes.Length)];
        }
    }
}
