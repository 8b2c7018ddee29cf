/*
 * Offers switching on or off for toggleable devices. CheckInteract caches the accepted device, and
 * ButtonString and Description read that cache to pick the button and text. OnInteract acts on the
 * target passed in, after a power check.
 */
using Undying.Actor;
using Undying.Service;

namespace Undying.Interaction
{
    public class ToggleDeviceInteract : InteractOptionProvider
    {
        /// <summary>
        /// Set only when CheckInteract accepts a device and never cleared, so a rejected target
        /// keeps the previous device's button and text.
        /// </summary>
        private IToggleDevice _deviceCache;

        protected override string ButtonString
        {
            get
            {
                // Storage boxes use the second action and heaters the first; any other device, or
                // no cached device, falls back to the second action.
                return _deviceCache switch
                {
                    IStorageBox => "SecondAction",
                    IHeater => "FirstAction",
                    _ => "SecondAction"
                };
            }
        }

        public override string Description
        {
            get
            {
                if (_deviceCache == null)
                {
                    return string.Empty;
                }

                // Turnouts name the branch shown: off gives RightTerm, on gives LeftTerm.
                if (_deviceCache is TurnoutBehaviour turnout)
                {
                    if (!_deviceCache.IsOn)
                    {
                        return LanguageService.GetTranslation(turnout.RightTerm);
                    }

                    return LanguageService.GetTranslation(turnout.LeftTerm);
                }
                else
                {
                    var turnOnInteractDesc = InteractService.GetInteractDescriptionTerm(_deviceCache.TurnOnInteractId);
                    var turnOffInteractDesc = InteractService.GetInteractDescriptionTerm(_deviceCache.TurnOffInteractId);
                    // The text names the change the press would make: an on device shows its
                    // turn-off description, an off one its turn-on description.
                    return Language.GetTheTranslation(_deviceCache.IsOn ? turnOffInteractDesc : turnOnInteractDesc);
                }
            }
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IToggleDevice device)
            {
                // At home with infinite power no device is offered for toggling at all, whatever
                // its state.
                if (LevelService.CheckInHome() && ElectricityService.InfinitePower)
                {
                    return false;
                }
                
                // The cache is not updated here, so a failed check keeps the old device.
                if (!device.CanToggle)
                {
                    return false;
                }
                
                _deviceCache = device;
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, System.Threading.CancellationTokenSource tokenSource)
        {
            if (interactTarget is IToggleDevice device)
            {
                // Power is checked only at interaction time; an unpowered device gets the no-power
                // talk and stays as it is.
                if (!device.HasPower)
                {
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.Circumstance, "NoPower_Common", null);
                    return;
                }
                
                device.Toggle();
            }
        }
    }
}
