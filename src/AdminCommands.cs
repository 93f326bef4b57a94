/*
 * Admin chat commands for an Eco server. Each handler gets the calling User, acts on the server's
 * user lists, storage, plugins, chat or stats, and replies through the Core echo helpers. The
 * export commands share OutDirectory, an ExportedDocs folder beside the entry assembly. CheckDir
 * creates it before each command writes its own subfolder and files. Ban and Whitelist change the
 * whitelist and blacklist in UserManager.Config, and Ban and Kick log out an online target. Apart
 * from that path, nothing is kept between calls: each run builds its text in memory and then
 * writes it.
 */
using Eco.Core.Plugins;
using Eco.Core.Plugins.Interfaces;
using Eco.Gameplay.Players;
using Eco.Gameplay.Items;
using Eco.Gameplay.Stats;
using Eco.Gameplay.Systems.Chat;
using Eco.Shared.Utils;
using Eco.Stats;
using LiteDB;
using static Eco.Renvomex.Administration.Core;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;

namespace Eco.Renvomex.Administration
{
    internal class AdminCommands : IChatCommandHandler
    {
        /// <summary>
        /// Resolved once, when the class is first used: the folder holding the entry assembly plus
        /// ExportedDocs, so a server folder S gives S/ExportedDocs.
        /// </summary>
        private static string OutDirectory = Path.Combine(
            new FileInfo(Assembly.GetEntryAssembly().Location).Directory.ToString(),
            "ExportedDocs");

        /// <summary>
        /// Runs at the start of each export so nested folders can be created under OutDirectory;
        /// Directory.CreateDirectory also makes any missing parent folders.
        /// </summary>
        private static void CheckDir()
        {
            if (!Directory.Exists(OutDirectory))
                Directory.CreateDirectory(OutDirectory);
        }

        private const string Unfinished = "[Administration] This command is not yet implemented. "
            + "Contact Alex or Renvomex on the Eco Discord server for more information.";

        public static void AutoBackup(User user, string startStop = "start")
        {
            // Any argument other than the exact lowercase words start or stop gets the usage text;
            // with no argument the value is start.
            if (startStop != "start" && startStop != "stop")
            {
                Echo("[Administration] Usage: /autobackup [start|stop]", user);
                return;
            }

            Echo(Unfinished, user);
        }

        [ChatCommand("backup", "Performs a backup.", ChatAuthorizationLevel.Admin)]
        public static void Backup(User user)
        {
            // The whole backup is left to the game's StorageManager, and the reply is sent only
            // after that call returns.
            Eco.Core.Plugins.StorageManager.Backup();
            Echo("[Administration] Backed up the game.", user);
        }

        [ChatCommand("ban", "Bans a user from the server.", ChatAuthorizationLevel.Admin)]
        public static void Ban(User user, string target = "")
        {
            // An empty name, which is the default when no argument is given, only shows the usage
            // text.
            if (target == "")
            {
                Echo("[Administration] Usage: /ban [username]", user);
                return;
            }

            // Admins are checked before the known-user test, so an admin name is refused even if
            // it never joined; names are compared exactly as typed, with no trimming.
            if (UserManager.Config.Admins.Contains(target))
            {
                Echo("[Administration] You are not allowed to ban an admin.", user);
                return;
            }

            if (!UserManager.Usernames.Contains(target))
            {
                Echo($"[Administration] {target} has never joined this server.", user);
                return;
            }

            // The name is taken off the whitelist and put on the blacklist once; the Contains
            // checks keep repeated bans from adding duplicates.
            if (UserManager.Config.WhiteList.Contains(target))
                UserManager.Config.WhiteList.Remove(target);

            if (!UserManager.Config.BlackList.Contains(target))
                UserManager.Config.BlackList.Add(target);

            // The announcement goes to everyone before the logout, so an online target is still
            // connected when it is sent.
            EchoServer($"[Administration] {target} has been banned from the server.");

            // The logout happens only if the user found by that name is among the online users.
            if (UserManager.OnlineUsers.Contains(UserManager.FindUser(target)))
                UserManager.FindUser(target).Logout();
        }

        public static void BuildTechTree(User user)
        {
            CheckDir();
            Echo(Unfinished, user);
        }

