/*
 * Snaps a dragged panel to startPoint or endPoint and then notifies objectToCall by SendMessage. A
 * click toggles between the two points. On release, OnPress picks the point from the sign of
 * delta, which Update builds from this object's horizontal movement and which OnPress then resets.
 * Each snap also swaps the box collider between its original and block sizes.
 */
using UnityEngine;

public class DragSnapTopBar : MonoBehaviour
{
	public GameObject dragPanel;
	public GameObject objectToCall;
	/// <summary>
	/// Scales only the collider's y size for the block state; at 1 the block size equals the
	/// original size.
	/// </summary>
	float colliderScale = 1f;
	public string functionToCall = "OnSnap";
	public Vector3 startPoint;
	public Vector3 posMidPoint;
	public Vector3 negMidPoint;
	public Vector3 endPoint;
	
	float delta = 0f;
	
	Vector3 previousPos;
	Vector3 colliderOrigSize;
	Vector3 colliderBlockSize;
	
	BoxCollider boxCollider;
	
	bool atStart = true;
	bool mouseClicked = false;
	bool mousePressed = false;
	
	public bool callSnapAlways = false;

	private void Awake()
	{
		this.boxCollider = this.collider as BoxCollider;
		this.colliderOrigSize = this.boxCollider.size;
		this.colliderBlockSize = new Vector3(this.colliderOrigSize.x, this.colliderOrigSize.y * this.colliderScale, this.colliderOrigSize.z);
	}

	public void Update()
	{
		// Both flags are cleared every frame, so each only stops its own handler running twice
		// within the same frame.
		mousePressed = false;
		mouseClicked = false;
		// Adds this frame's change in local x, so delta holds the net horizontal drift since the
		// last reset.
		this.delta += this.transform.localPosition.x - this.previousPos.x;
		this.previousPos = this.transform.localPosition;
	}

	public void OnClick()
	{
		if (!mousePressed)
		{
			mousePressed = true;
			if (atStart)
			{
				atStart = false;
			
				SpringPanel.Begin(dragPanel, endPoint, 4f);
				this.boxCollider.size = colliderBlockSize;
				OnSnap();
			}
			else
			{
				atStart = true;
			
				SpringPanel.Begin(dragPanel, startPoint, 4f);
				this.boxCollider.size = colliderOrigSize;
				// Returning to startPoint notifies only when callSnapAlways is set; moving to
				// endPoint always notifies.
				if (callSnapAlways)
				{
					OnSnap();
				}
			}
		}
	}

	/// <summary>
	/// Acts only when called with false. Example: after a rightward drag, with posMidPoint.x at 100
	/// and the panel at x 150, it goes to endPoint; at x 60 it returns to startPoint.
	/// </summary>
	public void OnPress(bool isOver)
	{
		if (!mouseClicked)
		{
			mouseClicked = true;
			if (!isOver)
			{
				if (delta > 0f)
				{
					if (this.dragPanel.transform.localPosition.x > this.posMidPoint.x)
					{
						atStart = false;
						
						SpringPanel.Begin(dragPanel, endPoint, 4f);
						this.previousPos = endPoint;
						this.boxCollider.size = colliderBlockSize;
						OnSnap();
					}
					else
					{
						atStart = true;
						
						SpringPanel.Begin(dragPanel, startPoint, 4f);
						this.previousPos = startPoint;
						this.boxCollider.size = colliderOrigSize;
						if (callSnapAlways)
						{
							OnSnap();
						}
					}
				}
				else if (delta <= 0f)
				{
					if (this.dragPanel.transform.localPosition.x < this.negMidPoint.x)
					{
						atStart = true;
						
						SpringPanel.Begin(dragPanel, startPoint, 4f);
						this.previousPos = startPoint;
						this.boxCollider.size = colliderOrigSize;
						if (callSnapAlways)
						{
							OnSnap();
						}
					}
					else
					{
						atStart = false;
						
						SpringPanel.Begin(dragPanel, endPoint, 4f);
						this.previousPos = endPoint;
						this.boxCollider.size = colliderBlockSize;
						OnSnap();
					}
				}
				
				// Reset here so the next drag direction is measured from this release.
				delta = 0f;
			}
		}
	}
	
	public void SetColliderSize(Vector3 size)
	{
		this.boxCollider.size = size;
		// Rebases both stored sizes, so later snaps restore this size instead of the one read in
		// Awake.
		this.colliderOrigSize = this.boxCollider.size;
		this.colliderBlockSize = new Vector3(size.x, size.y * this.colliderScale, size.z);
	}

	public void SetColliderCenter(Vector3 pos)
	{
		this.boxCollider.center = pos;
	}
	
	void OnSnap()
	{
		// DontRequireReceiver keeps the call from raising an error when the target has no method
		// named functionToCall.
		this.objectToCall.SendMessage(functionToCall, SendMessageOptions.DontRequireReceiver);
	}
}
