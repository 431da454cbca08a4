/*
 * Measures the real time between drawn frames and offers it, and the frame rate it gives, as the
 * IFpsCounterService of the game. The average runs over the last second's worth of frames; the
 * lowest and highest averaged rates are kept from then on.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace Helpers.FPSCounter
{
    class FpsCounterComponent : DrawableGameComponent, IFpsCounterService
    {
        private const int Samples = 60;
        private readonly float[] frameTimes = new float[Samples];
        private readonly Stopwatch stopwatch = new Stopwatch();
        private int sampleIndex;
        private int sampleCount;

        public FpsCounterComponent(Game game) : base(game)
        {
            game.Services.AddService(typeof(IFpsCounterService), this);
            LowestFpsCount = int.MaxValue;
        }

        public int InstantaneousFpsCount { get; private set; }
        public int AveragedFpsCount { get; private set; }
        public int LowestFpsCount { get; private set; }
        public int HighestFpsCount { get; private set; }
        public float LastFrameTime { get; private set; }
        public float AveragedFrameTime { get; private set; }

        public override void Draw(GameTime gameTime)
        {
            if (!stopwatch.IsRunning)
            {
                stopwatch.Start();
                return;
            }

            LastFrameTime = (float)stopwatch.Elapsed.TotalSeconds;
            stopwatch.Restart();

            frameTimes[sampleIndex] = LastFrameTime;
            sampleIndex = (sampleIndex + 1) % Samples;
            if (sampleCount < Samples)
                sampleCount++;

            float sum = 0;
            for (int i = 0; i < sampleCount; i++)
                sum += frameTimes[i];
            AveragedFrameTime = sum / sampleCount;

            InstantaneousFpsCount = LastFrameTime > 0 ? (int)Math.Round(1 / LastFrameTime) : 0;
            AveragedFpsCount = AveragedFrameTime > 0 ? (int)Math.Round(1 / AveragedFrameTime) : 0;

            if (sampleCount == Samples)
            {
                LowestFpsCount = Math.Min(LowestFpsCount, AveragedFpsCount);
                HighestFpsCount = Math.Max(HighestFpsCount, AveragedFpsCount);
            }
        }
    }
}
