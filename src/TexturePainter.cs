/*
 * Lets the user draw with the left mouse button on a texture shown in a RawImage, sized to the
 * image's rect in Start. While the button is held, each frame maps the pointer to pixel
 * coordinates and paints a segment from the previous point with Drawing.PaintLine. The pen paints
 * in its color and the eraser in Color.clear. Vector2.zero means there is no previous point. Save
 * copies the non-clear drawing pixels onto a caller's texture, rescaled to its size.
 */
using System;
using DG.Util;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;


public class TexturePainter : MonoBehaviour {

    [SerializeField]
    private RawImage _targetRawImage;

    // the texture generated and applied to the RawImage
    private Texture2D _drawingTexture;

    private PenTool        _pen    = new PenTool();
    private EraserTool     _eraser = new EraserTool();
    private DrawingTool    _drawingTool;
    /// <summary>
    /// One Stroke is reused for every segment and refilled by Set.
    /// </summary>
    private Drawing.Stroke _stroke = new Drawing.Stroke();
    private Vector2        _curPoint;
    private Vector2        _prevPoint;

    public enum DrawingTool {
        Pen   = 0,
        Eraser= 1,
        None  = 2
    }

    private void PenBrush(Vector2 p1, Vector2 p2) {

        // A zero end point is replaced by the start, which paints a single dab.
        if (p2 == Vector2.zero) {
            p2 = p1;
        }
        _stroke.Set(p1, p2, _pen.width, _pen.hardness, _pen.color);
        Drawing.PaintLine(_stroke, ref _drawingTexture);
    }

    private void Eraser(Vector2 p1, Vector2 p2) {

        if (p2 == Vector2.zero) {
            p2 = p1;
        }
        // Erasing writes Color.clear, which MergeTextures skips, so erased areas leave the base
        // texture untouched.
        _stroke.Set(p1, p2, _eraser.width, _eraser.hardness, Color.clear);
        Drawing.PaintLine(_stroke, ref _drawingTexture);
    }

    private void Start() {
        var textureSize = _targetRawImage.rectTransform.rect;
        // The rect size is truncated to whole pixels and read only here, so later resizing of the
        // image does not resize the texture.
        _drawingTexture = new Texture2D((int)textureSize.width, (int)textureSize.height, TextureFormat.RGBA32, false, false);
        _targetRawImage.texture = _drawingTexture;

        Init();
    }

    public void Init() {
        ClearTexture();
        _prevPoint = Vector2.zero;
        _curPoint = Vector2.zero;
        _drawingTool = DrawingTool.Pen;
    }


    public void ClearTexture() {
        if (_drawingTexture != null) {
            // A new Color array is all (0,0,0,0), which equals Color.clear, so clearing makes
            // every pixel transparent.
            Color[] resetColorsArray = new Color[_drawingTexture.width * _drawingTexture.height];
            _drawingTexture.SetPixels(resetColorsArray);
            _drawingTexture.Apply();
        }
    }


    /// <summary>
    /// This functions sets the specified draw mode
    /// </summary>
    public void SelectTool(DrawingTool tool) {

        _drawingTool = tool;
    }


    private void Update() {

        // if left mouse button clicked and mouse is positioned over the target RawImage object
        if (Input.GetMouseButton(0)) {

            Vector2 localPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_targetRawImage.rectTransform, Input.mousePosition, null, out localPos);

            var rect = _targetRawImage.rectTransform.rect;
            // Local coordinates are measured from the pivot. Adding half the size maps a centered
            // pivot onto 0..width-1: on a 200x100 rect, local (-100,-50) becomes pixel (0,0).
            var curPos = new Vector2((int)(localPos.x + rect.width/2), (int)(localPos.y + rect.height/2));
            if (curPos.x < 0 || curPos.x >= rect.width || curPos.y < 0 || curPos.y >= rect.height) {
                return;
            }

            // The first frame of a press only records the start point, so painting begins on the
            // next frame. A press exactly at pixel (0,0) also reads as no start point.
            if (_prevPoint == Vector2.zero) {
                _prevPoint = curPos;
                return;
            }

            _curPoint = curPos;
            if (_drawingTool == DrawingTool.Pen) {
                PenBrush(_prevPoint, _curPoint);
            } else if (_drawingTool == DrawingTool.Eraser) {
                Eraser(_prevPoint, _curPoint);
            }

            _prevPoint = _curPoint;
        }
        if (Input.GetMouseButtonUp(0)) {
            // Cleared on release so the next press does not join onto this stroke's last point.
            _prevPoint = Vector2.zero;
            _curPoint  = Vector2.zero;
        }
    }

    /// <summary>
    /// This function changes drawing color
    /// </summary>
    public void SetPenColor(Color c) {
        _pen.color = c;
    }

    /// <summary>
    /// This function changes drawing width
    /// </summary>
    public void SetPenSize(float s) {
        _pen.width = s;
    }

    public void SetEraserSize(float s) {
        _eraser.width = s;
    }

    /// <summary>
    /// This function saves the current drawing
    /// </summary>
    public void Save(ref Texture2D finalTexture) {
        MergeTextures(ref finalTexture, ref _drawingTexture);
    }

    /// <summary>
    /// Uses nearest-pixel resampling: a 200x100 drawing on a 400x200 base gives a scale of 0.5, so
    /// base pixel (10,7) reads drawing pixel (5,3). Non-clear pixels overwrite the base outright
    /// without blending, and both textures must be readable.
    /// </summary>
    public static void MergeTextures(ref Texture2D baseTex, ref Texture2D drawingTex) {

        // scale x, y
        float scaleX = drawingTex.width  / (float)baseTex.width;
        float scaleY = drawingTex.height / (float)baseTex.height;

        for (int y = 0; y < baseTex.height; y++)  {

            for(int x = 0; x < baseTex.width; x++) {

                Color c = drawingTex.GetPixel((int)(x * scaleX), (int) (y * scaleY));
                if (c != Color.clear) {
                    baseTex.SetPixel(x, y, c);
                }
            }
        }
        baseTex.Apply();
    }

    // pen tool settings
    public class PenTool {
        public float width    = 2;
        public float hardness = 50;
        public Color color    = Color.white;
    }

    // eraser tool settings
    public class EraserTool {
        public float width    = 2;
        public float hardness = 50;
    }
}
