/*
 * Turns an abstract ButtonDefine into the prompt to show for whichever input device InputService
 * reports as current: either a project asset path for a button icon or a short label such as "LB"
 * or "ZR". Both answers come from two static nested tables, keyed first by InputDeviceModel and
 * then by ButtonDefine. EnsureInit fills them on the first path or text request, and this class
 * never rebuilds them afterward. Loading a Sprite and cancelling aim are not done here:
 * GetButtonSprite and InputAimCancel only forward to the public delegates GetButtonSpriteImpl and
 * InputAimCancelImpl, which other code has to assign.
 */
using System;
using System.Collections.Generic;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public static class PlatformInputService
    {
        /// <summary>
        /// Produces the real Sprite for a button and a hold flag. GetButtonSprite returns null
        /// while this is unassigned, so a caller that runs before it is wired has to cope with a
        /// null sprite; the tables below are not used on that path at all.
        /// </summary>
        public static Func<ButtonDefine, bool, Sprite> GetButtonSpriteImpl;

        /// <summary>
        /// Icon asset paths, keyed by device model first and button second. It stays null until the
        /// first EnsureInit call and then holds exactly the four device models added below. Each
        /// inner table holds only the buttons listed for that device, so any other pair makes the
        /// indexer in GetButtonSpritePath throw.
        /// </summary>
        static Dictionary<InputDeviceModel, Dictionary<ButtonDefine, string>> buttonSprites;
        /// <summary>
        /// Short button labels with the same two-level keying, built in the same call but much
        /// smaller: four entries per device, covering the two shoulder choice buttons and the two
        /// triggers. GetButtonText checks for the button first, so a missing entry here gives an
        /// empty string rather than an exception.
        /// </summary>
        static Dictionary<InputDeviceModel, Dictionary<ButtonDefine, string>> buttonTexts;
        /// <summary>
        /// Builds each table the first time it is seen as null and tests the two separately, so
        /// later calls cost only two null checks. Every entry goes through Dictionary.Add, which
        /// throws ArgumentException when a button is added twice to one device table. The outer
        /// dictionary is assigned before it is filled, so such a throw leaves a partly filled table
        /// that later calls will not rebuild. In that case buttonTexts is built only on the
        /// following call, because the throw leaves this method before reaching it.
        /// </summary>
        static void EnsureInit()
        {
            if (buttonSprites == null)
            {
                // Assigned before any inner table exists, so from here on the null test above is
                // false even if a later Add fails.
                buttonSprites = new Dictionary<InputDeviceModel, Dictionary<ButtonDefine, string>>();
                buttonSprites[InputDeviceModel.KeyboardAndMouse] = new Dictionary<ButtonDefine, string>();
                // Each Add pairs one ButtonDefine with a project-relative asset path kept as a
                // plain string. Nothing here checks that the file exists, and GetButtonSpritePath
                // returns the string unchanged. Different buttons may share a path, as several do
                // on this device; only the button keys must be unique within a device.
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftHandAction1, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_F.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputRightHandAction1, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_E.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputRightHandAction2, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_C.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftHandChoice1, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_Arrow_Q.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputRightHandChoice1, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_Arrow_E.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputRightHandChoice2, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_R.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftHandChoice2, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_RightClick.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputRightHandAim, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_R.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputRightHandAimLocking, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_RightClick.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftHandAimLocking, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_Tab.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftHandTap, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_T.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftHandActionHold, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_space.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftHandOperate, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_Q.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftHandAction2, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_B.png");
                // The two mouse buttons appear only in this keyboard table. The PlayStation, Xbox
                // and Switch tables leave them out, so asking for InputMouseLeft or
                // InputMouseRight while a gamepad is the current device throws
                // KeyNotFoundException instead of returning an empty path.
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputMouseLeft, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_LeftClick.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputMouseRight, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_RightClick.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftJoystick, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_4direction.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputRightJoystick, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_LeftandRight.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftJoystickVertical, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_UpAndDown.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputRightAttack, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_G.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputRightLock, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_T.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputRightFire, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_LeftClick.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputRightReload, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_R.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.ControllerShowBtns, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Controller_Keyboard.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputRightJump, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_space.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftInteract, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_G.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftHandAction3, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_CtrlL.png");
                buttonSprites[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftHandAction4, "Assets/_GameAssets/arts/sprites/ui/common/keys/keyboard/Keyboard_T.png");
                // ps
                buttonSprites[InputDeviceModel.PlayStation] = new Dictionary<ButtonDefine, string>();
                // PlayStation table, created on the line above. It lists the same 26 buttons as
                // the Xbox and Switch tables, which is the keyboard set minus the two mouse
                // buttons, so a gamepad prompt that resolves on one pad also resolves on the other
                // two. A new ButtonDefine prompt has to be added to every device that may request
                // it.
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftHandAction1, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Cross.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputRightHandAction1, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Square.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputRightHandAction2, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Circle.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftHandChoice1, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_L1.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputRightHandChoice1, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_R1.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputRightHandChoice2, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Circle.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftHandChoice2, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_R1.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputRightHandAim, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Triangle.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputRightHandAimLocking, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_R2.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftHandAimLocking, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/Gamepad_press.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftHandTap, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Option.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftHandActionHold, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_L1.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftHandOperate, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_L2.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftHandAction2, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Triangle.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftJoystick, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Direction.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputRightJoystick, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Direction_LeftAndRight.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftJoystickVertical, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Direction_UpAndDown.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputRightAttack, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Square.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputRightLock, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Triangle.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputRightFire, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Cross.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputRightReload, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Triangle.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.ControllerShowBtns, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/Controller_ps4.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputRightJump, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Circle.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftInteract, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Right.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftHandAction3, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_PS4/Btn_Controller_PS4_L1.png");
                buttonSprites[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftHandAction4, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_L1.png");
                // xbox
                buttonSprites[InputDeviceModel.XBox] = new Dictionary<ButtonDefine, string>();
                // Xbox table. Entries are independent per device, so changing the icon for a
                // button here leaves the PlayStation and Switch prompts for that button unchanged.
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftHandAction1, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/Controller_A_1.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputRightHandAction1, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/Controller_X_1.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputRightHandAction2, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/Controller_B_1.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftHandChoice1, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/xbox_controller_lb.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputRightHandChoice1, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/xbox_controller_rb.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputRightHandChoice2, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/Controller_B_1.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftHandChoice2, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/xbox_controller_rb.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputRightHandAim, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/Controller_Y_1.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputRightHandAimLocking, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/xbox_controller_RT.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftHandAimLocking, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/Gamepad_press.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftHandTap, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/Controller_Y_1.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftHandActionHold, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/xbox_controller_lb.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftHandOperate, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/xbox_controller_LT.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftHandAction2, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/Controller_Y_1.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftJoystick, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Direction.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputRightJoystick, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Direction_LeftAndRight.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftJoystickVertical, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Direction_UpAndDown.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputRightAttack, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/Controller_X_1.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputRightLock, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/Controller_Y_1.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputRightFire, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/Controller_A_1.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputRightReload, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/Controller_Y_1.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.ControllerShowBtns, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/Controller_Joystick.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputRightJump, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/Controller_B_1.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftInteract, "Assets/_GameAssets/arts/sprites/ui/common/keys/ps4/btn_ps4_Right.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftHandAction3, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_xbox/Btn_Controller_xbox_LB.png");
                buttonSprites[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftHandAction4, "Assets/_GameAssets/arts/sprites/ui/common/keys/xbox/xbox_controller_lb.png");
                // switch
                buttonSprites[InputDeviceModel.Switch] = new Dictionary<ButtonDefine, string>();
                // Switch table, the last of the four device models. If the current device is not
                // one of these four, every path and text lookup throws at the outer index.
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftHandAction1, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_A.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputRightHandAction1, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_X.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputRightHandAction2, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_B.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftHandChoice1, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_L.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputRightHandChoice1, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_R.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputRightHandChoice2, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_B.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftHandChoice2, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_R.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputRightHandAim, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_Y.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputRightHandAimLocking, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_ZR.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftHandAimLocking, "Assets/_GameAssets/arts/sprites/ui/common/keys/common/Gamepad_press.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftHandTap, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_Y.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftHandActionHold, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_L.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftHandOperate, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_ZL.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftHandAction2, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_Y.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftJoystick, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_Direction_4Directions.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputRightJoystick, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_Direction_LeftNRight.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftJoystickVertical, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_Direction_UpNDown.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputRightAttack, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_X.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputRightLock, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_Y.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputRightFire, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_B.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputRightReload, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_X.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.ControllerShowBtns, "Assets/_GameAssets/arts/sprites/ui/common/keys/switch/Controller_Switch.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputRightJump, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_B.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftInteract, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_Direction_Right.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftHandAction3, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_L.png");
                buttonSprites[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftHandAction4, "Assets/_GameAssets/arts/sprites/ui/common/keys/Controller_Switch/Btn_Controller_Switch_L.png");
            }
            // Checked on its own rather than inside the block above, so it is still built on a
            // later call if that block threw partway. None of the trigger buttons it covers has an
            // entry in buttonSprites, so only the text form is available for them.
            if (buttonTexts == null)
            {
                buttonTexts = new Dictionary<InputDeviceModel, Dictionary<ButtonDefine, string>>();
                // Keyboard labels: both triggers read "Tab" here, whereas each gamepad gives its
                // left and right triggers distinct labels. The strings are returned as they are,
                // without passing through LanguageService.
                buttonTexts[InputDeviceModel.KeyboardAndMouse] = new Dictionary<ButtonDefine, string>();
                buttonTexts[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftHandChoice1, "Q");
                buttonTexts[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputRightHandChoice1, "E");
                buttonTexts[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputLeftTrigger, "Tab");
                buttonTexts[InputDeviceModel.KeyboardAndMouse].Add(ButtonDefine.InputRightTrigger, "Tab");
                // ps
                buttonTexts[InputDeviceModel.PlayStation] = new Dictionary<ButtonDefine, string>();
                // Each gamepad names the same four buttons with its own labels; for instance,
                // InputLeftTrigger is "L2" here, "LT" on Xbox and "ZL" on Switch.
                buttonTexts[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftHandChoice1, "L1");
                buttonTexts[InputDeviceModel.PlayStation].Add(ButtonDefine.InputLeftTrigger, "L2");
                buttonTexts[InputDeviceModel.PlayStation].Add(ButtonDefine.InputRightHandChoice1, "R1");
                buttonTexts[InputDeviceModel.PlayStation].Add(ButtonDefine.InputRightTrigger, "R2");
                // xbox
                buttonTexts[InputDeviceModel.XBox] = new Dictionary<ButtonDefine, string>();
                buttonTexts[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftHandChoice1, "LB");
                buttonTexts[InputDeviceModel.XBox].Add(ButtonDefine.InputLeftTrigger, "LT");
                buttonTexts[InputDeviceModel.XBox].Add(ButtonDefine.InputRightHandChoice1, "RB");
                buttonTexts[InputDeviceModel.XBox].Add(ButtonDefine.InputRightTrigger, "RT");
                // switch
                buttonTexts[InputDeviceModel.Switch] = new Dictionary<ButtonDefine, string>();
                buttonTexts[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftHandChoice1, "L");
                buttonTexts[InputDeviceModel.Switch].Add(ButtonDefine.InputLeftTrigger, "ZL");
                buttonTexts[InputDeviceModel.Switch].Add(ButtonDefine.InputRightHandChoice1, "R");
                buttonTexts[InputDeviceModel.Switch].Add(ButtonDefine.InputRightTrigger, "ZR");
            }
        }
        /// <summary>
        /// Independent of EnsureInit and the path tables: the result is whatever the assigned
        /// delegate returns for the button and hold flag, or null when none is assigned. Calling
        /// this early therefore throws nothing but yields no icon.
        /// </summary>
        public static Sprite GetButtonSprite(ButtonDefine button, bool isHold = false)
        {
            if(GetButtonSpriteImpl == null)
            {
                return null;
            }
            return GetButtonSpriteImpl(button, isHold);
        }
        /// <summary>
        /// Reads InputService.CurrentInputDevice on each call, so the returned path follows a
        /// device switch with no caching here. Both the device and the button must exist in
        /// buttonSprites. An unlisted device, either trigger button, or a mouse button while on a
        /// gamepad throws KeyNotFoundException rather than returning an empty string. For example,
        /// with the current device at XBox and InputRightHandChoice1, the result is the
        /// xbox_controller_rb.png path.
        /// </summary>
        public static string GetButtonSpritePath(ButtonDefine button, bool isHold = false)
        {
            EnsureInit();
            // The empty string is never returned: one of the lookups below replaces it, or the
            // method throws.
            var path = string.Empty;
            if (!isHold)
            {
                path = buttonSprites[InputService.CurrentInputDevice][button];
            }
            else
            {
                path = buttonSprites[InputService.CurrentInputDevice][button];
            }
            return path;
        }
        /// <summary>
        /// Unlike GetButtonSpritePath, a button missing from the current device's table gives an
        /// empty string, not an exception. For example, InputLeftTrigger gives "ZL" while the
        /// Switch is current, but InputLeftHandAction1 gives "" on every device because no text
        /// table lists it.
        /// </summary>
        public static string GetButtonText(ButtonDefine button)
        {
            EnsureInit();
            // Only the inner table is checked for the key; the outer index still throws for a
            // device model that was never added.
            if(buttonTexts[InputService.CurrentInputDevice].ContainsKey(button))
            {
                return buttonTexts[InputService.CurrentInputDevice][button];
            } 
            return "";
        }

        /// <summary>
        /// Handler that performs the aim cancel, assigned by other code; while it is null,
        /// InputAimCancel does nothing.
        /// </summary>
        public static Action InputAimCancelImpl;

        /// <summary>
        /// Callers may fire this unconditionally, even before any handler is assigned, because the
        /// invoke is null-conditional. An assigned handler runs synchronously inside this call, and
        /// any exception it throws reaches the caller.
        /// </summary>
        public static void InputAimCancel()
        {
            InputAimCancelImpl?.Invoke();
        }
    }
}
