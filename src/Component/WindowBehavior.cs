using SolleVel.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SolleVel.Component;

/// <summary>
/// Lets a window be resized by dragging its corner (snapRect), and keeps its size in storageSetting.
/// </summary>
/// <remarks>The fields are set right after AddComponent, so the stored size is put back in Start.</remarks>
public class WindowBehavior : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public RectTransform snapRect;
    public RectTransform rectTransform;
    public Settings storageSetting;

    private bool _resizing;

    private void Start()
    {
        rectTransform.sizeDelta = storageSetting.GetObject(rectTransform.sizeDelta);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Resizing is only armed when the drag starts on snapRect itself; a drag that starts on
        // any other object, child objects included, is ignored for the whole gesture.
        _resizing = eventData.pointerEnter != null && eventData.pointerEnter.transform == snapRect;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!_resizing) return;

        // The corner is the bottom right one: dragging right or down makes the window larger,
        // and the top left corner stays where it is whatever the pivot
        rectTransform.sizeDelta += new Vector2(eventData.delta.x, -eventData.delta.y);
        // Example with pivot (0.5,0.5) and delta (10,-4): size grows by (10,4) and position moves
        // by (5,-2), so the top and left edges do not move.
        rectTransform.anchoredPosition += Vector2.Scale(eventData.delta, new Vector2(rectTransform.pivot.x, 1 - rectTransform.pivot.y));
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!_resizing) return;

        _resizing = false;
        // The size is stored once, when the drag ends, not on every drag step.
        storageSetting.SetObject(rectTransform.sizeDelta);
    }
}
