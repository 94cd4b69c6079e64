/*
 * Tells the server that a list of boosts was used and records one Bark OUT event per boost sent.
 * The reply carries no per-item result, so OnReply logs a single OK or FAIL event for the whole
 * list. The pending loading-screen request added in Send is released in OnReply whatever the
 * outcome.
 */
using UnityEngine;
using NinjaWarriorClassLib;
using LitJson;
using MongoDB.Bson;

public class NWUseBoost
{
    // Bark helper:
    private string itemString = string.Empty;
    
    public NWUseBoost()
    {
    }

    public void Send(NWUseBoostDataList useBoostDataList)
    {
		NetworkLoadingScreen.AddPendingNetworkRequest();
        IxnonexDebug.LogUI("Entering NWUseBoost.Send");
        ClientConnection conn = new ClientConnection(OnReply);
        conn.Send("NWUSEBOOST", useBoostDataList);
        foreach (NWUseBoostData useBoostData in useBoostDataList.data)
        {
            // Bark
            itemString = useBoostData.itemRefID.ToString();
            Bark.Event(new string[] { "PLAYER", "USEBOOST", "OUT", itemString });
        }
    }

    public void OnReply(ClientConnection conn)
    {
        string jsonReply = conn.RawMessage();
        NWGenericReply reply = JsonMapper.ToObject<NWGenericReply>(jsonReply);

        if (reply.errorCode == ErrorCode.SUCCESS)
        {
            IxnonexDebug.LogUI("Boost used!");
            Bark.Event(new string[] { "PLAYER", "USEBOOST", "OK" });
        }
        else
        {
            IxnonexDebug.LogUI(reply.message);
            Bark.Event(new string[] { "PLAYER", "USEBOOST", "FAIL" });
        }
		
		NetworkLoadingScreen.RemovePendingNetworkRequest();
    }
}
