/*
 * Holds named replay streams and converts them to and from a compact byte format. Recording calls
 * AddKey or AddContext, and GetStream creates each stream on first use. Playback reads streams
 * back through GetValue, GetEventValue and GetEventContext. ToBytes resamples each key stream at
 * 20 samples per second, writes each context stream entry by entry, and compresses the result with
 * CLZF2. FromBytes decompresses those bytes and replays them through the same AddKey and
 * AddContext calls. Ints and floats go through BitConverter in machine byte order, and strings are
 * written as a one-byte length followed by UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Ixnonex;

public class ReplayManager
{
	private Dictionary<string, ReplayStream> streams;
	/// <summary>
	/// A 4-byte scratch buffer reused by every int and float read.
	/// </summary>
	private Byte[] readBuffer;
	
	public ReplayManager()
	{
		streams = new Dictionary<string, ReplayStream>();
		readBuffer = new byte[4];
	}
	
	public void Start() 
    {
		streams.Clear();
	}
	
	/// <summary>
	/// Reads create streams too: an unknown name adds an empty stream, which yields 0 or a null
	/// context.
	/// </summary>
	public ReplayStream GetStream(string streamName)
	{
		if (streams.ContainsKey(streamName))
			return streams[streamName];
		ReplayStream newStream = new ReplayStream();
		streams.Add(streamName, newStream);
		return newStream;
	}
	
	public void AddKey(string streamName, float iTime, float iValue)
	{
		//This gets called as much as every frame
		ReplayStream stream = GetStream(streamName);
		stream.RecordKey(iTime, iValue);
	}

    public void AddContext(string streamName, float iTime, System.Object iValue)
    {
		ReplayStream stream = GetStream(streamName);
		stream.RecordContext(iTime, iValue);
	}

	public float GetValue(string streamName, float time)
	{
		ReplayStream stream = GetStream(streamName);
		return stream.GetValue(time);
	}
	
	public float GetEventValue(string streamName, float time)
	{
		ReplayStream stream = GetStream(streamName);
		return stream.GetEventValue(time);
	}
	
	public System.Object GetEventContext(string streamName, float time)
    {
		ReplayStream stream = GetStream(streamName);
		return stream.GetEventContext(time);
	}
	
	public static Byte[] Compress(byte[] raw)
	{
		byte[] compressed = CLZF2.Compress(raw);
		return compressed;
	}
    
    private static Byte[] Decompress(byte[] compressed)
    {
        return CLZF2.Decompress(compressed);
    }
	
	/*                  HELPER FUNCTIONS                   */
	
	public void StreamWriteString(MemoryStream s, string txt)
	{
		Byte[] array = System.Text.Encoding.UTF8.GetBytes(txt);
		// The length prefix is a single byte, so a name must fit in 255 UTF-8 bytes to round-trip.
		byte byteCount = (byte)array.Length;
		
		s.WriteByte(byteCount);
		s.Write(array, 0, byteCount);
	}
	
	public void StreamWriteInt(MemoryStream s, int value)
	{
		s.Write(System.BitConverter.GetBytes(value), 0, 4);
	}
	
	public void StreamWriteFloat(MemoryStream s, float value)
	{
		s.Write(System.BitConverter.GetBytes(value), 0, 4);
	}
	
	public void StreamWriteByte(MemoryStream s, int value)
	{
		s.WriteByte((byte)value);
	}

    public void StreamWriteByte(MemoryStream s, byte value)
    {
        s.WriteByte(value);
    }
	
	public string StreamReadString(MemoryStream s)
	{
		// At end of stream ReadByte returns -1, and Convert.ToByte throws OverflowException;
		// FromBytes catches it.
		byte byteCount = System.Convert.ToByte(s.ReadByte());
		Byte[] array = new Byte[byteCount];
		
		s.Read(array, 0, byteCount);
		string returnValue = System.Text.Encoding.UTF8.GetString(array);
		return returnValue;
	}
	
	public int StreamReadInt(MemoryStream s)
	{
		s.Read(readBuffer, 0, 4);
		return System.BitConverter.ToInt32(readBuffer, 0);
	}
	
	public float StreamReadFloat(MemoryStream s)
	{
		s.Read(readBuffer, 0, 4);
		return System.BitConverter.ToSingle(readBuffer, 0);
	}
	
	public int StreamReadByte(MemoryStream s)
	{
		return s.ReadByte();
	}
	
	/// <summary>
	/// Byte layout: sample rate, key-stream count, then per stream a name, an int count and that
	/// many floats. Next come the context-stream count and, per stream, a name, an int count and
	/// the entries.
	/// </summary>
	public Byte[] ToBytes(string[] keyStreams, string[] contextStreams)
	{
		byte sampleRate = 20;
		float invRate = 1.0f / ((float)sampleRate);
		
		try
		{
			MemoryStream s = new MemoryStream();
			
			s.WriteByte(sampleRate);
			
			int keyStreamCount = keyStreams.Length;
			StreamWriteByte(s, keyStreamCount);
			foreach (string threadName in keyStreams)
			{
				StreamWriteString(s, threadName);
				ReplayStream stream = GetStream(threadName);
				
				float duration = stream.GetLastEndTime();
				// Example: a last end time of 2.03 s gives 2.03/0.05 = 40.6, truncated to 40, plus
				// 1 = 41 samples at 0, 0.05, up to 2.0 s.
				int valueCount = 1+((int)(duration / invRate));
				StreamWriteInt(s, valueCount);
				for (int j=0; j<valueCount; j++)
				{
					float time = j * invRate;
					float streamValue = GetValue(threadName, time);
					StreamWriteFloat(s, streamValue);
				}
			}
			
			int contextStreamCount = contextStreams.Length;
			StreamWriteByte(s, contextStreamCount);
			foreach (string ctStreamName in contextStreams)
			{
				StreamWriteString(s, ctStreamName);
				ReplayStream stream = GetStream(ctStreamName);
				int count = stream.GetCount();
				StreamWriteInt(s, count);
				for (int j=0; j<count; j++)
				{
					float time = stream.GetContextTimeAtIndex(j);
					// Every context in these streams must be a ReplayAnimation; any other type
					// throws, and ToBytes then returns null.
					ReplayAnimation data = (ReplayAnimation)stream.GetContextObjectAtIndex(j);
					StreamWriteByte(s, (int)data.playType);
					StreamWriteString(s, data.clipName);
					StreamWriteFloat(s, data.time);
					StreamWriteByte(s, (int)data.qmode);
					StreamWriteFloat(s, time);
				}
			}
			
			s.Flush();
			byte[] result = s.ToArray();
			byte[] compressed = Compress(result);
			// The data is decompressed again only to log sizes and compare lengths. The compressed
			// bytes are returned whichever message prints.
			byte[] inflated = Decompress(compressed);
			
			Console.WriteLine("Before  - "+result.Length+" bytes");
			Console.WriteLine("After   - "+compressed.Length+" bytes");
			Console.WriteLine("Inflate - "+inflated.Length+" bytes");
			if(result.Length == inflated.Length) {
				Console.WriteLine("OK");
			} else {
				Console.WriteLine("FAIL");
			}
			
			return compressed;
		}
		catch (Exception e)
		{
			IxnonexDebug.LogError(e.ToString());
		}
		return null;
	}
	
	/// <summary>
	/// Appends to any existing streams rather than replacing them. Errors are printed and
	/// swallowed, keeping whatever was added before the failure.
	/// </summary>
	public void FromBytes(byte[] inData)
	{
		try {
			byte[] inflated = Decompress(inData);
			Console.WriteLine("FromBytes: Before - "+inData.Length+" bytes");
			Console.WriteLine("FromBytes: After  - "+inflated.Length+" bytes");
			MemoryStream s = new MemoryStream(inflated);
			try {
				int keyCount = StreamReadByte(s);
				// This first byte is the sample rate written by ToBytes. With 20, sample index 40
				// lands at 2.0 s, and consecutive AddKey calls rebuild linear segments.
				float invRate = 1.0f / ((float)keyCount);
				
				int keyStreamCount = StreamReadByte(s);
				for (int i=0; i<keyStreamCount; i++)
				{
					string keyName = StreamReadString(s);
					int count = StreamReadInt(s);
					for (int j=0; j<count; j++)
					{
						float v = StreamReadFloat(s);
						float t = j * invRate;
						AddKey(keyName, t, v);
					}
				}

				int contextStreamCount = StreamReadByte(s);
				for (int i=0; i<contextStreamCount; i++)
				{
					string keyName = StreamReadString(s);
					int count = StreamReadInt(s);
					for (int j=0; j<count; j++)
					{
						ReplayAnimation data = new ReplayAnimation();
						data.playType = (ReplayAnimation.PlayType)StreamReadByte(s);
						data.clipName = StreamReadString(s);
						data.time = StreamReadFloat(s);
						data.qmode = (QueueMode)StreamReadByte(s);
						float t = StreamReadFloat(s);
						AddContext(keyName, t, data);
					}
				}
			}
			finally {
				if (s != null) s.Dispose();
			}
		} catch (Exception e) {
			Console.WriteLine(e.ToString());
		}
	}
}
