/*
 * Sizes a three-piece title banner to its text. The middle sprite is stretched to the text width,
 * clamped to minWidth and maxWidth, and the end caps are placed against it; sprite widths are
 * measured once in Awake.
 */
using UnityEngine;
using Ixtefen;
using TMPro;

public class PopupTitle : MonoBehaviour
{
    [Header("Linked Objects")]
    public TextMeshPro label;
    public Transform bgLeft;
    public Transform bgMid;
    public Transform bgRight;

    private SpriteRenderer midRenderer;
    private float leftW;
    private float rightW;
    private float midW;

    [Header("Settings")]
    public float minWidth = 2f;
    public float maxWidth = 3.5f;

    private void Awake()
    {
        midRenderer = bgMid.GetComponent<SpriteRenderer>();
        leftW = bgLeft.GetComponent<SpriteRenderer>().bounds.size.x;
        rightW = bgRight.GetComponent<SpriteRenderer>().bounds.size.x;
        midW = midRenderer.bounds.size.x;
    }

    public void SetText(string text)
    {
        label.text = text;
        var labelW = Utils.GetTextWidth(label, true);
        float newWidth = 0f;
        if (labelW > maxWidth)
        {
            // Text wider than maxWidth is fitted down to it, so the banner never grows past
            // maxWidth.
            Utils.FitTextToWidth(label, maxWidth);
            newWidth = maxWidth;
        }
        else
        {
            // Short text is padded to minWidth. Example: a label 1.2 wide gives width 2, and 2.6
            // gives 2.6.
            newWidth = Mathf.Max(labelW, minWidth);
        }

        var relativeScale = newWidth / midW;
        bgMid.localScale = new Vector3(relativeScale, 1f, 1f);

        var midWidthNow = midW * relativeScale;
        var leftPos = bgLeft.transform.localPosition;
        // Each cap sits half its width outside the middle's edge and overlaps it by 0.01. With
        // midW 1 and width 2.6, the left cap's x is -1.3 - leftW/2 + 0.01.
        leftPos.x = -midWidthNow * 0.5f - leftW * 0.5f + 0.01f;
        bgLeft.transform.localPosition = leftPos;

        var rightPos = bgRight.transform.localPosition;
        rightPos.x = midWidthNow * 0.5f + rightW * 0.5f - 0.01f;
        bgRight.transform.localPosition = rightPos;
    }
}
