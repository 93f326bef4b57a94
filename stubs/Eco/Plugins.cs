// Stands in for the game server's plugins and the storage that it saves into and backs up.
namespace Eco.Core
{
    public static class PluginManager
    {
        public static List<object> Controller { get; } = new();
    }
}

namespace Eco.Core.Plugins.Interfaces
{
    public interface IConfigurablePlugin
    {
        void SaveConfig();
    }
}

namespace Eco.Core.Plugins
{
    public static class StorageManager
    {
        /// <summary>The folder beside the server that saved files go into.</summary>
        public static string StorageDirectory =>
            Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Storage")).FullName;

        /// <summary>Copies the saved files into a new folder, named by the date and time, under Backup beside the server.</summary>
        public static void Backup()
        {
            var backup = Directory.CreateDirectory(
                Path.Combine(AppContext.BaseDirectory, "Backup", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"))).FullName;
            foreach (var file in Directory.GetFiles(StorageDirectory))
                File.Copy(file, Path.Combine(backup, Path.GetFileName(file)), true);
        }
    }
}