        [ChatCommand("exportchatlog", "Dumps the chat log to a csv file.", ChatAuthorizationLevel.Admin)]
        public static void ExportChatLog(User user)
        {
            CheckDir();
            // Strips markup tags such as "<b>" or "<color=red>" from message text, each tag alone.
            Regex tagRegex = new Regex("<[^>]+>");
            StringBuilder log = new StringBuilder();
            log.AppendLine("Tag,TimeSent,Sender,Text");
            // The full double range asks for player messages from every time.
            foreach (var message in Eco.Gameplay.Systems.Chat.ChatServer.GetPlayerMessages(double.MinValue, double.MaxValue))
            {
                // Fields are not quoted, so commas in text become spaces; newlines are removed so
                // each message stays on one row.
                log.AppendLine($"{message.Tag},{message.TimeSeconds.ToString()},{message.Sender}," +
                    $"{tagRegex.Replace(message.Text, string.Empty).Replace("\n", string.Empty).Replace(',', ' ')}");
            }

            // Ensure that Logs dir exists
            if (!Directory.Exists(Path.Combine(OutDirectory, "ChatLogs")))
                Directory.CreateDirectory(Path.Combine(OutDirectory, "ChatLogs"));

            // Second precision with a 24-hour clock.
            string filename = $"ChatLogs{Path.DirectorySeparatorChar}ChatLog_{DateTime.Now.ToString("yyMMddHHmmss")}.csv";
            // Written under ChatLogs as ChatLog_ followed by the yyMMddHHmmss stamp and .csv. A
            // second export in the same second gets the same name and overwrites the first file.
            StreamWriter sw = new StreamWriter(Path.Combine(OutDirectory, filename));
            sw.Write(log.ToString());
            sw.Close();

            Echo($"[Administration] Dumped {filename}", user);
        }

        /// <summary>
        /// Exports all item documentation in Exported Docs.
        /// </summary>
        /// <param name="user">The player requesting the documentation.</param>
        [ChatCommand("exportitemlist", "Exports a list of all items.", ChatAuthorizationLevel.Admin)]
        public static void ExportItemList(User user)
        {
            CheckDir();
            // The fixed groups exist even when no item falls in them, so each run writes a file
            // for each, which may be empty. SortedDictionary keeps the entries of each file in
            // name order.
            Dictionary<string, SortedDictionary<string, string>> groupAndItemText = new Dictionary<string, SortedDictionary<string, string>>
            {
                { "Actionbar Items", new SortedDictionary<string, string>() },
                { "AvatarPart", new SortedDictionary<string, string>() },
                { "Block Items", new SortedDictionary<string, string>() },
                { "Food", new SortedDictionary<string, string>() },
                { "Items", new SortedDictionary<string, string>() },
                { "Modules", new SortedDictionary<string, string>() },
                { "Road Items", new SortedDictionary<string, string>() },
                { "Skill Books", new SortedDictionary<string, string>() },
                { "Skill Scrolls", new SortedDictionary<string, string>() },
                { "Skills", new SortedDictionary<string, string>() },
                { "Tools", new SortedDictionary<string, string>() },
                { "World Object Items", new SortedDictionary<string, string>() }
            };

            foreach (var item in Item.AllItems)
            {
                // Groups outside the fixed list are added as items reveal them, and each one gets
                // its own file.
                if (!groupAndItemText.ContainsKey(item.Group))
                    groupAndItemText.Add(item.Group, new SortedDictionary<string, string>());
                // Keeps only the text after the last dot of the full type name, so A.B.CItem
                // becomes CItem; a name with no dot is kept whole.
                var name = item.Type.ToString().Substring(item.Type.ToString().LastIndexOf('.') + 1);
                // If two items in one group share that short name, only the first is recorded.
                if (!groupAndItemText[item.Group].ContainsKey(name))
                {
                    groupAndItemText[item.Group].Add(name, name);
                    // Food entries get five indented lines after a newline, each with one decimal,
                    // so 12 calories is written as calories: 12.0.
                    if (item is FoodItem food)
                    {
                        StringBuilder rawFoodPlusNutrition = new StringBuilder();
                        rawFoodPlusNutrition.AppendLine($"    calories: {food.Calories.ToString("0.0")}");
                        rawFoodPlusNutrition.AppendLine($"    carbs: {food.Nutrition.Carbs.ToString("0.0")}");
                        rawFoodPlusNutrition.AppendLine($"    protein: {food.Nutrition.Protein.ToString("0.0")}");
                        rawFoodPlusNutrition.AppendLine($"    fat: {food.Nutrition.Fat.ToString("0.0")}");
                        rawFoodPlusNutrition.Append($"    vitamins: {food.Nutrition.Vitamins.ToString("0.0")}");
                        groupAndItemText[item.Group][name] += $"\n{rawFoodPlusNutrition.ToString()}";
                    }
                }
            }

            if (!Directory.Exists(Path.Combine(OutDirectory, "ItemDump")))
                Directory.CreateDirectory(Path.Combine(OutDirectory, "ItemDump"));

            // Ends with the separator, so adding the group name and .txt gives a file inside
            // ItemDump; an existing file of that name is overwritten.
            var dirPath = Path.Combine(
                OutDirectory,
                $"ItemDump{Path.DirectorySeparatorChar}");
            // Write everything out.
            foreach (var group in groupAndItemText.Keys)
            {
                var sw = new StreamWriter($"{dirPath}{group}.txt");
                foreach (var itemName in groupAndItemText[group].Keys)
                {
                    sw.WriteLine(groupAndItemText[group][itemName]);
                }
                sw.Close();
            }

            Echo($"[Administration] Dumped files to ExportedDocs" +
                $"{Path.DirectorySeparatorChar}ItemDump", user);
        }

