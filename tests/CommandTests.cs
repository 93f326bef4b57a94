using System.Reflection;
using System.Text.RegularExpressions;
using Eco.Core.Plugins;
using Eco.Gameplay.Players;
using Eco.Gameplay.Stats;
using Eco.Gameplay.Systems.Chat;
using Eco.Simulation.Time;
using Eco.Stats;
using EcoServer;
using Xunit;

/// <summary>Types chat lines the way the stand-in server does; the tests share its state, so each uses its own names.</summary>
public class CommandTests
{
    /// <summary>
    /// Folder named ExportedDocs beside the entry assembly, where the export tests look for the
    /// files the commands write.
    /// </summary>
    static readonly string Docs = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ExportedDocs");

    /// <summary>
    /// Runs once before the first test, so every test shares the admin list, the registered
    /// UsersPlugin and the loaded administration plugin.
    /// </summary>
    static CommandTests() => Server.Start(["admin"]);

    /// <summary>
    /// Console output goes to a new writer before the lines are fed in, so the returned text holds
    /// only what these lines produced.
    /// </summary>
    static string Type(params string[] lines)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        foreach (var line in lines)
            ChatServer.Receive(line);
        return output.ToString();
    }

    /// <summary>
    /// Takes the first ExportedStats- name in a reply, up to whitespace, and joins it to Docs; with
    /// no match the value is empty and the result is Docs itself.
    /// </summary>
    static string ExportedStats(string output) => Path.Combine(Docs, Regex.Match(output, @"ExportedStats-\S+").Value);

    record Note(int Id, string Text);

    [Fact]
    public void BanTakesAWhitelistedOnlineNameOntoTheBlacklistAndLogsItOut()
    {
        var output = Type("dave: hi", "admin: /whitelist dave", "admin: /ban dave");
        Assert.DoesNotContain("dave", UserManager.Config.WhiteList);
        Assert.Contains("dave", UserManager.Config.BlackList);
        Assert.Contains("[to everyone] [Administration] dave has been banned from the server.", output);
        // FindUser still returns dave after the ban, so banning leaves the user known and only
        // takes them off the online list.
        Assert.DoesNotContain(UserManager.FindUser("dave"), UserManager.OnlineUsers);
    }

    [Fact]
    public void BanRefusesWithoutANameAnAdminAndANameThatNeverJoined()
    {
        // Root becomes an admin without ever joining, and the admin refusal is still expected for
        // that name.
        UserManager.Config.Admins.Add("root");
        var output = Type("admin: /ban", "admin: /ban root", "admin: /ban nobody", "erin: hi", "admin: /ban erin", "admin: /ban erin");
        Assert.Contains("[to admin] [Administration] Usage: /ban [username]", output);
        Assert.Contains("[to admin] [Administration] You are not allowed to ban an admin.", output);
        Assert.Contains("[to admin] [Administration] nobody has never joined this server.", output);
        Assert.DoesNotContain("root", UserManager.Config.BlackList);
        // The blacklist is shared with other tests, so this counts only erin's entries: banning
        // her twice must not add a duplicate.
        Assert.Single(UserManager.Config.BlackList, "erin");
    }

    [Fact]
    public void KickLogsAnOnlinePlayerOut()
    {
        var output = Type("frank: hi", "admin: /kick frank");
        // Unlike the ban notice, the kick notice to everyone is marked temporary.
        Assert.Contains("[to everyone, temporary] [Administration] frank has been kicked from the server.", output);
        Assert.DoesNotContain(UserManager.FindUser("frank"), UserManager.OnlineUsers);
    }

    [Fact]
    public void WhitelistAddsTheName()
    {
        Assert.Contains("[to admin] [Administration] gina was added to the whitelist.", Type("admin: /whitelist gina"));
        Assert.Contains("gina", UserManager.Config.WhiteList);
    }

    [Fact]
    public void KickAndWhitelistTellOfANameNotOnlineAndOfADuplicate()
    {
        // The second kick finds henry already logged out by the first. Ivy never joined, so
        // whitelisting needs no login.
        var output = Type("henry: hi", "admin: /kick henry", "admin: /kick henry", "admin: /whitelist ivy", "admin: /whitelist ivy");
        Assert.Contains("[to admin] [Administration] henry is not online.", output);
        Assert.Contains("[to admin, temporary] [Administration] ivy is already whitelisted.", output);
        Assert.Single(UserManager.Config.WhiteList, "ivy");
    }

    [Fact]
    public void SaveWritesTheConfigOfTheConfigurablePlugin()
    {
        // Removes any Users.json left by an earlier test, so the check below can pass only on a
        // file written by this /save.
        File.Delete(Path.Combine(StorageManager.StorageDirectory, "Users.json"));
        Assert.Contains("[to admin] [Administration] Saved the game.", Type("admin: /whitelist jack", "admin: /save"));
        // UsersPlugin.SaveConfig writes UserManager.Config as JSON, so the whitelisted name
        // appears quoted.
        Assert.Contains("\"jack\"", File.ReadAllText(Path.Combine(StorageManager.StorageDirectory, "Users.json")));
    }

    [Fact]
    public void BackupCopiesWhatWasSaved()
    {
        var backups = Path.Combine(AppContext.BaseDirectory, "Backup");
        // Clearing old backups leaves exactly one timestamped folder after this run, which Single
        // requires.
        if (Directory.Exists(backups))
            Directory.Delete(backups, true);
        var output = Type("admin: /whitelist kate", "admin: /save", "admin: /backup");
        Assert.Contains("[to admin] [Administration] Backed up the game.", output);
        // The backup copies Users.json from the storage folder, so it holds kate only because
        // /save ran before /backup.
        Assert.Contains("\"kate\"", File.ReadAllText(Path.Combine(Directory.GetDirectories(backups).Single(), "Users.json")));
    }

    [Fact]
    public void ExportChatLogKeepsTheWordsBetweenTagsAndEachMessageInFourColumns()
    {
        var output = Type("lisa: see <b>this</b>, <color=red>now</color>", "admin: /exportchatlog");
        var file = Path.Combine(Docs, Regex.Match(output, @"Dumped (\S+)").Groups[1].Value);
        // The tags are stripped and the message's comma is gone, leaving two spaces, so the row
        // still splits into its four columns.
        Assert.Single(File.ReadAllLines(file), row => row.StartsWith("#general,") && row.EndsWith(",lisa,see this  now"));
    }

    [Fact]
    public void ExportItemListWritesEachGroupSortedWithTheNutritionOfFood()
    {
        Assert.Contains("[to admin] [Administration] Dumped files to ExportedDocs/ItemDump", Type("admin: /exportitemlist"));
        var dump = Path.Combine(Docs, "ItemDump");
        Assert.Equal("", File.ReadAllText(Path.Combine(dump, "Skills.txt")));
        Assert.Equal(["IronOreItem"], File.ReadAllLines(Path.Combine(dump, "Ores.txt")));
        // Food is sorted by name, Apple before Corn, and each value has one decimal: 120 becomes
        // 120.0, 0.4 stays 0.4.
        Assert.Equal(["AppleItem", "    calories: 120.0", "    carbs: 5.5", "    protein: 0.4", "    fat: 0.0", "    vitamins: 12.0",
            "CornItem", "    calories: 230.0", "    carbs: 9.0", "    protein: 3.0", "    fat: 2.0", "    vitamins: 4.0"],
            File.ReadAllLines(Path.Combine(dump, "Food.txt")));
    }

    [Fact]
    public void ExportStatsWritesTheActionsOfEachManagerThatHasAny()
    {
        var notes = new PlayerActionStatManager("Notes", "notes");
        notes.Record(new Note(1, "a, \"b\""));
        notes.Record(new { Text = "c", Extra = "d" });
        // Both managers stay in the shared list for later tests; Empty records nothing, so no file
        // is expected for it.
        PlayerActions.StatManagers.AddRange([notes, new PlayerActionStatManager("Empty", "none")]);
        var dir = ExportedStats(Type("mia: hello", "admin: /exportstats"));
        // Only Text, the one property both actions have, becomes a column. The comma and quotes of
        // the first text are gone from its cell.
        Assert.Equal("\"Text\"\n\"a  b\"\n\"c\"", File.ReadAllText(Path.Combine(dir, "PlayerAction-Notes (notes).csv")));
        Assert.Contains("\"mia\",\"hello\"", File.ReadAllText(Path.Combine(dir, "PlayerAction-Chat (messages).csv")));
        Assert.False(File.Exists(Path.Combine(dir, "PlayerAction-Empty (none).csv")));
    }

    [Fact]
    public void ExportStatsKeepsEachValueUnderItsOwnTime()
    {
        var trees = new StatManager("Trees", "trees");
        var fish = new StatManager("Fish", "fish");
        // Trees has values at seconds 0 and 1, fish only at 1, so fish's cell under 0 must stay
        // empty rather than take its 7.
        trees.Add(0, 5);
        trees.Add(1, 6);
        fish.Add(1, 7);
        WorldStats.Managers.Add(trees);
        OrganismStats.GetPopulationStats().Add(fish);
        // GetGraphableData leaves out points later than the time it is given, so the test waits
        // until the world clock reaches one second before exporting.
        while (WorldTime.Seconds < 1)
            Thread.Sleep(100);
        // Splitting on commas works here because no name or value contains one; rows[0] is the
        // header of quoted times.
        var rows = File.ReadAllLines(Path.Combine(ExportedStats(Type("admin: /exportstats")), "WorldStats.csv")).Select(row => row.Split(',')).ToList();
        var fishRow = rows.Single(row => row[0] == "\"Fish (fish)\"");
        Assert.Equal(rows[0].Length, fishRow.Length);
        Assert.Equal("\"\"", fishRow[Array.IndexOf(rows[0], "\"0\"")]);
        Assert.Equal("\"7\"", fishRow[Array.IndexOf(rows[0], "\"1\"")]);
    }
}
