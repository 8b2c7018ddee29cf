/*
 * Tests for a hierarchical state machine, a goal-planning agent and an animator-state controller.
 * The state machine tests cover exit times, any-state transitions, nested machines, state timers
 * and ghost states. The agent test covers which goals get planned and how an urgent goal cuts into
 * a running plan. The controller test covers how action inputs reach the current state. Each test
 * builds its objects, ticks them through OnLogic or StandIn.Engine, and then asserts the active
 * state or goal.
 */
using System.Collections.Generic;
using Undying.HFSM;
using UnityEngine;
using Xunit;

namespace Undying.Tests
{
    public class AiTests : EngineTest
    {
        [Fact]
        public void StateMachine_TakesOpenTransition_WaitingForExitTimeUnlessForced()
        {
            // done decides whether Work may exit; alarm opens the any-state transition to Flee.
            bool done = false, alarm = false;
            var fsm = new StateMachine();
            // Because of needsExitTime, the unconditional Work to Rest transition waits until
            // canExit returns true.
            fsm.AddState("Work", canExit: s => done, needsExitTime: true);
            fsm.AddState("Rest");
            fsm.AddState("Flee");
            fsm.AddTransition("Work", "Rest");
            fsm.AddTransitionFromAny("Flee", t => alarm, forceInstantly: true);
            fsm.Init();
            Assert.Equal("Work", fsm.ActiveState.name);

            // On this first tick the transition is open but done is false, so Work stays active.
            fsm.OnLogic();
            Assert.Equal("Work", fsm.ActiveState.name);
            done = true;
            fsm.OnLogic();
            Assert.Equal("Rest", fsm.ActiveState.name);

            // Work is entered again with done false, so only forceInstantly on the Flee transition
            // can get it out at once.
            fsm.RequestStateChange("Work");
            done = false;
            alarm = true;
            fsm.OnLogic();
            Assert.Equal("Flee", fsm.ActiveState.name);
        }

        [Fact]
        public void NestedMachine_EntersItsStartState_AndLetsParentLeaveWhenItsStateCanExit()
        {
            bool done = false;
            var log = new List<string>();
            // With needsExitTime on the nested machine, the root's Attack to Done transition waits
            // until Aim can exit.
            var sub = new StateMachine(needsExitTime: true);
            sub.AddState("Aim", canExit: s => done, needsExitTime: true, onExit: s => log.Add("Aim exit"));
            var root = new StateMachine();
            root.AddState("Attack", sub);
            root.AddState("Done");
            root.AddTransition("Attack", "Done");
            root.Init();
            // Init on the root enters Attack, which puts the nested machine in its start state
            // Aim.
            Assert.Equal("Aim", sub.ActiveState.name);

            root.OnLogic();
            Assert.Equal("Attack", root.ActiveState.name);
            done = true;
            root.OnLogic();
            Assert.Equal("Done", root.ActiveState.name);
            // Leaving Attack exits Aim exactly once.
            Assert.Equal(new[] { "Aim exit" }, log);
        }

        [Fact]
        public void StateTimer_RestartsOnEachEntry_AndGhostStateIsLeftAtOnce()
        {
            var fsm = new StateMachine();
            fsm.AddState("Go");
            fsm.AddState("Wait");
            fsm.AddState("Pass", isGhostState: true);
            // The condition reads the timer of whichever state is active, cast to State.
            fsm.AddTransition("Wait", "Pass", t => ((State)fsm.ActiveState).timer > 1f);
            fsm.AddTransition("Pass", "Go");
            fsm.Init();
            // Time passes in Go first; Wait only leaves after its own timer passes 1, so that
            // timer must start counting on entry.
            StandIn.Engine.Run(70);

            fsm.RequestStateChange("Wait");
            fsm.OnLogic();
            Assert.Equal("Wait", fsm.ActiveState.name);
            StandIn.Engine.Run(70);
            fsm.OnLogic();
            // Wait hands over to Pass, and Pass as a ghost state passes on to Go within the same
            // tick.
            Assert.Equal("Go", fsm.ActiveState.name);
        }

