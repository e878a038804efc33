/*
 * Tests three UI helpers: grouped tween playback on a panel's children, the back key's routing to
 * the newest enabled back button, and line and circle intersection maths.
 */
using InGame.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class UiHelperTests
    {
        /// <summary>
        /// Counts the clicks that the back key delivers to its object; one instance sits beside
        /// each ButtonBackAndroid.
        /// </summary>
        class ClickCounter : MonoBehaviour
        {
            public int clicks;

            void OnClick() { clicks++; }
        }

        [Fact]
        public void PlayTweensRestartsOnlyTheTweensOfTheGroup()
        {
            EngineLoop.Reset();
            GameObject panel = new GameObject("panel");
            GameObject played = new GameObject("played");
            GameObject other = new GameObject("other");
            played.transform.SetParent(panel.transform, false);
            other.transform.SetParent(panel.transform, false);
            int group = (int)PlayTweens.TweenType.RANK_REWARDS;
            foreach (GameObject go in new[] { played, other })
            {
                TweenScale tween = go.AddComponent<TweenScale>();
                tween.to = new Vector3(2f, 2f, 2f);
                // Only the played child is in the RANK_REWARDS group; the other child sits in the
                // next group, so the two calls can be told apart.
                tween.tweenGroup = go == played ? group : group + 1;
            }

            // After this reset, the other child's tween is disabled, and the assertion on its
            // enabled flag relies on that.
            PlayTweens.ResetTweens(panel, group + 1);
            panel.ResetAndPlay(group);
            // Right after ResetAndPlay the scale is still at its starting value of 1; 40 frames
            // later it has reached the target of 2.
            Assert.Equal(1f, played.transform.localScale.x, 3);
            EngineLoop.Run(40);
            Assert.Equal(2f, played.transform.localScale.x, 3);
            Assert.Equal(1f, other.transform.localScale.x, 3);
            Assert.False(other.GetComponent<TweenScale>().enabled);

            PlayTweens.ResetAndPlayReverse(panel, PlayTweens.TweenType.RANK_REWARDS);
            EngineLoop.Run(40);
            Assert.Equal(1f, played.transform.localScale.x, 3);
        }

        [Fact]
        public void BackKeyClicksOnlyTheLatestEnabledBackButton()
        {
            EngineLoop.Reset();
            GameObject first = new GameObject("first", typeof(ClickCounter), typeof(ButtonBackAndroid));
            GameObject second = new GameObject("second", typeof(ClickCounter), typeof(ButtonBackAndroid));

            // The first press clicks only the button created last. Disabling that button makes the
            // second press fall through to the first one, so each counts one click.
            Input.Press(KeyCode.Escape);
            EngineLoop.RunFrame();
            second.GetComponent<ButtonBackAndroid>().enabled = false;
            Input.Press(KeyCode.Escape);
            EngineLoop.RunFrame();
            Input.Release(KeyCode.Escape);

            Assert.Equal(1, first.GetComponent<ClickCounter>().clicks);
            Assert.Equal(1, second.GetComponent<ClickCounter>().clicks);
        }

        [Fact]
        public void MathUtilsIntersectsLinesAndCircles()
        {
            Assert.Equal(new Vector2(1f, 1f), MathUtils.LineIntersectionPoint(Vector2.zero, new Vector2(2f, 2f), new Vector2(0f, 2f), new Vector2(2f, 0f)));

            Vector2 p0, p1;
            // Radius-5 circles 8 apart meet at x = (64 + 25 − 25) / 16 = 4 and y = ±√(25 − 16) =
            // ±3, and the negative y is reported first.
            Assert.Equal(2, MathUtils.FindCircleCircleIntersections(0f, 0f, 5f, 8f, 0f, 5f, out p0, out p1));
            Assert.Equal(new Vector2(4f, -3f), p0);
            Assert.Equal(new Vector2(4f, 3f), p1);
            // Radius-1 circles 8 apart are farther apart than 1 + 1, so the call finds no point
            // and returns 0.
            Assert.Equal(0, MathUtils.FindCircleCircleIntersections(0f, 0f, 1f, 8f, 0f, 1f, out p0, out p1));
        }
    }
}
