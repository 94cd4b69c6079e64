/*
 * Runs the player's hard-landing state. Enter attaches two animation events once and spawns a
 * splash and a ring effect at zero scale. It then plays the hard-land clip, or a short vault stop
 * clip when a vault trigger is close in z. Each Update grows the effects by hand, destroys each
 * one when its scale passes a limit, and requests Run once neither clip is playing. Exit destroys
 * any effect still alive when the state is left early.
 */
using UnityEngine;
using XmlDocumentation = Ixnonex.NinjaWarrior.Globals;

public class LocomotionLandHard : LocomotionBase
{
    AnimationEvent hardLand;
    AnimationEvent vaultHit;
    AnimationClip clipLandHard;
    AnimationClip clipVaultHit;
    Collider vaultCollider;
    GameObject vfxHardLandResSplash;
    GameObject vfxHardLandResRing;
    GameObject vfxHardLandInstSplash;
    GameObject vfxHardLandInstRing;

    /// <summary>
    /// These are the growth rates in scale units per second; Enter copies them into the working
    /// rates because Update changes those.
    /// </summary>
    float scaleGrowXInitial = 10.0f;
    float scaleGrowYInitial = 16.0f;
    float scaleGrowXRing = 14.0f;
    float scaleGrowX;
    float scaleGrowY;
    float scaleXRing;
    float scaleX;
    float scaleY;

    public LocomotionLandHard(PlayerLocomotion playerLocomotion, TouchInput touchInput) : base(playerLocomotion, touchInput)
    {
        clipLandHard = Resources.Load("Animations/Old/NW_land_fail_001", typeof(AnimationClip)) as AnimationClip;
        clipVaultHit = Resources.Load("Animations/Old/NW_vault_stop_001", typeof(AnimationClip)) as AnimationClip;

        vfxHardLandResSplash = Resources.Load("Vfx/NW_VFX_Hardland_Splash", typeof(GameObject)) as GameObject;
        vfxHardLandResRing = Resources.Load("Vfx/NW_VFX_Hardland_Ring", typeof(GameObject)) as GameObject;

        playerLocomotion.AddAnimationClip(clipLandHard);
        playerLocomotion.AddAnimationClip(clipVaultHit);
    }
    
    /// <summary>
    /// From a hard landing only Run and Ragdoll can follow, and any other request gets null.
    /// </summary>
    public override LocomotionBase DoMove(LocomotionStates newMove)
    {
        if (newMove == LocomotionStates.Run)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Run);
        }
        else if (newMove == LocomotionStates.Ragdoll)
        {
            return playerLocomotion.GetLocomotionState(LocomotionStates.Ragdoll);
        }
        return (null);
    }
    
    public override bool Enter()
    {
        // The null tests add each event to its clip only once; a time of 0 fires it as the clip
        // starts.
        if (hardLand == null)
        {
            hardLand = new AnimationEvent();
            hardLand.functionName = "HardLand";
            hardLand.messageOptions = SendMessageOptions.DontRequireReceiver;
            hardLand.time = 0.0f;
            playerLocomotion.AnimationComponent[clipLandHard.name].clip.AddEvent(hardLand);
        }
        if (vaultHit == null)
        {
            vaultHit = new AnimationEvent();
            vaultHit.functionName = "VaultHit";
            vaultHit.messageOptions = SendMessageOptions.DontRequireReceiver;
            vaultHit.time = 0.0f;
            playerLocomotion.AnimationComponent[clipVaultHit.name].clip.AddEvent(vaultHit);
        }

        /* Spawning impact vfx when enter hard land state */
        vfxHardLandInstSplash = GameObject.Instantiate(vfxHardLandResSplash, playerLocomotion.transform.position, Quaternion.identity) as GameObject;
        // Effects start at zero scale and are grown in Update, so they appear to burst outward.
        vfxHardLandInstSplash.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
        vfxHardLandInstRing = GameObject.Instantiate(vfxHardLandResRing, playerLocomotion.transform.position, Quaternion.identity) as GameObject;
        vfxHardLandInstRing.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);

        // Update flips the sign of scaleGrowY, so the rates and scales are reset here for each
        // landing.
        scaleGrowX = scaleGrowXInitial;
        scaleGrowY = scaleGrowYInitial;
        scaleXRing = 0.0f;
        scaleX = 0.0f;
        scaleY = 0.0f;

        playerLocomotion.SetMoveDir(new Vector3(0.0f, -XmlDocumentation.gravity, 0.0f));

        /* Detect whether collider is VaultTrigger or JumpTrigger */
        vaultCollider = playerLocomotion.GetColliderVault();

        /* Check for VaultTrigger if there is */
        if (vaultCollider == null)
        {
            playerLocomotion.PlayAnimationClip(clipLandHard);
        }
        /* If z distance between player's position and collider trigger is >= 0.75f, 
         * play hard land animation, otherwise play bounce off animation */
        else if (Mathf.Abs(vaultCollider.transform.position.z - playerLocomotion.transform.position.z) >= 0.75f)
        {
            playerLocomotion.PlayAnimationClip(clipLandHard);
        }
        else
        {
            playerLocomotion.PlayAnimationClip(clipVaultHit);
        }
        
        return false;
    }
    
    public override void Update()
    {
        scaleXRing = scaleXRing + scaleGrowXRing * Time.deltaTime;
        scaleX = scaleX + scaleGrowX * Time.deltaTime;
        scaleY = scaleY + scaleGrowY * Time.deltaTime;

        // The splash height rises at 16 per second and passes 2 after about 0.125s. Its rise then
        // turns into a fall at 8 per second and its width stops growing at about 1.25, so the
        // height drops below 0 after roughly another 0.25s.
        if ((scaleY > 2.0f) && (scaleGrowY > 0.0f))
        {
            scaleGrowY = scaleGrowY * -0.5f;
            scaleGrowX = 0.0f;
        }

        if ((scaleY < 0.0f))
        {
            GameObject.Destroy(vfxHardLandInstSplash);
            vfxHardLandInstSplash = null;
        }

        // At 14 per second the ring passes 3 after about 0.21s.
        if (scaleXRing > 3.0f)
        {
            GameObject.Destroy(vfxHardLandInstRing);
            vfxHardLandInstRing = null;
        }

        /* Apply latest calculated scale values */
        if (vfxHardLandInstSplash != null)
        {
            vfxHardLandInstSplash.transform.localScale = new Vector3(scaleX, scaleY, scaleX);
        }
        if (vfxHardLandInstRing != null)
        {
            vfxHardLandInstRing.transform.localScale = new Vector3(scaleXRing, 1.0f, scaleXRing);
        }

        // This waits on whichever landing clip was played before Run is requested.
        if (!playerLocomotion.IsAnimationPlaying(clipLandHard) && !playerLocomotion.IsAnimationPlaying(clipVaultHit))
        {
            // Run is requested with false once both clips have stopped.
            playerLocomotion.RequestState(LocomotionStates.Run, false);
        }
    }
    
    public override bool Exit()
    {
        /* Destroy VFX in case hardland animation is interrupted due to touchinput while its still playing */
        if (vfxHardLandInstSplash != null)
        {
            GameObject.Destroy(vfxHardLandInstSplash);
            vfxHardLandInstSplash = null;
        }

        if (vfxHardLandInstRing != null)
        {
            GameObject.Destroy(vfxHardLandInstRing);
            vfxHardLandInstRing = null;
        }
        return (false);
    }
}
