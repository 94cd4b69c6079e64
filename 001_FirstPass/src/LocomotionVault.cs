/*
 * Drives the vault move. Enter reads the GameDataVault on the vault collider and picks one of
 * several clips from its sameLevel and toFalling flags and the player's z distance to it. It then
 * computes a world-space target and sets the animation speed from the run speed. Update translates
 * the player linearly toward that target over the clip's playback time, then requests Fall or Run.
 * CheckVaulting requests a normal vault after a recent swipe; CheckForBadVault requests a
 * ledge-fail vault and sets badVault and canClearVault, which Enter reads and Exit resets.
 */
using UnityEngine;
using System;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class LocomotionVault : LocomotionBase
{
	/// <summary>
	/// Climb covers every successful vault; BadVault and BadVaultOut are the two halves of the
	/// ledge-fail path; Release is set after Climb ends and has no Update work.
	/// </summary>
	private enum States
	{
		Climb,
		BadVault,
		BadVaultOut,
		Release
	}
	
	private AnimationClip clipVaultLeap;
	private AnimationClip clipVaultRoll;
	private AnimationClip clipVaultLeapUp;
	private AnimationClip clipVaultRollUp;
	private AnimationClip clipVaultBadIn;
	private AnimationClip clipVaultBadOut;
	
	private AnimationClip clipVaultRollFall;
	private AnimationClip clipVaultLeapFall;
	
	private AnimationClip clipVault;
	
	/// <summary>
	/// Set when a long-distance leap vault is chosen; DoMove passes it to Run's KeepSpeed.
	/// </summary>
	private bool resumeToRun;
	
	/// <summary>
	/// Forward speed multiplier for the exit velocity; only the toFalling paths assign it, so other
	/// vaults reuse the last stored value, which is 0 before any assignment.
	/// </summary>
	private float fallSpeed;
	
	private Vector3 outTranslation = Vector3.zero;
	private Vector3 outTargetPosition = Vector3.zero;
	private float ledgeOffsetY = -3.2f;
	/// <summary>
	/// Forward offset of the ledge-fail end point past the vault's pivot, applied along the
	/// player's facing.
	/// </summary>
	private float ledgeOffsetZ = 0.62f;
	/// <summary>
	/// Translation and timing of the quick 0.1 s move onto the ledge in the ledge-fail path.
	/// </summary>
	private Vector3 inTranslation;
	private float inTranslationTime;
	private float inTranslationSpeed;
	/// <summary>
	/// Seconds left, plus the reciprocal of the total, so translation times speed times deltaTime
	/// adds up to the full translation over that time.
	/// </summary>
	private float outTranslationTime;
	private float outTranslationSpeed;
	
	private GameDataVault vaultData;
	private Vector3 targetPosition = Vector3.zero;
	
	private States state;
	private bool badVault;
	
	public LocomotionVault(PlayerLocomotion playerLocomotion, TouchInput touchInput) : base(playerLocomotion, touchInput)
	{
		this.clipVaultLeap = (AnimationClip)Resources.Load("Animations/Old/NW_vault_leapfrog_001", typeof(AnimationClip));
		this.clipVaultRoll = (AnimationClip)Resources.Load("Animations/Old/NW_vault_roll_001", typeof(AnimationClip));
		this.clipVaultLeapUp = (AnimationClip)Resources.Load("Animations/Old/NW_vault_leapfrog_roll_001", typeof(AnimationClip));
		this.clipVaultRollUp = (AnimationClip)Resources.Load("Animations/Old/NW_vault_001", typeof(AnimationClip));
		this.clipVaultRollFall = (AnimationClip)Resources.Load("Animations/Old/NW_vault_roll_fall_001", typeof(AnimationClip));
		this.clipVaultLeapFall = (AnimationClip)Resources.Load("Animations/Old/NW_vault_leapfrog_fall_001", typeof(AnimationClip));
		this.clipVaultBadIn = (AnimationClip)Resources.Load("Animations/Old/NW_ledge_fail_in_001", typeof(AnimationClip));
		this.clipVaultBadOut = (AnimationClip)Resources.Load("Animations/Old/NW_ledge_fail_out_001", typeof(AnimationClip));

		playerLocomotion.AddAnimationClip(this.clipVaultLeap);
		playerLocomotion.AddAnimationClip(this.clipVaultRoll);
		playerLocomotion.AddAnimationClip(this.clipVaultLeapUp);
		playerLocomotion.AddAnimationClip(this.clipVaultRollUp);
		playerLocomotion.AddAnimationClip(this.clipVaultRollFall);
		playerLocomotion.AddAnimationClip(this.clipVaultLeapFall);
		playerLocomotion.AddAnimationClip(this.clipVaultBadIn);
		playerLocomotion.AddAnimationClip(this.clipVaultBadOut);
	}
	
	/// <summary>
	/// Only Run, Fall and Vault may follow; going to Run hands on resumeToRun, and any other state
	/// gets null.
	/// </summary>
	public override LocomotionBase DoMove(LocomotionBase.LocomotionStates newMove)
	{
		if (newMove == LocomotionStates.Run)
		{
			LocomotionRun locomotionRun = (LocomotionRun)playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Run);
			
			locomotionRun.KeepSpeed(this.resumeToRun);
			return locomotionRun;
		}
		else if (newMove == LocomotionBase.LocomotionStates.Fall)
			return base.playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Fall);
		else if (newMove == LocomotionBase.LocomotionStates.Vault)
			return base.playerLocomotion.GetLocomotionState(LocomotionBase.LocomotionStates.Vault);
		
		return null;
	}
	
	AnimationEvent vaultEvent;
	
	public override bool Enter()
	{
		// The VaultHit event is added once, at time 0, to the six successful-vault clips; the two
		// ledge-fail clips get none.
		if (vaultEvent == null)
		{
			vaultEvent = new AnimationEvent();
			vaultEvent.functionName = "VaultHit";
			vaultEvent.messageOptions = SendMessageOptions.RequireReceiver;
			vaultEvent.time = 0;
			playerLocomotion.AnimationComponent[clipVaultLeap.name].clip.AddEvent(vaultEvent);
			playerLocomotion.AnimationComponent[clipVaultRoll.name].clip.AddEvent(vaultEvent);
			playerLocomotion.AnimationComponent[clipVaultLeapUp.name].clip.AddEvent(vaultEvent);
			playerLocomotion.AnimationComponent[clipVaultRollUp.name].clip.AddEvent(vaultEvent);
			playerLocomotion.AnimationComponent[clipVaultRollFall.name].clip.AddEvent(vaultEvent);
			playerLocomotion.AnimationComponent[clipVaultLeapFall.name].clip.AddEvent(vaultEvent);
		}
		
		GameObject vault = base.playerLocomotion.GetColliderVault().gameObject;
		
		this.clipVault = null;
		
		if (vault != null)
		{
			vaultData = vault.transform.GetComponent<GameDataVault>();
			
			resumeToRun = false;
			
			if (badVault == false)
			{
				// Same-level vault: roll to 0.08 above the vault's pivot and 3.5 units past it
				// along its forward z. With toFalling, the target drops 1 below the pivot at 2.75
				// units and the roll-fall clip is used.
				if (this.vaultData.sameLevel)
				{
					outTargetPosition.y = this.vaultData.transform.position.y + 0.08f;
	            	outTargetPosition.z = this.vaultData.transform.position.z + this.vaultData.transform.forward.z * 3.5f;
					this.clipVault = this.clipVaultRoll;
					if (vaultData.toFalling == true)
					{
						fallSpeed = 1;
						outTargetPosition.y = this.vaultData.transform.position.y - 1;
	            		outTargetPosition.z = this.vaultData.transform.position.z + this.vaultData.transform.forward.z * 2.75f;
						this.clipVault = this.clipVaultRollFall;
					}
				}
				else
				{
					// Step-up vault: land 0.08 above the top of the vault's collider bounds, 1
					// unit past its pivot.
					outTargetPosition.y = this.vaultData.collider.bounds.max.y + 0.08f;
	            	outTargetPosition.z = this.vaultData.transform.position.z + this.vaultData.transform.forward.z * 1f;
					this.clipVault = this.clipVaultRollUp;
				}
				
				// Starting more than 2 units away in z switches to the leapfrog clips with a
				// farther target. Example: player z 10, vault z 13 and forward z 1 give a distance
				// of 3, so a same-level vault aims at z 18, and Run later keeps its speed.
				if (Mathf.Abs(base.playerLocomotion.transform.position.z - this.vaultData.transform.position.z) > 2.0f)
				{
					if (this.vaultData.sameLevel)
					{
						this.clipVault = this.clipVaultLeap;
						outTargetPosition.z = this.vaultData.transform.position.z + this.vaultData.transform.forward.z * 5;
						if (vaultData.toFalling == true)
						{
							fallSpeed = 5;
							outTargetPosition.z = this.vaultData.transform.position.z + this.vaultData.transform.forward.z * 5;
							this.clipVault = this.clipVaultLeapFall;
						}
					}
					else
					{
						this.clipVault = this.clipVaultLeapUp;
						outTargetPosition.z = this.vaultData.transform.position.z + this.vaultData.transform.forward.z * 4.5f;
					}
					
					resumeToRun = true;
				}
			}
			else
			{
				// Ledge-fail path: snap to the vault top (pivot plus collider height) within 0.1
				// s, so inTranslationSpeed is 10.
				this.targetPosition = vault.transform.position + new Vector3(0, vault.GetComponent<Collider>().bounds.size.y, 0);
				
	            this.inTranslation = this.targetPosition - base.playerLocomotion.transform.position;
	            this.inTranslationTime = 0.1f;
	            this.inTranslationSpeed = 1.0f / this.inTranslationTime;
	            this.clipVault = this.clipVaultBadIn;
			}

			// Animation speed scales with run speed against 16, and the move time is divided by
			// the same factor. Example: speedRun 16 plays at 1.0; speedRun 8 plays at 0.5, so a
			// 1.2 s clip gives a 2.4 s translation.
			float speedFactor = playerLocomotion.speedRun / 16f;
            playerLocomotion.AnimationComponent[this.clipVault.name].speed = speedFactor;
            IxnonexDebug.Log(">>> " + speedFactor);
			if (badVault == false)
			{
	            this.outTranslation = this.outTargetPosition - base.playerLocomotion.transform.position;
	            this.outTranslationTime = this.clipVault.length / speedFactor;
			}
			else
			{
				// The ledge-fail exit runs from the top point to 0.05 above it and ledgeOffsetZ
				// along the player's facing, timed to the bad-out clip.
				this.outTranslation = (vault.transform.position + new Vector3(0, 0.05f + vault.GetComponent<Collider>().bounds.size.y, ledgeOffsetZ * base.playerLocomotion.transform.forward.z)) - targetPosition;
				this.outTranslationTime = this.clipVaultBadOut.length / speedFactor;
			}
            this.outTranslationSpeed = 1.0f / this.outTranslationTime;
            
            // Controller motion is zeroed; the vault moves the transform directly in Update.
            this.playerLocomotion.SetMoveDir(Vector3.zero);
            
            if (badVault == false)
            	state = States.Climb;
            else
            	state = States.BadVault;
			
			this.playerLocomotion.CrossFadeAnimationClip(this.clipVault, 0.1f);
		}
		
		IxnonexDebug.Log(">>> " + state);
		return false;
	}
	
	public override void Update()
	{
        switch (state)
        {
        	case States.Climb:
        		// Moves a fixed share of outTranslation each frame until the time runs out. Both
        		// branches then set the same exit velocity, half gravity down and fallSpeed along
        		// the player's facing; they differ only in requesting Fall for same-level falling
        		// vaults and Run otherwise.
        		if (this.outTranslationTime >= 0)
            	{
					playerLocomotion.transform.Translate(outTranslation * outTranslationSpeed * Time.deltaTime, Space.World);
                	this.outTranslationTime -= Time.deltaTime;
            	}
            	else
            	{
            		state = States.Release;
					
					if (vaultData.toFalling == true && vaultData.sameLevel == true)
					{
			            Vector3 velocity = new Vector3(0.0f, -Globals.gravity * 0.5f, base.playerLocomotion.transform.forward.z * fallSpeed);
			
			            base.playerLocomotion.SetMoveDir(velocity);
			            
			            base.playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Fall, false);
					}
					else
					{
						Vector3 velocity = new Vector3(0.0f, -Globals.gravity * 0.5f, base.playerLocomotion.transform.forward.z * fallSpeed);
			
			            base.playerLocomotion.SetMoveDir(velocity);
			            base.playerLocomotion.RequestState(LocomotionBase.LocomotionStates.Run, false);
					}
            	}
            	
        	break;
        	case States.BadVault:
        		// After the 0.1 s snap, waits for the bad-in clip to stop before starting the
        		// bad-out clip.
        		if (this.inTranslationTime >= 0)
            	{
					playerLocomotion.transform.Translate(inTranslation * inTranslationSpeed * Time.deltaTime, Space.World);
                		
                	this.inTranslationTime -= Time.deltaTime;
            	}
            	else
            	{
        			if (playerLocomotion.IsAnimationPlaying(this.clipVault) == false)
					{
						this.playerLocomotion.PlayAnimationClip(clipVaultBadOut);
						
					    state = States.BadVaultOut;
					}
            	}
        	break;
        	case States.BadVaultOut:
        		// After the exit translation, Run is requested every frame once the bad-out clip
        		// has stopped, until the state changes.
        		if (this.outTranslationTime >= 0)
            	{
					playerLocomotion.transform.Translate(outTranslation * outTranslationSpeed * Time.deltaTime, Space.World);
	            	this.outTranslationTime -= Time.deltaTime;
            	}
            	else
            	{
        			if (playerLocomotion.IsAnimationPlaying(this.clipVaultBadOut) == false)
        			{
	            		this.playerLocomotion.RequestState(LocomotionStates.Run, false);
        			}
            	}
        	break;
        }
	}
	
	public override bool Exit()
	{
		// A ledge-fail vault turned canClearVault off; Exit turns it back on, clears the stored
		// vault collider, and resets badVault so the next Enter takes the normal path.
		if (this.playerLocomotion.canClearVault == false)
		{
			this.playerLocomotion.canClearVault = true;
			this.playerLocomotion.ClearVaultCollider();
		}
		
		this.badVault = false;
		
		this.touchInput.Clear();
		return false;
	}
	
	public void CheckVaulting()
	{
		if (this.playerLocomotion.InVaultArea())
		{
			// DateTime ticks are 100 ns, so 10,000,000 is one second: a swipe only counts if
			// swipeTime lies within the last second.
			bool timeFlag = (10000000 > DateTime.Now.Ticks - touchInput.swipeTime) ? true : false;
			Collider collider = this.playerLocomotion.GetColliderVault();
			float vaultFactor = collider.transform.forward.z;
			// Side swipes must match the vault's facing (forward z above 0.99 for right, below
			// -0.99 for left) and be current or just ended. An up swipe works for either facing,
			// and its just-ended form also needs the one-second window.
			bool vaultRight = (vaultFactor > 0.99f && timeFlag == true &&
				((touchInput.swipePrevious == TouchInput.Swipes.Right && touchInput.swipeCurrent == TouchInput.Swipes.None) || touchInput.swipeCurrent == TouchInput.Swipes.Right));
			bool vaultLeft = (vaultFactor < -0.99f && timeFlag == true &&
				((touchInput.swipePrevious == TouchInput.Swipes.Left && touchInput.swipeCurrent == TouchInput.Swipes.None) || touchInput.swipeCurrent == TouchInput.Swipes.Left));
			bool vaultUp = ((touchInput.swipeCurrent == TouchInput.Swipes.Up) ||
				((touchInput.swipePrevious == TouchInput.Swipes.Up && timeFlag == true && touchInput.swipeCurrent == TouchInput.Swipes.None)));
			
			float dis = Mathf.Abs(playerLocomotion.transform.position.z - collider.transform.position.z);
			
			if (vaultRight || vaultLeft || vaultUp)
			{
				// The player must face the vault's direction within about 8 degrees (dot above
				// 0.99).
				if (Vector3.Dot(collider.transform.forward, playerLocomotion.transform.forward) > 0.99f)
				{
					// Distances from 1.5 to 4 in z start no vault: 3 is skipped, while 1.2 or 4.5
					// goes ahead.
					if (dis > 4.0f || dis < 1.5f)
					{
						if (this.playerLocomotion.RequestState(LocomotionStates.Vault, true, 10))
						{
							this.touchInput.Clear();
							// The collider is stored only when the Vault request succeeds.
							this.playerLocomotion.StoreCollider(collider);
						}
					}
				}
			}
		}
	}
	
	public void CheckForBadVault()
	{
		if (this.playerLocomotion.InVaultArea())
		{
			Collider collider = this.playerLocomotion.GetColliderVault();
			float vaultFactor = playerLocomotion.transform.forward.z;
			
			// Needs the player's y within 0.5 below the vault top, and the player at or behind the
			// pivot along the player's facing within 0.5 times its forward z. Example: forward z
			// 1, pivot z 10, top 3: y 2.7 and z 9.6 qualify.
			if (playerLocomotion.transform.position.y <= collider.transform.position.y + collider.bounds.size.y)
			{
				if (playerLocomotion.transform.position.y >= collider.transform.position.y + collider.bounds.size.y - 0.5f)
				{
					if ((playerLocomotion.transform.position.z - collider.transform.position.z) * vaultFactor <= 0)
					{
						if (Mathf.Abs(playerLocomotion.transform.position.z - collider.transform.position.z) <= 0.5f * Mathf.Abs(vaultFactor))
						{
							if (base.playerLocomotion.RequestState(LocomotionStates.Vault, true, 10))
							{
			                	// Marks the pending vault as a ledge fail for Enter, and keeps the
			                	// vault collider from being cleared until Exit.
			                	base.playerLocomotion.canClearVault = false;
								this.badVault = true;
								this.touchInput.Clear();
							}
						}
					}
				}
			}
		}
	}

	public override void OnDrawGizmos()
	{
		// Shows the current vault target as a green sphere of radius 0.2 in the editor.
		Gizmos.color= new Color(0, 1, 0);
		
		Gizmos.DrawSphere(outTargetPosition, 0.2f);
	}
}
