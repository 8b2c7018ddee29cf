/*
 * Logs an indented tree of a hierarchical state machine. Each state gets its own line, indented
 * four spaces per nesting depth, with "(Active)" after the active one. The walk recurses into
 * states that are themselves state machines.
 */
using System;
using System.Text;
using Undying.HFSM;
using UnityEngine;

namespace Undying
{
    public static class StateMachineExtensions
    {
        public static void PrintStates(this StateMachine stateMachine)
        {
            var builder = new StringBuilder();
            BuildStatesString(stateMachine, 0, builder);
            Debug.Log(builder.ToString());
        }

        private static void BuildStatesString(StateMachine stateMachine, int level, StringBuilder builder)
        {
            foreach (var state in stateMachine.States)
            {
                for (int i = 0; i < level; i++)
                {
                    builder.Append("    ");
                }

                // If reading ActiveState throws, the state is still listed, just without the
                // active marker.
                try
                {
                    builder.Append(state.name + (stateMachine.ActiveState == state ? "(Active)" : string.Empty) + "\n");
                }
                catch (Exception)
                {
                    builder.Append(state.name + "\n");
                }

                if (state is StateMachine subStateMachine)
                {
                    BuildStatesString(subStateMachine, level + 1, builder);
                }
            }
        }
    }
}
