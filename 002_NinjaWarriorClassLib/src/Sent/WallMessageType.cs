/*
 * Wall message kinds: Message is 0, Gift is 1 and Battle is 2.
 */
namespace NinjaWarriorClassLib.Sent
{
    public enum WallMessageType
    {
        Message,
        Gift,
        Battle
    }
}
