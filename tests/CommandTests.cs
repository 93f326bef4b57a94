using EcoServer;
using Eco.Gameplay.Systems.Chat;
using Xunit;

public class CommandTests
{
    static CommandTests() => Server.Start(["admin"]);

    [Fact]
    public void Placeholder() => ChatServer.Receive("admin: /whitelist x");
}
