/*
 * Builds fixed lighting presets by overwriting the first animation of a LightProfile. Each preset
 * selects animation 0, zeroes every existing keyframe colour, then sets brightness, speed, the
 * number of active keyframes and those keyframes' colours. A keyframe is nine KeyframeRGB values:
 * four for the left stick, four for the right stick and one for ABXY. These come from the
 * LeftStick, RightStick and Abxy helpers or from GetFrameBy1Color. Wave presets rotate four
 * colours across the stick quadrants from frame to frame. SetAsColorCycleOp2 instead leaves the
 * animations untouched and selects animation 1.
 */
using System.Collections.Generic;
using System.Linq;
using TELBELIO.CalleRen.Core.Models.ProfileModels;

namespace TELBELIO.CalleRen.Core.Services
{
    public class LightPresetServices
    {
        const string WHITE = "#FFFFFF";
        const string BLACK = "#000000";
        const string CYAN = "#00FFFF";
        const string RED = "#FF0000";
        const string ORANGE = "#FFA500";
        const string YELLOW = "#FFFF00";
        const string GREEN = "#00FF00";
        const string BLUE = "#0000FF";
        const string MAGENTA = "#FF00FF";

        public void SetAsSteadyOp1(LightProfile light)
        {
            light.ActiveAnimationIndex = 0;
            // ElementAt(0) throws ArgumentOutOfRangeException if the profile has no animations, so
            // these presets need at least one.
            var animation = light.Animations.ElementAt(0);

            // Clearing first matters: keyframes not reassigned below, including those past
            // ActiveKeyframeCount, end up (0,0,0) instead of keeping a previous preset's colours.
            ClearAllFrames(animation);

            animation.Brightness = 100;
            animation.Speed = 0;
            animation.ActiveKeyframeCount = 1;

            // With (upLeft, upRight, downRight, downLeft) = (red, yellow, green, blue), the left
            // stick emits blue, green, yellow, red and the right stick yellow, red, blue, green,
            // because the helpers order quadrants differently. ABXY is red.
            animation.Keyframes.ElementAt(0).RGBs = LeftStick(RED, YELLOW, GREEN, BLUE).Concat(RightStick(RED, YELLOW, GREEN, BLUE)).Concat(Abxy(RED));
        }

        public void SetAsSteadyOp2(LightProfile light)
        {
            light.ActiveAnimationIndex = 0;
            var animation = light.Animations.ElementAt(0);

            ClearAllFrames(animation);

            animation.Brightness = 100;
            animation.Speed = 0;
            animation.ActiveKeyframeCount = 1;

            animation.Keyframes.ElementAt(0).RGBs =GetFrameBy1Color(CYAN);
        }

        public void SetAsBreathOp1(LightProfile light)
        {
            light.ActiveAnimationIndex = 0;
            var animation = light.Animations.ElementAt(0);

            ClearAllFrames(animation);

            animation.Brightness = 100;
            animation.Speed = 15;
            animation.ActiveKeyframeCount = 2;

            // Two keyframes are active but only keyframe 0 is written, so keyframe 1 keeps the
            // zeroed colours from ClearAllFrames and the second frame is black.
            animation.Keyframes.ElementAt(0).RGBs = LeftStick(RED, YELLOW, GREEN, BLUE).Concat(RightStick(RED, YELLOW, GREEN, BLUE)).Concat(Abxy(RED));
        }

        public void SetAsBreathOp2(LightProfile light)
        {
            light.ActiveAnimationIndex = 0;
            var animation = light.Animations.ElementAt(0);

            ClearAllFrames(animation);

            animation.Brightness = 100;
            animation.Speed = 15;
            animation.ActiveKeyframeCount = 2;

            animation.Keyframes.ElementAt(0).RGBs = GetFrameBy1Color("#00FF80");
            animation.Keyframes.ElementAt(1).RGBs = GetFrameBy1Color("#FFB90F");
        }

        public void SetAsColorCycleOp1(LightProfile light)
        {
            light.ActiveAnimationIndex = 0;
            var animation = light.Animations.ElementAt(0);

            ClearAllFrames(animation);

            animation.Brightness = 100;
            animation.Speed = 17;
            // Needs at least six keyframes in the animation, since ElementAt(5) throws otherwise.
            animation.ActiveKeyframeCount = 6;

            animation.Keyframes.ElementAt(0).RGBs = GetFrameBy1Color(RED);
            animation.Keyframes.ElementAt(1).RGBs = GetFrameBy1Color(YELLOW);
            animation.Keyframes.ElementAt(2).RGBs = GetFrameBy1Color(GREEN);
            animation.Keyframes.ElementAt(3).RGBs = GetFrameBy1Color(CYAN);
            animation.Keyframes.ElementAt(4).RGBs = GetFrameBy1Color(BLUE);
            animation.Keyframes.ElementAt(5).RGBs = GetFrameBy1Color(MAGENTA);
        }

