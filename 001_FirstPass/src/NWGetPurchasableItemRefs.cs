using System.Collections.Generic;
using UnityEngine;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using System.IO;
using Ixnonex;
using LitJson;

/// <summary>
/// This class is used for making a request to the server to get all the purchasable items in the game
/// </summary>
public class NWGetPurchasableItemRefs
{
    /// This value will be true if the item reference has been loaded
    public bool itemRefsLoaded;

    /// <summary>
    /// Constructor
    /// </summary>
    public NWGetPurchasableItemRefs()
    {
    }

    /// <summary>
    /// This method is used for sending a request to the server to get all the purchasable items in the game
    /// </summary>
    public void Send()
    {
        // Three collections feed this one request; a change in any of them forces a fetch of the
        // whole set.
        bool shouldRefreshPurchasableRefs = (Globals.RefHashData.ContainsKey("nw_ref_shields") && Globals.RefHashData["nw_ref_shields"]);
        shouldRefreshPurchasableRefs |= (Globals.RefHashData.ContainsKey("nw_ref_money_purchase") && Globals.RefHashData["nw_ref_money_purchase"]);
        shouldRefreshPurchasableRefs |= (Globals.RefHashData.ContainsKey("nw_ref_inv_slots_purchase") && Globals.RefHashData["nw_ref_inv_slots_purchase"]);
                
        if (shouldRefreshPurchasableRefs || Globals.IgnoreCache)
        {            
            IxnonexDebug.LogUI("Entering NWGetPurchasableItemRefs.Send");
            ClientConnection cConn = new ClientConnection(OnReply);
            NinjaWarriorClassLib.SentBase sentObj = new NinjaWarriorClassLib.SentBase();

            cConn.Send("NWGETPURCHASABLEITEMREFS", sentObj);
        }
        else
        {
            string saveFolder = string.Empty;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On iPhone the last 10 characters are cut from the persistent path so the cache
                // goes under Library/Caches.
                saveFolder = Application.persistentDataPath.Remove(Application.persistentDataPath.Length - 10);
                saveFolder += "/Library/Caches" + "/Refs";
            }
            else
            {
                saveFolder = Application.persistentDataPath + "/Refs";
            }

            // The check uses the full platform path and the load a root-relative one; renaming one
            // of them needs the other to match.
            if (File.Exists(saveFolder + "/purchasableRefs.data"))
            {
                IxnonexDebug.LogUI("Entering NWGetPurchasableItemRefs.Send - Loading from cache");
                Globals.PurchasableItemRefs = LocalStorage.Load<NinjaWarriorClassLib.NWRefAllPurchasableItems>("/Refs/purchasableRefs.data");
                itemRefsLoaded = true;      
            }
            else
            {
                // With no cache file the server is asked even when no hash has changed.
                IxnonexDebug.LogUI("Entering NWGetPurchasableItemRefs.Send");
                ClientConnection cConn = new ClientConnection(OnReply);
                NinjaWarriorClassLib.SentBase sentObj = new NinjaWarriorClassLib.SentBase();

                cConn.Send("NWGETPURCHASABLEITEMREFS", sentObj);
            }
        }
    }
    /// <summary>
    /// This method is called once the reply from the server responds or if an error is encountered while parsing the information
    /// </summary>
    /// <param name="conn">An instance of the ClientConnection class is provided with all the information</param>
    public void OnReply(ClientConnection conn)
    {
        NWRefAllPurchasableItems reply = JsonMapper.ToObject<NWRefAllPurchasableItems>(conn.RawMessage());
        
        if (reply.errorCode == ErrorCode.SUCCESS)
        {
            Globals.PurchasableItemRefs = reply;
            itemRefsLoaded = true;
            IxnonexDebug.LogUI("Purchasable item ref data loaded!");

            string saveFolder = string.Empty;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                saveFolder = Application.persistentDataPath.Remove(Application.persistentDataPath.Length - 10);
                saveFolder += "/Library/Caches" + "/Refs";
            }
            else
            {
                saveFolder = Application.persistentDataPath + "/Refs";
            }

            // The folder is created first because the save writes into a subfolder that may not
            // exist.
            if (!Directory.Exists(saveFolder))
            {
                Directory.CreateDirectory(saveFolder);
            }
            // The cache is overwritten only after a successful reply.
            LocalStorage.Save<NinjaWarriorClassLib.NWRefAllPurchasableItems>("/Refs/purchasableRefs.data", reply);            
        }
        else
        {
            IxnonexDebug.LogUI("Purchasable item ref data failed to load!");
        }
    }
}
