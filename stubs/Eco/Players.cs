// Stands in for the game server's players: their logins, logouts and the server's lists of names.
using Eco.Simulation.Time;
using Eco.Stats;

namespace Eco.Gameplay.Players
{
    public class User(string name)
    {
        public string Name => name;

        public void Logout()
        {
            UserManager.OnlineUsers.Remove(this);
            WorldStats.PlayersOnline.Add(WorldTime.Seconds, UserManager.OnlineUsers.Count);
        }
    }

    public class UserConfig
    {
        public List<string> Admins { get; } = new();
        public List<string> WhiteList { get; } = new();
        public List<string> BlackList { get; } = new();
    }

    public static class UserManager
    {
        static readonly List<User> Users = new();

        public static UserConfig Config { get; } = new();
        public static IEnumerable<string> Usernames => Users.Select(user => user.Name);
        public static List<User> OnlineUsers { get; } = new();

        public static User FindUser(string name) => Users.Find(user => user.Name == name);

        /// <summary>Logs the name in unless it is online; a blacklisted name is refused and gets null.</summary>
        public static User Login(string name)
        {
            if (Config.BlackList.Contains(name))
            {
                Console.WriteLine($"{name} is banned from this server and was refused.");
                return null;
            }
            var user = FindUser(name);
            if (user == null)
                Users.Add(user = new User(name));
            if (!OnlineUsers.Contains(user))
            {
                OnlineUsers.Add(user);
                WorldStats.PlayersOnline.Add(WorldTime.Seconds, OnlineUsers.Count);
            }
            return user;
        }
    }
}
