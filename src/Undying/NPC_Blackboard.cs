/*
 * Holds per-NPC blackboard flags and an auto-talk that shows a talk group's sentences as dialogue
 * bubbles one at a time. Talk uses priority to decide whether a new group replaces the current
 * one, fills its sentence list and drives a single TalkCell. The cell walks the list on a timer
 * and keeps at most one bubble alive. UpdateTalk must be called repeatedly for sentences to
 * advance, and StartTalk_Group also advances the current talk before anything else.
 */
using SF;
using UnityEngine;
using System.Collections.Generic;
namespace Undying{

    public class NPC_Blackboard
    {
        
        /// <summary>
        /// Plain data for other code to read and write; nothing in this class uses these fields
        /// except _autoTalk.
        /// </summary>
        public bool _autoTalkDisableFlag;
        public Talk _autoTalk = new Talk();
        public bool _escapeFlag;
        public bool _raidFlag;
        public NPCData_TalkGroup _IM_talkGroup;
        public bool _subInteractMissionActive;

        /// <summary>
        /// Removes only the visible bubble. The cell's running flag, index and list stay, so the
        /// next timer step shows the following sentence.
        /// </summary>
        public void DropCurrentTalk() => _autoTalk.DropTalk();

        public class TalkCell
        {
            public STimer _timerForEnd  = new STimer();

            public float _priority;
            public float _dialogSec;
            
            public bool _isRunning;
            DialogBubble _dialogBubble;
            string[] _terms;
            List<string> _newTerms;
            int _currentTermIndex;
            Transform _target;
            public bool Update()
            {
                // The talk ends once every term, the last one included, has been shown.
                if(_currentTermIndex >= _newTerms.Count)
                    return true;

                
                
                // The first term holds the cell until the cell timer runs out; the timer is then
                // restarted for each later term so every bubble stays up for its display time.
                if (_timerForEnd.overTime)
                {
                    // With three terms: term 0 shows at Start2 and holds 15 s, terms 1 and 2 hold
                    // 3 s each, and the step after term 2 returns true.
                    _currentTermIndex++;
                    if (_currentTermIndex >= _newTerms.Count)
                        return true;
                    _timerForEnd.Restart(_dialogSec);
                    func_show_dialog2();
                }
                return false;
            }

            public void End()
            {
                if (_dialogBubble != null)
                {
                    Undying.Dialogue.DialogueBubbleSystem.Instance.ForceRemoveBubble(_dialogBubble);
                    _dialogBubble = null;
                }
            }

            /// <summary>
            /// Keeps the list by reference, and start_talk passes the Talk's own _curTalkList, so
            /// clearing that list later changes what this cell reads.
            /// </summary>
            public void Start2(Transform target,List<string> terms, float cellSec, float dialogSec, float priority)
            {
                _isRunning = true;
                _currentTermIndex = 0;
                
                _timerForEnd.Restart(cellSec);
                
                _priority = priority;
                _target = target;
                _newTerms = terms;
                _dialogSec = dialogSec;
                func_show_dialog2();
            }

            void func_show_dialog2()
            {
                // Removing the previous bubble first keeps at most one bubble per cell.
                End();

                _dialogBubble = DialogueService.ShowDialogueBubble(_target.gameObject, _newTerms[_currentTermIndex],
                     Vector3.zero, _dialogSec);
                
            }
        }

        public class Talk
        {
            TalkCell _currentTalkCell = new TalkCell();
            List<string> _curTalkList = new List<string>();
            
            /// <summary>
            /// Holds -1 while no talk is in progress.
            /// </summary>
            int _curPri = -1;
            
            public void StartTalk_Group(Transform user,NPCData_TalkGroup talkGroup, int newPri,bool isSingle = false)
            {
                // Advances the current talk first; this may finish it and empty the list before
                // the priority checks.
                UpdateTalk(user);
                if (talkGroup == null)
                    return;
                
                if (_curTalkList.Count == 0)
                {
                    GetSentence(talkGroup, isSingle);
                    
                    // Clearing _isRunning makes the following UpdateTalk skip the old cell and
                    // restart it on the new list.
                    _currentTalkCell._isRunning = false;
                    _curPri = newPri;
                    UpdateTalk(user);
                    return;
                }
                if (newPri < _curPri)
                {
                    Debug.LogFormat("LowP,ignore");
                    return;
                }

                if (newPri > _curPri)
                {
                    _curTalkList.Clear();
                    GetSentence(talkGroup, isSingle);

                    _currentTalkCell._isRunning = false;
                    _curPri = newPri;
                    UpdateTalk(user);
                    return;
                }

                // At equal priority, a full group below 3 does not interrupt; priority 3 and up,
                // or a single sentence, restarts. For example, current 2 and new 2 as a full group
                // is ignored, while current 3 and new 3 restarts.
                if (newPri < 3 && !isSingle)
                {
                    return;
                }
                
                _curTalkList.Clear();
                GetSentence(talkGroup, isSingle);

                _currentTalkCell._isRunning = false;
                _curPri = newPri;
                UpdateTalk(user);
            }

            void GetSentence(NPCData_TalkGroup talkGroup, bool isSingle)
            {
                if (isSingle)
                {
                    // Random.Range with int bounds excludes the upper bound, so any index from 0
                    // to Count-1 can be picked.
                    int index = Random.Range(0, talkGroup._terms.Count);

                    _curTalkList.Add(talkGroup._terms[index]);
                    return;
                }
                
                // Appends, so callers either clear the list first or reach here with it already
                // empty.
                for (int i = 0; i < talkGroup._terms.Count; i++)
                {
                    _curTalkList.Add(talkGroup._terms[i]);
                }
            }

            public void UpdateTalk(Transform user)
            {
                if (_currentTalkCell._isRunning)
                {
                    // On finish the priority and list are reset, so the Count check below returns
                    // and the talk does not restart.
                    if (_currentTalkCell.Update())
                    {
                        _currentTalkCell._isRunning = false;
                        _curPri = -1;
                        _curTalkList.Clear();

                    }
                    else
                        return;

                }

                if(_curTalkList.Count == 0)
                    return;
                start_talk(user,_curTalkList);
            }
            
            /// <summary>
            /// The first term holds the cell for 15 seconds, each later one for 3, and each bubble
            /// shows for 3 seconds.
            /// </summary>
            void start_talk(Transform t,List<string> group)
            {
                float maxShowSec = 3;
                float maxTalkSec = 15;

                _currentTalkCell.Start2(  t,
                    _curTalkList,
                    maxTalkSec,
                    maxShowSec,
                    _curPri
                );
            }
            public void DropTalk() => _currentTalkCell.End();
        
        }
    }
    
    

}
