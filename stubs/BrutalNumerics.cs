// Stand-in for the engine's maths library (Brutal.Numerics), which is not to be had here: the
// vector types and the 3x3 matrix that the mod and the game stand-in use, with plain arithmetic.
namespace Brutal.Numerics
{
    public struct float2
    {
        public float X;
        public float Y;

        public float2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct float4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public float4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    public struct double3
    {
        public double X;
        public double Y;
        public double Z;

        public double3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double this[int index] => index switch
        {
            0 => X,
            1 => Y,
            2 => Z,
            _ => throw new System.IndexOutOfRangeException()
        };
    }

    /// <summary>A 3x3 matrix of doubles given by its three columns, applied to column vectors.</summary>
    public struct double3x3
    {
        public double3 C0;
        public double3 C1;
        public double3 C2;

        public double3x3(double3 c0, double3 c1, double3 c2)
        {
            C0 = c0;
            C1 = c1;
            C2 = c2;
        }

        public static double3 operator *(double3x3 m, double3 v) => new double3(
            m.C0.X * v.X + m.C1.X * v.Y + m.C2.X * v.Z,
            m.C0.Y * v.X + m.C1.Y * v.Y + m.C2.Y * v.Z,
            m.C0.Z * v.X + m.C1.Z * v.Y + m.C2.Z * v.Z);
    }
}
