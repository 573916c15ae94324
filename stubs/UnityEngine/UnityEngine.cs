// A stand-in for Unity's UnityEngine namespace, not the engine: the maths types, time, screen and
// object lookup that the library calls, and the frame loop (HOST) that plays the engine's part.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;

namespace UnityEngine
{
    /// <summary>An RGBA colour with components from 0 to 1.</summary>
    public record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);

        /// <summary>Each component moves from a to b; t is clamped to 0..1.</summary>
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 v, float d) => new Vector2(v.x * d, v.y * d);

        /// <summary>t is clamped to 0..1, so the result never leaves the segment.</summary>
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static float Distance(Vector2 a, Vector2 b) => Mathf.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public record struct Rect(float x, float y, float width, float height)
    {
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Rad2Deg = 180f / PI;

        public static float Abs(float f) => Math.Abs(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Exp(float f) => (float)Math.Exp(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);

        /// <summary>A half goes to the even neighbour, as Math.Round does by default.</summary>
        public static int RoundToInt(float f) => (int)Math.Round(f);

        /// <summary>t is clamped to 0..1.</summary>
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        private static readonly int[] permutation = MakePermutation();

        private static int[] MakePermutation()
        {
            // A fixed seed, so the same input always gives the same noise.
            var order = Enumerable.Range(0, 256).ToArray();
            new System.Random(1).Shuffle(order);
            return order.Concat(order).ToArray();
        }

        /// <summary>
        /// 2-D gradient noise in 0..1: each lattice corner gets a pseudo-random gradient, and the
        /// corners' dot products with the offset are blended with a smooth fade curve.
        /// </summary>
        public static float PerlinNoise(float x, float y)
        {
            int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y);
            float xf = x - xi, yf = y - yi;
            xi &= 255;
            yi &= 255;
            float u = Fade(xf), v = Fade(yf);
            float bottom = Lerp(Gradient(xi, yi, xf, yf), Gradient(xi + 1, yi, xf - 1f, yf), u);
            float top = Lerp(Gradient(xi, yi + 1, xf, yf - 1f), Gradient(xi + 1, yi + 1, xf - 1f, yf - 1f), u);
            // With unit gradients the raw value stays within about ±0.71, so it is scaled to 0..1.
            return Clamp01(0.5f + (bottom + (top - bottom) * v) * 0.7f);
        }

        private static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        private static float Gradient(int xi, int yi, float dx, float dy)
        {
            float angle = permutation[permutation[xi] + yi] * (2f * PI / 256f);
            return Cos(angle) * dx + Sin(angle) * dy;
        }
    }

    public static class Time
    {
        /// <summary>The length of the current frame in seconds, set by the frame loop.</summary>
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Random
    {
        private static readonly System.Random source = new System.Random();

        /// <summary>A float from min to max.</summary>
        public static float Range(float min, float max) => min + (float)source.NextDouble() * (max - min);
    }

    /// <summary>A font asset; the stand-in draws nothing, so it carries no glyphs.</summary>
    public class Font
    {
    }

    public enum FontStyle
    {
        Normal,
        Bold
    }

    public enum TextAnchor
    {
        MiddleCenter
    }

    /// <summary>An engine object, alive from its construction until it is destroyed.</summary>
    public class Object
    {
        private static readonly List<Object> live = new List<Object>();

        public Object()
        {
            live.Add(this);
        }

        /// <summary>The first live object of type T, or null.</summary>
        public static T FindFirstObjectByType<T>() where T : Object => live.OfType<T>().FirstOrDefault();

        /// <summary>HOST: ends the object, so lookups no longer find it.</summary>
        public static void DestroyImmediate(Object obj)
        {
            live.Remove(obj);
        }
    }

    /// <summary>HOST: the engine's frame loop, which drives every scheduled item.</summary>
    public static class PlayerLoop
    {
        /// <summary>
        /// Runs frames of frameMilliseconds until seconds have passed, at least one frame.
        /// </summary>
        public static void Run(float seconds, int frameMilliseconds = 16)
        {
            long target = (long)Math.Round(seconds * 1000.0);
            long passed = 0;
            do
            {
                Time.deltaTime = frameMilliseconds / 1000f;
                Scheduler.Instance.RunFrame(frameMilliseconds);
                passed += frameMilliseconds;
            }
            while (passed < target);
        }
    }
}
