using System;
using System.Numerics;

namespace TaldaLin.Radio
{
    /// <summary>
    /// Simple RA/Dec direction in CCI (celestial) coordinates.
    /// RA in degrees [0,360), Dec in degrees [-90,+90].
    /// </summary>
    public readonly struct SkyDirection
    {
        public readonly double RightAscensionRad;
        public readonly double DeclinationRad;

        public SkyDirection(double raDeg, double decDeg)
        {
            RightAscensionRad = raDeg * Math.PI / 180.0;
            DeclinationRad = decDeg * Math.PI / 180.0;
        }

        /// <summary>
        /// Convert RA/Dec into a unit vector in CCI coordinates
        /// (very standard spherical to Cartesian).
        /// </summary>
        public Vector3 ToUnitVector()
        {
            double cosDec = Math.Cos(DeclinationRad);
            double sinDec = Math.Sin(DeclinationRad);

            float x = (float)(cosDec * Math.Cos(RightAscensionRad));
            float y = (float)(cosDec * Math.Sin(RightAscensionRad));
            float z = (float)sinDec;

            // The vector is already unit length; normalising only removes float rounding.
            return Vector3.Normalize(new Vector3(x, y, z));
        }
    }
}
