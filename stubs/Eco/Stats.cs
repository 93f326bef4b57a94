// Stands in for the game server's statistics and its world clock.
using System.Diagnostics;

namespace Eco.Simulation.Time
{
    public static class WorldTime
    {
        static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>The seconds since the server started.</summary>
        public static double Seconds => Clock.Elapsed.TotalSeconds;
    }
}

namespace Eco.Stats
{
    public record StatPoint(int TimeSeconds, float Value);

    public class StatManager(string displayName, string unit)
    {
        readonly List<StatPoint> points = new();

        public string DisplayName => displayName;
        public string Unit => unit;

        public void Add(double seconds, float value) => points.Add(new StatPoint((int)seconds, value));

        public IEnumerable<StatPoint> GetGraphableData(double untilSeconds) => points.Where(point => point.TimeSeconds <= untilSeconds);
    }

    public static class WorldStats
    {
        public static readonly StatManager PlayersOnline = new("Players Online", "players");
        public static List<StatManager> Managers { get; } = new() { PlayersOnline };
    }

    public static class OrganismStats
    {
        static readonly List<StatManager> Populations = new();

        public static List<StatManager> GetPopulationStats() => Populations;
    }
}

namespace Eco.Gameplay.Stats
{
    public class PlayerActionStatManager(string displayName, string unit) : Eco.Stats.StatManager(displayName, unit)
    {
        readonly List<object> actions = new();

        public void Record(object action) => actions.Add(action);

        public IEnumerable<object> GetAllActions() => actions;
    }

    public static class PlayerActions
    {
        public static readonly PlayerActionStatManager Chat = new("Chat", "messages");
        public static List<PlayerActionStatManager> StatManagers { get; } = new() { Chat };
    }
}
