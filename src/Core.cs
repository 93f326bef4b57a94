/*
 * Wraps the chat manager's server-message calls so every admin reply uses the Colorful category
 * and InfoBlue tag. Echo and EchoTemp reach one user, while EchoServer and EchoServerTemp reach
 * everyone.
 */
using Eco.Gameplay.Players;
using Eco.Gameplay.Systems.Chat;
using static Eco.Shared.Services.DefaultChatTags;
using static Eco.Shared.Services.ChatCategory;

namespace Eco.Renvomex.Administration
{
    internal class Core
    {
        public static void Echo(string message, User user)
        {
            // The Temp variants differ only by passing true as the third argument.
            ChatManager.ServerMessageToPlayer(message, user, false, Colorful, InfoBlue);
        }
        public static void EchoTemp(string message, User user)
        {
            ChatManager.ServerMessageToPlayer(message, user, true, Colorful, InfoBlue);
        }
        public static void EchoServer(string message)
        {
            ChatManager.ServerMessageToAll(message, false, Colorful, InfoBlue);
        }
        public static void EchoServerTemp(string message)
        {
            ChatManager.ServerMessageToAll(message, true, Colorful, InfoBlue);
        }
    }
}
