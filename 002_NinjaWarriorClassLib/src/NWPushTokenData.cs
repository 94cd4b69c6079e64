/*
 * Request pairing a mobile ID with a push token; its constructor leaves the inherited account ID
 * unset.
 */
namespace NinjaWarriorClassLib
{
    public class NWPushTokenData : SentBase
    {
        public string mobileID;
        public string pushToken;

        public NWPushTokenData() { }
        public NWPushTokenData(string imobileID, string ipushToken)
        {
            mobileID = imobileID;
            pushToken = ipushToken;
        }
    }
}
