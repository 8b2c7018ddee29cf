/*
 * Toast dialog that shows only a title. It hides itself while a covering dialog sits above it and
 * reappears once it is uncovered.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MiniUI
{
    public class CommonToastPage : UIPage
    {
        [SerializeField] private Text _txtTitle;
        
        public void Init(string title)
        {
            _txtTitle.text = title;
        }

        public override void OnCorvered()
        {
            this.gameObject.SetActive(false);
        }

        public override void OnUnCorvered()
        {
            this.gameObject.SetActive(true);
        }
    }
}
