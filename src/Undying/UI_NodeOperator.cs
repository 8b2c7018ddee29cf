/*
 * Drives a set of operation buttons taken from this object's children. ShowOperations opens a
 * batch, lets the caller's handler add name and action pairs through AddOperationCell, and then
 * closes the batch. Closing the batch activates one child per pair, labels it and binds its
 * action, and hides the other children. A click runs the action stored at that button's index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Undying
{
    public class UI_NodeOperator : MonoBehaviour
    {
        public delegate void OperationHandle(UI_NodeOperator op);


        private List<string> _namesBatch = new List<string>();
        private List<Action> _actionsBatch = new List<Action>();

        internal Button[] _opButtons;
        internal Text[] _opText;
        internal Transform[] _nodeButtons;

        private Transform _buttonsRoot;
        private Action[] _actions;
        /// <summary>
        /// This flag is true only between func_startOperation and func_endOperations. Cells added
        /// outside that window are still queued, but they are cleared when the next batch starts.
        /// </summary>
        private bool _operationBatchFlag;

        public void HideOperations()
        {
            if (_buttonsRoot != null)
                _buttonsRoot.gameObject.SetActive(false);
        }

        public void ShowOperations(OperationHandle handle)
        {
            _buttonsRoot.gameObject.SetActive(true);

            func_startOperation();

            // The handler must add at most one cell per child, because names and actions are
            // written by index into arrays sized to the child count.
            handle(this);

            func_endOperations();
        }

        /// <summary>
        /// Each child of root needs a Button, and a Text in itself or its children, and each child
        /// gets one slot. The buttons stay hidden until ShowOperations runs.
        /// </summary>
        public void InitNodeOperators(Transform root)
        {
            int childCount = root.childCount;
            _buttonsRoot = root;
            _opButtons = new Button[childCount];
            _opText = new Text[childCount];
            _nodeButtons = new Transform[childCount];

            int count = _nodeButtons.Length;
            _opButtons = new Button[count];
            _opText = new Text[count];
            _actions = new Action[count];

            for (int i = 0; i < count; i++)
            {
                _nodeButtons[i] = root.GetChild(i);
                _opButtons[i] = _nodeButtons[i].GetComponent<Button>();
                _opText[i] = _nodeButtons[i].GetComponentInChildren<Text>();

                // The loop counter is copied so that each listener keeps its own index. Capturing
                // i directly would share one variable, which ends at count.
                var index = i;
                _opButtons[i].onClick.AddListener(() => callback_opClick(index));
            }

            HideOperations();
        }

        private void func_startOperation()
        {
            if (_operationBatchFlag)
                SLog.Error(gameObject, "operationBatchFlag is true. forgot call func_endOperations ? ");
            _operationBatchFlag = true;

            _namesBatch.Clear();
            _actionsBatch.Clear();
        }

        public void AddOperationCell(string name, Action action)
        {
            if (!_operationBatchFlag)
                SLog.Error(gameObject, "operationBatchFlag is true. forgot call func_startOperation ? ");

            _namesBatch.Add(name);
            _actionsBatch.Add(action);
        }

        private void func_endOperations()
        {
            if (!_operationBatchFlag)
            {
                SLog.Error(gameObject, "operationBatchFlag is false. forgot call func_startOperation ? ");
                return;
            }

            _operationBatchFlag = false;

            // Children past this count keep their earlier text and action, but their buttons are
            // deactivated, so they cannot be clicked.
            var valid = _namesBatch.Count;

            func_showOperations(valid);
            func_showName(_namesBatch.ToArray());
            func_setActions(_actionsBatch.ToArray());

            _namesBatch.Clear();
            _actionsBatch.Clear();
        }

        void Awake()
        {
            // Awake uses this object's own children, so the buttons must already be children when
            // it runs.
            InitNodeOperators(transform);
        }

        void func_showOperations(int count)
        {
            for (int i = 0; i < _nodeButtons.Length; i++)
            {
                if (i < count)
                {
                    _nodeButtons[i].gameObject.SetActive(true);
                }
                else
                {
                    _nodeButtons[i].gameObject.SetActive(false);
                }
            }
        }

        void func_showName(params string[] names)
        {
            for (int i = 0; i < names.Length; i++)
            {
                _opText[i].text = names[i];
            }
        }

        void func_setActions(params Action[] actions)
        {
            for (int i = 0; i < actions.Length; i++)
            {
                _actions[i] = actions[i];
            }
        }

        void callback_opClick(int buttonIndex)
        {
            if (_actions[buttonIndex] != null)
                _actions[buttonIndex]();
        }
    }
}
