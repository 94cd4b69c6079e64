/*
 * Shows one Android alert with a given title and message, and opens a store web page when its OK
 * button is pressed. Create adds at most one dialog object while the shared counter is zero.
 * RetryNow returns true only when no dialog is counted, and ClosedDialog lowers the count. All
 * three use the same lock.
 */
using UnityEngine;

public class VersionDialog : MonoBehaviour
{
		static readonly object _lock = new object();
		/// <summary>
		/// Counts dialogs made by Create. It is read and changed only under _lock.
		/// </summary>
		static int instanceCount = 0;

		private string title = string.Empty;
		private string messageTxt = string.Empty;

		public static void Create(string iTitle, string iMessage)
		{
				lock (_lock)
				{
						// A later Create is ignored while a dialog is counted, so the first title
						// and message stay on screen.
						if (instanceCount == 0)
						{
							GameObject go = new GameObject("Version Mismatch Dialog");
							VersionDialog diag = go.AddComponent<VersionDialog>();
							diag.Set(iTitle, iMessage);

							instanceCount++;
						}
				}
		}

		public static bool RetryNow()
		{
				lock (_lock)
				{
						if (instanceCount > 0)
						{
								return false;
						}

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

		private void Set(string iTitle, string iMessage)
		{
				title = iTitle;
				messageTxt = iMessage;
		}

		void OnEnable()
		{
				// listen for the alert button click events
				EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClicked;	
		}

		void OnDisable()
		{
				EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClicked;
		}

		/// <summary>
		/// Create calls Set right after AddComponent, before Start runs, so the alert shows the
		/// text that was passed in.
		/// </summary>
		void Start()
		{
				EtceteraAndroid.showAlert(title, messageTxt, "OK");
		}

		void alertButtonClicked(string text)
		{
				// We only have the one button so this will always be the only callback we get

				if (text == "OK")
				{
						// Go to the app store
						EtceteraAndroid.showWebView("https://play.google.com/store/apps/details?id=com.xseedmarketing.arkoftheages&hl=e");
				}
		}
    
};
