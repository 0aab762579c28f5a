// Stands in for NGUI's UILabel, UISlider, UIPanel, UIDraggablePanel and UIGrid (called members only).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = string.Empty;
}

public class UISlider : MonoBehaviour
{
    public float value;
}

public class UIPanel : MonoBehaviour
{
    // NGUI rebuilds its draw calls here; there is nothing to draw on the stand-in engine
    public void Refresh() { }
}

public class UIDraggablePanel : MonoBehaviour
{
    Vector3 startPosition;

    void Awake() { startPosition = transform.localPosition; }

    /// <summary>Puts the panel back where it started.</summary>
    public void ResetPosition() { transform.localPosition = startPosition; }
}

public class UIGrid : MonoBehaviour
{
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    /// <summary>Lays the active children out by name, maxPerLine to a row (0: one row).</summary>
    public void Reposition()
    {
        List<Transform> items = transform.children.Where(t => t.gameObject.activeSelf).OrderBy(t => t.name).ToList();
        for (int i = 0; i < items.Count; i++)
        {
            int col = maxPerLine > 0 ? i % maxPerLine : i;
            int row = maxPerLine > 0 ? i / maxPerLine : 0;
            items[i].localPosition = new Vector3(col * cellWidth, -row * cellHeight, 0f);
        }
    }
}
