using System;
using System.Collections.Generic;
using UnityEngine;

public class ReplayScript : MonoBehaviour
{
	public ReplayScript()
	{
	}
	
	void Start () 
	{
	}
	
	void Update () 
	{
	}
}

public class ReplayStateChange
{
	public LocomotionBase.LocomotionStates state;
	public bool forceEnter;
	public uint requestPrio;
	
	public ReplayStateChange(LocomotionBase.LocomotionStates s, bool f, uint r)
	{
		this.state = s;
		this.forceEnter = f;
		this.requestPrio = r;
	}
}

/// <summary>
/// One animation command captured for playback; fields are serialised in ToBytes order: playType,
/// clipName, time, qmode.
/// </summary>
public class ReplayAnimation
{
	public enum PlayType
	{
		/// <summary>
		/// Stored as one byte each in replays, so reordering these values changes the meaning of
		/// saved data.
		/// </summary>
		Play = 0,
		PlayQueued,
		CrossFade,
		CrossFadeQueued,
		Ragdoll
	};
	public PlayType playType;
	public string clipName;
	public float time;
	public QueueMode qmode;
	
	public ReplayAnimation()
	{ }
	
	public ReplayAnimation(PlayType pt, string cn)
	{
		this.playType = pt;
		this.clipName = cn;
	}
	
	public ReplayAnimation(PlayType pt, string cn, QueueMode m)
	{
		this.playType = pt;
		this.clipName = cn;
		this.qmode = m;
	}
	
	public ReplayAnimation(PlayType pt, string cn, float t)
	{
		this.playType = pt;
		this.clipName = cn;
		this.time = t;
	}
	
	public ReplayAnimation(PlayType pt, string cn, float t, QueueMode m)
	{
		this.playType = pt;
		this.clipName = cn;
		this.time = t;
		this.qmode = m;
	}
}

/* An individual key in a stream of keys. */
public class ReplayKey
{
	public float tStart;
	public float tEnd;
	public float vStart;
	public float vEnd;
	public System.Object context;
	
	public ReplayKey()
	{
	}
}

/* A stream of keys. */
public class ReplayStream
{
	private List<ReplayKey> stream;
	
	public ReplayStream()
	{
		stream = new List<ReplayKey>();
	}
	
	/// <summary>
    /// Gets the value from the given key.
	/// </summary>
	public float GetValue(float t, ReplayKey key)
	{
		float tDelta = key.tEnd - key.tStart;
		float tStep = t - key.tStart;
		float interp = tStep / tDelta;
		
		float vDelta = key.vEnd - key.vStart;
		float value = (interp * vDelta) + key.vStart;
		return value;
	}

    /// <summary>
    /// Note, because events always come in pairs, we will always return the LAST value.
    /// </summary>
    public float GetEventValue(float t)
    {
        int numKeys = stream.Count;

        if (numKeys == 0) return 0.0f;
        
        //Before beginning of recorded keys
        if (t <= stream[0].tStart) return stream[0].vStart;

        //After end of recorded keys
        if (t >= stream[numKeys - 1].tEnd)
            return stream[numKeys - 1].vEnd;
        
        //Within key bounds
        for (int i = 0; i < stream.Count - 1; i++)
        {
            ReplayKey currKey = stream[i];

            if (t >= currKey.tStart && t <= currKey.tEnd)
                return currKey.vStart;
        }

        //Shouldn't happen but just in case
        return stream[numKeys - 1].vEnd;
    }

