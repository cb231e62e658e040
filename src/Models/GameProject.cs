/*
 * Plain data holders: a game project with an Id, a name and a type, and a game session that
 * records a game Id and a state.
 */
namespace PelveTor.Models
{
    public class GameProject
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public GameType Type { get; set; }
    }

    public class GameSession
    {
        public string GameId { get; set; } = string.Empty;
        public GameSessionState State { get; set; }
    }
}
