// Stand-in for the Unity engine (UnityEngine): math types. Not Unity's code; written from what the game's scripts call.
using System.Globalization;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y) => (this.x, this.y) = (x, y);

    public static float Distance(Vector2 a, Vector2 b) => Mathf.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 zero => new(0f, 0f, 0f);
    public static Vector3 one => new(1f, 1f, 1f);
    public static Vector3 up => new(0f, 1f, 0f);
    public static Vector3 down => new(0f, -1f, 0f);
    public static Vector3 forward => new(0f, 0f, 1f);
    public static Vector3 right => new(1f, 0f, 0f);

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => Mathf.Sqrt(sqrMagnitude);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    public static float Angle(Vector3 from, Vector3 to)
    {
        float d = Mathf.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
        return d < 1e-10f ? 0f : Mathf.Acos(Mathf.Clamp(Dot(from, to) / d, -1f, 1f)) * Mathf.Rad2Deg;
    }

    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    /// <summary>
    /// This compares components exactly, where Unity's == treats vectors as equal when they differ
    /// by a very small distance.
    /// </summary>
    public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public override bool Equals(object obj) => obj is Vector3 v && this == v;
    public override int GetHashCode() => System.HashCode.Combine(x, y, z);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

public struct Quaternion
{
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

    public static Quaternion identity => new(0f, 0f, 0f, 1f);

    public static Quaternion Euler(float x, float y, float z) =>
        AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

    public static Quaternion AngleAxis(float degrees, Vector3 axis)
    {
        Vector3 n = axis.normalized;
        float half = degrees * Mathf.Deg2Rad * 0.5f, s = Mathf.Sin(half);
        return new(n.x * s, n.y * s, n.z * s, Mathf.Cos(half));
    }

    public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

    public static Quaternion FromToRotation(Vector3 from, Vector3 to)
    {
        Vector3 a = from.normalized, b = to.normalized;
        float d = Vector3.Dot(a, b);
        if (d > 1f - 1e-6f)
        {
            return identity;
        }
        if (d < -1f + 1e-6f)
        {
            Vector3 axis = Vector3.Cross(a, Vector3.right);
            return AngleAxis(180f, axis.sqrMagnitude > 1e-6f ? axis : Vector3.Cross(a, Vector3.up));
        }
        Vector3 c = Vector3.Cross(a, b); // zero input: d = 0 and c = 0, so identity
        return Normalize(new(c.x, c.y, c.z, 1f + d));
    }

    private static Quaternion Normalize(Quaternion q)
    {
        float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
        return m < 1e-10f ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
    }

    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

