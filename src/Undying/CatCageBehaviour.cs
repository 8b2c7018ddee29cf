/*
 * Ties a placed cat-cage trap to its Trap actor record and to the cat service. Bind stores the
 * record and, while the cage is still open, registers CatchCat and this object with CatService.
 * CatchCat later closes the cage, swaps its item and turns on the trap effect. Placement, the
 * dialog title and picking all read or write the cage item through the record's trapItem. Picking
 * moves that item into the player's inventory and destroys the cage once nothing is left.
 */
using System;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
  [Serializable]
  public class CatCageActorInfo : Trap
  {
    public ItemInfo catCageItem;
    public bool hasCat;
    public bool transformed;
  }

  public class CatCageBehaviour : MonoActorBehaviour<Trap>, Undying.Actor.IPlacementInstance, IInteractTarget, IPickable
  {
    private Trap _catCageActor;

    [SerializeField]
    private GameObject trapVFX;

    /// <summary>
    /// Must run before any member that reads _catCageActor, since every item accessor goes through
    /// it.
    /// </summary>
    public override void Bind(Trap actor)
    {
      _catCageActor = actor;
      InitCatCage();
    }

    public override Trap Get_NewActor()
    {
      // A new record starts with no item until SetItem stores one.
      return new Trap { ActorIdHash = GetActorId(), SerializeIdBytes = GetSerializedId(), trapItem = ItemInfo.Null };
    }

    public event Action BeforeDestroy;

    public ItemInfo PlacementItem
    {
      get { return _catCageActor.trapItem; }
    }

    public void SetItem(ItemInfo item, Vector3 pos)
    {
      _catCageActor.trapItem = item;
    }

    public void PutAway()
    {
      // Listeners run while the object still exists, because Destroy only removes it at the end of
      // the frame.
      BeforeDestroy?.Invoke();
      Destroy(gameObject);
    }

    public void Placed()
    {}

    public bool Available
    {
      get { return true; }
    }

    public float InteractDistance
    {
      get { return 10f; }
    }

    public int Priority
    {
      get { return 0; }
    }

    public string GetDialogTitle()
    {
      // An empty cage has no title, so null is returned instead of an item name.
      if (_catCageActor.trapItem.Equals(ItemInfo.Null))
      {
        return null;
      }

      return ItemService.GetItemName(_catCageActor.trapItem.itemId);
    }

    public Vector3 GetOperationTipPosition()
    {
      return transform.position;
    }

    public bool TryCast<T>(out T target) where T : class
    {
      target = null;
      return false;
    }

    public bool Picked
    {
      get { return false; }
    }

    public bool Picking { get; set; }

    public bool PickCostAP
    {
      get { return false; }
    }

    public PickAnimationType AnimationType
    {
      get { return PickAnimationType.Anim_Fetch; }
    }

    public Transform Anchor
    {
      get { return transform; }
    }

    public bool CanBePick
    {
      get { return true; }
    }

    public bool ForceGoToAnchor
    {
      get { return false; }
    }

    public GameObject Entity
    {
      get { return gameObject; }
    }

    public bool OnPick(IWorker worker)
    {
      IPlayer player = worker as IPlayer;
      if (player != null)
      {
        // remain holds whatever did not fit. If all of it is left the bag is full; if none is left
        // the cage is removed. On a partial fit the cage stays, holding the rest.
        InventoryService.ReceiveInventoryItemAsMuchAsPossible(Item, out ItemInfo remain);
        if (remain.Equals(Item))
        {
          DialogueService.ShowBagFullBubble(player.GetMemberType());
        }
        else if (remain.Equals(ItemInfo.Null))
        {
          PutAway();
        }
        else
        {
          _catCageActor.trapItem = remain;
        }

        // Any player pick counts as handled, even when the bag was full; a worker that is not a
        // player gets false.
        return true;
      }

      return false;
    }

    public void OnPickedByNpc()
    {
    }

    public bool AffectedBySymptom => true;
    public ItemInfo Item => _catCageActor.trapItem;
    public string InteractId => "InteractData_Common_Pick";
    public bool CanBePickedByNpc => false;

    private void InitCatCage()
    {
      if (!_catCageActor.closed)
      {
        // Only an open cage is handed the catch callback and registered as the cat cage.
        CatService.CatCageCatchCatImpl = CatchCat;
        CatService.CatCageObject = gameObject;
      }
    }

    private void OnDestroy()
    {
      // Clears the service reference only if it still points at this cage, so a cage registered
      // later keeps its slot.
      if (CatService.CatCageObject == gameObject)
      {
        CatService.CatCageObject = null;
      }
    }

    private void CatchCat()
    {
      CatService.SetCatAtLevel("InCage");
      CatService.TryFirstCatchCat();
      CatService.TryClearCatBowl(true);
      CatService.ClearSaveTargetMoveToLevel();
      _catCageActor.closed = true;
      // Replaces the cage item with a single caught-cage item, which Item and OnPick then hand to
      // the player.
      _catCageActor.trapItem = ItemService.CreateItemInfo("Item_Event_CatCage_T01", 1);
      CatService.CatCageObject = null;
      trapVFX.SetActive(true);
    }
  }
}
