/*
 * Plain data models for dated events and their countdowns, plus enums for event kinds, repeat
 * rules, game kinds and game session states; IEventService.GetCountdown turns an EventItem into a
 * CountdownInfo.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PelveTor.Models
{
    public class EventItem
    {
        /// <summary>
        /// Id and Title start as empty strings rather than null, while Date starts at
        /// DateTime.MinValue until assigned.
        /// </summary>
        public string Id { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public System.DateTime Date { get; set; }
        /// <summary>
        /// Unless assigned, this is Birthday, the zero-valued member.
        /// </summary>
        public EventType Type { get; set; }
        /// <summary>
        /// Unless assigned, this is None, the zero-valued member.
        /// </summary>
        public RepeatType Repeat { get; set; }
    }

    /// <summary>
    /// Days and IsExpired are separate settable fields, so nothing in this type ties a zero or
    /// negative day count to the expired flag.
    /// </summary>
    public class CountdownInfo
    {
        public int Days { get; set; }
        public bool IsExpired { get; set; }
    }

    public enum EventType
    {
        Birthday,
        Anniversary,
        Exam,
        Holiday,
        Other
    }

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

    public enum GameSessionState
    {
        Idle,
        Loading,
        Running,
        Paused,
        Exited
    }
}
