using Undying.Service;

namespace Undying
{
    /// <summary>
    /// Tells the AI whether the character is at home, and keeps the "AtHome" state of the agent.
    /// </summary>
    public class HomeSensor : AIBasicSensor
    {
        private const string StateKey = "AtHome";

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
                Agent.States.SetState(StateKey, 1f);
            }
            else
            {
                Agent.States.RemoveState(StateKey);
            }
        }
    }
}
