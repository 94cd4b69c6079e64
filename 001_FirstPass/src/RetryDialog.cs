using UnityEngine;

/// <summary>
/// Shows at most one native retry alert at a time; RetryNow is true only while none is open.
/// </summary>
public class RetryDialog : MonoBehaviour 
{  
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

    private void Set(string iTitle, string iMessage)
    {
        title = iTitle;
        messageTxt = iMessage;
    }

    void OnEnable()
    {
        EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClicked;
    }

    void OnDisable()
    {
        EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClicked;
    }

    void Start()
    {
        string buttonTitle = "Retry";
        EtceteraAndroid.showAlert(title, messageTxt, buttonTitle);
    }

    void alertButtonClicked(string text)
    {
        // The text must match buttonTitle from Start, or the dialog never closes and the count
        // never drops.
        if (text == "Retry") 
        {
            ClosedDialog();
            DestroyObject(gameObject);
        }
    }
}
