/*
 * User profile data and the login reply, which pairs a bearer token with that user; AuthService
 * sets the token on ApiService and keeps the user as current.
 */
namespace PelveTor.Models
{
    public class User
    {
        public string Id { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string? Avatar { get; set; }
        public int Coins { get; set; }
    }

    public class LoginResponse
    {
        public string Token { get; set; } = string.Empty;
        public User User { get; set; } = new();
    }
}
