// Stand-in for Unity's math types: Vector2, Vector3, Quaternion, Mathf, Bounds, Color, Random, AnimationCurve (engine), written for this project.
using System;
using System.Globalization;

namespace UnityEngine {
    /// <summary>2D vector.</summary>
    public struct Vector2 {
        /// <summary>Components.</summary>
        public float x, y;

        /// <summary>From components.</summary>
        public Vector2 (float x, float y) { this.x = x; this.y = y; }

        /// <summary>(1, 1).</summary>
        public static Vector2 one => new Vector2 (1, 1);

        /// <summary>Dot product.</summary>
        public static float Dot (Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;

        /// <summary>Negation.</summary>
        public static Vector2 operator - (Vector2 a) => new Vector2 (-a.x, -a.y);

        /// <summary>Drops z.</summary>
        public static implicit operator Vector2 (Vector3 v) => new Vector2 (v.x, v.y);

        /// <summary>Adds z = 0.</summary>
        public static implicit operator Vector3 (Vector2 v) => new Vector3 (v.x, v.y, 0);
    }

    /// <summary>3D vector.</summary>
    public struct Vector3 {
        /// <summary>Components.</summary>
        public float x, y, z;

        /// <summary>From components.</summary>
        public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        /// <summary>Unit and constant vectors.</summary>
        public static Vector3 zero => new Vector3 (0, 0, 0);
        /// <summary>(1, 1, 1).</summary>
        public static Vector3 one => new Vector3 (1, 1, 1);
        /// <summary>(0, 1, 0).</summary>
        public static Vector3 up => new Vector3 (0, 1, 0);
        /// <summary>(0, 0, 1).</summary>
        public static Vector3 forward => new Vector3 (0, 0, 1);
        /// <summary>(1, 0, 0).</summary>
        public static Vector3 right => new Vector3 (1, 0, 0);

        /// <summary>Length.</summary>
        public float magnitude => (float) Math.Sqrt (sqrMagnitude);

        /// <summary>Squared length.</summary>
        public float sqrMagnitude => x * x + y * y + z * z;

