/*
 * Caches the parent's UIPanel and UIDraggablePanel and this object's UIGrid in Awake, logging an
 * error and pausing the editor if one is missing. ResetGrid must run as a coroutine and relays out
 * the grid at frame end.
 */
using UnityEngine;
using System.Collections;

public class NGUIGridReset : MonoBehaviour
{
	UIPanel panel;
	UIDraggablePanel draggablePanel;
	UIGrid uigrid;
	void Awake ()
	{
		panel = transform.parent.GetComponent<UIPanel>();
		if(panel == null)
		{
			Debug.LogError("Not Find Component UIPanel");
			Debug.Break();
		}

		draggablePanel = transform.parent.GetComponent<UIDraggablePanel>();
		if(draggablePanel == null)
		{
			Debug.LogError("Not Find Component UIDraggablePanel");
			Debug.Break();
		}

		uigrid = gameObject.GetComponent<UIGrid>();
		if(uigrid == null)
		{
			Debug.LogError("Not Find Component UIGrid");
			Debug.Break();
		}
	}

	public IEnumerator ResetGrid(bool bResetPanel)
	{
		// Defers the work until the end of the current frame, after this frame's updates have run.
		yield return new WaitForEndOfFrame();

		// When requested, the panel is refreshed and its scroll position reset before the grid
		// repositions.
		if(bResetPanel)
		{
			panel.Refresh();
			draggablePanel.ResetPosition();
		}

		uigrid.Reposition();
	}
}
