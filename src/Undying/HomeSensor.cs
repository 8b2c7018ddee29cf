using UnityEngine;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// Tells whether the character is in the home level, and mirrors it into a named agent state.
    /// </summary>
    public class HomeSensor : AIBasicSensor
    {
        [SerializeField] private string state = "AtHome";

        public bool AtHome { get; private set; }

        public override bool Value => AtHome;

        private void Update()
        {
            AtHome = LevelService.CheckInHome();
            if (Agent == null)
            {
                return;
            }

            if (AtHome)
            {
                Agent.States.SetState(state, 1f);
            }
            else
            {
                Agent.States.RemoveState(state);
            }
        }
    }
}