        public void SetAsColorCycleOp2(LightProfile light)
        {
            // Only switches the index. Animation 1 plays with whatever brightness, speed and
            // keyframes the profile already holds, and animation 0 is left as it was.
            light.ActiveAnimationIndex = 1;
        }

        public void SetAsWaveOp1(LightProfile light)
        {
            light.ActiveAnimationIndex = 0;
            var animation = light.Animations.ElementAt(0);

            ClearAllFrames(animation);

            animation.Brightness = 100;
            animation.Speed = 18;
            animation.ActiveKeyframeCount = 4;

            animation.Keyframes.ElementAt(0).RGBs = LeftStick(RED, YELLOW, GREEN, BLUE).Concat(RightStick(RED, YELLOW, GREEN, BLUE)).Concat(Abxy(RED));
            // Each frame shifts the colours one quadrant clockwise. Red is upLeft in frame 0,
            // upRight in frame 1, downRight in frame 2 and downLeft in frame 3, and ABXY takes the
            // upLeft colour.
            animation.Keyframes.ElementAt(1).RGBs = LeftStick(BLUE, RED, YELLOW, GREEN).Concat(RightStick(BLUE, RED, YELLOW, GREEN)).Concat(Abxy(BLUE));
            animation.Keyframes.ElementAt(2).RGBs = LeftStick(GREEN, BLUE, RED, YELLOW).Concat(RightStick(GREEN, BLUE, RED, YELLOW)).Concat(Abxy(GREEN));
            animation.Keyframes.ElementAt(3).RGBs = LeftStick(YELLOW, GREEN, BLUE, RED).Concat(RightStick(YELLOW, GREEN, BLUE, RED)).Concat(Abxy(YELLOW));
        }



        public void SetAsWaveCCWOp1(LightProfile light)
        {
            light.ActiveAnimationIndex = 0;
            var animation = light.Animations.ElementAt(0);

            ClearAllFrames(animation);

            animation.Brightness = 100;
            animation.Speed = 18;
            animation.ActiveKeyframeCount = 4;

            animation.Keyframes.ElementAt(0).RGBs = LeftStick(RED, YELLOW, GREEN, BLUE).Concat(RightStick(RED, YELLOW, GREEN, BLUE)).Concat(Abxy(RED));
            // The rotation runs the other way here: red moves upLeft, downLeft, downRight, upRight
            // over frames 0 to 3.
            animation.Keyframes.ElementAt(1).RGBs = LeftStick(YELLOW, GREEN, BLUE, RED).Concat(RightStick(YELLOW, GREEN, BLUE, RED)).Concat(Abxy(YELLOW));
            animation.Keyframes.ElementAt(2).RGBs = LeftStick(GREEN, BLUE, RED, YELLOW).Concat(RightStick(GREEN, BLUE, RED, YELLOW)).Concat(Abxy(GREEN));
            animation.Keyframes.ElementAt(3).RGBs = LeftStick(BLUE, RED, YELLOW, GREEN).Concat(RightStick(BLUE, RED, YELLOW, GREEN)).Concat(Abxy(BLUE));
        }

        public void SetAsWaveOp2(LightProfile light)
        {
            light.ActiveAnimationIndex = 0;
            var animation = light.Animations.ElementAt(0);

            ClearAllFrames(animation);

            animation.Brightness = 100;
            animation.Speed = 18;
            animation.ActiveKeyframeCount = 4;

            // Same clockwise rotation as SetAsWaveOp1, using red, #FF3C3C, #FF9696 and white.
            animation.Keyframes.ElementAt(0).RGBs = LeftStick(RED, "#FF3C3C", "#FF9696", WHITE).Concat(RightStick(RED, "#FF3C3C", "#FF9696", WHITE)).Concat(Abxy(RED));
            animation.Keyframes.ElementAt(1).RGBs = LeftStick(WHITE, RED, "#FF3C3C", "#FF9696").Concat(RightStick(WHITE, RED, "#FF3C3C", "#FF9696")).Concat(Abxy(WHITE));
            animation.Keyframes.ElementAt(2).RGBs = LeftStick("#FF9696", WHITE, RED, "#FF3C3C").Concat(RightStick("#FF9696", WHITE, RED, "#FF3C3C")).Concat(Abxy("#FF9696"));
            animation.Keyframes.ElementAt(3).RGBs = LeftStick("#FF3C3C", "#FF9696", WHITE, RED).Concat(RightStick("#FF3C3C", "#FF9696", WHITE, RED)).Concat(Abxy("#FF3C3C"));
        }

