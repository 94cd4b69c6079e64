using UnityEngine;
using System;

public class SwissTime
{
    private float timeOffset;      //This is the Time.realtimeSinceStartup when server timestamp was received
    private DateTime serverTimeStamp = DateTime.UtcNow; //This is a connection timestamp
    
    public DateTime Now()
    {
        // Elapsed real time since the server stamp is added to it; e.g. a stamp of 12:00:00
        // received at 10.0 s and read at 25.5 s gives 12:00:15.5.
        return (serverTimeStamp.AddSeconds((double)(Time.realtimeSinceStartup - timeOffset)));
    }

    public void Initialize(DateTime timeStamp)
    {
        serverTimeStamp = timeStamp;
        timeOffset = Time.realtimeSinceStartup;
    }
}
