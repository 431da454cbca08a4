/*
 * Read-only frame-rate statistics: current, averaged, lowest and highest FPS, plus last and
 * averaged frame times.
 */
namespace Helpers.FPSCounter
{
    interface IFpsCounterService
    {
        int InstantaneousFpsCount { get; }

        int AveragedFpsCount { get; }

        int LowestFpsCount { get; }

        int HighestFpsCount { get; }

        float LastFrameTime { get; }

        float AveragedFrameTime { get; }
    }
}
