/*
 * Shared static helpers for the game: string editing, angle wrapping, conversion between angles
 * and vectors, rotation and cone tests, linear interpolation, random numbers and colours, and
 * RGB/HSV conversion. Angles follow a screen convention where zero points up and positive angles
 * turn clockwise, so AngleToVector, VectorToAngle and IsPointWithinCone agree with each other. The
 * colour helpers work on channels scaled to 0..1 and build opaque colours, and ChangeHueOfColor
 * chains RGBtoHSV and HSVtoColor. No method keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace Helpers
{
    /// <summary>
    /// Helper klass med static fält som kan anropas från var som helst i koden för att slippa massa duplicerad kod.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Compile-time constant, so any branch that tests it is settled when the code is compiled.
        /// </summary>
        public const bool Cheats = false;

        /// <summary>
        /// Strings are immutable, so the text is copied to a char array, one element is replaced
        /// and a new string is assigned back through ref. The index must lie inside the string or
        /// the array access throws.
        /// </summary>
        public static void ReplaceCharWithChar(ref string text, int index, char charToUse)
        {
            char[] chars = text.ToCharArray();

            chars[index] = charToUse;

            text = new string(chars);
        }

        /// <summary>
        /// Wraps an angle into the range -π..π by adding or removing whole turns. For example, 4
        /// becomes 4 - 2π ≈ -2.28, and values already in range are returned unchanged.
        /// </summary>
        public static double CanonizeAngle(double angle)
        {
            if (angle > Math.PI)
            {
                do
                {
                    angle -= MathHelper.TwoPi;
                } while (angle > Math.PI);
            }
            else if (angle < -Math.PI)
            {
                do
                {
                    angle += MathHelper.TwoPi;
                } while (angle < -Math.PI);
            }
            return angle;
        }

        /// <summary>
        /// Interpolates each channel separately on a 0..1 scale. The alpha of both inputs is
        /// ignored, and the float Color constructor yields an opaque result. Amount is not clamped.
        /// </summary>
        public static Color Lerp(Color from, Color to, float amount)
        {
            float red = Linear(from.R / 255f, to.R / 255f, amount);
            float green = Linear(from.G / 255f, to.G / 255f, amount);
            float blue = Linear(from.B / 255f, to.B / 255f, amount);
            return new Color(red, green, blue);
        }

        public static Color GetRandomBrightColor()
        {
            byte r = (byte)RandomGenerator.GetInt(0, 255);
            byte g = (byte)RandomGenerator.GetInt(0, 255);
            byte b = (byte)RandomGenerator.GetInt(0, 255);

            // A channel strictly smaller than both others is pushed to full intensity, so (10,
            // 200, 100) becomes (255, 200, 100). When the smallest value is tied, no channel
            // changes.
            if (r < g && r < b)
                r = 255;
            else if (g < r && g < b)
                g = 255;
            else if (b < r && b < g)
                b = 255;

            return new Color(r, g, b);
        }

        /// <summary>
        /// Rotates a Vector2
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="radians">The radians.</param>
        /// <param name="pivot">The pivot.</param>
        /// <returns></returns>
        public static Vector2 RotateVector2(Vector2 point, float radians, Vector2 pivot)
        {
            // Standard 2D rotation about the pivot: translate so the pivot is the origin, rotate,
            // then translate back. Because the XNA Y axis points down, positive radians turn
            // clockwise on screen; (1,0) about the origin by π/2 gives (0,1).
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);

            Vector2 p = new Vector2();
            p.X = point.X - pivot.X;
            p.Y = point.Y - pivot.Y;

            return new Vector2()
            {
                X = p.X * c - p.Y * s + pivot.X,
                Y = p.X * s + p.Y * c + pivot.Y
            };
        }

        /// <summary>
        /// Zero radians maps to (0,-1), straight up on screen, and π/2 maps to (1,0), pointing
        /// right.
        /// </summary>
        public static Vector2 AngleToVector(float radians)
        {
            return new Vector2((float)Math.Sin(radians), -(float)Math.Cos(radians));
        }

        /// <summary>
        /// Inverse of AngleToVector, returning a value in -π..π. A zero vector normalizes to NaN
        /// components, so the result is NaN; Player.HandleInput tests for that case.
        /// </summary>
        public static double VectorToAngle(Vector2 vector)
        {
            Vector2 normalized = Vector2.Normalize(vector);
            return Math.Atan2(normalized.X, -normalized.Y);
        }

        /// <summary>
        /// The length test compares squared distances to avoid a square root. coneSize is the full
        /// opening angle, so the point passes when the wrapped difference between the cone's
        /// heading and the point's direction lies within half of it on either side.
        /// </summary>
        public static bool IsPointWithinCone(Vector2 point, Vector2 conePosition, double coneAngle, double coneSize, double coneLength)
        {
            if ((point - conePosition).LengthSquared() > coneLength * coneLength)
                return false;

            double angle = Helper.VectorToAngle(point - conePosition);

            double diff = Helper.CanonizeAngle(coneAngle - angle);

            double halfSize = coneSize * 0.5;
            return (diff >= -halfSize) && (diff <= halfSize);
        }

        /// <summary>
        /// Adding 1 to the upper bound makes it inclusive, because Random.Next excludes its
        /// maximum. Repeated draws are discarded without advancing the count, so the numbers in the
        /// list are distinct. Asking for more numbers than the range holds gives all of them, and
        /// asking for none gives an empty list.
        /// </summary>
        public static List<int> RandomNumbers(int from, int to, int amount)
        {
            List<int> numbers = new List<int>();

            Random random = new Random();
            amount = Math.Min(amount, to - from + 1);
            int currentNumber = random.Next(from, to + 1);
            if (amount > 0)
                numbers.Add(currentNumber); 
            int i = numbers.Count;
            while (i < amount)
            {
                currentNumber = random.Next(from, to + 1);
                if (!numbers.Contains(currentNumber))
                {
                    numbers.Add(currentNumber);
                    i++;
                }
            }

            return numbers;
        }

        /// <summary>
        /// Unclamped: a time outside 0..1 extrapolates past the end points.
        /// </summary>
        public static Vector2 Linear(Vector2 startPos, Vector2 endPos, float time)
        {
            return startPos + (endPos - startPos) * time;
        }

        public static float Linear(float startPos, float endPos, float time)
        {
            return startPos + (endPos - startPos) * time;
        }

        /// <summary>
        /// Null or empty input gives all spaces, longer input is cut and shorter input is padded on
        /// the right, so the result always has exactly length characters.
        /// </summary>
        public static string GetFixedLengthString(string input, int length)
        {
            string str = string.Empty;

            if (string.IsNullOrEmpty(input))
                str = new string(' ', length);
            else if (input.Length > length)
                str = input.Substring(0, length);
            else
                str = input.PadRight(length, ' ');

            return str;
        }

        /// <summary>
        /// addHue is in the same 0..1 units as the hue, so adding 1/6 moves a colour one sector
        /// around the wheel, for example from red towards yellow.
        /// </summary>
        public static Color ChangeHueOfColor(Color currentColor, float addHue)
        {
            float hue, sat, val;

            Helper.RGBtoHSV(currentColor, out hue, out sat, out val);

            hue += addHue;
            // Wraps the hue back into 0..1, so shifting past the end goes on around the wheel.
            hue -= (float)Math.Floor(hue);

            return Helper.HSVtoColor(hue, sat, val);
        }

        public static void RGBtoHSV(Color color, out float hue, out float saturation, out float value)
        {
            hue = 0f;
            saturation = 0f;
            value = 0f;

            float r = color.R / 255.0f;
            float g = color.G / 255.0f;
            float b = color.B / 255.0f;

            float min = Math.Min(r, Math.Min(g, b));
            float max = Math.Max(r, Math.Max(g, b));

            float delta = max - min;
            value = max;

            // Grey input, with all channels equal, keeps hue and saturation at 0. Otherwise the
            // strongest channel picks a base: 0 for red, 2 for green, 4 for blue, offset by the
            // difference of the other two. Pure green therefore gives 2/6 ≈ 0.33.
            if (max != min)
            {
                saturation = delta / max;

                if (r == max)
                    hue = ((g - b) / delta);
                else if (g == max)
                    hue = 2 + ((b - r) / delta);
                else
                    hue = 4 + ((r - g) / delta);

                // Scale hue so that [0..1]
                hue /= 6f;
                // Make sure the hue is larger than 0, if not add 1
                if (hue < 0.0d)
                    hue += 1f;
            }
        }

        /// <summary>
        /// Hue, Saturation and Value are all between 0 and 1
        /// </summary>
        /// <param name="hue"></param>
        /// <param name="saturation"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Color HSVtoColor(float hue, float saturation, float value)
        {
            float r = value;
            float g = value;
            float b = value;
            if (saturation != 0f)
            {
                // Make the hue a range between 0 and 6
                hue *= 6;

                // Floor the hue to get a number between 0 and 6
                int i = (int)Math.Floor(hue);

                // Calculate this decimal near the hue color
                float f = hue - i;
                float p = value * (1f - saturation);

                // hue * 6 gives the sector i and the position f inside it, and p is the weakest
                // channel of the result. For hue 0.5 with full saturation and value, i is 3 and f
                // is 0, giving (0, 1, 1), which is cyan.
                switch (i)
                {
                    case 0: r = value; g = value * (1f - saturation * (1f - f)); b = p; break;
                    case 1: r = value * (1f - saturation * f); g = value; b = p; break;
                    case 2: r = p; g = value; b = value * (1f - saturation * (1f - f)); break;
                    case 3: r = p; g = value * (1f - saturation * f); b = value; break;
                    case 4: r = value * (1f - saturation * (1f - f)); g = p; b = value; break;
                    default: r = value; g = p; b = value * (1f - saturation * f); break;
                }
            }
            return new Color(r, g, b);
        }
    }
}
