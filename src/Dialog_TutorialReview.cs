/*
 * Lists each tutorial recorded in the public save as a selectable TutorialItem; selecting one
 * shows the panel of the same name under tutorialRoot. BaseUI delivers a close callback and an
 * input-skip callback through OnReceiveData. Items are created once per tutorial id and kept
 * across openings, then reset, and the first one is selected. Closing by button or Cancel runs the
 * close callback and clears the selection.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Undying;
using Undying.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using SF;

public class Dialog_TutorialReview : MonoBehaviour
{
    [SerializeField] private Transform tutorialRoot;
    [SerializeField] private TutorialItem tutorialItem;
    [SerializeField] private Transform tutorialItemsRoot;
    [SerializeField] private ButtonController closeBtn;
    private Action onCloseCall;
    private Action<bool> onUIInputSkip;
    /// <summary>
    /// Tutorial ids that already have an item; the list lives as long as this component, so each id
    /// gets only one item.
    /// </summary>
    private List<string> instantiatedTutorials = new List<string>();

    private void Awake()
    {
        GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
        closeBtn.AddListener(OnClose);
    }

    private void OnEnable()
    {
        UISystem.CancelEvent += OnClose;
    }

    private void OnDisable()
    {
        UISystem.CancelEvent -= OnClose;
    }

    public void OnReceiveData(object[] args)
    {
        onCloseCall = (Action)args[0];
        onUIInputSkip = (Action<bool>)args[1];
        // Called with false on every opening, before the save checks can return early.
        onUIInputSkip(false);
        if (PublicSave.Instance == null) return;
        if (PublicSave.Instance.tutorialsShown == null) return;
        List<string> tutorials = PublicSave.Instance.tutorialsShown;
        for (int i = 0; i < tutorials.Count; i++)
        {
            if (!instantiatedTutorials.Contains(tutorials[i]))
            {
                TutorialItem newItem = Instantiate(tutorialItem, tutorialItemsRoot);
                instantiatedTutorials.Add(tutorials[i]);
                // The index is the 1-based position in tutorialsShown, which TutorialItem uses
                // when scrolling the list.
                newItem.SetUpData(tutorials[i],GetTutorialPanel(tutorials[i]), tutorialItemsRoot,i + 1);
            }
        }
        // Resets every item, hiding its highlight and panel, before the first one is selected.
        for (int i = 0; i < tutorialItemsRoot.childCount; i++)
        {
            tutorialItemsRoot.GetChild(i).GetComponent<TutorialItem>().ResetItem();
        }
        if (tutorialItemsRoot.childCount > 0 && tutorialItemsRoot.GetChild(0) != null)
        {
            // Selecting the first item triggers its OnSelect, which shows that tutorial's panel.
            EventSystem.current.SetSelectedGameObject(tutorialItemsRoot.GetChild(0).gameObject);
        }
    }

    /// <summary>
    /// Returns the child of tutorialRoot whose name equals the id, or null when none matches;
    /// TutorialItem accepts a null panel.
    /// </summary>
    GameObject GetTutorialPanel(string tutorialId)
    {
        foreach (Transform item in tutorialRoot)
        {
            if (item.name == tutorialId)
                return item.gameObject;
        }
        return null;
    }

    void OnClose()
    {
        onCloseCall?.Invoke();
        EventSystem.current.SetSelectedGameObject(null);
    }
}
