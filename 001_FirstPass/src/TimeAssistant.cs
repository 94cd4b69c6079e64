/*
 * Resynchronises with the server by sending NWGetServerTime when the wall clock jumps more than 15
 * seconds between frames, or when the app resumes or regains focus. pauseSynch lets only one
 * request run at a time and suspends the jump check until its reply arrives.
 */
using UnityEngine;
using System.Collections;
using System;

public class TimeAssistant : MonoBehaviour {

    const float TIME_SYNCH_TOLERANCE = 15.0f;   //This is at what limit of time difference we re-synch

    bool pauseSynch = false;

    NWGetServerTime serverTimeObj = null;
    DateTime lastFrameTime = DateTime.UtcNow;

	public void Update()
    {
        if (!pauseSynch)
        {
            //Check for watch manipulation or time diffrences
            if (Mathf.Abs((float)(DateTime.UtcNow.Subtract(lastFrameTime).TotalSeconds)) > TIME_SYNCH_TOLERANCE)
            {
                // Abs catches backward clock changes too; a frame 20 s after the last one gives 20
                // > 15 and starts a sync.
                SynchTime();
            }
        }

        lastFrameTime = DateTime.UtcNow;
	}

    public void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            if (!pauseSynch)
            {
                SynchTime();
            }
        }
    }

    public void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
        {
            if (!pauseSynch)
            {
                SynchTime();
            }
        }
    }

    void SynchTime()
    {        
        if (!pauseSynch)
        {
            pauseSynch = true;
            // The coroutine is started by name, so renaming SynchTimeCo breaks this without a
            // compile error.
            StartCoroutine("SynchTimeCo");
        }
    }

    IEnumerator SynchTimeCo()
    {
        serverTimeObj = new NWGetServerTime();
        serverTimeObj.Send();

        IxnonexDebug.Log("TIME SYNCH ACTIVATED!");

        while (!serverTimeObj.replyReceived)
        {
            yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
        }

        pauseSynch = false;
        serverTimeObj = null;

        IxnonexDebug.Log("TIME SYNCH FINISHED!");
    }
}
