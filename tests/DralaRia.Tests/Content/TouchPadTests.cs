/*
 * Drives TouchPad one frame at a time, as the game does: BeginFrame with the screen size and mode
 * flags, one Touch per finger still down, then EndFrame, after which the stick, look, buttons,
 * taps and drags are read. The first test follows four fingers over three frames. The second
 * checks that the map and menu layouts bring their own buttons and that the stick helper has a
 * dead zone and a zero-radius guard.
 */
using DralaRia.Content;
using Xunit;

namespace DralaRia.Tests.Content
{
    public class TouchPadTests
    {
        [Fact]
        public void FingersDriveTheStickLookAroundPressButtonsAndTap()
        {
            var pad = new TouchPad();
            // The jump button's centre, measured from the bottom-right corner in fractions of the
            // 1080 px height: x = 1920 − 162 = 1758, y = 1080 − 172.8 = 907.2.
            var jump = (X: 1920f - 1080f * 0.15f, Y: 1080f - 1080f * 0.16f);

            pad.BeginFrame(1920f, 1080f, false);
            pad.Touch(1, 200f, 800f);
            pad.Touch(2, jump.X, jump.Y);
            pad.Touch(3, 1400f, 300f);
            pad.EndFrame();
            Assert.True(pad.StickHeld && pad.Pressed(TouchButton.Jump));
            // On the first frame finger 1 only anchors the stick where it lands, so there is no
            // movement yet.
            Assert.Equal(0f, pad.MoveX);

            pad.BeginFrame(1920f, 1080f, false);
            pad.Touch(1, 400f, 800f);
            pad.Touch(2, jump.X, jump.Y);
            pad.Touch(3, 1450f, 250f);
            pad.Touch(4, 1300f, 150f);
            pad.EndFrame();
            // Finger 1 is now 200 px right of its anchor: full right, no vertical part, and a push
            // that far counts as running.
            Assert.Equal((1f, 0f, true), (pad.MoveX, pad.MoveY, pad.Run));
            // Finger 3 moved +50 in x and −50 in y from (1400, 300), reported as look (50, 50), so
            // the sign of the y delta is flipped.
            Assert.Equal((50f, 50f), (pad.LookX, pad.LookY));
            // Pressed is true only on the frame a button is first touched; Held stays true while
            // the finger remains on it.
            Assert.False(pad.Pressed(TouchButton.Jump));
            Assert.True(pad.Held(TouchButton.Jump));

            pad.BeginFrame(1920f, 1080f, false);
            pad.EndFrame();
            Assert.True(pad.Idle);
            // Finger 4 was down for one frame and lifted without moving, so it counts as a tap at
            // its spot; fingers 1 and 3 moved, giving two drags.
            Assert.Equal(new[] { (1300f, 150f) }, pad.Taps);
            Assert.Equal(2, pad.Drags.Count);
            Assert.False(pad.StickHeld);
        }

        [Fact]
        public void TheMapAndMenuLayOutTheirOwnButtonsAndTheStickHasADeadZone()
        {
            var pad = new TouchPad();
            // With both flags set the pad is not in menu mode and its layout offers a zoom-in
            // button.
            pad.BeginFrame(1920f, 1080f, true, true);
            Assert.False(pad.InMenu);
            Assert.Contains(pad.Spots, s => s.Button == TouchButton.ZoomIn);

            pad.BeginFrame(1920f, 1080f, false, true);
            // In this layout a touch near the top-right, far from the stick's usual corner, still
            // takes the stick.
            pad.Touch(1, 1500f, 100f);
            pad.EndFrame();
            Assert.True(pad.StickHeld);
            Assert.DoesNotContain(pad.Spots, s => s.Button == TouchButton.Map);

            // A 10 px push within a radius of 100 falls in the dead zone and gives no movement.
            Assert.Equal((0f, 0f, false), TouchPad.Stick(0f, 0f, 10f, 0f, 100f));
            // (60, −80) has length 100, the full radius, giving direction (0.6, 0.8) with y
            // flipped so up is positive, and not running.
            Assert.Equal((0.6f, 0.8f, false), TouchPad.Stick(0f, 0f, 60f, -80f, 100f));
            // A zero radius gives no movement instead of dividing by zero.
            Assert.Equal((0f, 0f, false), TouchPad.Stick(0f, 0f, 60f, -80f, 0f));
        }
    }
}