        [ChatCommand("exportstats", "Exports stats of the players.", ChatAuthorizationLevel.Admin)]
        public static void ExportStats(User user)
        {
            CheckDir();
            // The folder name has minute precision, so two runs in the same minute use the same
            // folder and replace its files; CreateDirectory does not fail on an existing folder.
            var baseDir = $"ExportedStats-{DateTime.Now.ToString("yyyy-MM-ddTHH-mm")}";
            var outDir = Path.Combine(OutDirectory, baseDir);
            Directory.CreateDirectory(outDir);

            // Maps sample time to column label (display name with unit) to value; samples from all
            // managers at the same time share one inner dictionary.
            var data = new Dictionary<int, Dictionary<string, float>>();
            foreach (var statManager in WorldStats.Managers.Concat(OrganismStats.GetPopulationStats()))
            {
                // Each manager is asked for its data up to the current world time.
                foreach (var entry in statManager.GetGraphableData(Simulation.Time.WorldTime.Seconds))
                {
                    // If two managers share a name and unit, only the later one's value at that
                    // time is kept.
                    data.GetOrAdd(entry.TimeSeconds)[$"{statManager.DisplayName} ({statManager.Unit})"] = entry.Value;
                }
            }

            var timeRow = new List<string> { "Seconds since server start:" };
            var statRows = new Dictionary<string, List<string>>();
            // Times are taken in ascending order, and each becomes one column of the header row.
            foreach (var kvp in data.OrderBy(kvp => kvp.Key))
            {
                timeRow.Add(Text.Int(kvp.Key));
                foreach (var dataEntry in kvp.Value)
                {
                    // Each statistic's list starts with its name; empty cells fill the times it did
                    // not report, so each value stays under its own time.
                    var row = statRows.GetOrAdd(dataEntry.Key, () => new List<string> { dataEntry.Key });
                    // Pads up to the current time's column. With times 10, 20 and 30 and a stat
                    // that skipped 20, at 30 the time row has 4 cells and the stat row 2. One
                    // blank is added, and the value lands in the fourth cell.
                    row.AddRange(Enumerable.Repeat(string.Empty, timeRow.Count - 1 - row.Count));
                    row.Add(Text.Num(dataEntry.Value));
                }
            }
            // Adds trailing blanks for stats whose last report came before the last time, so every
            // row has as many cells as the time row.
            foreach (var row in statRows.Values)
                row.AddRange(Enumerable.Repeat(string.Empty, timeRow.Count - row.Count));

            // Join all lines together, the time row first.
            var lines = new[] { timeRow }.Concat(statRows.Values);
            // Each cell is wrapped in double quotes, and the values are not escaped any further.
            var output = string.Join("\n", lines.Select(line => string.Join(",", line.Select(entry => $"\"{entry}\""))));

            using (var sw = new StreamWriter(Path.Combine(outDir,"WorldStats.csv")))
            {
                sw.Write(output);
            }

            // Each player-action stat manager gets its own CSV in the same folder.
            foreach (var psm in PlayerActions.StatManagers)
            {
                List<string> header = null;
                var actionLines = new List<List<string>>();
                foreach (var action in psm.GetAllActions())
                {
                    // LiteDB's global mapper turns each action into a document, and the document's
                    // keys become the columns.
                    BsonDocument doc = BsonMapper.Global.ToDocument(action.GetType(), action);
                    if (header == null)
                    {
                        // The header comes from the first action only and drops the _id key. Later
                        // actions fill those columns, leave missing keys blank and drop keys the
                        // first action lacked.
                        header = doc.Keys.Where(str => str != "_id").ToList();
                        actionLines.Add(header);
                    }
                    var line = new List<string>();
                    actionLines.Add(line);
                    foreach (var key in header)
                    {
                        // Commas become spaces, and double quotes are removed whether or not a
                        // backslash comes before them, so the quotes added when joining stay
                        // balanced.
                        if (doc.ContainsKey(key))
                            line.Add(Regex.Replace(doc[key].ToString().Replace(',', ' '), @"\\?""", String.Empty));
                        else line.Add(String.Empty);
                    }
                }
                // A manager with no actions writes no file.
                if (actionLines.Any())
                {
                    var actionOutput = string.Join("\n", actionLines.Select(line => string.Join(",", line.Select(entry => $"\"{entry}\""))));
                    using (var sw = new StreamWriter(Path.Combine(outDir,$"PlayerAction-{psm.DisplayName} ({psm.Unit}).csv")))
                    {
                        sw.Write(actionOutput);
                    }
                }
            }
            
            Echo($"[Administration] Exported stats to {Path.Combine("ExportedDocs", baseDir)}", user);
        }

