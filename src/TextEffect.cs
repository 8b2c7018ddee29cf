/*
 * Draws a pooled background rectangle behind each line of a UI Text. On each mesh rebuild it
 * groups the glyph quads into lines by vertical position and records each line's bounds. After
 * yielding, it places one background per line as the first sibling under the text's parent.
 * Backgrounds come from, and return to, a stack-based pool whose inactive spares sit under the
 * text itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextEffect : BaseMeshEffect
{
    public RectTransform m_prefab;
    public Vector2 m_padding;
    public Vector3 _offset;

    private Text m_text;
    private int m_lineCount;

    private List<LineInfo> m_lineInfos;
    private List<RectTransform> m_bgs;

    private BgPool m_bgPool;

    protected override void OnDestroy()
    {
        // Active backgrounds live under the parent, so they are destroyed separately from the
        // pooled spares.
        if (m_bgPool != null)
        {
            DestroyBgs();
            m_bgPool.DestroyPool();
        }
    }

    void Init()
    {
        m_text = GetComponent<Text>();

        m_lineInfos = new List<LineInfo>();
        m_bgs = new List<RectTransform>();
        m_bgPool = new BgPool();
        m_bgPool.Init(m_prefab, transform);
    }

    public async override void ModifyMesh(VertexHelper vh)
    {
        if (ParseLineInfos(vh))
        {
            // Yielding moves the reparenting and resizing out of the mesh rebuild. In edit mode
            // only the line bounds are parsed.
            await Task.Yield();
            if(Application.isPlaying)
                UpdateBgs();
        }
    }
    
    bool ParseLineInfos(VertexHelper vh)
    {
        // Returning false leaves the previous backgrounds as they are.
        if(!IsActive() || vh.currentVertCount == 0)
            return false;
        
        if (m_bgPool == null)
        {
            Init();
        }
        var generator = m_text.cachedTextGenerator;

        m_lineCount = generator.lineCount;
        m_lineInfos.Clear();
        for (int i = 0; i < m_lineCount; i++)
        {
            var info = new LineInfo();
            m_lineInfos.Add(info);
        }
        
        var verts = new List<UIVertex>();
        vh.GetUIVertexStream(verts);

        int lineIndex = 0;
        // The vertex stream is a triangle list, with six vertices per glyph quad.
        for (int i = 0; i < verts.Count; i += 6)
        {
            if (i == 0)
                lineIndex = 0;
            else
            {
                LineInfo lineInfo = m_lineInfos[lineIndex];
                UIVertex uv = verts[i];
                float errorVal = 1f;
                // A quad whose first vertex sits below the current line's lowest point plus 1 unit
                // starts the next line.
                if (uv.position.y < lineInfo.minY + errorVal)
                    lineIndex++;
            }
            
            for (int j = 0; j < 6; j++)
            {
                var uiVertex = verts[i + j];
                var pos = uiVertex.position;
                var lineInfo = m_lineInfos[lineIndex];
                lineInfo.addVertexPos(ref pos);
            }
        }

        // Lines without glyphs, such as empty lines, have no bounds and get no background.
        m_lineInfos.RemoveAll(info => info.maxY < info.minY);
        m_lineCount = m_lineInfos.Count;

        return true;
    }

    void UpdateBgs()
    {
        ClearBgs();
        
        for (int i = 0; i < m_lineCount; i++)
        {
            RectTransform bg = m_bgPool.GetBg();
            // As a sibling drawn before the text, the background renders underneath it.
            bg.SetParent(transform.parent);
            bg.gameObject.SetActive(true);
            m_bgs.Add(bg);
            bg.SetAsFirstSibling();
        }

        // Adds the parent's pivot distance from its left and bottom edges to the text's local
        // position plus _offset. This turns line bounds, which are relative to the text's pivot,
        // into insets from the parent's edges.
        var localPosition = transform.localPosition + _offset;

        var parent = transform.parent.GetComponent<RectTransform>();
        var parentSize = new Vector2(0,0);
        parentSize.x = localPosition.x;
        parentSize.y = localPosition.y;
        // The Unity object conversion is false when the parent has no RectTransform.
        if ((bool)parent)
        {
            parentSize.x += parent.rect.width * parent.pivot.x;
            parentSize.y += parent.rect.height * parent.pivot.y;
        }

        else
        {
            parentSize.x += Screen.width * 0.5f / m_text.pixelsPerUnit;
            parentSize.y += Screen.height * 0.5f / m_text.pixelsPerUnit;
        }

        Rect bound = new Rect();
        for (int i = 0; i < m_lineCount; i++)
        {
            m_lineInfos[i].getBound(ref bound);

            m_bgs[i].transform.localPosition = transform.localPosition;

            // Padding widens each side. With a parent 400 wide and pivot 0.5, text at x -50, no
            // _offset, bound x 10, width 80 and padding 5, the inset is 200-50+10-5 = 155 and the
            // width is 90.
            m_bgs[i].SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, parentSize.x + bound.x - m_padding.x, bound.width + m_padding.x * 2);
            m_bgs[i].SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, parentSize.y + bound.y - m_padding.y, bound.height + m_padding.y * 2);
        }
    }

    void ClearBgs()
    {
        for (int i = 0; i < m_bgs.Count; i++)
        {
            var bg = m_bgs[i];
            m_bgPool.RecycleBg(bg);
        }

        m_bgs.Clear();
    }

    void DestroyBgs()
    {
        for (int i = 0; i < m_bgs.Count; i++)
        {
            Destroy(m_bgs[i].gameObject);
        }

        m_bgs.Clear();
    }

    class LineInfo
    {
        public float minY;
        public float maxY;
        public float minX;
        public float maxX;

        public LineInfo()
        {
            // Inverted extremes let the first vertex set all four bounds. A line that never
            // receives a vertex keeps maxY below minY.
            minY = float.MaxValue;
            maxY = float.MinValue;
            minX = float.MaxValue;
            maxX = float.MinValue;
        }

        public void addVertexPos(ref Vector3 pos)
        {
            if (minX > pos.x)
                minX = pos.x;
            if (minY > pos.y)
                minY = pos.y;
            if (maxX < pos.x)
                maxX = pos.x;
            if (maxY < pos.y)
                maxY = pos.y;
        }

        public void getBound(ref Rect bound)
        {
            bound.Set(minX, minY, maxX-minX, maxY-minY);
        }
    }

    class BgPool
    {
        RectTransform m_prefab;
        Transform m_poolRoot;
        private Stack<RectTransform> m_pool = new Stack<RectTransform>();

        public void Init(RectTransform prefab, Transform poolRoot)
        {
            this.m_prefab = prefab;
            this.m_poolRoot = poolRoot;
        }

        RectTransform MakeNew()
        {
            // New backgrounds are created inactive under the pool root, keeping their local rather
            // than world placement.
            var rectTransform = Instantiate<RectTransform>(m_prefab, m_poolRoot,false);
            rectTransform.gameObject.SetActive(false);
            return rectTransform;
        }

        public RectTransform GetBg()
        {
            if (m_pool.Count > 0)
                return m_pool.Pop();
            return MakeNew();
        }

        public void RecycleBg(RectTransform bg)
        {
            bg.gameObject.SetActive(false);
            // Recycled backgrounds go back under the pool root, which is the text's own transform.
            bg.SetParent(m_poolRoot);
            m_pool.Push(bg);
        }

        public void DestroyPool()
        {
            while (m_pool.Count > 0)
            {
                var bg = m_pool.Pop();
                Destroy(bg.gameObject);
            }
        }
    }
}
