/*
 * Drives the six-slot quick equipment bar, keeping it in step with the common inventory and
 * turning key, controller and mouse input into item interactions. Four inventory and weapon events
 * call RefreshEquipmentSlots, which fills or hides the slots and selects slot 0 the first time it
 * runs. Number keys, slot clicks and the controller equip button all end in EquipSlot, which runs
 * the highest-ranked item interaction for the selected slot. Controller navigation moves the
 * selection and shows an arrow tip when the slot has an interaction. Every input resets a frame
 * countdown that keeps the bar opaque before Update fades it to 0.3 alpha.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Undying;
using Undying.Service;

public class HUD_Equipment : HUDBase, IInputDeviceChangeListener, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Indexed in parallel with equipmentSlotScripts by currentSlotIndex; navigation wraps over
    /// indices 0 to 5, so both arrays need six entries.
    /// </summary>
    [SerializeField]
    private UIItemSlot[] equipmentSlots;
    [SerializeField]
    private QuickEquipmentSlot[] equipmentSlotScripts;
    /// <summary>
    /// Candidate interactions for the selected item; their order here breaks ties in
    /// InteractCompare, so the earlier entry wins.
    /// </summary>
    [SerializeField]
    private ItemInteractBase[] itemInteracts;
    [SerializeField]
    private CanvasGroup canvasGroup;

    /// <summary>
    /// Whole seconds the bar stays opaque; it is multiplied by 60 into a frame count for
    /// fadeCountDown.
    /// </summary>
    [SerializeField]
    private int fadeTime;

    private UIItemSlot currSelectedSlot;
    private int currentSlotIndex;

    public static HUD_Equipment instance = null;

    private InputDeviceModel currentDevice;
    /// <summary>
    /// Counts down once per Update call; at 60 frames per second, fadeTime 3 gives 180 frames, or 3
    /// seconds, before fading starts.
    /// </summary>
    private int fadeCountDown;

    protected override void OnAwake()
    {
        EventService.Register("Bag_Change", RefreshEquipmentSlots);
        EventService.Register("Weapon_Change", RefreshEquipmentSlots);
        EventService.Register("Bag_Dirty", RefreshEquipmentSlots);
        EventService.Register("Anling_BulletCost", RefreshEquipmentSlots);

        // Only the first instance is kept, so a later HUD_Equipment never replaces the one that
        // QuickEquipmentSlot clicks reach.
        if (instance == null)
        {
            instance = this;
        }
    }

    private void OnDestroy()
    {
        EventService.UnRegister("Bag_Change", RefreshEquipmentSlots);
        EventService.UnRegister("Weapon_Change", RefreshEquipmentSlots);
        EventService.UnRegister("Bag_Dirty", RefreshEquipmentSlots);
        EventService.UnRegister("Anling_BulletCost", RefreshEquipmentSlots);
    }

    private void Update()
    {
        // Once the countdown reaches zero, alpha drops 0.01 per frame; from 1 it takes about 70
        // frames to reach the 0.3 floor.
        if (fadeCountDown == 0)
        {
            if (canvasGroup.alpha > 0.3f)
            {
                canvasGroup.alpha -= 0.01f;
            }
        }
        else
        {
            fadeCountDown--;
        }
    }

    private void OnEnable()
    {
        PlayerInputSystem.PlayerInput.MainPlayer.Equipment1.performed += EquipItem1;
        PlayerInputSystem.PlayerInput.MainPlayer.Equipment2.performed += EquipItem2;
        PlayerInputSystem.PlayerInput.MainPlayer.Equipment3.performed += EquipItem3;
        PlayerInputSystem.PlayerInput.MainPlayer.Equipment4.performed += EquipItem4;
        PlayerInputSystem.PlayerInput.MainPlayer.Equipment5.performed += EquipItem5;
        PlayerInputSystem.PlayerInput.MainPlayer.Equipment6.performed += EquipItem6;

        PlayerInputSystem.PlayerInput.MainPlayer.ControllerEquipmentNavigate.performed += ControllerNavigate;
        PlayerInputSystem.PlayerInput.MainPlayer.ControllerEquipItem.performed += ControllerEquip;

        // Applies the current device once so the arrow tips match it before any device-change
        // callback arrives.
        OnSwitchInputDevice(InputService.CurrentInputDevice);
        InputService.RegisterInputDeviceChangeListener(this);
        fadeCountDown = fadeTime * 60;
    }

    private void OnDisable()
    {
        PlayerInputSystem.PlayerInput.MainPlayer.Equipment1.performed -= EquipItem1;
        PlayerInputSystem.PlayerInput.MainPlayer.Equipment2.performed -= EquipItem2;
        PlayerInputSystem.PlayerInput.MainPlayer.Equipment3.performed -= EquipItem3;
        PlayerInputSystem.PlayerInput.MainPlayer.Equipment4.performed -= EquipItem4;
        PlayerInputSystem.PlayerInput.MainPlayer.Equipment5.performed -= EquipItem5;
        PlayerInputSystem.PlayerInput.MainPlayer.Equipment6.performed -= EquipItem6;

        PlayerInputSystem.PlayerInput.MainPlayer.ControllerEquipmentNavigate.performed -= ControllerNavigate;
        PlayerInputSystem.PlayerInput.MainPlayer.ControllerEquipItem.performed -= ControllerEquip;

        InputService.UnregisterInputDeviceChangeListener(this);

        // Clears the hover flag so a disabled bar doesn't leave left-click equip input suppressed
        // by the checks in the EquipItem handlers.
        InputService.SetMouseHoverHud(false);
    }
    
    public void OnPointerEnter(PointerEventData data)
    {
        canvasGroup.alpha = 1;
        fadeCountDown = fadeTime * 60;
        InputService.SetMouseHoverHud(true);
    }

    public void OnPointerExit(PointerEventData data)
    {
        InputService.SetMouseHoverHud(false);
    }

    /// <summary>
    /// Requires currSelectedSlot to be set already, by RefreshEquipmentSlots or EquipItemWithIndex,
    /// because it is dereferenced without a null check.
    /// </summary>
    private void ControllerNavigate(InputAction.CallbackContext context)
    {
        if (PauseSystem.Instance.IsPaused())
        {
            return;
        }

        var navigate = PlayerInputSystem.PlayerInput.MainPlayer.ControllerEquipmentNavigate.ReadValue<Vector2>();

        if (navigate.x < 0)
        {
            //Left
            currSelectedSlot.SetSelect(false);
            equipmentSlotScripts[currentSlotIndex].ShowArrowtip(false);

            currentSlotIndex--;
            // Wraps leftward; from slot 0, one step left gives -1, which becomes 5.
            if (currentSlotIndex < 0)
            {
                currentSlotIndex = 5;
            }

            currSelectedSlot = equipmentSlots[currentSlotIndex];
            currSelectedSlot.SetSelect(true);

            

            // The arrow tip appears only when some interaction accepts the newly selected slot's
            // item.
            equipmentSlotScripts[currentSlotIndex].ShowArrowtip(CheckCurrSelectedSlotHasInteract());
            fadeCountDown = fadeTime * 60;
            canvasGroup.alpha = 1;
        }
        else if (navigate.x > 0)
        {
            //Right
            currSelectedSlot.SetSelect(false);
            equipmentSlotScripts[currentSlotIndex].ShowArrowtip(false);

            currentSlotIndex++;
            // Wraps rightward; from slot 5, one step right gives 6, which becomes 0.
            if (currentSlotIndex > 5)
            {
                currentSlotIndex = 0;
            }

            currSelectedSlot = equipmentSlots[currentSlotIndex];
            currSelectedSlot.SetSelect(true);

            equipmentSlotScripts[currentSlotIndex].ShowArrowtip(CheckCurrSelectedSlotHasInteract());
            fadeCountDown = fadeTime * 60;
            canvasGroup.alpha = 1;
        }
    }

    private void ControllerEquip(InputAction.CallbackContext context)
    {
        if (PauseSystem.Instance.IsPaused())
        {
            return;
        }

        EquipSlot();
    }

    /// <summary>
    /// Returns true when at least one non-null interaction reports true for the selected slot's
    /// item, and false when nothing is selected.
    /// </summary>
    private bool CheckCurrSelectedSlotHasInteract()
    {
        if (currSelectedSlot != null)
        {
            var ItemReference = currSelectedSlot.SlotReference.GetItemReference();
            
            int count = 0;
            foreach (var interact in itemInteracts)
            {
                if (interact == null) continue;

                var ret = interact.CheckInteract(ItemReference);
                var result = ret.Item1;
                if (result)
                {
                    count++;
                }
            }

            return count != 0;
        }

        return false;
    }

    /// <summary>
    /// Gathers every interaction that accepts the selected item, ranks them with InteractCompare
    /// and runs only the top one; currSelectedSlot must not be null.
    /// </summary>
    private void EquipSlot()
    {
        var interactInfos = new List<(ItemInteractBase, string)>();
        var ItemReference = currSelectedSlot.SlotReference.GetItemReference();
        foreach (var interact in itemInteracts)
        {
            if (interact == null) continue;

            var ret = interact.CheckInteract(ItemReference);
            var result = ret.Item1;
            var reason = ret.Item2;
            if(result)
            {
                interactInfos.Add((interact, reason));
            }
        }

        interactInfos.Sort((a, b) => InteractCompare(a.Item1, b.Item1));

        // When the top-ranked interaction is a SetGroupPreferredItemInteract, no interaction runs
        // at all, though the fade timer is still reset.
        if (interactInfos.Count > 0 && !(interactInfos[0].Item1 is SetGroupPreferredItemInteract))
        {
            interactInfos[0].Item1.OnInteract(ItemReference);
        }

        fadeCountDown = fadeTime * 60;
        canvasGroup.alpha = 1;

    }

    /// <summary>
    /// Shared entry for number keys and slot clicks; an empty slot returns at once and leaves the
    /// current selection unchanged.
    /// </summary>
    public void EquipItemWithIndex(int index)
    {
        if(equipmentSlots[index].IsEmpty)
        {
            return;
        }

        // Deselects the previous slot only when it differs, so pressing the same key twice keeps
        // that slot selected.
        if (currSelectedSlot != null && currSelectedSlot != equipmentSlots[index])
        {
            currSelectedSlot.SetSelect(false);
        }

        currSelectedSlot = equipmentSlots[index];
        currentSlotIndex = index;

        currSelectedSlot.SetSelect(true);

        EquipSlot();
    }

    private void EquipItem1(InputAction.CallbackContext context)
    {
        if (PauseSystem.Instance.IsPaused())
        {
            return;
        }

        // A left mouse click while the pointer is over the bar is ignored here, so a click on a
        // QuickEquipmentSlot equips through its own click handler and not a second time.
        if (context.action.activeControl.displayName == "Left Button" && InputService.CheckMouseHoverHud())
        {
            return;
        }

        EquipItemWithIndex(0);
    }

    private void EquipItem2(InputAction.CallbackContext context)
    {
        if (PauseSystem.Instance.IsPaused())
        {
            return;
        }

        if (context.action.activeControl.displayName == "Left Button" && InputService.CheckMouseHoverHud())
        {
            return;
        }

        EquipItemWithIndex(1);
    }

    private void EquipItem3(InputAction.CallbackContext context)
    {
        if (PauseSystem.Instance.IsPaused())
        {
            return;
        }

        if (context.action.activeControl.displayName == "Left Button" && InputService.CheckMouseHoverHud())
        {
            return;
        }

        EquipItemWithIndex(2);
    }

    private void EquipItem4(InputAction.CallbackContext context)
    {
        if (PauseSystem.Instance.IsPaused())
        {
            return;
        }

        if (context.action.activeControl.displayName == "Left Button" && InputService.CheckMouseHoverHud())
        {
            return;
        }

        EquipItemWithIndex(3);
    }

    private void EquipItem5(InputAction.CallbackContext context)
    {
        if (PauseSystem.Instance.IsPaused())
        {
            return;
        }

        if (context.action.activeControl.displayName == "Left Button" && InputService.CheckMouseHoverHud())
        {
            return;
        }

        EquipItemWithIndex(4);
    }

    private void EquipItem6(InputAction.CallbackContext context)
    {
        if (PauseSystem.Instance.IsPaused())
        {
            return;
        }

        if (context.action.activeControl.displayName == "Left Button" && InputService.CheckMouseHoverHud())
        {
            return;
        }

        EquipItemWithIndex(5);
    }

    /// <summary>
    /// Runs for any of the four registered events; it does nothing until the common inventory
    /// exists.
    /// </summary>
    private void RefreshEquipmentSlots(params object[] msg)
    {
        if (InventoryService.CommonInventory == null)
        {
            return;
        }

        if (currSelectedSlot == null)
        {
            currSelectedSlot = equipmentSlots[0];
            currSelectedSlot.SetSelect(true);
        }

        // Shows at most six slots; an inventory with 4 slots shows slots 0 to 3 and hides 4 and 5,
        // and one with 10 slots shows all six.
        var slotCount = Mathf.Clamp(InventoryService.CommonInventory.GetSlotCount(), 0, 6);

        for (int i = 0; i < 6; i++)
        {
            if(i < slotCount)
            {
                var itemReference = new Undying.Inventory.ItemSlotReference(InventoryService.CommonInventory, i);
                // A slot is marked equipped when any character has its item equipped, meaning the
                // lookup returns something other than MemberType.None.
                var isEquipped = InventoryService.GetCharacterEquippedWithThisItem(itemReference.GetItemReference()) != MemberType.None;
                equipmentSlots[i].Refresh(itemReference, isEquipped, false);
                equipmentSlots[i].gameObject.SetActive(true);
            }
            else
            {
                equipmentSlots[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Food interactions favour the current main player: with Anling as main player,
    /// AnlingEatFoodInteract ranks before CodyEatFoodInteract, and otherwise the reverse. All other
    /// pairs fall back to their order in itemInteracts.
    /// </summary>
    private int InteractCompare(ItemInteractBase interactA, ItemInteractBase interactB)
    {
        if (WorldService.GetMainPlayerType() == MemberType.Anling)
        {
            if (interactA is CodyEatFoodInteract && interactB is AnlingEatFoodInteract)
            {
                return 1;
            }
            else if(interactA is AnlingEatFoodInteract && interactB is CodyEatFoodInteract)
            {
                return -1;
            }
        }
        else
        {
            if (interactA is AnlingEatFoodInteract && interactB is CodyEatFoodInteract)
            {
                return 1;
            }
            else if (interactA is CodyEatFoodInteract && interactB is AnlingEatFoodInteract)
            {
                return -1;
            }
        }

        return Comparer<int>.Default.Compare(Array.IndexOf(itemInteracts, interactA), Array.IndexOf(itemInteracts, interactB));
    }

    public void OnSwitchInputDevice(InputDeviceModel deviceModel)
    {
        switch (deviceModel)
        {
            // Keyboard and both controller types show the arrow tip on the selected slot, looked
            // up as the QuickEquipmentSlot on that slot's GameObject. Any other device hides every
            // tip.
            case InputDeviceModel.keyboard:
            case InputDeviceModel.xbox:
            case InputDeviceModel.ps:
                if(currSelectedSlot != null)
                {
                    currSelectedSlot.GetComponent<QuickEquipmentSlot>().ShowArrowtip(CheckCurrSelectedSlotHasInteract());
                }
                break;
            default:
                for (int i = 0; i < equipmentSlotScripts.Length; i++)
                {
                    equipmentSlotScripts[i].ShowArrowtip(false);
                }
                break;
        }
    }
}
