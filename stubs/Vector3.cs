// Stand-in for the game's GTA.Math.Vector3 (ScriptHookVDotNet), not the real API.
namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 operator -(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)System.Math.Sqrt(d.X * d.X + d.Y * d.Y + d.Z * d.Z);
        }

        // The game's heading in degrees: 0 faces +Y, 90 faces -X, in [0, 360).
        public float ToHeading()
        {
            double heading = System.Math.Atan2(-X, Y) * 180.0 / System.Math.PI;
            return (float)(heading < 0 ? heading + 360.0 : heading);
        }
    }
}
