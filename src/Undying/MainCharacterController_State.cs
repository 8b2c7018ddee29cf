/*
 * Names of main-character states kept as constants.
 */
namespace Undying
{
    public abstract partial class MainCharacterController<T>
    {
        public static class MainCharacterStates
        {
            /// <summary>
            /// Matches the state name HelpPartnerStateSetup registers on the state machine.
            /// </summary>
            public const string HelpPartner = "HelpPartner";
            public const string PushCar = "PushCar";
        }
    }
}