        class Step : SGoap.Action
        {
            /// <summary>
            /// failed counts OnFailed calls; Perform always returns Running, so a step never
            /// finishes by itself.
            /// </summary>
            public int failed;
            public override SGoap.EActionStatus Perform() => SGoap.EActionStatus.Running;
            public override void OnFailed() => failed++;
        }

        class Urgent : GoalInstance
        {
            /// <summary>
            /// Static, so one flag sets GoalConditionFit for every Urgent instance.
            /// </summary>
            public static bool fit;
            public Urgent(SGoap.Goal goal) : base(goal) { }
            public override bool GoalConditionFit => fit;
            public override bool NeedPerformImmediately => true;
        }

        class Provider : GoalInstanceProviderBase
        {
            /// <summary>
            /// Attack gets the urgent instance, and every other goal gets a NormalGoal.
            /// </summary>
            public override GoalInstance CreateGoalInstance(SGoap.Goal goal)
                => goal.Key == "Attack" ? new Urgent(goal) : new NormalGoal(goal);
        }

        [Fact]
        public void PartnerAgent_PlansOnlyFittingGoals_AndUrgentGoalCutsIntoRunningPlan()
        {
            var go = new GameObject();
            go.AddComponent<Provider>();
            var agent = go.AddComponent<CharacterAIAgent>();
            agent.Goals.Add(new SGoap.Goal { Key = "Attack", Priority = 5, DesiredStates = { new SGoap.State("hit", 1) } });
            agent.Goals.Add(new SGoap.Goal { Key = "Follow", Priority = 1, DesiredStates = { new SGoap.State("near", 1) } });
            var walk = go.AddComponent<Step>();
            walk.AfterEffects.Add(new SGoap.State("near", 1));
            var strike = go.AddComponent<Step>();
            strike.AfterEffects.Add(new SGoap.State("hit", 1));

            // While Attack does not fit, Follow is planned even though its priority is lower.
            Urgent.fit = false;
            StandIn.Engine.Step();
            Assert.Equal("Follow", agent.CurrentGoal.Key);
            Assert.Same(walk, agent.CurrentAction);

            Urgent.fit = true;
            StandIn.Engine.Step();
            Assert.Equal("Attack", agent.CurrentGoal.Key);
            Assert.Same(strike, agent.CurrentAction);
            // Attack cutting in fails the running walk step exactly once.
            Assert.Equal(1, walk.failed);
        }

        class TestUser : MonoBehaviour { }

        class State_Guard : SF.StateBase
        {
            /// <summary>
            /// Static and shared across instances, so the test clears it before use.
            /// </summary>
            public static List<string> log = new List<string>();
            public override void OnStateEnter(Animator a, AnimatorStateInfo i, int l) { base.OnStateEnter(a, i, l); log.Add("enter Guard"); }
            public override void OnStateExit(Animator a, AnimatorStateInfo i, int l) => log.Add("exit Guard");
            public override int OnActionTrans(Animator a, AnimatorStateInfo i, int input)
            {
                // Any input other than Action_Die returns 0; Die switches to Dead and returns 1.
                if (input != Action_Die) return 0;
                changeState("Dead");
                return 1;
            }
        }

        class State_Dead : SF.StateBase { }

        [Fact]
        public void SfStateController_SendsActionsToCurrentAnimatorState_WhichCanSwitchState()
        {
            var go = new GameObject();
            var animator = go.AddComponent<Animator>();
            var controller = new SF.StateController(go.AddComponent<TestUser>(), animator);
            State_Guard.log.Clear();

            // The assertions expect "Guard" to bring up State_Guard and "Dead" to bring up
            // State_Dead.
            controller.ChangeState("Guard");
            Assert.Equal(0, controller.CallStateTrans(SF.StateBase.Action_OnHit));
            Assert.Equal(1, controller.CallStateTrans(SF.StateBase.Action_Die));
            Assert.IsType<State_Dead>(controller.GetCurrentState());
            // OnHit adds no entry; the switch to Dead logs Guard's exit after its enter.
            Assert.Equal(new[] { "enter Guard", "exit Guard" }, State_Guard.log);
        }
    }
}
