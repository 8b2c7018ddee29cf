// Stand-in for DG.TrelloAPI, the bug reporter's Trello client: there is no network here, so it never connects and its uploads end with an error logged.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DG.TrelloAPI
{
    /// <summary>
    /// Each routine waits one frame and then only logs a warning, and IsConnected is always false.
    /// Nothing fills cachedLists, so IsListCached is always false, and NewList and NewCard only
    /// build local objects.
    /// </summary>
    public class TrelloCard
    {
        public string name;
        public string desc;
        public string idList;
        public string pos;
    }

    public class TrelloList
    {
        public string name;
        public string idBoard;
    }

    public class Trello
    {
        readonly string key;
        readonly string token;
        readonly HashSet<string> cachedLists = new HashSet<string>();
        string currentBoard;

        public Trello(string key, string token)
        {
            this.key = key;
            this.token = token;
        }

        public bool IsConnected() => false;

        static IEnumerator Unreachable(string what)
        {
            yield return null;
            Debug.LogWarning("Trello: cannot reach the server to " + what + ": there is no network here.");
        }

        public IEnumerator PopulateBoardsRoutine() => Unreachable("read the boards");

        public void SetCurrentBoard(string name)
        {
            currentBoard = name;
            Debug.LogWarning("Trello: board '" + name + "' is not among the boards read (none were).");
        }

        public IEnumerator PopulateListsRoutine() => Unreachable("read the lists of board '" + currentBoard + "'");

        public bool IsListCached(string name) => cachedLists.Contains(name);

        public TrelloList NewList(string name) => new TrelloList { name = name, idBoard = currentBoard };

        public IEnumerator UploadListRoutine(TrelloList list) => Unreachable("upload list '" + list.name + "'");

        public TrelloCard NewCard(string name, string description, string listName, bool newCardsOnTop)
            => new TrelloCard { name = name, desc = description, idList = listName, pos = newCardsOnTop ? "top" : "bottom" };

        // Yields no card id: the card was never created.
        public IEnumerator UploadCardRoutine(TrelloCard card) => Unreachable("upload card '" + card.name + "'");

        public IEnumerator SetUpAttachmentInCardRoutine(string cardId, string attachmentName, Texture2D image)
            => Unreachable("attach '" + attachmentName + "'");

        public IEnumerator SetUpAttachmentInCardRoutine(string cardId, string attachmentName, string text)
            => Unreachable("attach '" + attachmentName + "'");

        public IEnumerator SetUpAttachmentInCardFromFileRoutine(string cardId, string attachmentName, string path)
            => Unreachable("attach '" + attachmentName + "'");
    }
}
