/*
 * Builds an RA/Dec reference grid as short straight segments and hands every segment to a
 * caller-supplied callback, so the class renders nothing itself and keeps no state. DrawRaDecGrid
 * checks its inputs, then traces five declination circles and twelve meridians. Each traced point
 * comes from GetWorldDirectionFromRaDec, which turns RA/Dec into a CCI unit vector with
 * SkyDirection and rotates it into the body's CCF frame before it is scaled to the sphere radius.
 * Points are therefore relative to the body's center, in CCF axes.
 */
using System;
using System.Numerics;
using KSA;

namespace TaldaLin.Radio
{
    /// <summary>
    /// Draws a simple celestial RA/DEC grid, converted from CCI into the body's CCF frame.
    /// </summary>
    internal static class CelestialGridHelper
    {
        // Generic callback the caller can implement with Brutal's debug line API.
        public delegate void LineDrawer(Vector3 from, Vector3 to, uint color);

        /// <summary>
        /// Draws declination circles and right-ascension meridians on a sphere of the given radius.
        /// </summary>
        /// <param name="body">The parent body from RF setup.</param>
        public static void DrawRaDecGrid(Celestial body, float radiusMeters,
     LineDrawer drawLine)
        {
            // Any invalid input draws nothing instead of throwing; a zero or negative radius would
            // collapse every point onto the center or mirror it through the center.
            if (body == null) return;
            if (radiusMeters <= 0f) return;
            if (drawLine == null) return;

            // 5 latitude circles
            DrawDeclinationCircle(body, 0f, radiusMeters, 0x66FFAA00, drawLine);  // equator
            DrawDeclinationCircle(body, 30f, radiusMeters, 0x66FFAA00, drawLine);
            DrawDeclinationCircle(body, -30f, radiusMeters, 0x66FFAA00, drawLine);
            DrawDeclinationCircle(body, 60f, radiusMeters, 0x66FFAA00, drawLine);
            DrawDeclinationCircle(body, -60f, radiusMeters, 0x66FFAA00, drawLine);

            // 12 longitude lines
            for (int raDeg = 0; raDeg < 360; raDeg += 30)
            {
                // raDeg takes 0, 30, ..., 330, giving twelve meridians; 360 is left out because it
                // would redraw the 0 meridian.
                DrawRightAscensionMeridian(body, raDeg, radiusMeters, 0x55FFFFFF, drawLine);
            }
        }
        private static void DrawDeclinationCircle(
    Celestial body,
    float decDeg,
    float radiusMeters,
    uint color,
    LineDrawer drawLine)
        {
            Vector3 prev = Vector3.Zero;
            bool havePrev = false;

            // 0..360 deg RA, coarse segments
            for (int raInt = 0; raInt <= 180; raInt++)
            {
                float raDeg = raInt * 2f; // 2° steps
                Vector3 worldDir = GetWorldDirectionFromRaDec(body, raDeg, decDeg);
                Vector3 p = worldDir * radiusMeters;

                // The first sample only seeds prev; segments are emitted from the second sample
                // on.
                if (havePrev)
                    drawLine(prev, p, color);

                prev = p;
                havePrev = true;
            }
        }

        private static void DrawRightAscensionMeridian(
            Celestial body,
            float raDeg,
            float radiusMeters,
            uint color,
            LineDrawer drawLine)
        {
            Vector3 prev = Vector3.Zero;
            bool havePrev = false;

            // -90..+90 deg Dec
            for (int decInt = -90; decInt <= 90; decInt++)
            {
                float decDeg = decInt;
                Vector3 worldDir = GetWorldDirectionFromRaDec(body, raDeg, decDeg);
                Vector3 p = worldDir * radiusMeters;

                if (havePrev)
                    drawLine(prev, p, color);

                prev = p;
                havePrev = true;
            }
        }

        private static Vector3 GetWorldDirectionFromRaDec(
    Celestial body,
    double raDeg,
    double decDeg)
        {
            var sky = new SkyDirection(raDeg, decDeg);
            Vector3 celestialCci = sky.ToUnitVector();

            var celestialCciD = new Brutal.Numerics.double3(
                celestialCci.X,
                celestialCci.Y,
                celestialCci.Z);

            // The CCI direction is widened to double for the body's CCI-to-CCF rotation, then
            // narrowed back to float for drawing.
            var worldCcfD = body.GetCci2Ccf() * celestialCciD;

            Vector3 worldDir = new Vector3(
                (float)worldCcfD.X,
                (float)worldCcfD.Y,
                (float)worldCcfD.Z);

            // A result shorter than 0.001 cannot be normalized meaningfully, so +Z is returned
            // instead of a NaN vector.
            if (worldDir.LengthSquared() < 1e-6f)
                return Vector3.UnitZ;

            return Vector3.Normalize(worldDir);
        }
    }
}
