using CommunityToolkit.Mvvm.ComponentModel;

namespace PelveTor.Models
{
    public enum EventType
    {
        Birthday,
        Anniversary,
        Exam,
        Holiday,
        Other
    }

    /// <summary>
    /// An unset RepeatType defaults to None, the zero member.
    /// </summary>
    public enum RepeatType
    {
        None,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }

    public enum GameType
    {
        StandaloneExe,
        WebGame,
        Plugin
    }

    /// <summary>
    /// A default-initialised session state is Idle, the zero member.
    /// </summary>
    public enum GameSessionState
    {
        Idle,
        Loading,
        Running,
        Paused,
        Exited
    }
}
