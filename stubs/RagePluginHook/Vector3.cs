// Stand-in for RAGE Plugin Hook's Rage.Vector3: a point in the game world, with the arithmetic the plug-in uses.
using System;

namespace Rage
{
    public struct Vector3
    {
        private static readonly Random _random = new Random();

        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        // A random point the given distance away, at the same height.
        public Vector3 Around(float distance)
        {
            double angle = _random.NextDouble() * 2 * Math.PI;
            return new Vector3(X + distance * (float)Math.Cos(angle), Y + distance * (float)Math.Sin(angle), Z);
        }

        public float DistanceTo(Vector3 other)
        {
            Vector3 d = this - other;
            return (float)Math.Sqrt(d.X * d.X + d.Y * d.Y + d.Z * d.Z);
        }

        // The game's heading of this direction: 0 is north (+Y), counting anticlockwise in degrees.
        public float ToHeading()
        {
            double heading = Math.Atan2(-X, Y) * 180 / Math.PI;
            return (float)(heading < 0 ? heading + 360 : heading);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", X, Y, Z);
        }
    }
}
