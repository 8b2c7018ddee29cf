/*
 * Runs a selection dialog that lists book or story options for a sofa mini-game, shows the
 * highlighted option's buff name, buff icon and description, and starts the chosen game. A game
 * type name arrives through the BaseUI receive-data handler. GetRelevantItems turns it into
 * GameOption entries, and RefreshItems copies those into scroll-view rows in the same order.
 * Because the two lists share indices, the detail panel and submit both look up options by the
 * scroll view's selection index. Input comes from the two buttons and from UISystem events, and
 * submitting or cancelling both go through Close.
 */
using System.Collections.Generic;
using SF;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class Dialog_SofaGameSelect : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private ItemScrollView scrollView;
        [SerializeField] private Text description;
        [SerializeField] private Text title;
        [SerializeField] private Image icon;
        [SerializeField] private ButtonController btn_confirm;
        [SerializeField] private ButtonController btn_cancel;
        /// <summary>
        /// Kept index-aligned with scrollDatas: entry i here backs row i in the scroll view, which
        /// OnSelectionChanged and OnSubmit rely on.
        /// </summary>
        private readonly List<GameOption> options = new List<GameOption>();
        List<ScrollItemData> scrollDatas = new List<ScrollItemData>();

        /// <summary>
        /// Pairs the playable game object with its display text and sprites; BuffName and BuffIcon
        /// are filled in after construction.
        /// </summary>
        private class GameOption
        {
            public SofaGameBase Game { get; set; }
            public string Name { get; set; }
            public Sprite Icon { get; set; }
            public string Description { get; set; }
            public string BuffName { get; set; }
            public Sprite BuffIcon { get; set; }
            public string LeveText { get; set; }

            public GameOption(SofaGameBase game, string name, Sprite icon, string description)
            {
                Game = game;
                Name = name;
                Icon = icon;
                Description = description;
            }
        }
        private void Awake()
        {
            gameObject.GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);
            btn_confirm.AddListener(OnSubmit);
            btn_cancel.AddListener(OnCancel);
            scrollView.OnSelectionChanged(OnSelectionChanged);
        }

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable means a hidden dialog ignores global
            // submit, navigate and cancel input, and showing it again does not add duplicate
            // handlers.
            UISystem.SubmitEvent += OnSubmit;
            UISystem.NavigateBtnEvent += OnNavigate;
            UISystem.CancelEvent += OnCancel;
        }
        private void OnDisable()
        {
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.NavigateBtnEvent -= OnNavigate;
            UISystem.CancelEvent -= OnCancel;
        }
        void OnReceiveData(object[] args)
        {
            // args[0] must hold a SofaGameType member name such as "BOOK"; Enum.Parse throws for a
            // name it does not know.
            string value = args[0].ToString();
            SofaGameType type = (SofaGameType)System.Enum.Parse(typeof(SofaGameType), value);
            GetRelevantItems(type);
        }
        private void GetRelevantItems(SofaGameType gameType)
        {
            // For a type matched by neither case, options stays empty and RefreshItems is not
            // called.
            options.Clear();
            switch (gameType)
            {
                case SofaGameType.BOOK:
                    var books = MiniGameCtrlSystem.Instance.GetBooks();
                    for (var i = 0; i < books.Count; i++)
                    {
                        var itemId = books[i].itemId;
                        var bookData = SingletonData.BookDatabase.GetBookData(itemId);
                        BookGame bookG;
                        string description = string.Empty;
                        // Comic books become ComicBookGame and every other book type becomes
                        // SkillBookGame; both keep the itemId that OnSubmit uses to charge
                        // endurance.
                        if (bookData.bookType == SofaGame_BookType.COMIC)
                        {
                            bookG = new ComicBookGame(bookData, itemId);
                        }
                        else
                        {
                            bookG = new SkillBookGame(bookData, itemId);
                        }
                        description = bookG.Description;
                        var op = new GameOption(bookG, ItemService.GetItemName(itemId), ItemService.GetItemIcon(itemId), description);
                        var puff = bookData.GetEffect();
                        op.BuffName = puff.Name;
                        string iconName = puff.IconName;
                        // The effect's icon name is placed inside the asset key, so each book
                        // shows the sprite for its own effect.
                        op.BuffIcon = SAssetsManager.Instance.LoadAsset<Sprite>($"BookEffectsIcon/BookEffects.spriteatlas[{iconName}]").WaitForCompletion();
                        options.Add(op);
                    }
                    RefreshItems(options);
                     break;
                case SofaGameType.STORY:
                    var plotCollectionTemplates = MiniGameCtrlSystem.Instance.GetPlotCollection;
                    for (var i = 0; i < plotCollectionTemplates.Count; i++)
                    {
                        var plotCollectionTemplate = plotCollectionTemplates[i];
                        StoryGame plotG = new StoryGame(plotCollectionTemplate);
                        // The item icon comes from the template's iconName and the buff icon from
                        // the StoryGame, using the same effects atlas as books; the title is the
                        // translation of PlotCollectionId.
                        Sprite icon = SAssetsManager.Instance.LoadAsset<Sprite>($"ItemIcon/ItemIcon.spriteatlas[{plotCollectionTemplate.iconName}]").WaitForCompletion();
                        Sprite buffIcon = SAssetsManager.Instance.LoadAsset<Sprite>($"BookEffectsIcon/BookEffects.spriteatlas[{plotG.IconName}]").WaitForCompletion();
                        string description = plotG.Description;
                        GameOption gameOption = new GameOption(plotG, LanguageService.GetTranslation(plotCollectionTemplate.PlotCollectionId), icon, description);
                        gameOption.BuffIcon = buffIcon;
                        gameOption.BuffName = plotG.BuffName;
                        options.Add(gameOption);
                    }
                    RefreshItems(options);
                    break;
            }
        }


        private void RefreshItems(IReadOnlyList<GameOption> ops)
        {
            scrollDatas.Clear();
            for (var i = 0; i < ops.Count; i++)
            {
                ScrollItemData itemData = new ScrollItemData()
                {
                    name = ops[i].Name,
                    icon = ops[i].Icon,
                    description = ops[i].Description,
                    buffName = ops[i].BuffName,
                    buffIcon = ops[i].BuffIcon
                };
                scrollDatas.Add(itemData);
            }
            // Rows are pushed in full, then the first cell is selected and the panel is updated
            // straight away, so the dialog opens with option 0 shown.
            scrollView.UpdateData(scrollDatas);
            scrollView.SelectCell(0);
            OnSelectionChanged(scrollView.GetCurrentSelectionIndex());
        }

        void OnSelectionChanged(int index)
        {
            // The bounds check covers an empty list or a selection index outside the options, such
            // as -1; in those cases the icon is hidden and the texts are blanked.
            if (index >= 0 && index < options.Count)
            {
                // The panel title shows the buff name, while the option's Name only appears in the
                // scroll row.
                title.text = options[index].BuffName;
                icon.sprite = options[index].BuffIcon;
                icon.gameObject.SetActive(true);
                description.text = options[index].Description;
            }
            else
            {
                icon.gameObject.SetActive(false);
                description.text = "";
                title.text = "";
            }
        }

        private void OnNavigate(Vector2 value)
        {
            // Only the horizontal component matters: for example, x = -1 moves back and x = 1
            // moves forward. A purely vertical or zero input only refreshes the panel.
            if (value.x < 0)
            {
                scrollView.SelectPrevCell();
            }
            else if (value.x > 0)
            {
                scrollView.SelectNextCell();
            }
            OnSelectionChanged(scrollView.GetCurrentSelectionIndex());
        }

        public void OnSubmit()
        {
            int index = scrollView.GetCurrentSelectionIndex();
            // With no valid selection, submit does nothing and the dialog stays open.
            if (index < 0 || index >= options.Count)
            {
                return;
            }
            var op = options[index];
            if (op.Game is BookGame b)
            {
                string id = b.ItemId;
                // Only book games cost something here. The first team or home item with this id
                // and at least CostEndurence endurance loses that amount; for example, with a cost
                // of 10, endurance 25 becomes 15.
                InventoryService.FindItemFromTeamAndHome(x => x.itemId == id && x.endurance >= MiniGameCtrlSystem.Instance.CostEndurence).ChangeEndurance(-MiniGameCtrlSystem.Instance.CostEndurence);
            }

            // Close runs first, so CancelSelectGameContent is called before SelectGameContent
            // receives the chosen game.
            Close(false);
            MiniGameService.SelectGameContent(op.Game);
        }

        public void OnCancel()
        {
            Close();
        }

        /// <summary>
        /// Clears both lists so the next open starts from fresh data, notifies MiniGameService, and
        /// hides the dialog by its registered name.
        /// </summary>
        private void Close(bool recover = true)
        {
            options.Clear();
            scrollDatas.Clear();
            MiniGameService.CancelSelectGameContent();
            GameUI.Instance.Dialog.Hide("Dialog_SofaGameSelect");
        }
    }

}
