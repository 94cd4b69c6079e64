/*
 * Queues retry-dialog requests in a static list under a lock. Update, which Unity runs on the main
 * thread, turns each request into a RetryDialog and clears the list. The object survives scene
 * loads.
 */
using UnityEngine;
using Ixnonex.Shared;

public class SystemDialogManager : MonoBehaviour {
	internal class DialogInfo
	{
		internal string title;
		internal string message;
	}
	
	private static BetterList<DialogInfo> createList = new BetterList<DialogInfo>();
	private static readonly object _lock = new object();
    public static void AddRetryDialog(string inTitle, string inMessage)
	{
		lock (_lock)
		{
			DialogInfo info = new DialogInfo();
			info.title = inTitle;
			info.message = inMessage;
			createList.Add(info);
		}
	}
	
    void Start () {
		DontDestroyOnLoad(this.gameObject);
	}
	
	// Update is called once per frame
	void Update () {
		lock (_lock)
		{
			// The lock is held while dialogs are created, so an AddRetryDialog call waits until
			// the list has been emptied.
			foreach (DialogInfo i in createList)
			{
				RetryDialog.Create(i.title, i.message);
			}
			createList.Clear();
		}
	}
}
