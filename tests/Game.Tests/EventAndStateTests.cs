using Ixrovel.SymphonicPuzzle;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The event bus and the state machine base, through the game's own components.
    /// </summary>
    public class EventAndStateTests
    {
        [Fact]
        public void PauseQueuedByTimeManagerReachesStoneCameraOnTheNextFrame()
        {
            EngineHost.Reset();
            var go = new GameObject("StoneCamera");
            var camera = go.AddComponent<Camera>();
            go.AddComponent<StoneCamera>();
            // One frame first, so StoneCamera is set up before the pause is queued.
            EngineHost.Step();

            TimeManager.Pause = true;
            // Setting Pause only queues the event, so the camera changes on the next frame.
            Assert.True(camera.enabled);
            EngineHost.Step();
            Assert.False(camera.enabled);

            TimeManager.Pause = false;
            EngineHost.Step();
            Assert.True(camera.enabled);
        }

        [Fact]
        public void FeverFxEntersFlashHoldsItThenRunsAndReturnsToIdle()
        {
            EngineHost.Reset();
            var fx = new GameObject("FeverFx").AddComponent<FeverFx>();
            fx.feverFlash = new GameObject("Flash").AddComponent<ParticleSystem>();
            fx.feverFxs = new[] { new GameObject("Fx1").AddComponent<ParticleSystem>() };
            fx.feverFloors = new[] { new GameObject("Floor1").AddComponent<ParticleSystem>() };
            fx.flashDuration = 0.5f;
            // All fields are set before the first frame.
            EngineHost.Step();
            Assert.Equal("Idle", fx.currentState.ToString());

            // A fever increase from Idle enters Flash and starts the fever effects.
            EventManager.instance.QueueEvent(new BaseEvent(Events.Fever_Increased, 1));
            EngineHost.Step();
            Assert.Equal("Flash", fx.currentState.ToString());
            Assert.True(fx.feverFxs[0].isPlaying);

            // Flash has no handler for a decrease, so it holds until its time is up.
            EventManager.instance.QueueEvent(new BaseEvent(Events.Fever_Decreased, 0));
            EngineHost.Step();
            Assert.Equal("Flash", fx.currentState.ToString());

            // 120 frames outlast the 0.5 s flash, after which the state moves to Run.
            EngineHost.RunFrames(120);
            Assert.Equal("Run", fx.currentState.ToString());

            // From Run, a decrease does return to Idle.
            EventManager.instance.QueueEvent(new BaseEvent(Events.Fever_Decreased, 0));
            EngineHost.Step();
            Assert.Equal("Idle", fx.currentState.ToString());
        }
    }
}
