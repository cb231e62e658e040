/*
 * Declares game management: listing and looking up GameProject entries, and starting and stopping
 * them as GameSession objects keyed by game id. It also covers querying active sessions,
 * installing from a path and uninstalling by id.
 */
using PelveTor.Models;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace PelveTor.Services
{
    public interface IGameManagerService
    {
        Task<List<GameProject>> GetGamesAsync();
        Task<GameProject?> GetGameAsync(string gameId);
        /// <summary>
        /// Returns a non-nullable session, whereas GetGameSessionAsync may return null.
        /// </summary>
        Task<GameSession> StartGameAsync(GameProject game);
        Task<bool> StopGameAsync(string gameId);
        Task<GameSession?> GetGameSessionAsync(string gameId);
        Task<List<GameSession>> GetActiveSessionsAsync();
        Task<bool> InstallGameAsync(string gamePath);
        Task<bool> UninstallGameAsync(string gameId);
    }
}
