using System;
using System.IO;
using System.Numerics;
using Brutal.ImGuiApi;
using Brutal.Numerics;
using KSA;
using TaldaLin.Radio;
using Xunit;

// The mod's managers are process-wide singletons and the GUI stand-in is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaldaLin.Tests
{
    /// <summary>
    /// The host's part for one test: a body, vehicles on it, the mod and its frames, with the log
    /// captured. Disposing puts the singletons back as the test found them.
    /// </summary>
    internal sealed class Harness : IDisposable
    {
        public readonly global::TaldaLin.TaldaLin Mod = new();
        public readonly Celestial Body = new(meanRadius: 600_000.0, rotationAngle: 0.5);

        private readonly StringWriter _log = new();
        private readonly TextWriter _stdout = Console.Out;

        public Harness()
        {
            Console.SetOut(_log);
            ImGui.EndFrame();
        }

        public string Log => _log.ToString();

        public Vehicle Vehicle(double x, double y, double z) => new(new Orbit(Body), new double3(x, y, z));

        /// <summary>Runs one frame with the given input and returns its screen.</summary>
        public string Frame(Action input = null)
        {
            input?.Invoke();
            Mod.AfterGui(0.02);
            return ImGui.EndFrame();
        }

        /// <summary>Makes the vehicle current and runs one frame.</summary>
        public string Fly(Vehicle vehicle)
        {
            Program.ControlledVehicle = vehicle;
            return Frame();
        }

        /// <summary>The vehicle's position in the body-fixed frame, as the receiver sees it.</summary>
        public Vector3 Ccf(Vehicle vehicle)
        {
            double3 p = Body.GetCci2Ccf() * vehicle.GetPositionCci();
            return new Vector3((float)p.X, (float)p.Y, (float)p.Z);
        }

        /// <summary>Turns the vehicle's +X axis (the antenna) along a CCI direction.</summary>
        public static void PointX(Vehicle vehicle, Vector3 direction)
        {
            var x = Vector3.Normalize(direction);
            var y = Vector3.Normalize(Vector3.Cross(Vector3.UnitZ, x));
            var z = Vector3.Cross(x, y);
            static double3 D(Vector3 v) => new(v.X, v.Y, v.Z);
            vehicle.Body2Cce = new double3x3(D(x), D(y), D(z));
        }

        public static int Count(string text, string part) => text.Split(part).Length - 1;

        public void Dispose()
        {
            Program.ControlledVehicle = null;
            RadioManager.Instance.SetBand(RadioBand.VhfSat);
            RadioManager.Instance.AutoPointEnabled = false;
            ImGui.EndFrame();
            Console.SetOut(_stdout);
        }
    }
}
