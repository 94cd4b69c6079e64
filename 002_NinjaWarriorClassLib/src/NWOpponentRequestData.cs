/*
 * Request carrying an ignore list and player data, both null until they are set.
 */
namespace NinjaWarriorClassLib
{
    public class NWOpponentRequestData : SentBase
    {
        public NWIgnoreOpponentDataList ignoreList;
        public NWPlayerData playerData;

        public NWOpponentRequestData() { }
    }
}
