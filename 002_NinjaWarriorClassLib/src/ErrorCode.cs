/*
 * Result codes where success values are positive and errors negative; no member is 0, the enum
 * default.
 */
namespace NinjaWarriorClassLib
{
    public enum ErrorCode
    {
		SUCCESS = 1,
		SUCCESS_NO_RESPONSE = 2,
        ERROR_GENERIC = -1,
        ERROR_NETWORK = -2,
        ERROR_ARGUMENTS = -3,
        ERROR_EXCEPTION = -4,
		ERROR_EXCEEDS_BUFFER = -5,
    }
}
