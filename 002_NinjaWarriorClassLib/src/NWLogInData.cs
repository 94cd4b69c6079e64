/*
 * Login message holding a device's mobile ID and device name.
 */
namespace NinjaWarriorClassLib
{
    public class NWLoginData : SentBase
    {
        public string mobileID = "";
        public string deviceName = "";

        public NWLoginData() { }
        /// <summary>
        /// A null argument here replaces the empty-string default.
        /// </summary>
        public NWLoginData(string imobileID, string ideviceName)
        {
            mobileID = imobileID;
            deviceName = ideviceName;
        }
    }
}
