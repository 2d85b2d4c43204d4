/*
 * Private chat sender kinds with fixed values 0 to 6.
 */
namespace Assets.Farm.Scripts.PrivateChat
{
    public enum ChatSender
    {
        Nomal = 0,
        Me = 1,
        Friend = 2,
        Stranger = 3,
        BlackList = 4,
        System = 5,
        Contact = 6
    }
}
