/*
 * Watches the frame rate during the race and, as it drops, turns off the player's shadow projector
 * and art lanes to lighten rendering.
 */
using UnityEngine;
using Ixnonex.Shared;

public class ChallengeStateMain : BaseState
{
	private GameObject artLane1;
	private GameObject artLane2;
	private GameObject artLane3;
	private GameObject artLane4;
	private GameObject artLane5;

    private PlayerLocomotion player;
	
	public ChallengeStateMain(int state) : base(state)
	{
		stateID = state;
	}
	
	public override void OnEnter()
	{
		artLane1 = GameObject.Find("Art/Lane_1");
		artLane2 = GameObject.Find("Art/Lane_2");
		artLane3 = GameObject.Find("Art/Lane_3");
		artLane4 = GameObject.Find("Art/Lane_4");
		artLane5 = GameObject.Find("Art/Lane_5");

        GameObject go = GameObject.Find("Player(Clone)");
        player = go.GetComponent<PlayerLocomotion>();
	}
	
	public override void OnUpdate(float dt)
	{
		float fps = 1f / Time.smoothDeltaTime;
		// Thresholds are cumulative and checked every frame. At 25 fps the shadows, lane 3 and
		// lane 2 are all turned off, and below 10 fps every lane goes.
		if (fps < 50.0f)
		{
            player.EnableShadowProjector(false);
			Debug.Log("CUT SHADOWS");
		}

		if (fps < 40.0f)
		{
			artLane3.SetActive(false);
			Debug.Log("CUT LANE 3");
		}

		if (fps < 30.0f)
		{
			artLane2.SetActive(false);
			Debug.Log("CUT LANE 2");
		}

		if (fps < 20.0f)
		{
			artLane1.SetActive(false);
			Debug.Log("CUT LANE 1");
		}

		if (fps < 10.0f)
		{
			artLane5.SetActive(false);
			artLane4.SetActive(false);
			Debug.Log("CUT LANE 4,5");
		}
	}
	
	public override void OnExit()
	{
	}
}