    /// <summary>
    /// Because a key's tEnd equals the next key's tStart, a time exactly on an event boundary
    /// returns the earlier key's context.
    /// </summary>
    public System.Object GetEventContext(float t)
    {
        int numKeys = stream.Count;
        if (numKeys == 0)
            return null;

        int iFound = numKeys - 1;
        //Before beginning of recorded keys
        if (t <= stream[0].tStart)
            iFound = 0;

        //After end of recorded keys
        else if (t >= stream[numKeys - 1].tEnd)
            iFound = numKeys - 1;

        else
        {
            //Within key bounds
            for (int i = 0; i < stream.Count - 1; i++)
            {
                ReplayKey currKey = stream[i];

                if (t >= currKey.tStart && t <= currKey.tEnd)
                {
                    iFound = i;
                    break;
                }
            }
        }

        return stream[iFound].context;
    }

	/// <summary>
    /// Returns the end time of the last key.
	/// </summary>
	public float GetLastEndTime()
	{
		int numKeys = stream.Count;
		
		if (numKeys == 0)
			return 0.0f;
		
		return stream[numKeys - 1].tEnd;
	}
	
	/// <summary>
    /// Returns the number of keys in the stream.
	/// </summary>
	public int GetCount()
	{
		return stream.Count;
	}
	
	/// <summary>
    /// Gets the context at the specific index
	/// </summary>
	public System.Object GetContextObjectAtIndex(int i)
	{
		return stream[i].context;
	}
	
	/// <summary>
    /// Gets the start time at the specific index.
	/// </summary>
	public float GetContextTimeAtIndex(int i)
	{
		return stream[i].tStart;
	}
	
	/// <summary>
	///  Returns the interpolated value at the given time.
	/// </summary>
	public float GetValue(float t)
	{
		int numKeys = stream.Count;
		
		if (numKeys == 0) return 0f;
		
		//Before beginning of recorded keys
		if (t <= stream[0].tStart) return stream[0].vStart;

		//After end of recorded keys
		if (t >= stream[numKeys-1].tEnd)
			return stream[numKeys-1].vEnd;

		//Within key bounds
		for (int i = 0; i < stream.Count - 1; i++)
		{
			ReplayKey currKey = stream[i];
			
			//Test bounds
			if (t >= currKey.tStart && t <= currKey.tEnd)
			{
				return GetValue(t, currKey);
			}
		}
		
		//This shouldn't happen but in any case it's better than crashing.
		return stream[numKeys - 1].vEnd;
	}
	
	/// <summary>
	///  Record the key at the given time and value. This function can be called multiple times per frame.
	/// </summary>
	public void RecordKey(float itime, float ivalue)
	{
        if (stream.Count == 0)
        {
            ReplayKey intitialKey = new ReplayKey();
            intitialKey.tStart = itime;
            intitialKey.tEnd = itime;
            intitialKey.vStart = ivalue;
            intitialKey.vEnd = ivalue;
			
            stream.Add(intitialKey);
        }
        else
		{
            ReplayKey previousKey = stream[stream.Count - 1];
            previousKey.tEnd = itime;
            previousKey.vEnd = ivalue;
            
            ReplayKey newKey = new ReplayKey();
            newKey.tStart = itime;
            newKey.tEnd = itime;
            newKey.vStart = ivalue;
            newKey.vEnd = ivalue;
            
            stream.Add(newKey);
        }
	}
	
	/// <summary>
    /// Store arbitrary context information
	/// </summary>
	public void RecordContext(float itime, System.Object ivalue)
	{
        if (stream.Count == 0)
        {
            ReplayKey intitialKey = new ReplayKey();
            intitialKey.tStart = itime;
            intitialKey.tEnd = itime;
            intitialKey.vStart = 0.0f;
            intitialKey.vEnd = 0.0f;
            intitialKey.context = ivalue;
			
            stream.Add(intitialKey);
        }
        else
        {
            ReplayKey previousKey = stream[stream.Count - 1];
            previousKey.tEnd = itime;
			
            ReplayKey newKey = new ReplayKey();
            newKey.tStart = itime;
            newKey.tEnd = itime;
            newKey.vStart = 0.0f;
            newKey.vEnd = 0.0f;
            newKey.context = ivalue;
			
            stream.Add(newKey);
		}
	}
}