        /// <summary>Unit vector (zero when tiny).</summary>
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        /// <summary>Dot product.</summary>
        public static float Dot (Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        /// <summary>Cross product.</summary>
        public static Vector3 Cross (Vector3 a, Vector3 b) => new Vector3 (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        /// <summary>Componentwise product.</summary>
        public static Vector3 Scale (Vector3 a, Vector3 b) => new Vector3 (a.x * b.x, a.y * b.y, a.z * b.z);

        /// <summary>Linear interpolation, t clamped to 0..1.</summary>
        public static Vector3 Lerp (Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01 (t);

        /// <summary>Arithmetic.</summary>
        public static Vector3 operator + (Vector3 a, Vector3 b) => new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
        /// <summary>Arithmetic.</summary>
        public static Vector3 operator - (Vector3 a, Vector3 b) => new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z);
        /// <summary>Arithmetic.</summary>
        public static Vector3 operator - (Vector3 a) => new Vector3 (-a.x, -a.y, -a.z);
        /// <summary>Arithmetic.</summary>
        public static Vector3 operator * (Vector3 a, float d) => new Vector3 (a.x * d, a.y * d, a.z * d);
        /// <summary>Arithmetic.</summary>
        public static Vector3 operator * (float d, Vector3 a) => a * d;
        /// <summary>Arithmetic.</summary>
        public static Vector3 operator / (Vector3 a, float d) => new Vector3 (a.x / d, a.y / d, a.z / d);

        /// <summary>"(x, y, z)".</summary>
        public override string ToString () => string.Format (CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
    }

    /// <summary>Rotation (unit quaternion); Euler angles in degrees, applied Z, X, then Y.</summary>
    public struct Quaternion {
        /// <summary>Components.</summary>
        public float x, y, z, w;

        /// <summary>From components.</summary>
        public Quaternion (float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        /// <summary>No rotation.</summary>
        public static Quaternion identity => new Quaternion (0, 0, 0, 1);

        /// <summary>Rotation of angle degrees about axis.</summary>
        public static Quaternion AngleAxis (float angle, Vector3 axis) {
            var n = axis.normalized * Mathf.Sin (angle * Mathf.Deg2Rad / 2);
            return new Quaternion (n.x, n.y, n.z, (float) Math.Cos (angle * Mathf.Deg2Rad / 2));
        }

        /// <summary>Rotation from Euler angles (degrees).</summary>
        public static Quaternion Euler (float x, float y, float z) => AngleAxis (y, Vector3.up) * AngleAxis (x, Vector3.right) * AngleAxis (z, Vector3.forward);

        /// <summary>Rotation from Euler angles (degrees).</summary>
        public static Quaternion Euler (Vector3 euler) => Euler (euler.x, euler.y, euler.z);

        /// <summary>Euler angles in degrees, each in 0..360.</summary>
        public Vector3 eulerAngles {
            get {
                float sx = Mathf.Clamp (2 * (w * x - y * z), -1, 1), ay = 0, az = 0;
                if (Math.Abs (sx) < 0.9999f) {
                    ay = Mathf.Atan2 (2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                    az = Mathf.Atan2 (2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
                } else {
                    ay = Mathf.Atan2 (2 * (w * y - x * z), 1 - 2 * (y * y + z * z));
                }
                return new Vector3 (Wrap ((float) Math.Asin (sx)), Wrap (ay), Wrap (az));
            }
        }

        static float Wrap (float radians) => (radians * Mathf.Rad2Deg % 360f + 360f) % 360f;

        /// <summary>Rotation whose forward is forward and up is near upwards.</summary>
        public static Quaternion LookRotation (Vector3 forward, Vector3 upwards) {
            var f = forward.normalized;
            if (f.sqrMagnitude < 1e-10f) { return identity; }
            var r = Vector3.Cross (upwards, f).normalized;
            if (r.sqrMagnitude < 1e-10f) { r = Vector3.Cross (Math.Abs (f.x) < 0.9f ? Vector3.right : Vector3.forward, f).normalized; }
            var u = Vector3.Cross (f, r);
            float tr = r.x + u.y + f.z, s;
            if (tr > 0) {
                s = Mathf.Sqrt (tr + 1) * 2;
                return new Quaternion ((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z) {
                s = Mathf.Sqrt (1 + r.x - u.y - f.z) * 2;
                return new Quaternion (s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z) {
                s = Mathf.Sqrt (1 + u.y - r.x - f.z) * 2;
                return new Quaternion ((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            s = Mathf.Sqrt (1 + f.z - r.x - u.y) * 2;
            return new Quaternion ((f.x + r.z) / s, (f.y + u.z) / s, s / 4, (r.y - u.x) / s);
        }

        /// <summary>Rotation whose forward is forward, up near world up.</summary>
        public static Quaternion LookRotation (Vector3 forward) => LookRotation (forward, Vector3.up);

        /// <summary>The opposite rotation.</summary>
        public static Quaternion Inverse (Quaternion q) => new Quaternion (-q.x, -q.y, -q.z, q.w);

        static float Dot (Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        static Quaternion Mix (Quaternion a, float ka, Quaternion b, float kb) =>
            new Quaternion (a.x * ka + b.x * kb, a.y * ka + b.y * kb, a.z * ka + b.z * kb, a.w * ka + b.w * kb);

        /// <summary>Normalized linear interpolation along the short way, t clamped.</summary>
        public static Quaternion Lerp (Quaternion a, Quaternion b, float t) {
            t = Mathf.Clamp01 (t);
            var q = Mix (a, 1 - t, b, Dot (a, b) < 0 ? -t : t);
            return Mix (q, 1 / Mathf.Sqrt (Dot (q, q)), q, 0);
        }

        /// <summary>Spherical interpolation along the short way, t clamped.</summary>
        public static Quaternion Slerp (Quaternion a, Quaternion b, float t) {
            t = Mathf.Clamp01 (t);
            var d = Dot (a, b);
            if (d < 0) { d = -d; b = Mix (b, -1, b, 0); }
            if (d > 0.9995f) { return Lerp (a, b, t); }
            var th = Math.Acos (d);
            return Mix (a, (float) (Math.Sin ((1 - t) * th) / Math.Sin (th)), b, (float) (Math.Sin (t * th) / Math.Sin (th)));
        }

        /// <summary>Applies b, then a.</summary>
        public static Quaternion operator * (Quaternion a, Quaternion b) => new Quaternion (
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        /// <summary>Rotates a vector.</summary>
        public static Vector3 operator * (Quaternion q, Vector3 v) {
            var u = new Vector3 (q.x, q.y, q.z);
            var t = 2f * Vector3.Cross (u, v);
            return v + q.w * t + Vector3.Cross (u, t);
        }
    }

    /// <summary>Float math helpers.</summary>
    public static class Mathf {
        /// <summary>Degrees to radians.</summary>
        public const float Deg2Rad = (float) Math.PI / 180f;
        /// <summary>Radians to degrees.</summary>
        public const float Rad2Deg = 180f / (float) Math.PI;

        /// <summary>Sine (radians).</summary>
        public static float Sin (float f) => (float) Math.Sin (f);
        /// <summary>Angle of (x, y) in radians.</summary>
        public static float Atan2 (float y, float x) => (float) Math.Atan2 (y, x);
        /// <summary>Square root.</summary>
        public static float Sqrt (float f) => (float) Math.Sqrt (f);
        /// <summary>Power.</summary>
        public static float Pow (float f, float p) => (float) Math.Pow (f, p);
        /// <summary>Smaller value.</summary>
        public static int Min (int a, int b) => Math.Min (a, b);
        /// <summary>Larger value.</summary>
        public static float Max (float a, float b) => Math.Max (a, b);
        /// <summary>Larger value.</summary>
        public static int Max (int a, int b) => Math.Max (a, b);
        /// <summary>Largest integer not above f.</summary>
        public static int FloorToInt (float f) => (int) Math.Floor (f);
        /// <summary>Smallest integer not below f.</summary>
        public static int CeilToInt (float f) => (int) Math.Ceiling (f);
        /// <summary>Clamps to min..max.</summary>
        public static float Clamp (float v, float min, float max) => v < min ? min : v > max ? max : v;
        /// <summary>Clamps to min..max.</summary>
        public static int Clamp (int v, int min, int max) => v < min ? min : v > max ? max : v;
        /// <summary>Clamps to 0..1.</summary>
        public static float Clamp01 (float v) => Clamp (v, 0f, 1f);
        /// <summary>Linear interpolation, t clamped.</summary>
        public static float Lerp (float a, float b, float t) => a + (b - a) * Clamp01 (t);

        /// <summary>Hermite interpolation, t clamped.</summary>
        public static float SmoothStep (float from, float to, float t) {
            t = Clamp01 (t);
            t = t * t * (3f - 2f * t);
            return to * t + from * (1f - t);
        }

        /// <summary>t bouncing between 0 and length.</summary>
        public static float PingPong (float t, float length) {
            t -= (float) Math.Floor (t / (length * 2)) * length * 2;
            return length - Math.Abs (t - length);
        }
    }

    /// <summary>Axis-aligned box.</summary>
    public struct Bounds {
        /// <summary>From center and size.</summary>
        public Bounds (Vector3 center, Vector3 size) { this.center = center; extents = size / 2; }

        /// <summary>Center.</summary>
        public Vector3 center { get; set; }
        /// <summary>Half size.</summary>
        public Vector3 extents { get; set; }
        /// <summary>Full size.</summary>
        public Vector3 size { get => extents * 2; set => extents = value / 2; }
        /// <summary>Lowest corner.</summary>
        public Vector3 min => center - extents;
        /// <summary>Highest corner.</summary>
        public Vector3 max => center + extents;

        /// <summary>True if the point is inside (borders included).</summary>
        public bool Contains (Vector3 p) {
            Vector3 a = min, b = max;
            return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
        }
    }

    /// <summary>RGBA color, components 0..1.</summary>
    public struct Color {
        /// <summary>Components.</summary>
        public float r, g, b, a;

        /// <summary>From components.</summary>
        public Color (float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        /// <summary>Named colors.</summary>
        public static Color white => new Color (1, 1, 1);
        /// <summary>Named colors.</summary>
        public static Color black => new Color (0, 0, 0);
        /// <summary>Named colors.</summary>
        public static Color gray => new Color (0.5f, 0.5f, 0.5f);
        /// <summary>Named colors.</summary>
        public static Color red => new Color (1, 0, 0);
        /// <summary>Named colors.</summary>
        public static Color yellow => new Color (1, 0.92156863f, 0.015686275f);
        /// <summary>Named colors.</summary>
        public static Color green => new Color (0, 1, 0);
    }

    /// <summary>Random numbers.</summary>
    public static class Random {
        static readonly System.Random Rng = new System.Random ();

        /// <summary>Float in min..max.</summary>
        public static float Range (float min, float max) => min + value * (max - min);

        /// <summary>Integer in min..max-1 (min if the range is empty).</summary>
        public static int Range (int min, int max) => max > min ? Rng.Next (min, max) : min;

        /// <summary>Float in 0..1.</summary>
        public static float value => (float) Rng.NextDouble ();

        /// <summary>Point inside the unit sphere.</summary>
        public static Vector3 insideUnitSphere {
            get {
                Vector3 v;
                do { v = new Vector3 (Range (-1f, 1f), Range (-1f, 1f), Range (-1f, 1f)); } while (v.sqrMagnitude > 1f);
                return v;
            }
        }
    }

    /// <summary>Curve through two keys, linear between them.</summary>
    public class AnimationCurve {
        float _t0, _v0, _t1, _v1;

        /// <summary>Straight line between two keys.</summary>
        public static AnimationCurve Linear (float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { _t0 = timeStart, _v0 = valueStart, _t1 = timeEnd, _v1 = valueEnd };

        /// <summary>Value at time (held flat beyond the ends).</summary>
        public float Evaluate (float time) => Mathf.Lerp (_v0, _v1, (time - _t0) / (_t1 - _t0));
    }
}
