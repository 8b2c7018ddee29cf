/*
 * Defines tricks for the face-down/face-up game. SkillLaunchConditions holds thresholds set in the
 * inspector. Each FDFUSkillHandler, keyed by its GameObject name, checks them against GamePanel's
 * round and play counts for either the npc or the player. When a check passes, the handler is
 * removed from GamePanel's pending list and RegisterTrickStateTrick handles the trick. A passive
 * trick runs its FDFUSkillHandlerCenter delegate at once, and an active one is stored in the
 * user's trick table for later use. Passive tricks marked isEveryRound keep their launch flags,
 * while others clear the user's flag after the first run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Undying;
using UnityEngine.UI;

/// <summary>
/// CheckNpcConditions and CheckPlayerConditions read only the round range and the paper, rock and
/// scissors counts from this class.
/// </summary>
[Serializable]
public class SkillLaunchConditions
{
    [SerializeField] float _npcProbabilityOfUse;
    [SerializeField] int _hpLessThan;
    [SerializeField] int _hpMoreThan;
    [SerializeField] int _paperPlayed;
    [SerializeField] int _rockPlayed;
    [SerializeField] int _scissorsPlayed;
    [SerializeField] int _roundLessThan;
    [SerializeField] int _roundMoreThan;
    [SerializeField] GamePanel.FaceDownFaceUpGameState _stateCondition;
    [SerializeField] int _discardNumber;
    [SerializeField] int _handCardsLessThan;
    [SerializeField] int _handCardsMoreThan;
    [SerializeField] bool _isActive;
    [SerializeField] bool _isEveryRound;
    [SerializeField] bool _isEnemyPlayed;

    public float NpcProbabilityOfUse { get => _npcProbabilityOfUse; }
    public int HpLessThan { get => _hpLessThan; }
    public int HpMoreThan { get => _hpMoreThan; }
    public int PaperPlayed { get => _paperPlayed; }
    public int RockPlayed { get => _rockPlayed; }
    public int ScissorsPlayed { get => _scissorsPlayed; }
    public int RoundLessThan { get => _roundLessThan; }
    public int RoundMoreThan { get => _roundMoreThan; }
    public GamePanel.FaceDownFaceUpGameState StateCondition { get => _stateCondition; }
    public int DiscardNumber { get => _discardNumber; }
    public int HandCardsLessThan { get => _handCardsLessThan; }
    public int HandCardsMoreThan { get => _handCardsMoreThan; }
    /// <summary>
    /// isActive picks the branch in RegisterTrickStateTrick: true stores the trick in the user's
    /// table, false runs it straight away.
    /// </summary>
    public bool isActive { get => _isActive; set => _isActive = value; }
    public bool isEveryRound { get => _isEveryRound; set => _isEveryRound = value; }
    public bool isEnemyPlayed { get => _isEnemyPlayed; }
}

public class SkillLearningConditions
{
    
}


public class FDFUSkillHandler : MonoBehaviour
{
    /// <summary>
    /// The GameObject name is the key for FDFUSkillHandlerCenter.GetSkills and for every GamePanel
    /// trick collection, so renaming the object changes which entries it reaches.
    /// </summary>
    public string SkillId { get => gameObject.name; }
    public string SkillName { get => _nameTerm; }
    public string LearningConditions { get => _learningConditionTerm; }
    public string LaunchConditions { get => _launchConditionsTerm; }
    public string TrickExplain { get => _trickExplainTerm; }
    public Sprite SmallIcon { get => _smallIcon; }
    public Sprite BigIcon { get => _bigIcon; }
    public TrickRare Rare { get => _rare; }



    /// <summary>
    /// The values are numbered from 1, so N=1, R=2, SR=3 and SSR=4.
    /// </summary>
    public enum TrickRare { N = 1, R, SR, SSR }
    [SerializeField] Sprite _smallIcon = null;
    [SerializeField] Sprite _bigIcon = null;
    [SerializeField] public SkillLaunchConditions _launchConditions; // 發動
    /// <summary>
    /// Each flag applies to one user. A passive trick that is not isEveryRound clears the matching
    /// flag after its first run, which blocks any later run for that user on this handler.
    /// </summary>
    [SerializeField] public bool isLaunch_npc = true;
    [SerializeField] public bool isLaunch_player = true;
    /// <summary>
    /// This is set by the Check methods just before they call RegisterTrickStateTrick. If it is
    /// false, a call to RegisterTrickStateTrick only stores the user.
    /// </summary>
    bool _canLaunch = false;
    FDFUSkillHandlerCenter.TrickUser _user;
    [SerializeField] TrickRare _rare;


    [SerializeField] string _nameTerm;
    [SerializeField] string _learningConditionTerm;
    [SerializeField] string _launchConditionsTerm;
    [SerializeField] string _trickExplainTerm;


    void Start()
    {
    }


    /// <summary>
    /// Stores the user, then either runs the skill delegate for that user now (passive) or
    /// registers it for later (active).
    /// </summary>
    public void RegisterTrickStateTrick(FDFUSkillHandlerCenter.TrickUser user)
    {
        _user = user;
        if (_canLaunch == true && _launchConditions.isActive == false)
        {
            if (_launchConditions.isEveryRound)
            {
                if (user == FDFUSkillHandlerCenter.TrickUser.npc)
                {
                    if (isLaunch_npc)
                    {
                        FDFUSkillHandlerCenter.GetSkills(SkillId)(_user);
                      
                    }

                    // On the npc every-round path, the trick is recorded in _npcUsedTrick without
                    // duplicates and unlocked through anling, even when isLaunch_npc is false.
                    if (!GamePanel.GetInstance()._npcUsedTrick.Contains(SkillId))
                    {
                        GamePanel.GetInstance()._npcUsedTrick.Add(SkillId);
                    }

                    Undying.World.GameWorldBase.Instance.anling.UnLockTrick(SkillId);
                }
                else
                {
                    if(isLaunch_player)
                    {
                        FDFUSkillHandlerCenter.GetSkills(SkillId)(_user);
                        // On the player every-round path, the lock is hidden on the trick's item,
                        // which is looked up by SkillId in the active slot.
                        GamePanel.GetInstance()._activeTrickSlotsItem[SkillId].GetComponent<TrickSelected>()._lock.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                if (user == FDFUSkillHandlerCenter.TrickUser.npc)
                {
                    if (isLaunch_npc)
                    {
                        FDFUSkillHandlerCenter.GetSkills(SkillId)(_user);
                        isLaunch_npc = false;

                        if (!GamePanel.GetInstance()._npcUsedTrick.Contains(SkillId))
                        {
                            GamePanel.GetInstance()._npcUsedTrick.Add(SkillId);
                        }

                        Undying.World.GameWorldBase.Instance.anling.UnLockTrick(SkillId);
                    }
                }
                else
                {
                    if(isLaunch_player)
                    {
                        FDFUSkillHandlerCenter.GetSkills(SkillId)(_user);

                        // A one-shot player trick sets its passive slot item's icon to SmallIcon
                        // instead, then clears isLaunch_player.
                        GamePanel.GetInstance()._passiveTrickSlotsItem[SkillId].GetComponent<TrickSelected>()._icon.sprite = SmallIcon;
                        isLaunch_player = false;
                    }
                }
            }

        }
        else if (_canLaunch == true && _launchConditions.isActive == true)
        {
            // Player tricks go through AddPlayerTrick. Npc tricks store their delegate in
            // _npcTricks once, and repeat registrations are ignored.
            switch (_user)
            {
                case FDFUSkillHandlerCenter.TrickUser.player:
                    {
                        AddPlayerTrick();
                        break;
                    }
                case FDFUSkillHandlerCenter.TrickUser.npc:
                    {
                        if (!GamePanel.GetInstance()._npcTricks.ContainsKey(SkillId))
                        {
                            GamePanel.GetInstance()._npcTricks.Add(SkillId, FDFUSkillHandlerCenter.GetSkills(SkillId));
                        }
                        
                        break;
                    }
            }
        }
    }


    public void AddPlayerTrick()
    {
        Debug.Log("Add!!" + SkillId);
        // Only the first registration of a SkillId adds the delegate and shows the dot on the item
        // and on the trick panel button. Repeats only log.
        if(!GamePanel.GetInstance()._playerTricks.ContainsKey(SkillId))
        {
            var skill = GamePanel.GetInstance()._activeTrickSlotsItem[SkillId].GetComponent<TrickSelected>();
            GamePanel.GetInstance()._playerTricks.Add(SkillId, FDFUSkillHandlerCenter.GetSkills(SkillId));
            skill._lock.gameObject.SetActive(false);
            skill._dot.SetActive(true);
            GamePanel.GetInstance().TrickPanel_TrickButtonDot.SetActive(true);
        }
    }


    public bool CheckNpcConditions(FDFUSkillHandler handler)
    {
        // Rounds must lie in [RoundMoreThan, RoundLessThan). For example, 2 and 5 let rounds 2, 3
        // and 4 pass, while both at 0 can never pass. Each played count must be at least its
        // threshold.
        if (GamePanel.GetInstance().Rounds < _launchConditions.RoundLessThan
            && GamePanel.GetInstance().Rounds >= _launchConditions.RoundMoreThan
            && GamePanel.GetInstance().PaperPlayed_npc >= _launchConditions.PaperPlayed
            && GamePanel.GetInstance().RockPlayed_npc >= _launchConditions.RockPlayed
            && GamePanel.GetInstance().ScissorsPlayed_npc >= _launchConditions.ScissorsPlayed)
        {
            _canLaunch = true;
            RegisterTrickStateTrick(FDFUSkillHandlerCenter.TrickUser.npc);
            // The handler passed in is removed from _npcHandlers after registering, so that list
            // no longer offers it for checking.
            GamePanel.GetInstance()._npcHandlers.Remove(handler);
            return true;
        }
        else {
            // A failed check clears _canLaunch, which makes a later direct RegisterTrickStateTrick
            // call do nothing but store the user.
            _canLaunch = false;
            return false;
        }
    }


    /// <summary>
    /// Makes the same round and count checks as CheckNpcConditions, but uses the player's counts.
    /// On success it registers the trick for the player and removes the handler from
    /// _playerHandlers.
    /// </summary>
    public bool CheckPlayerConditions(FDFUSkillHandler handler)
    {
        if (GamePanel.GetInstance().Rounds < _launchConditions.RoundLessThan
            && GamePanel.GetInstance().Rounds >= _launchConditions.RoundMoreThan
            && GamePanel.GetInstance().PaperPlayed_player >= _launchConditions.PaperPlayed
            && GamePanel.GetInstance().RockPlayed_player >= _launchConditions.RockPlayed
            && GamePanel.GetInstance().ScissorsPlayed_player >= _launchConditions.ScissorsPlayed)
        {
            _canLaunch = true;
            RegisterTrickStateTrick(FDFUSkillHandlerCenter.TrickUser.player);
            GamePanel.GetInstance()._playerHandlers.Remove(handler);
            return true;
        }
        else
        {
            _canLaunch = false;
            return false;
        }
    }


}
