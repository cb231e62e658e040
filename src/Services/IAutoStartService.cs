/*
 * Declares reading and setting whether the application starts automatically, plus an Initialize
 * step.
 */
namespace PelveTor.Services
{
    public interface IAutoStartService
    {
        void SetAutoStart(bool enabled);
        bool GetAutoStart();
        void Initialize();
    }
}
