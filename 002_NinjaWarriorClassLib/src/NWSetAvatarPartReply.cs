/*
 * Reply with an AvatarResponseCode, which reads SUCCESS, the zero value, until set.
 */
namespace NinjaWarriorClassLib
{
    public class NWSetAvatarPartReply : ReplyBase
    {
        public enum AvatarResponseCode
        {
            SUCCESS,
            UNAUTHORIZED
        }

        public AvatarResponseCode avatarResponse;

        public NWSetAvatarPartReply() { }
    }
}
