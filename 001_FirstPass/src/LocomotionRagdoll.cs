/*
 * Handles player death. Enter records a death achievement and spawns a ragdoll copy at the
 * player's pose, giving its rigidbodies the player's velocity and settings. It reads respawn data
 * from whatever killed the player, copies bone poses onto the ragdoll and hides the player. Update
 * holds the player still for four seconds, then logs the death, resets listed obstacles and
 * respawns at the stored point. Exit destroys the ragdoll, clears the reset list and restores rest
 * and shadow state.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixnonex.NinjaWarrior;

public class LocomotionRagdoll : LocomotionBase
{
	GameObject ragdollObject;
	GameObject deadBodyObject;

	/// <summary>
	/// Reset to 4 on every Enter.
	/// </summary>
	float timerRestart = 4.0f;
	
	/// <summary>
	/// Keeps its previous value when a death has no GameDataRespawn, so the player respawns at the
	/// last stored point.
	/// </summary>
	Vector3 spawnPoint = Vector3.zero;

	/// <summary>
	/// Filled on Enter and cleared on Exit, so the list does not grow across deaths.
	/// </summary>
	List< GameObject > objectsToReset = new List< GameObject >();



	public LocomotionRagdoll( PlayerLocomotion playerLocomotion, TouchInput touchInput, GameObject ragdollObject ) : base( playerLocomotion, touchInput )
	{
		this.ragdollObject = ragdollObject;
	}

	/// <summary>
	/// Only Idle can follow a ragdoll death. Any other request returns null.
	/// </summary>
	public override LocomotionBase DoMove( LocomotionStates newMove )
	{
		switch( newMove )
		{
		case LocomotionStates.Idle:
			return playerLocomotion.GetLocomotionState( LocomotionStates.Idle );
		}

		return null;
	}

	public override bool Enter()
	{
        AchievementManager.Instance.OnAchievementAction(NinjaWarriorClassLib.Achievements.AchievementType.Deaths, 1);

		playerLocomotion.StartedRagdoll();
		LocomotionRopeSwing rope = ( LocomotionRopeSwing )playerLocomotion.GetLocomotionState( LocomotionBase.LocomotionStates.RopeSwing );
		rope.StartAtMaxSwing( false );
		playerLocomotion.SetRest( true );
		
		timerRestart = 4.0f;

		deadBodyObject = (GameObject)GameObject.Instantiate( ragdollObject, playerLocomotion.transform.position, playerLocomotion.transform.rotation );
		deadBodyObject.SetActive( true );
		
		// The first rigidbody in the player's children supplies the angular settings copied to
		// every ragdoll body.
		Rigidbody srcRigidBody = playerLocomotion.gameObject.GetComponentInChildren< Rigidbody >();
		deadBodyObject.transform.position = playerLocomotion.transform.position;
		deadBodyObject.transform.rotation = playerLocomotion.transform.rotation;

		Rigidbody[] deadRigidBodies = deadBodyObject.GetComponentsInChildren< Rigidbody >();

		// Each ragdoll body gets the player's current linear velocity, so the corpse continues the
		// player's motion. Gravity is switched back on last.
		foreach( Rigidbody rigid in deadRigidBodies )
		{
			rigid.useGravity = false;
			rigid.isKinematic = true;
			rigid.isKinematic = false;
			rigid.velocity = playerLocomotion.GetVelocity();

			rigid.angularVelocity = srcRigidBody.angularVelocity;
			rigid.inertiaTensorRotation = srcRigidBody.inertiaTensorRotation;
			rigid.inertiaTensor = srcRigidBody.inertiaTensor;

			rigid.angularDrag = srcRigidBody.angularDrag;
			rigid.drag = srcRigidBody.drag;
			rigid.useGravity = true;
		}

		// The death collider takes priority over the death controller. If both are null, no
		// respawn data or reset objects are read.
		GameObject deathObject = null;
		if( playerLocomotion.DeathCollider() != null )
		{
			deathObject = playerLocomotion.DeathCollider().gameObject;
		}
		else if( playerLocomotion.DeathController() != null )
		{
			deathObject = playerLocomotion.DeathController().gameObject;
		}

		if( deathObject != null )
		{
            FlurryBinding.logEvent(Globals.Player.Data._id + "_Player_Death_from_" + deathObject.name + "_at_" + playerLocomotion.transform.position.ToString(), false);
			GameDataRespawn respawnData = deathObject.GetComponent< GameDataRespawn >();
			if( respawnData != null )
			{
                // Only these two tutorial progress and level combinations copy tutorialAreaCount.
                if (Globals.Player.Data.tutorialProgress == 5 && Globals.currentLevel == 3) // hardcoded for specific tutorial
                {
                    TutorialManager.Instance.ForestFour().areaCount = respawnData.tutorialAreaCount;
                }
                else if (Globals.Player.Data.tutorialProgress == 9 && Globals.currentLevel == 5 && Globals.currentThemeIndex == 1) // hardcoded for specific tutorial
                {
                    TutorialManager.Instance.DesertSix().areaCount = respawnData.tutorialAreaCount;
                }

                spawnPoint = respawnData.GetRespawnPoint();

				objectsToReset.AddRange( respawnData.ObjectsToReset );
			}
		}

		// Copying bone poses poses the ragdoll to match the player's current animation frame.
		CopyTransforms( playerLocomotion.transform, deadBodyObject.transform );

		playerLocomotion.Hide( true );
		
		foreach( Renderer render in playerLocomotion.gameObject.GetComponentsInChildren< Renderer >() )
		{
			render.transform.localPosition = Vector3.zero;
		}

		if( playerLocomotion.shadowProjector != null )
		{
			playerLocomotion.shadowProjector.enabled = false;
		}

		return false;
	}

	public override void Update()
	{
		// Zeroed every frame, so the hidden player does not move during the countdown.
		playerLocomotion.SetMoveDir( Vector3.zero );

		timerRestart -= Time.deltaTime;

		// The timer counts down from 4, so respawn happens about four seconds after Enter.
		if( timerRestart <= 0.0f )
		{
			Bark.Event( new string[] { "PLAYER", "DEATH", Globals.mode.ToString(), Globals.GetCurrentLevel().levelID.ToString(), spawnPoint.ToString(), playerLocomotion.transform.position.ToString() } );

			ResetGameplayObjects( objectsToReset );
			playerLocomotion.Respawn( spawnPoint );
		}
	}
	
	/// <summary>
	/// Undoes Enter: it destroys the ragdoll, lifts the rest flag, empties the reset list and
	/// re-enables the shadow.
	/// </summary>
	public override bool Exit()
	{
		GameObject.Destroy( deadBodyObject );
		deadBodyObject = null;
		playerLocomotion.SetRest( false );

		objectsToReset.Clear();

		if( playerLocomotion.shadowProjector != null )
		{
			playerLocomotion.shadowProjector.enabled = true;
		}

		return false;
	}

	/// <summary>
	/// Only objects with a GameDataBalanceLog are reset. Others in the list are skipped.
	/// </summary>
	void ResetGameplayObjects( List< GameObject > objects )
	{
		foreach( GameObject go in objects )
		{
			if( go.GetComponent< GameDataBalanceLog >() != null )
			{
				go.GetComponent< GameDataBalanceLog >().ResetObstacle();
			}
		}
	}

	/// <summary>
	/// The source rig sits under src's first child, and the destination rig directly under dst. A
	/// missing rig makes the .gameObject access throw. Each source bone copies its local pose to
	/// the first destination bone with the same name, and unmatched bones are left as they are.
	/// </summary>
	void CopyTransforms( Transform src, Transform dst )
	{
        GameObject srcRig = src.GetChild(0).FindChild("NW_Rig_001:Rig").gameObject;
        GameObject dstRig = dst.FindChild("NW_Rig_001:Rig").gameObject;

		Transform[] srcTransforms = srcRig.gameObject.GetComponentsInChildren< Transform >();
		Transform[] dstTransforms = dstRig.gameObject.GetComponentsInChildren< Transform >();

		foreach( Transform srcXform in srcTransforms )
		{
			foreach( Transform dstXform in dstTransforms )
			{
				if( srcXform.name == dstXform.name )
				{
					dstXform.localPosition = srcXform.localPosition;
					dstXform.localScale = srcXform.localScale;
					dstXform.localRotation = srcXform.localRotation;
					break;
				}
			}
		}
	}
}
