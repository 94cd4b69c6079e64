/*
 * Shows at most one native Android alert with a single Retry button and tracks whether one is
 * open. Create builds a GameObject carrying the dialog only while the shared count is zero. Start
 * then shows the alert, and the component listens to EtceteraAndroidManager events while enabled.
 * RetryNow turns true after Retry is pressed or the object is destroyed, as happens on cancel. The
 * closed flag makes each dialog decrement the count exactly once.
 */
using UnityEngine;

public class RetryDialog : MonoBehaviour 
{  
    /// <summary>
    /// Guards instanceCount, which every static method reads or changes under this lock.
    /// </summary>
    private static readonly object _lock = new object();
    private static int instanceCount = 0;

    public static void Create(string iTitle, string iMessage)
    {
        //Don't allow multiple instances
        lock (_lock)
        {
            if (instanceCount == 0)
            {
				GameObject retryDialogObj = new GameObject("RetryDialog");
				RetryDialog retryDialogScript = retryDialogObj.AddComponent<RetryDialog>();
                retryDialogScript.Set(iTitle, iMessage);
                instanceCount++;
            }
        }
    }

    public static bool RetryNow()
    {
        lock (_lock)
        {
            if (instanceCount > 0)
                return false;
            else
                return true;
        }
    }

    public static void ClosedDialog()
    {
        lock (_lock)
        {
            instanceCount--;
        }
    }

    private string title = string.Empty;
    private string messageTxt = string.Empty;
    private bool closed = false;

    private void Set(string iTitle, string iMessage)
    {
        title = iTitle;
        messageTxt = iMessage;
    }

    void OnEnable()
    {
        EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClicked;
        EtceteraAndroidManager.alertCancelledEvent += alertCancelled;
    }

    void OnDisable()
    {
        EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClicked;
        EtceteraAndroidManager.alertCancelledEvent -= alertCancelled;
    }

    void OnDestroy()
    {
        // Covers destruction through cancel or a scene change, where the button handler did not
        // run.
        if (!closed)
        {
            closed = true;
            ClosedDialog();
        }
    }

    void alertCancelled()
    {
        // The count is released in OnDestroy.
        DestroyObject(gameObject);
    }

    void Start()
    {
        string buttonTitle = "Retry";
        EtceteraAndroid.showAlert(title, messageTxt, buttonTitle);
    }

    void alertButtonClicked(string text)
    {
        // The text must match buttonTitle from Start, or the dialog stays open until it is
        // cancelled or destroyed.
        if (text == "Retry") 
        {
            closed = true;
            ClosedDialog();
            DestroyObject(gameObject);
        }
    }
}
