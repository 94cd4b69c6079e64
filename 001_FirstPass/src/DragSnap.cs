using UnityEngine;
using System.Collections;
using Ixnonex.NinjaWarrior;

/// <summary>
/// Panel that opens or closes by click or by drag. On release it snaps to whichever end it is
/// closer to, judged by the midpoint thresholds.
/// </summary>
public class DragSnap : MonoBehaviour 
{
	// Declare the components
	public GameObject dragPanel;
	public string functionToCall = "OnSnap";
	public GameObject objectToCall;

	// Declare the state trajectories
	public Vector3 startPoint;
	public Vector3 posMidPoint;
	public Vector3 negMidPoint;
	public Vector3 endPoint;
	public bool atStart = true;

	// Declare the collider references
	private BoxCollider boxCollider;
	private Vector3 colliderOrigSize;
	private Vector3 colliderBlockSize;

	private bool isLerping = false;

	void Start()
	{
		// Grab the box collider and its size
		boxCollider = this.collider as BoxCollider;
		colliderOrigSize = boxCollider.size;
		// While the panel is open the collider is stretched to full screen height so it blocks
		// input to what lies behind it.
		colliderBlockSize = new Vector3(colliderOrigSize.x, Screen.height, colliderOrigSize.z);
	}

	public void OnClick () 
	{
		// Don't do anything if we're lerping
		if(!isLerping)
		{
			if(atStart)
			{
				atStart = false;
				MovePanel(endPoint, true);
			}
			else
			{
				atStart = true;
				MovePanel(startPoint, true);
			}
		}
	}

	/// <summary>
	/// Fires on release. Dragging past the midpoint switches state, otherwise the panel springs
	/// back to where it was.
	/// </summary>
	public void OnPress (bool isOver) {

		// If you stop pressing
		if(isOver == false && !isLerping)
		{
			// If we're not at the starting point
			if(atStart)
			{
				// Go to one of the sides
				if(dragPanel.transform.localPosition.x >= posMidPoint.x)
				{
					atStart = false;
					MovePanel(endPoint, true);
				}
				// Go back to the start
				else
				{
					MovePanel(startPoint, false);
				}
			}
			// We're at the starting point
			else
			{
				// Go to the start
				if(dragPanel.transform.localPosition.x <= negMidPoint.x)
				{
					atStart = true;
					MovePanel(startPoint, true);
				}
				// Go back to one of the sides
				else
				{
					MovePanel(endPoint, false);
				}
			}
		}
	}

	/// <summary>
	/// A new move cancels any running one, so only one coroutine ever drives the panel.
	/// </summary>
	void MovePanel(Vector3 targetPosition, bool callFunction)
	{
		if(isLerping)
		{
			StopAllCoroutines();
		}
		
		isLerping = true;
		StartCoroutine(MovePanelCo(targetPosition, callFunction));
	}

	IEnumerator MovePanelCo(Vector3 targetPosition, bool callFunction)
	{
		// Open and close callbacks fire as the spring starts, not when it settles. isLerping
		// clears once the panel is within 2 units of the target.
		SpringPanel.Begin(dragPanel, targetPosition, 7.0f);
		
		if(callFunction)
		{
			if(!atStart)
				OnOpen();
			else
				OnClose();
		}
		
		while(Mathf.Abs(Vector3.Distance(dragPanel.transform.localPosition, targetPosition)) > 2.0f)
			yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
		
		isLerping = false;
	}

	private void OnOpen()
	{
		if(!atStart)
		{
			boxCollider.size = colliderBlockSize;
			// The receiver is optional, so a missing handler on objectToCall doesn't raise an
			// error.
			objectToCall.SendMessage(functionToCall, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnClose()
	{
		boxCollider.size = colliderOrigSize;
	}
}
