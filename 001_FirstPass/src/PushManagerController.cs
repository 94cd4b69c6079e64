/*
 * Reports the device's push registration ID to the server on Android and then polls for incoming
 * pushes, both through static calls on a Java class. Start waits a frame at a time until the Java
 * side reports the device registered, sends its ID with the player's first mobile ID, and only
 * then starts the polling loop.
 */
using UnityEngine;
using System.Collections;

using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;

using MongoDB.Bson;

using Ixnonex.NinjaWarrior;
using static Ixnonex.NinjaWarrior.Globals;
using System.Timers;


public class PushManagerController : MonoBehaviour {
	
	public PushManagerController()
	{
	}
	
	// Use this for initialization
	public IEnumerator Start()
	{

		using( AndroidJavaClass cls_Singleton = new AndroidJavaClass( "com.CalroVan.NinjaWarrior.GCMDataStorage" ) )
		{
			bool deviceRegistered = false;
			
			// Polls once per frame with no timeout, so Start waits as long as registration takes.
			while( !deviceRegistered )
			{
				yield return Globals.waitForEndOfFrame;
				deviceRegistered = cls_Singleton.CallStatic<bool>( "IsDeviceRegistered" );
			}
			
			string deviceID = cls_Singleton.CallStatic<string>( "GetRegisteredID" );
			Debug.Log("deviceID : " + deviceID);
			IxnonexDebug.LogUI( "Device Registered: "+deviceID );
			
			NWRegisterPushToken register = new NWRegisterPushToken();

			string mobileID = Player.Data.mobileIDs[0];
			register.Send( mobileID, deviceID );

			StartCoroutine( WaitForMessagesCo() );
		}

		yield return null;
	}
	
	// Update is called once per frame
	public void Update () {
		
	}
	
	public IEnumerator WaitForMessagesCo()
	{
		while(true)
		{
			using( AndroidJavaClass cls_Singleton = new AndroidJavaClass( "com.CalroVan.NinjaWarrior.GCMDataStorage" ) )
			{
				bool hasMoreMessages = cls_Singleton.CallStatic<bool>( "HasMessages" );
				
				if( hasMoreMessages )
				{
					Debug.Log( "i gots more messages!" );
					
					string message = cls_Singleton.CallStatic<string>( "GetNextMessage" );
					IxnonexDebug.LogUI( "Received Message: "+message );
					Debug.Log( "Received Message: "+message );
				}
			}

			// Polls every 60 seconds and takes at most one message per poll; received messages are
			// only logged.
			yield return new WaitForSeconds(60f);
		}
	}
}