        [ChatCommand("kick", "Kicks a player from the server.", ChatAuthorizationLevel.Admin)]
        public static void Kick(User user, string target = "")
        {
            if (target == "")
            {
                Echo("[Administration] Usage: /kick [username]", user);
                return;
            }

            // Unknown names and known names that are offline get the same not-online reply.
            if (UserManager.Usernames.Contains(target) && UserManager.OnlineUsers.Contains(UserManager.FindUser(target)))
            {
                UserManager.FindUser(target).Logout();
                // The kick notice uses the temporary broadcast, unlike the ban notice.
                EchoServerTemp($"[Administration] {target} has been kicked from the server.");
            } else
                Echo($"[Administration] {target} is not online.", user);
        }

        [ChatCommand("save", "Saves the state of the game.", ChatAuthorizationLevel.Admin)]
        public static void Save(User user)
        {
            // SaveConfig is called on every plugin that implements IConfigurablePlugin; other
            // plugins are skipped.
            Eco.Core.PluginManager.Controller.ForEach(plugin =>
            {
                if (plugin is IConfigurablePlugin configurablePlugin)
                    configurablePlugin.SaveConfig();
            });
            Echo("[Administration] Saved the game.", user);
        }

        public static void Shutdown(User user)
        {
            // Save runs first and sends its own reply to the user.
            Save(user);
            Echo(Unfinished, user);
        }

        [ChatCommand("whitelist", "Adds a player to the whitelist.", ChatAuthorizationLevel.Admin)]
        public static void Whitelist(User user, string target = "")
        {
            if (target == "")
            {
                Echo("[Administration] Usage: /whitelist [username]", user);
                return;
            }

            // A name already on the list gets the temporary message, and nothing changes.
            if (UserManager.Config.WhiteList.Contains(target))
            {
                EchoTemp($"[Administration] {target} is already whitelisted.", user);
                return;
            }
            // The blacklist is left as it is, so a banned name stays on it.
            UserManager.Config.WhiteList.Add(target);
            Echo($"[Administration] {target} was added to the whitelist.", user);
        }
    }
}
