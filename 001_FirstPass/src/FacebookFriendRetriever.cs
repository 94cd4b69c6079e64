/*
 * Connects the player's Facebook account. Retrieve starts one coroutine that waits for SDK init
 * and logs in with publish_stream, email and user_birthday permissions if needed. The coroutine
 * then collects friend IDs page by page and uploads the profile picture through GetS3URL. It
 * finally sends the IDs with NWConnectFriendsFB and waits for both the reply and a popup decision.
 * Graph request callbacks drive the paging and the picture download, and the coroutine waits on
 * the flags they set: subRoutineComplete and GetS3URL.isDone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ixnonex.NinjaWarrior;

class FacebookFriendRetriever : MonoBehaviour
{
    bool facebookInit = false;
    bool logOut = false;

    /// <summary>
    /// True while no friend paging is in progress; RetrieveFriendsCo clears it before the first
    /// page, and friendsCompletionHandler sets it again after the last page or an error.
    /// </summary>
    bool subRoutineComplete = true;

    /// <summary>
    /// Page size sent with every friends request.
    /// </summary>
    int limit = 100;

    List<string> friendIDs = new List<string>();

    string nextPageURL = string.Empty;

    public void Start()
    {
        FacebookAndroid.init("YOUR_FACEBOOK_APP_ID");
        facebookInit = true;
    }

    public void Update()
    {
        if (logOut)
        {
            IxnonexDebug.LogUI("Logging out of facebook...");
            FacebookAndroid.logout();
            logOut = false;
        }
    }

    /// <summary>
    /// Static, so a retrieval running on any instance blocks Retrieve on all of them until
    /// RetrieveFriendsCo clears it at its end.
    /// </summary>
    static Coroutine runningCoroutine = null;

    public void Retrieve()
    {
        friendIDs.Clear();
        
        if (runningCoroutine == null)
        {
            IxnonexDebug.Log("GETTING FRIENDS");
            runningCoroutine = StartCoroutine(RetrieveFriendsCo());
        }
    }
    
    public void Logout()
    {
      
    }

    /// <summary>
    /// The url argument is appended after the limit. It is empty for the first page and holds the
    /// next page's query tail afterwards; for example, &amp;offset=100 gives
    /// me/friends?limit=100&amp;offset=100.
    /// </summary>
    IEnumerator RetrieveFriendsSubCo(string url)
    {
        Facebook.instance.graphRequest("me/friends?limit=" + limit + url, friendsCompletionHandler);

        yield return null;
    }

    void LoginWithPermissions()
    {
        FacebookAndroid.loginWithRequestedPermissions(new string[] { "publish_stream", "email", "user_birthday" });
    }

    IEnumerator RetrieveFriendsCo()
    {       
        // Waits for Start to have run the Facebook init.
        while (!facebookInit)
        {
            yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
        }        

        if (!FacebookAndroid.isSessionValid())
        {
            IxnonexDebug.Log("LOGGING IN");
            LoginWithPermissions();            
        }

        IxnonexDebug.LogUI("Waiting for valid session key");

        // Waits frame by frame, with no timeout, until the session is valid.
        while (!FacebookAndroid.isSessionValid())
        {
            yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
        }

        if (FacebookAndroid.isSessionValid())
        {
            subRoutineComplete = false;
            
            StartCoroutine(RetrieveFriendsSubCo(string.Empty));                        
        }

        while (!subRoutineComplete)
        {
            yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
        }

        IxnonexDebug.Log("SAVE PROFILE PIC 1");

        string url = "me";
        // The flag is reset before the request, so that a completion left over from an earlier
        // upload does not end the wait.
        GetS3URL.isDone = false;
        Facebook.instance.graphRequest(url, CompletionHandler);

        // CompletionHandler sets isDone itself only when the graph request fails; on success it
        // hands the picture off to GetS3URL.CreateWrite.
        while (!GetS3URL.isDone)
        {
            yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
        }

        IxnonexDebug.Log("CONNECTING FRIENDS");
        NWConnectFriendsFB friendsMessage = new NWConnectFriendsFB();
        // friendIDs holds every page gathered above, because subRoutineComplete is set only after
        // the last page.
        friendsMessage.Send(friendIDs);

        // Both the server reply and the user's popup decision are needed before continuing;
        // GetDecision then consumes that decision.
        while (!friendsMessage.Reply || !PopupManager.DecisionMade())
        {
            yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
        }

        PopupManager.GetDecision();        
        
        // Cleared here so Retrieve can start a new run.
        runningCoroutine = null;
        
        // The settings menu is redrawn only when it is the current menu, so its buttons are
        // rebuilt after connecting.
        if (MenuManager.Instance.GetCurrentMenuEnum() == MenusToDisplay.Setting)
        {
            MenuManager.Instance.GetCurrentMenu().GetComponent<Menu_Setting>().DrawButtons();
        }

        Partytrack.sendEvent("fb_connect");

        yield return null;
    }

    void friendsCompletionHandler(string error, object result)
    {
        // Reset first, so an error, an empty page or a last page leaves it null and ends the wait
        // at the bottom.
        nextPageURL = null;

        if (error != null)
        {
            IxnonexDebug.LogError(error);
        }
        else
        {
            Hashtable table = (Hashtable)result;

            ArrayList friendList = (ArrayList)table["data"];

            if (friendList != null)
            {
                // This popup is shown for every page that returns data, not only the first one.
                PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Facebook", "Facebook Connected!");

                if (friendList.Count != 0)
                {
                    foreach (Hashtable friend in friendList)
                    {
                        friendIDs.Add(friend["id"].ToString());
                    }

                    Hashtable paging = (Hashtable)table["paging"];

                    if (paging.ContainsKey("next"))
                    {
                        nextPageURL = paging["next"].ToString();

                        // Keeps everything from the first '&' of the next URL and drops the part
                        // before it, so the request is rebuilt against me/friends with the same
                        // limit.
                        string substr = nextPageURL.Substring(nextPageURL.IndexOf('&'));

                        // The next page is requested from inside the callback, so paging continues
                        // as a chain of callbacks while subRoutineComplete stays false.
                        StartCoroutine(RetrieveFriendsSubCo(substr));

                        IxnonexDebug.Log("URL: " + nextPageURL);
                    }
                    else
                    {
                        nextPageURL = null;
                    }
                }
            }
            else
            {
                PopupManager.CreatePopup(Popup.PopupTypes.OkPopup, "Facebook", "Could not connect!");
            }
        }

        if (nextPageURL == null)
        {
            subRoutineComplete = true;
        }
    }

    IEnumerator RetrieveFriendsSub(string url)
    {
        Facebook.instance.graphRequest(url, GetFriendsPicHandler);

        yield return null;
    }

    void GetFriendsPicHandler(string error, object result)
    {
        IxnonexDebug.Log(result.ToString());
    }

    /// <summary>
    /// Polls the download every frame, then stores its bytes in the profile picture bucket under
    /// the player's _id string.
    /// </summary>
    IEnumerator WWWRequest(string url)
    {
        IxnonexDebug.Log("SAVE PROFILE PIC 5");

        var request = new WWW(url);
        while (!request.isDone)
        {
            yield return Ixnonex.NinjaWarrior.Globals.waitForEndOfFrame;
        }

        yield return request;

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(Ixnonex.NinjaWarrior.Globals.Player.Data._id);

        GetS3URL.CreateWrite(Globals.BUCKET_PROFILEPICS, sb.ToString(), request.bytes);

        IxnonexDebug.Log("WWW : " + request.bytes.Length.ToString());
    }
   
    /// <summary>
    /// Takes the user id from the me request and downloads that user's square picture through
    /// WWWRequest.
    /// </summary>
    void CompletionHandler(string error, object result)
    {
        IxnonexDebug.Log("SAVE PROFILE PIC 2");

        if (error != null)
        {
            IxnonexDebug.Log("ERROR : " + error);
            GetS3URL.isDone = true;
        }
        else
        {
            IxnonexDebug.Log("SAVE PROFILE PIC 3");

            Hashtable table = (Hashtable)result;

            IxnonexDebug.Log("TABLE COUNT: " + table.Count.ToString());

            if (table != null)
            {
                string userID = table["id"].ToString();

                IxnonexDebug.Log("SAVE PROFILE PIC 4");
                IxnonexDebug.Log("PLAYER ID: " + userID);

                StartCoroutine(WWWRequest("https://graph.facebook.com/" + userID + "/picture?type=square"));
            }
            else
            {
                IxnonexDebug.LogUI("Data is null for SAVE PROFILE PIC 2!");
            }
        }
    }
}
