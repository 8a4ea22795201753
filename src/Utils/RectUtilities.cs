using UnityEngine;

namespace SolleVel.Utils;

public static class RectUtilities
{
    /// <summary>
    /// Increases the size of a <see cref="RectTransform"/> uniformly in all directions.
    /// </summary>
    public static void IncreaseSize(this RectTransform rectTransform, float size)
    {
        // Offsets are measured from the anchors, so moving offsetMin down-left and offsetMax
        // up-right works with any anchors. Example: size 4 makes the rect 8 wider and 8 taller.
        var bl = rectTransform.offsetMin;
        var tr = rectTransform.offsetMax;
        
        bl.x -= size;
        tr.x += size;
        
        bl.y -= size;
        tr.y += size;

        rectTransform.offsetMin = bl;
        rectTransform.offsetMax = tr;
    }
    
    /// <summary>
    /// Decreases the size of a <see cref="RectTransform"/> uniformly in all directions.
    /// </summary>
    public static void DecreaseSize(this RectTransform rectTransform, float size)
    {
        // This is the inverse of IncreaseSize. Example: size 4.5 makes the rect 9 narrower and 9
        // shorter. There is no clamp, so a size over half the width leaves the right edge left of
        // the left edge.
        var bl = rectTransform.offsetMin;
        var tr = rectTransform.offsetMax;
        
        bl.x += size;
        tr.x -= size;
        
        bl.y += size;
        tr.y -= size;

        rectTransform.offsetMin = bl;
        rectTransform.offsetMax = tr;
    }

    /// <summary>
    /// Stretches the child <see cref="RectTransform"/> to match the parent's size,
    /// with optional padding applied to each side.
    /// </summary>
    /// <param name="child">The child's <see cref="RectTransform"/> to stretch.</param>
    /// <param name="left">The left padding value.</param>
    /// <param name="right">The right padding value.</param>
    /// <param name="top">The top padding value.</param>
    /// <param name="bottom">The bottom padding value.</param>
    public static void StretchToParent(this RectTransform child, float left = 0f, float right = 0f, float top = 0f, float bottom = 0f)
    {
        child.anchorMin = Vector2.zero;  // Bottom-left corner
        child.anchorMax = Vector2.one;   // Top-right corner
        child.offsetMin = new Vector2(left, bottom);  // Apply left/bottom padding
        // offsetMax is measured from the top-right anchor, so inward padding has to be negative.
        child.offsetMax = new Vector2(-right, -top);  // Apply right/top padding
    }
    
    /// <summary>
    /// Stretches a <see cref="RectTransform"/> horizontally to its bottom,
    /// preserving its existing height, with optional left and right padding.
    /// </summary>
    /// <param name="child">The <see cref="RectTransform"/> to stretch horizontally.</param>
    /// <param name="left">The padding on the left side.</param>
    /// <param name="right">The padding on the right side.</param>
    /// <param name="bottom">The bottom padding value.</param>
    public static void StretchHorizontallyToBottom(this RectTransform child, float left = 0f, float right = 0f, float bottom = 0f)
    {
        // The height is read before the anchors change, because changing the anchors alters
        // rect.height. Example: height 40 and bottom 10 give y offsets of 10 and 50.
        var height = child.rect.height;
        child.anchorMin = new Vector2(0f, 0f);
        child.anchorMax = new Vector2(1f, 0f);
        child.offsetMin = new Vector2(left, bottom);
        child.offsetMax = new Vector2(-right, bottom + height);
    }
    
    /// <summary>
    /// Stretches a <see cref="RectTransform"/> horizontally to its top,
    /// preserving its existing height, with optional left and right padding.
    /// </summary>
    /// <param name="child">The <see cref="RectTransform"/> to stretch horizontally.</param>
    /// <param name="left">The padding on the left side.</param>
    /// <param name="right">The padding on the right side.</param>
    /// <param name="top">The top padding value.</param>
    public static void StretchHorizontallyToTop(this RectTransform child, float left = 0f, float right = 0f, float top = 0f)
    {
        // Example: height 40 and top 10 give offsetMin.y -50 and offsetMax.y -10.
        var height = child.rect.height;
        child.anchorMin = new Vector2(0f, 1f);
        child.anchorMax = new Vector2(1f, 1f);
        child.offsetMin = new Vector2(left, -top - height);
        child.offsetMax = new Vector2(-right, -top);
    }
}