        public void SetAsWaveCCWOp2(LightProfile light)
        {
            light.ActiveAnimationIndex = 0;
            var animation = light.Animations.ElementAt(0);

            ClearAllFrames(animation);

            animation.Brightness = 100;
            animation.Speed = 18;
            animation.ActiveKeyframeCount = 4;

            // Counter-clockwise counterpart of SetAsWaveOp2, ordered as in SetAsWaveCCWOp1.
            animation.Keyframes.ElementAt(0).RGBs = LeftStick(RED, "#FF3C3C", "#FF9696", WHITE).Concat(RightStick(RED, "#FF3C3C", "#FF9696", WHITE)).Concat(Abxy(RED));
            animation.Keyframes.ElementAt(1).RGBs = LeftStick("#FF3C3C", "#FF9696", WHITE, RED).Concat(RightStick("#FF3C3C", "#FF9696", WHITE, RED)).Concat(Abxy("#FF3C3C"));
            animation.Keyframes.ElementAt(2).RGBs = LeftStick("#FF9696", WHITE, RED, "#FF3C3C").Concat(RightStick("#FF9696", WHITE, RED, "#FF3C3C")).Concat(Abxy("#FF9696"));
            animation.Keyframes.ElementAt(3).RGBs = LeftStick(WHITE, RED, "#FF3C3C", "#FF9696").Concat(RightStick(WHITE, RED, "#FF3C3C", "#FF9696")).Concat(Abxy(WHITE));
        }

        /// <summary>
        /// Zeroes every keyframe, not only the active ones, by mutating the existing KeyframeRGB
        /// objects. Running it after the new sequences are assigned would blank them too.
        /// </summary>
        private void ClearAllFrames(AnimationInfo animation)
        {
            foreach (var keyframe in animation.Keyframes)
            {
                foreach (var keyframeRGB in keyframe.RGBs)
                {
                    keyframeRGB.R = 0;
                    keyframeRGB.G = 0;
                    keyframeRGB.B = 0;
                }
            }
        }

        /// <summary>
        /// All nine slots reference one KeyframeRGB instance, so changing R, G or B through any
        /// slot changes all nine. The count matches the 4 + 4 + 1 layout.
        /// </summary>
        private IEnumerable<KeyframeRGB> GetFrameBy1Color(string hex)
        {
            var rgb = KeyframeRGB.FromHex(hex);
            return new[] { rgb, rgb, rgb, rgb, rgb, rgb, rgb, rgb, rgb, };
        }

        private IEnumerable<KeyframeRGB> GetFrameByControllerPart(string leftStick, string rightStick, string abxy)
        {
            return LeftStick(leftStick).Concat(RightStick(rightStick)).Concat(Abxy(abxy));
        }



        /// <summary>
        /// Unlike GetFrameBy1Color, creates a separate KeyframeRGB for each slot.
        /// </summary>
        private IEnumerable<KeyframeRGB> LeftStick(string hex)
        {
            return new[]{
                KeyframeRGB.FromHex(hex),
                KeyframeRGB.FromHex(hex),
                KeyframeRGB.FromHex(hex),
                KeyframeRGB.FromHex(hex),
            };
        }
        /// <summary>
        /// Emits downLeft, downRight, upRight, upLeft, reordering the upLeft-first arguments that
        /// the presets pass.
        /// </summary>
        private IEnumerable<KeyframeRGB> LeftStick(string upLeft, string upRight, string downRight, string downLeft)
        {
            return new[]{
                KeyframeRGB.FromHex(downLeft),
                KeyframeRGB.FromHex(downRight),
                KeyframeRGB.FromHex(upRight),
                KeyframeRGB.FromHex(upLeft),
            };
        }

        /// <summary>
        /// Emits upRight, upLeft, downLeft, downRight, so the same four arguments land in different
        /// slots than in LeftStick.
        /// </summary>
        private IEnumerable<KeyframeRGB> RightStick(string upLeft, string upRight, string downRight, string downLeft)
        {
            return new[]{
                KeyframeRGB.FromHex(upRight),
                KeyframeRGB.FromHex(upLeft),
                KeyframeRGB.FromHex(downLeft),
                KeyframeRGB.FromHex(downRight),
            };
        }
        private IEnumerable<KeyframeRGB> RightStick(string hex)
        {
            return new[]{
                KeyframeRGB.FromHex(hex),
                KeyframeRGB.FromHex(hex),
                KeyframeRGB.FromHex(hex),
                KeyframeRGB.FromHex(hex),
            };
        }

        /// <summary>
        /// Supplies the ninth and last value of a frame.
        /// </summary>
        private IEnumerable<KeyframeRGB> Abxy(string abxy)
        {
            return new[]
            {
                KeyframeRGB.FromHex(abxy),
            };
        }
    }
}
