/*
 * Uploads the player's profile picture to the server as PNG bytes and logs the upload through Bark
 * events. The picture comes from a texture loaded in the constructor. Send encodes it, sends it
 * with the account id and keeps the parameters for the OK or FAIL event in OnReply. SaveProfilePic
 * is separate from that round trip and writes raw bytes to the profile picture bucket, keyed by
 * the player id.
 */
using UnityEngine;
using NinjaWarriorClassLib;
using MongoDB.Bson;
using Ixnonex;
using Ixnonex.NinjaWarrior;

public class NWSetProfilePic
{
    private Texture2D profilePic = null;
    public bool isDone = true;
    private NWSetProfilePicParams outProfilePicParams = null;
	
	public NWSetProfilePic()
	{
		// For testing purposes
		Texture2D picture = Resources.Load("testPic") as Texture2D;
        profilePic = picture;
	}

    public void Send()
    {
        NWSetProfilePicParams data = new NWSetProfilePicParams();
		NetworkLoadingScreen.AddPendingNetworkRequest();
        // EncodeToPNG encodes the texture on each call, so the byte length in the events is the
        // PNG size, not the texture's raw pixel size.
        data.compressedPicData = profilePic.EncodeToPNG();
        data.accountID = Globals.Player.Data._id;
        ClientConnection conn = new ClientConnection(OnReply);
        conn.Send("NWSETPROFILEPIC", data);
        outProfilePicParams = data;
        Bark.Event(new string[] 
        {
            "PLAYER", "SETPROFILEPIC", "OUT",
            data.accountID.ToString(), 
			data.compressedPicData.Length.ToString()
        });
    }

    public void OnReply(ClientConnection conn)
    {
        string jsonReply = conn.RawMessage();
        NWGenericReply reply = LitJson.JsonMapper.ToObject<NWGenericReply>(jsonReply);

        if (reply.errorCode == ErrorCode.SUCCESS)
        {
            Bark.Event(new string[] 
            {
                "PLAYER", "SETPROFILEPIC", "OK",
                outProfilePicParams.accountID.ToString(), 
                outProfilePicParams.compressedPicData.Length.ToString()
            });
        }
        else
        {
            Bark.Event(new string[] 
            {
                "PLAYER", "SETPROFILEPIC", "FAIL",
                outProfilePicParams.accountID.ToString(), 
				outProfilePicParams.compressedPicData.Length.ToString()
            });
        }
		
		NetworkLoadingScreen.RemovePendingNetworkRequest();
    }



    public void SaveProfilePic(byte[] profilePic, ObjectId playerID)
    {
		GetS3URL.CreateWrite( Globals.BUCKET_PROFILEPICS, playerID.ToString(), profilePic );
    } 
}
