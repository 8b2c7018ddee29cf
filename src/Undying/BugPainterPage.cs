/*
 * Lets the user draw over a screenshot. Init puts the texture into the RawImage, initializes the
 * painter and selects the pen. The pen and eraser buttons each show their own size slider and move
 * the highlight frame onto the chosen tool. Clear and save both ask for confirmation first. Save
 * passes the screenshot texture to the painter and then closes the page.
 */
using MiniUI;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class BugPainterPage:UIPage
    {
        [SerializeField]
        private Animator _animator;
        
        public RawImage Screenshot;
        
        [SerializeField]
        private Transform _toolFrame;
        
        [SerializeField]
        private Transform _pen;
        
        [SerializeField]
        private Transform _eraser;
        
        [SerializeField]
        private TexturePainter Painter;
        
        [SerializeField]
        private Slider _sliderPenSize;
        [SerializeField]
        private Slider _sliderEraserSize;

        public void Init(Texture screenShotTexture)
        {
            Screenshot.texture = screenShotTexture;
            // Painter.Init runs before SelectPen, so each Init leaves the page in pen mode with
            // the pen slider shown.
            Painter.Init();
            
            SelectPen();
        }

        public override void OnOpen()
        {
            _animator?.Play("open");
        }

        public void OnOpenAnimationFinish()
        {
            // OnOpen only starts the animation; IsOpened becomes true here, once the open
            // animation reports that it has finished.
            IsOpened= true;
        }

        public void SetPenColor(Image img)
        {
            Painter.SetPenColor(img.color);
        }

        public void SetPenSize(Slider s)
        {
            Painter.SetPenSize(s.value);
        }

        public void SetEraserSize(Slider s)
        {
            Painter.SetEraserSize(s.value);
        }

        public void ClearTexture()
        {
            var tip = Language.GetTheTranslation("UI/BugReport/Warning/DeleteDrawings");
            // The cancel callback is null, so cancelling only dismisses the box and keeps the
            // drawing.
            UIManager.Instance.ShowConfirmBox(tip, () =>
            {
                Painter.ClearTexture();
            }, null);
        }
        
        public void SelectEraser()
        {
            Painter.SelectTool(TexturePainter.DrawingTool.Eraser);
            _sliderPenSize.gameObject.SetActive(false);
            _sliderEraserSize.gameObject.SetActive(true);

            // Passing false keeps the frame's local offset, so it sits in the same place relative
            // to whichever tool it is moved under.
            _toolFrame.SetParent(_eraser,false);
        }
        
        public void SelectPen()
        {
            Painter.SelectTool(TexturePainter.DrawingTool.Pen);
            _sliderPenSize.gameObject.SetActive(true);
            _sliderEraserSize.gameObject.SetActive(false);
            _toolFrame.SetParent(_pen,false);
        }
        

        public void Save()
        {
            var tip = Language.GetTheTranslation("UI/BugReport/Warning/SaveDrawings");
            UIManager.Instance.ShowConfirmBox(tip, () =>
            {
                // If the screenshot is not a Texture2D, the as-cast gives null, and that null is
                // what Save receives.
                var newTexture = Screenshot.texture as Texture2D;
                Painter.Save(ref newTexture);    
                    
                Close();
            }, null);
        }

        public void CloseMe()
        {
            Close();
        }
    }
}
