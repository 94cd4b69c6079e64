/*
 * Drives a ghost avatar from recorded replay data every frame. It samples height, depth and yaw at
 * the player's current raw time and replays recorded animation events. The first frame that has
 * both a replay and a timer loads every distinct clip the replay names into the Animation
 * component. A "ragdoll" event hides the mesh and rig and shows a separate ragdoll posed from the
 * live rig. Any later clip event reverses that switch. Replay stops while the static pause flag is
 * set.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixnonex.NinjaWarrior;

public class GhostLocomotion : MonoBehaviour
{
    private LocomotionRagdoll locomotionRagdoll;
    public GameObject ragdollObject;
    public Transform avatarMesh;
    public Transform avatarRig;

    GameObject ghostObj;
    /// <summary>
    /// Guards the single HideGhost call at the end of Update.
    /// </summary>
    bool doOnce = false;
    /// <summary>
    /// True while the ragdoll is shown, so the switch in either direction happens once per run of
    /// events rather than every frame.
    /// </summary>
    bool doRagdoll = false;
    /// <summary>
    /// Set on the first frame with replay data, so clips are loaded from Resources only once per
    /// component.
    /// </summary>
    bool doSetupAnimation = false;
    Animation characterAnimation;
    public Animation AnimationComponent { get { return characterAnimation; } }
    /// <summary>
    /// Static, so one value pauses every instance at once.
    /// </summary>
    private static bool isPaused = false;



    private void Start()
    {

        Hide(false);
        // Replaces any ragdoll assigned in the inspector with the ghost avatar's ragdoll.
        ragdollObject = PlayerAvatarManager.Instance.GhostAvatar.Ragdoll;
        locomotionRagdoll = new LocomotionRagdoll(null, null, ragdollObject);
        // Takes the first Animation found in the children; indexing throws if there is none.
        characterAnimation = transform.GetComponentsInChildren<Animation>()[0];
        // CopyTransforms also reads the rig from this first child.
        ghostObj = transform.GetChild(0).gameObject;
    }

    private void Update()
    {

        if (!isPaused)
        {

            if (Globals.ghostReplay != null && Globals.PlayerTimer != null)
            {
                
                float current = Globals.PlayerTimer.GetCurrentTimeRaw();

                var r = Globals.ghostReplay;
                float y = r.GetValue("y", current);
                float z = r.GetValue("z", current);
                float roty = r.GetValue("roty", current);

                // X is always 0 and only yaw is applied, so the ghost moves on a single plane.
                transform.position = new Vector3(0, y, z);
                transform.eulerAngles = new Vector3(0, roty, 0);

                if (!doSetupAnimation)
                {
                    doSetupAnimation = true;
                    var stream = Globals.ghostReplay.GetStream("anim");
                    List<string> clips = new List<string>();
                    for (int i = 0; i < stream.GetCount(); i++)
                    {
                        var rr = (ReplayAnimation)(stream.GetContextObjectAtIndex(i));
                        // "ragdoll" is a marker event, not a clip, so it is skipped; names are
                        // de-duplicated so each clip is added once.
                        if (rr.clipName != "ragdoll" && !clips.Contains(rr.clipName))
                        {
                            clips.Add(rr.clipName);
                        }
                    }
                    foreach (var clip in clips)
                    {
                        AnimationClip clipObj = (AnimationClip)Resources.Load("Animations/Old/" + clip, typeof(AnimationClip));
                        characterAnimation.AddClip(clipObj, clip);
                    }
                }

                

                var rr2 = (ReplayAnimation)r.GetEventContext("anim", current);

                var doPlay = true;

                // With no event at this time, nothing new is played and the current animation
                // keeps running.
                if (rr2 == null)
                {
                    doPlay = false;
                }else if (rr2.clipName == "ragdoll")
                {
                    doPlay = false;
                    if (!doRagdoll)
                    {
                        
                        
                        doRagdoll = true;
                        if (ragdollObject == null)
                        {
                            ragdollObject = PlayerAvatarManager.Instance.GhostAvatar.Ragdoll;
                        }
                        ragdollObject.SetActive(true);
                        // Place the ragdoll at the ghost's pose before copying bones, so it starts
                        // where the ghost stood.
                        ragdollObject.transform.position = this.transform.position;
                        ragdollObject.transform.rotation = this.transform.rotation;
                        CopyTransforms(transform, ragdollObject.transform);
                        Hide(true);

                    }

                }
                else
                {
                    if (doRagdoll)
                    {
                        doRagdoll = false;
                        ragdollObject.SetActive(false);
                        Hide(false);
                    }
                    var animClipObj = characterAnimation.GetClip(rr2.clipName);
                    if (animClipObj != null)
                    {
                        // A looping clip that is already playing is left alone. For example, "run"
                        // set to loop plays once and then keeps going, while a non-looping clip is
                        // issued again on every frame its event stays current.
                        var isLooping = characterAnimation.GetClip(rr2.clipName).wrapMode == WrapMode.Loop;
                        if (characterAnimation.IsPlaying(rr2.clipName) && isLooping)
                        {
                            doPlay = false;
                        }
                    }
                    else
                    {
                        doPlay = false;
                    }
                  
                    
                }

                if (doPlay)
                {
                    // The recorded play type selects the matching Animation call with the recorded
                    // fade time and queue mode; any other type plays nothing.
                    switch (rr2.playType)
                    {
                        case ReplayAnimation.PlayType.Play:
                            characterAnimation.Play(rr2.clipName);
                            break;
                        case ReplayAnimation.PlayType.PlayQueued:
                            characterAnimation.PlayQueued(rr2.clipName, rr2.qmode);
                            break;
                        case ReplayAnimation.PlayType.CrossFade:
                            characterAnimation.CrossFade(rr2.clipName, rr2.time);
                            break;
                        case ReplayAnimation.PlayType.CrossFadeQueued:
                            characterAnimation.CrossFadeQueued(rr2.clipName, rr2.time, rr2.qmode);
                            break;
                        
                    }
                }

            }
        }

        // Runs after the pause check, so it still fires while paused, once Start has set ghostObj.
        if (!doOnce && ghostObj != null)
        {
            GhostManager.Instance.HideGhost();
            doOnce = true;
        }

    }

    /// <summary>
    /// Hides or shows the mesh and rig together; the ragdoll is toggled separately.
    /// </summary>
    public void Hide(bool hide)
    {
        avatarMesh.gameObject.SetActive(!hide);
        avatarRig.gameObject.SetActive(!hide);
    }


    /// <summary>
    /// Matches bones by name. Each source bone copies its local position, scale and rotation to the
    /// first destination bone with the same name; unmatched bones keep their pose. The source rig
    /// sits under the first child of src, and the destination rig sits directly under dst.
    /// </summary>
    void CopyTransforms(Transform src, Transform dst)
    {
        GameObject cloneFrom = src.GetChild(0).FindChild("NW_Rig_001:Rig").gameObject;
        GameObject toClone = dst.FindChild("NW_Rig_001:Rig").gameObject;
        var cloneFroms = cloneFrom.gameObject.GetComponentsInChildren<Transform>();
        var toClones = toClone.gameObject.GetComponentsInChildren<Transform>();
        foreach (var f in cloneFroms)
        {
            foreach (var t in toClones)
            {
                if (f.name == t.name)
                {
                    t.localPosition = f.localPosition;
                    t.localScale = f.localScale;
                    t.localRotation = f.localRotation;
                    break;
                }
            }
        }
    }
}
