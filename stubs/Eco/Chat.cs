// Stands in for the game server's chat: server messages, the players' messages and the dispatch of chat commands.
using System.Reflection;
using Eco.Gameplay.Players;
using Eco.Gameplay.Stats;
using Eco.Shared.Services;
using Eco.Simulation.Time;

namespace Eco.Shared.Services
{
    public enum DefaultChatTags { Colorful }

    public enum ChatCategory { InfoBlue }
}

namespace Eco.Gameplay.Systems.Chat
{
    public enum ChatAuthorizationLevel { Admin }

    public interface IChatCommandHandler { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ChatCommandAttribute : Attribute
    {
        public ChatCommandAttribute(string name, string description, ChatAuthorizationLevel level)
        {
            Name = name;
            Level = level;
        }

        public string Name { get; }
        public ChatAuthorizationLevel Level { get; }
    }

    /// <summary>Writes each server message to standard output with its target and whether it is temporary.</summary>
    public static class ChatManager
    {
        /// <summary>
        /// This stub ignores the tag and category and prints the message to the server's standard
        /// output, unlike the game, which delivers server messages to the players' chat.
        /// </summary>
        public static void ServerMessageToPlayer(string message, User user, bool temporary, DefaultChatTags tag, ChatCategory category) =>
            Write(user.Name, temporary, message);

        public static void ServerMessageToAll(string message, bool temporary, DefaultChatTags tag, ChatCategory category) =>
            Write("everyone", temporary, message);

        static void Write(string target, bool temporary, string message) =>
            Console.WriteLine($"[to {target}{(temporary ? ", temporary" : "")}] {message}");
    }

    public record ChatMessage(string Tag, double TimeSeconds, string Sender, string Text);

    public static class ChatServer
    {
        static readonly List<ChatMessage> Messages = new();
        static readonly Dictionary<string, (MethodInfo Method, ChatCommandAttribute Command)> Commands = new();

        public static IEnumerable<ChatMessage> GetPlayerMessages(double from, double to) =>
            Messages.Where(message => message.TimeSeconds >= from && message.TimeSeconds <= to);

        /// <summary>Registers each [ChatCommand] method of the plug-in's IChatCommandHandler classes under its name.</summary>
        public static void LoadPlugin(Assembly plugin)
        {
            foreach (var method in plugin.GetTypes().Where(typeof(IChatCommandHandler).IsAssignableFrom).SelectMany(type => type.GetMethods()))
                if (method.GetCustomAttribute<ChatCommandAttribute>() is { } command)
                    Commands[command.Name] = (method, command);
        }

        /// <summary>A line typed in chat, "name: text": a "/name args" command, else a chat message.</summary>
        public static void Receive(string line)
        {
            var parts = line.Split(':', 2, StringSplitOptions.TrimEntries);
            if (parts.Length < 2 || UserManager.Login(parts[0]) is not { } user)
                return;
            if (!parts[1].StartsWith('/'))
            {
                var message = new ChatMessage("#general", WorldTime.Seconds, user.Name, parts[1]);
                Messages.Add(message);
                PlayerActions.Chat.Record(message);
                return;
            }

            var words = parts[1][1..].Split(' ', 2);
            if (!Commands.TryGetValue(words[0], out var found))
                Reply(user, $"Unknown command /{words[0]}.");
            else if (found.Command.Level == ChatAuthorizationLevel.Admin && !UserManager.Config.Admins.Contains(user.Name))
                Reply(user, $"You are not authorized to use /{words[0]}.");
            else
            {
                // The text after the command, split at commas, fills the string parameters after the user.
                var args = words.Length > 1 ? words[1].Split(',', StringSplitOptions.TrimEntries) : [];
                found.Method.Invoke(null, found.Method.GetParameters()
                    .Select((parameter, i) => i == 0 ? user : i <= args.Length ? args[i - 1] : parameter.DefaultValue).ToArray());
            }
        }

        static void Reply(User user, string message) =>
            ChatManager.ServerMessageToPlayer(message, user, false, DefaultChatTags.Colorful, ChatCategory.InfoBlue);
    }
}
