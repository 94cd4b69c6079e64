/*
 * Uploads ghost replay data for a challenge and reports the upload as Bark events carrying the
 * challenge id and the compressed data length. Send stores the parameters so OnReply can repeat
 * them in the OK or FAIL event, so OnReply relies on a prior Send. No completion flag is exposed;
 * only the loading-screen pending request count marks the call as finished.
 */
using UnityEngine;
using MongoDB.Bson;
using NinjaWarriorClassLib;

public class NWSetGhost
{
    NWSetGhostParams outGhostParams;

    public NWSetGhost()
    {

    }
	
	public void Send(NWSetGhostParams ghostParams)
	{
		NetworkLoadingScreen.AddPendingNetworkRequest();
		
		ClientConnection conn = new ClientConnection( OnReply );
		conn.Send("NWSETGHOST", ghostParams);
		
		outGhostParams = ghostParams;
		Bark.Event(new string[] 
		{
			"PLAYER", "SETGHOST", "OUT",
			ghostParams.challengeID.ToString(),
			outGhostParams.compressedReplayData.Length.ToString()
		});
	}
	
	public void OnReply( ClientConnection conn )
    {
        string jsonReply = conn.RawMessage();
		NWGenericReply reply = LitJson.JsonMapper.ToObject<NWGenericReply>( jsonReply );

        if (reply.errorCode == ErrorCode.SUCCESS)
        {			
			Bark.Event(new string[] 
			{
				"PLAYER", "SETGHOST", "OK",
				outGhostParams.challengeID.ToString(),
                outGhostParams.compressedReplayData.Length.ToString()
            });
		}
		else
        {
			Bark.Event(new string[] 
			{
				"PLAYER", "SETGHOST", "FAIL",
				outGhostParams.challengeID.ToString(),
                outGhostParams.compressedReplayData.Length.ToString()
			});
		}
		
		NetworkLoadingScreen.RemovePendingNetworkRequest();
} 
}
