using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// TextBox opens and closes only through the TweenPosition pair on its "TweenPos" child.
    /// </summary>
    public class NguiPanelTests
    {
        private static TextBox NewTextBox(out TweenPosition open, out TweenPosition close)
        {
            EngineHost.Reset();
            var box = new GameObject("TextBox");
            var tweens = new GameObject("TweenPos");
            tweens.transform.parent = box.transform;
            open = tweens.AddComponent<TweenPosition>();
            close = tweens.AddComponent<TweenPosition>();
            foreach (var tween in new[] { open, close })
            {
                tween.enabled = false;
                tween.duration = 0.5f;
            }
            open.from = new Vector3(0f, -200f, 0f);
            close.to = new Vector3(0f, -200f, 0f);
            return box.AddComponent<TextBox>();
        }

        [Fact]
        public void FadeInReachesOnStartFinishedOnlyWhenTheOpeningTweenEnds()
        {
            var textBox = NewTextBox(out var open, out _);
            int started = 0;
            textBox.OnStartFinished = () => started++;

            textBox.FadeIn();
            EngineHost.RunFrames(5);
            Assert.Equal(0, started);
            Assert.True(textBox.gameObject.activeSelf);

            EngineHost.RunFrames(60);
            Assert.Equal(1, started);
            Assert.False(open.enabled);
            Assert.Equal(Vector3.zero, open.transform.localPosition);
        }

        [Fact]
        public void FadeOutRunsOnCloseFinishedWhileActiveThenHidesTheBox()
        {
            var textBox = NewTextBox(out _, out var close);
            textBox.FadeIn();
            EngineHost.RunFrames(60);
            bool activeInCallback = false;
            textBox.OnCloseFinished = () => activeInCallback = textBox.gameObject.activeSelf;

            textBox.FadeOut();
            EngineHost.RunFrames(60);

            Assert.True(activeInCallback);
            Assert.False(textBox.gameObject.activeSelf);
            Assert.Equal(new Vector3(0f, -200f, 0f), close.transform.localPosition);
        }
    }
}
