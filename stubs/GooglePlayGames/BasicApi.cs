// Stand-in for Google Play Games: the client configuration (holding nothing the stand-in uses; the first
// commit's PlayGamesClientConfiguration.cs keeps only enums), and the types its fragments name
// (IClientImpl, IEventsClient, GPGSIds) but the game never uses: empty types and small enums.
namespace GooglePlayGames
{
    public interface TokenClient
    {
    }
}

namespace GooglePlayGames.Native.PInvoke
{
    internal class PlatformConfiguration
    {
    }
}

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }

    public class PlayerStats
    {
    }

    public enum CommonStatusCodes
    {
        Success = 0, NetworkError = 7, InternalError = 8, Timeout = 15
    }

    public enum ResponseStatus
    {
        Success = 1, InternalError = -2, NotAuthorized = -3, Timeout = -5
    }
}

namespace GooglePlayGames.BasicApi.Events
{
    public interface IEvent
    {
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation
    {
    }
}
