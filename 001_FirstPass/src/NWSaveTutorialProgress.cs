/*
 * Saves the player's tutorial step on the server and exposes isDone so callers can poll for
 * completion. Send clears isDone, registers a pending request with the loading screen and sends
 * the step with the player's id. OnReply logs any error message, releases the pending request and
 * sets isDone again.
 */
using UnityEngine;

public class NWSaveTutorialProgress
{
	public bool isDone { get; private set; }

	private NinjaWarriorClassLib.NWTutorialProgressData tutorialProgress = null;
	
	public NWSaveTutorialProgress()
	{
		isDone = true;
	}

	public void Send(int tutorialStep)
	{	
		isDone = false;		
		NetworkLoadingScreen.AddPendingNetworkRequest();
		
		tutorialProgress = new NinjaWarriorClassLib.NWTutorialProgressData( 
			Ixnonex.NinjaWarrior.Globals.Player.Data._id,
			tutorialStep );
		ClientConnection conn = new ClientConnection( OnReply );
	    conn.Send( "NWSAVETUTORIALPROGRESS", tutorialProgress );
	}

	public void OnReply( ClientConnection conn )
    {
        string jsonReply = conn.RawMessage();
		NinjaWarriorClassLib.NWGenericReply reply = LitJson.JsonMapper.ToObject<NinjaWarriorClassLib.NWGenericReply>( jsonReply );

        if( reply.errorCode == NinjaWarriorClassLib.ErrorCode.SUCCESS )
		{
		}
		else
        {
			IxnonexDebug.LogUI( reply.message );
		}
			
		NetworkLoadingScreen.RemovePendingNetworkRequest();
		
		isDone = true;
	}
}
