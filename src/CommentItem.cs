/*
 * Shows one scrolling bullet comment on a comment wall. Init fills in the text and like state from
 * a BulletComment, measures the width after layout, and starts a timed horizontal move. Update
 * advances that move each frame until it calls the finish callback. While hovered, the item
 * pauses, moves under the hover root and shows the like panel unless already liked. CommendComment
 * sends the like through the async callback and, on success, updates the count and colours and
 * reports the comment. Update does nothing until Init sets _startFly.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using static CommentWallPage;
public class CommentItem : MonoBehaviour
{
    [SerializeField]
    private Text content;
    [SerializeField] private RectTransform rectTransform;
    [SerializeField] private Text likesNumber;
    [SerializeField] private ContentSizeFitter contentSizeFitter;
    [SerializeField] private Transform commendPanel;
    [SerializeField]private Button commendBtn;
    [SerializeField] private Image CommendIcon;
    private float _width;
    private float _elapsedTime;
    private Action callback;
    private Vector3 _startPos;
    private Vector3 _endPos;
    private UniTask<bool> _uniTask;
    private Func<string,UniTask<bool>> commandCallback;
    private Action<BulletComment> commandCompleteCallback;
    private float _time;
    private bool _startFly;
    private bool isHovered = false;
    private int commends;
    private bool isCommended;
    private string commentId;
    private Transform hoveredRoot;
    private Transform parentCache;
    private  BulletComment _commentData;
    public  void Init(float posY, float startPosX, float endPosX, float canvasScale, float speed, Transform hoveredRoot, BulletComment comment, Action callback , Func<string,UniTask<bool>> commandCallback,Action<BulletComment> commandCompleteCallback ,bool selfComments =false)
    {
        _commentData = comment;
        // The current parent is kept so OnPointerExit can move the item back after hovering moved
        // it under hoveredRoot.
        parentCache= transform.parent;
        this.hoveredRoot = hoveredRoot;
        commentId = _commentData._id;
        likesNumber.text = comment.likes.ToString();
        commends = _commentData.likes;
        content.text = _commentData.content;
        content.color = selfComments ? Color.yellow : Color.white;
        isCommended = _commentData.likedByMe;
        
        CommendIcon.color = isCommended ? new Color(1f, 0.6f, 0f, 1f) : Color.white;
        commendBtn.GetComponent<Image>().color = isCommended ? new Color(1f, 0.6f, 0f, 1f) : Color.white;
        rectTransform.position = new Vector3(startPosX, posY, 0);

        gameObject.SetActive(true);
        contentSizeFitter.SetLayoutHorizontal();
        // Layout is forced after activation and text assignment so rect.width reflects the new
        // content before it is read.
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        _width = rectTransform.rect.width*canvasScale;


        _startPos = rectTransform.position;
        // The end point is moved left by the item's scaled width. For example, endPosX -100 with
        // width 300 gives -400.
        _endPos = new Vector3(endPosX - _width, posY, 0);

        _elapsedTime = 0;

        // The travel duration is picked at random within one second of speed. For example, speed 8
        // gives 7 to 9 seconds.
        _time = UnityEngine.Random.Range(speed - 1,  speed + 1);

        this.callback = callback;
        this.commandCallback = commandCallback;
        this.commandCompleteCallback = commandCompleteCallback;
        this._startFly = true;
    }

    void Update()
    {
        if (!_startFly)
        {
            return;
        }
        // Returning before adding deltaTime freezes the elapsed time, so the move resumes from the
        // same spot after hover.
        if (isHovered)
        {
            return;
        }

        _elapsedTime += Time.deltaTime;
        // With _time 8 and 4 seconds elapsed, the percent is 0.5, so the item sits midway. The
        // clamp stops it at _endPos.
        float elapsedPercent = Mathf.Clamp01(_elapsedTime / _time);
        rectTransform.position=Vector3.Lerp(_startPos, _endPos, elapsedPercent);
        
        if (elapsedPercent >= 1)
        {
            // The flag is cleared before the callback, so the callback fires once per Init.
            _startFly = false;
            callback?.Invoke();
        }
    }
    public void OnPointerEnter()
    {
        isHovered = true;
        transform.SetParent(hoveredRoot);
        if (isCommended)
        {
            return;
        }
        // The like panel is shown only for comments not yet liked.
        if (commendPanel.localScale == Vector3.zero )
        {
            commendPanel.localScale = Vector3.one;
        }
    }
    
    public void OnPointerExit()
    {
        isHovered =false;
        transform.SetParent(parentCache);
        if (isCommended)
        {
            return;
        }
        if (commendPanel.localScale == Vector3.one)
        {
            commendPanel.localScale = Vector3.zero;
        }
    }

    public async void CommendComment()
    {
        if (isCommended)
        {
            return;
        }
        // On a false result, only the panel hides and isCommended stays false, so the like can be
        // tried again.
        bool result = await commandCallback(commentId);
        if (result)
        {
            commends++;
            // The shown count is capped at 99. For example, 99 likes plus one still shows 99.
            if (commends >= 100)
            {
                commends = 99;
            }
            commendBtn.GetComponent<Image>().color = new Color(1f, 0.6f, 0f, 1f);
            CommendIcon.color = new Color(1f, 0.6f, 0f, 1f);
            isCommended = true;
            likesNumber.text = commends.ToString();
            commendPanel.localScale = Vector3.zero;
            // The callback gets the original data object, whose likes and likedByMe fields are not
            // changed here.
            commandCompleteCallback?.Invoke(_commentData);
        }
        else { commendPanel.localScale = Vector3.zero; }
    }
}
