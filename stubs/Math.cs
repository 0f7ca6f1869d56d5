// Stand-in for the script host's API (ScriptHookVDotNet v3), not the library itself: the vector
// members that the script calls.
using System;

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero => new Vector3();

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public float DistanceToSquared(Vector3 other) => Dot(this - other, this - other);
        public float DistanceTo(Vector3 other) => (float)System.Math.Sqrt(DistanceToSquared(other));

        public override string ToString() => FormattableString.Invariant($"({X}, {Y}, {Z})");
    }
}
