/*
 * When the inspector's device id is set, Start copies it into the static override; an empty field
 * leaves the override unchanged.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;

public class AnyUserLogin : MonoBehaviour {
    public static string overrideLoginDevice = null;

    public string deviceId = string.Empty;

    // Use this for initialization
    void Start () 
    {
        if (!string.IsNullOrEmpty(deviceId))
        {
            overrideLoginDevice = deviceId;
            IxnonexDebug.Log("Setting users device id to " + overrideLoginDevice);
        }
    }
}
