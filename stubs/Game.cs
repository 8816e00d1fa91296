// Stand-in for the game (namespace KSA), which is not to be had here: one body, vehicles on it and
// their flight computers, only as far as the mod reads and sets them. The host program sets the
// poses, the body's rotation and the controlled vehicle; nothing here flies or simulates.
using System;
using Brutal.Numerics;

namespace KSA
{
    /// <summary>The loader's description of a mod, handed to its load method.</summary>
    public class Mod { }

    public static class Program
    {
        /// <summary>The vehicle the player controls, or null; set by the host.</summary>
        public static Vehicle ControlledVehicle { get; set; }
    }

    /// <summary>A body with a mean radius that turns about its +Z axis by RotationAngle (radians).</summary>
    public class Celestial
    {
        public double MeanRadius { get; }
        public double RotationAngle { get; set; }

        public Celestial(double meanRadius, double rotationAngle)
        {
            MeanRadius = meanRadius;
            RotationAngle = rotationAngle;
        }

        /// <summary>Inertial (CCI) to body-fixed (CCF): rotation about +Z by the rotation angle.</summary>
        public double3x3 GetCci2Ccf() => RotationZ(RotationAngle);

        /// <summary>Body-fixed (CCF) to inertial (CCI): the inverse of GetCci2Ccf.</summary>
        public double3x3 GetCcf2Cci() => RotationZ(-RotationAngle);

        private static double3x3 RotationZ(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new double3x3(new double3(c, s, 0), new double3(-s, c, 0), new double3(0, 0, 1));
        }
    }

    public class Orbit
    {
        public Celestial Parent { get; }

        public Orbit(Celestial parent)
        {
            Parent = parent;
        }
    }

    public enum FlightComputerAttitudeTrackTarget
    {
        None,
        Custom
    }

    public class FlightComputer
    {
        public double3 CustomAttitudeTarget { get; set; }
        public FlightComputerAttitudeTrackTarget AttitudeTrackTarget { get; set; }
    }

    public class Vehicle
    {
        public Orbit Orbit { get; }
        public FlightComputer FlightComputer { get; } = new();

        /// <summary>Position from the parent's centre in inertial axes (CCI); set by the host.</summary>
        public double3 PositionCci { get; set; }

        /// <summary>Attitude: body axes to the inertial frame, as columns; set by the host.</summary>
        public double3x3 Body2Cce { get; set; } =
            new(new double3(1, 0, 0), new double3(0, 1, 0), new double3(0, 0, 1));

        public Vehicle(Orbit orbit, double3 positionCci)
        {
            Orbit = orbit;
            PositionCci = positionCci;
        }

        public double3 GetPositionCci() => PositionCci;

        /// <summary>The host keeps the pose current, so there is nothing to refresh here.</summary>
        public void UpdatePerFrameData() { }

        /// <summary>Height over the parent's mean radius.</summary>
        public virtual double GetRadarAltitude()
        {
            double3 p = PositionCci;
            return Math.Sqrt(p.X * p.X + p.Y * p.Y + p.Z * p.Z) - Orbit.Parent.MeanRadius;
        }
    }
}
