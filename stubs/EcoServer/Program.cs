// Stands in for the game server: the names given are its admins, and each line on standard input is
// "name: text", a player speaking in chat; the end of input stops the server.
using System.Reflection;
using System.Text.Json;
using Eco.Core;
using Eco.Core.Plugins;
using Eco.Core.Plugins.Interfaces;
using Eco.Gameplay.Items;
using Eco.Gameplay.Players;
using Eco.Gameplay.Systems.Chat;
using EcoServer;

Server.Start(args);
for (string line; (line = Console.ReadLine()) != null;)
    ChatServer.Receive(line);

namespace EcoServer
{
    public static class Server
    {
        public static void Start(IEnumerable<string> admins)
        {
            UserManager.Config.Admins.AddRange(admins);
            PluginManager.Controller.Add(new UsersPlugin());
            ChatServer.LoadPlugin(Assembly.Load("Eco.Renvomex.Administration"));
        }
    }

    /// <summary>Saves the server's lists of names into the folder that backups copy.</summary>
    public class UsersPlugin : IConfigurablePlugin
    {
        public void SaveConfig() => File.WriteAllText(
            Path.Combine(StorageManager.StorageDirectory, "Users.json"), JsonSerializer.Serialize(UserManager.Config));
    }

    public class CornItem : FoodItem
    {
        public override float Calories => 230;
        public override Nutrients Nutrition => new(9, 3, 2, 4);
    }

    public class AppleItem : FoodItem
    {
        public override float Calories => 120;
        public override Nutrients Nutrition => new(5.5f, 0.4f, 0, 12);
    }

    public class AxeItem : Item
    {
        public override string Group => "Tools";
    }

    public class IronOreItem : Item
    {
        public override string Group => "Ores";
    }
}