    public static Quaternion LookRotation(Vector3 forward, Vector3 up)
    {
        Vector3 f = forward.normalized;
        if (f.sqrMagnitude < 0.5f)
        {
            return identity;
        }
        Vector3 r = Vector3.Cross(up, f);
        if (r.sqrMagnitude < 1e-8f)
        {
            r = Vector3.Cross(Mathf.Abs(f.z) < 0.9f ? Vector3.forward : Vector3.right, f);
        }
        r = r.normalized;
        Vector3 u = Vector3.Cross(f, r);
        // Rotation matrix with columns r, u, f.
        float trace = r.x + u.y + f.z, s;
        if (trace > 0f)
        {
            s = Mathf.Sqrt(trace + 1f) * 2f;
            return Normalize(new((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s));
        }
        if (r.x > u.y && r.x > f.z)
        {
            s = Mathf.Sqrt(1f + r.x - u.y - f.z) * 2f;
            return Normalize(new(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s));
        }
        if (u.y > f.z)
        {
            s = Mathf.Sqrt(1f + u.y - r.x - f.z) * 2f;
            return Normalize(new((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s));
        }
        s = Mathf.Sqrt(1f + f.z - r.x - u.y) * 2f;
        return Normalize(new((f.x + r.z) / s, (f.y + u.z) / s, 0.25f * s, (r.y - u.x) / s));
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    // v' = q v q*, expanded: v + w t + u x t with t = 2 (u x v).
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        Vector3 u = new Vector3(q.x, q.y, q.z);
        Vector3 t = Vector3.Cross(u, v) * 2f;
        return v + t * q.w + Vector3.Cross(u, t);
    }

}

public static class Mathf
{
    public const float PI = 3.14159265358979f;
    public const float Deg2Rad = PI / 180f;
    public const float Rad2Deg = 180f / PI;

    public static float Sqrt(float f) => System.MathF.Sqrt(f);
    public static float Abs(float f) => System.MathF.Abs(f);
    public static float Sin(float f) => System.MathF.Sin(f);
    public static float Cos(float f) => System.MathF.Cos(f);
    public static float Tan(float f) => System.MathF.Tan(f);
    public static float Atan(float f) => System.MathF.Atan(f);
    public static float Atan2(float y, float x) => System.MathF.Atan2(y, x);
    public static float Acos(float f) => System.MathF.Acos(f);
    public static int FloorToInt(float f) => (int)System.MathF.Floor(f);
    public static float Round(float f) => System.MathF.Round(f);
    public static float Min(float a, float b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static float Clamp(float v, float min, float max) => v < min ? min : (v > max ? max : v);
    public static float Clamp01(float v) => Clamp(v, 0f, 1f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

    private const float H = 0.70710678f;
    private static readonly int[] perm = new int[256];
    private static readonly float[] gx = { 1f, -1f, 0f, 0f, H, -H, H, -H };
    private static readonly float[] gy = { 0f, 0f, 1f, -1f, H, H, -H, -H };

    // Permutation from a fixed xorshift sequence and an (inside-out) Fisher-Yates shuffle.
    static Mathf()
    {
        uint s = 0x2545F491u;
        for (int i = 0; i < 256; i++)
        {
            s = Random.XorShift(s);
            int j = (int)(s % (uint)(i + 1));
            perm[i] = perm[j];
            perm[j] = i;
        }
    }

    private static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

    private static float Corner(long ix, long iy, float dx, float dy)
    {
        int h = perm[(perm[(int)(ix & 255)] + (int)(iy & 255)) & 255] & 7;
        return gx[h] * dx + gy[h] * dy;
    }

    public static float PerlinNoise(float x, float y)
    {
        double fx = System.Math.Floor((double)x), fy = System.Math.Floor((double)y);
        long ix = (long)fx, iy = (long)fy;
        float dx = (float)(x - fx), dy = (float)(y - fy);
        float u = Fade(dx), v = Fade(dy);
        float a = Lerp(Corner(ix, iy, dx, dy), Corner(ix + 1, iy, dx - 1f, dy), u);
        float b = Lerp(Corner(ix, iy + 1, dx, dy - 1f), Corner(ix + 1, iy + 1, dx - 1f, dy - 1f), u);
        return 0.5f + Lerp(a, b, v) * H;
    }
}

public static class Random
{
    /// <summary>
    /// The starting state is fixed, so without InitState every run draws the same sequence, while
    /// Unity seeds its generator anew on each start.
    /// </summary>
    private static uint state = 0x6C8E9CF5u;

    public static void InitState(int seed)
    {
        uint s = ((uint)seed ^ 0x6C8E9CF5u) * 0x9E3779B1u;
        state = (s ^ (s >> 15)) | 1u;
    }

    internal static uint XorShift(uint s)
    {
        s ^= s << 13;
        s ^= s >> 17;
        return s ^ (s << 5);
    }

    private static uint Next() => state = XorShift(state);

    public static int Range(int minInclusive, int maxExclusive)
    {
        if (maxExclusive <= minInclusive)
        {
            return minInclusive;
        }
        ulong span = (ulong)((long)maxExclusive - minInclusive);
        return (int)(minInclusive + (long)((Next() * span) >> 32));
    }

    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

    public static float value => (Next() >> 8) * (1f / 16777215f);
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b) => (this.r, this.g, this.b, this.a) = (r, g, b, 1f);
    public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

    public static Color white => new(1f, 1f, 1f, 1f);
    public static Color yellow => new(1f, 0.92f, 0.016f, 1f);
}
