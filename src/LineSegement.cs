/*
 * Sets which of six sprite pieces of a route segment are visible, and recolors them. Every state
 * method writes the active flag of all six renderers, so each call fully replaces the previous
 * state whatever the call order. Passed draws the line at full length. PassToLeft and PassToRight
 * halve it and show the matching side piece, and their isStartPos flag adds the start piece.
 * TurnRed and TurnWhite change colors only and leave visibility alone.
 */
using UnityEngine;
public class LineSegement : MonoBehaviour
{

    [SerializeField]
    public SpriteRenderer cross;
    [SerializeField]
    public SpriteRenderer line;
    [SerializeField]
    public SpriteRenderer start;
    [SerializeField]
    public SpriteRenderer to;
    [SerializeField]
    public SpriteRenderer left;
    [SerializeField]
    public SpriteRenderer right;

    /// <summary>
    /// Only the line's X scale changes, halving its length while Y and Z stay 1; WholeLine sets X
    /// back to 1.
    /// </summary>
    public void HalfLine()
    {
        line.transform.localScale = new Vector3(0.5f, 1, 1);
    }
    public void WholeLine()
    {
        line.transform.localScale = new Vector3(1, 1, 1);

    }
    /// <summary>
    /// Only the to piece stays visible; line scale is left as it was, which has no effect while the
    /// line is hidden.
    /// </summary>
    public void ToDungeonOrCity()
    {
        cross.gameObject.SetActive(false);
        line.gameObject.SetActive(false);
        start.gameObject.SetActive(false);
        to.gameObject.SetActive(true);
        right.gameObject.SetActive(false);
        left.gameObject.SetActive(false);
    }
    /// <summary>
    /// Only the cross stays visible.
    /// </summary>
    public void ToEmpty()
    {
        cross.gameObject.SetActive(true);
        line.gameObject.SetActive(false);
        start.gameObject.SetActive(false);
        to.gameObject.SetActive(false);
        right.gameObject.SetActive(false);
        left.gameObject.SetActive(false);
    }
    /// <summary>
    /// Resets the line to full scale before showing it, undoing an earlier HalfLine from PassToLeft
    /// or PassToRight.
    /// </summary>
    public void Passed(bool isStartPos)
    {
        WholeLine();
        if(isStartPos == true)
        {
            cross.gameObject.SetActive(false);
            line.gameObject.SetActive(true);
            start.gameObject.SetActive(true);
            to.gameObject.SetActive(false);
            right.gameObject.SetActive(false);
            left.gameObject.SetActive(false);
        }else
        {
            cross.gameObject.SetActive(false);
            line.gameObject.SetActive(true);
            start.gameObject.SetActive(false);
            to.gameObject.SetActive(false);
            right.gameObject.SetActive(false);
            left.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Example: PassToLeft(true) shows the half-length line, start and left; with false, start
    /// stays hidden.
    /// </summary>
    public void PassToLeft(bool isStartPos)
    {
        HalfLine();
        if (isStartPos == true)
        {
            cross.gameObject.SetActive(false);
            line.gameObject.SetActive(true);
            start.gameObject.SetActive(true);
            to.gameObject.SetActive(false);
            right.gameObject.SetActive(false);
            left.gameObject.SetActive(true);
        }
        else
        {
            cross.gameObject.SetActive(false);
            line.gameObject.SetActive(true);
            start.gameObject.SetActive(false);
            to.gameObject.SetActive(false);
            right.gameObject.SetActive(false);
            left.gameObject.SetActive(true);
        }
    }
    public void PassToRight(bool isStartPos)
    {
        HalfLine();
        if (isStartPos == true)
        {
            cross.gameObject.SetActive(false);
            line.gameObject.SetActive(true);
            start.gameObject.SetActive(true);
            to.gameObject.SetActive(false);
            right.gameObject.SetActive(true);
            left.gameObject.SetActive(false);
        }
        else
        {
            cross.gameObject.SetActive(false);
            line.gameObject.SetActive(true);
            start.gameObject.SetActive(false);
            to.gameObject.SetActive(false);
            right.gameObject.SetActive(true);
            left.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// The cross turns pure red while the other five pieces take a darker red with a red component
    /// of about 0.49.
    /// </summary>
    public void TurnRed()
    {
        cross.GetComponent<SpriteRenderer>().color = Color.red;
        line.GetComponent<SpriteRenderer>().color = new Color (0.49019608f, 0, 0, 1);
        start.GetComponent<SpriteRenderer>().color = new Color(0.49019608f, 0, 0, 1);
        to.GetComponent<SpriteRenderer>().color = new Color(0.49019608f, 0, 0, 1);
        right.GetComponent<SpriteRenderer>().color = new Color (0.49019608f, 0, 0, 1);
        left.GetComponent<SpriteRenderer>().color = new Color (0.49019608f, 0, 0, 1);
    }
    /// <summary>
    /// Everything returns to white except start, which becomes mid grey (0.4) and so stays distinct
    /// from the rest.
    /// </summary>
    public void TurnWhite()
    {
        cross.GetComponent<SpriteRenderer>().color = Color.white;
        line.GetComponent<SpriteRenderer>().color = Color.white;
        start.GetComponent<SpriteRenderer>().color = new Color(0.4f, 0.4f, 0.4f, 1);
        to.GetComponent<SpriteRenderer>().color = Color.white;
        right.GetComponent<SpriteRenderer>().color = Color.white;
        left.GetComponent<SpriteRenderer>().color = Color.white;
    }
}
