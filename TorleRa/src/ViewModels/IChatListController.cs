/*
 * Internal contract with one member, SendScrolled, which takes no arguments and returns nothing.
 */
namespace TorleRa.ViewModels
{
    internal interface IChatListController
    {
        void SendScrolled();
    }
}
