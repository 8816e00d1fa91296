/*
 * Connects the mod loader's lifecycle to the radio systems: Init forces the RadioManager singleton
 * into existence and logs its band and tuning, and AfterGui runs each frame after the GUI. When a
 * vehicle is controlled, AfterGui derives its CCF position and a pointing axis and feeds both to
 * the beacon, radio, radar, autopilot and radio-astronomy code in that order. It then updates the
 * radio manager and draws the debug and receiver windows. Without a vehicle, the receiver gets a
 * placeholder pose at the origin facing +Z before the same radio update.
 */
using System;
using Brutal.ImGuiApi;
using Brutal.Numerics;
using TaldaLin.Audio;
using TaldaLin.Radio;
using KSA;
using StarMap.API;

namespace TaldaLin;

[StarMapMod]
public class TaldaLin
{
    // Central radio + vessel manager singletons
    private readonly VesselBeaconService _vesselBeacons = new();
    /// <summary>
    /// Seconds accumulated toward the next once-per-second pointing log.
    /// </summary>
    private double _radecTimer;
    private bool _showRadarAltWindow = true;
    private bool _radarAltEnabled;

    private void LogPointingRaDec(System.Numerics.Vector3 forward)
    {
        forward = System.Numerics.Vector3.Normalize(forward);

        double x = forward.X;
        double y = forward.Y;
        double z = forward.Z;

        // Dec = asin(z), RA = atan2(y, x)
        double decRad = Math.Asin(z);
        double raRad = Math.Atan2(y, x);
        if (raRad < 0) raRad += 2 * Math.PI;

        double decDeg = decRad * 180.0 / Math.PI;
        double raDeg = raRad * 180.0 / Math.PI;
    }

    /// <summary>
    /// Converts the vehicle's CCI position into the parent body's rotating frame and returns
    /// latitude and longitude in radians plus height above the body's mean radius, packed as X, Y,
    /// Z; a point on the +X axis at mean radius gives (0, 0, 0).
    /// </summary>
    private static double3 GetGpsPosition(Vehicle vehicle)
    {
        var parent = vehicle.Orbit.Parent;

        // Transform position from Cci to Ccf (Earth-Centered Fixed)
        double3 posCcf = ((Celestial)parent).GetCci2Ccf() * vehicle.GetPositionCci();

        double x = posCcf[0];
        double y = posCcf[1];
        double z = posCcf[2];

        // Radius from planet center
        double r = Math.Sqrt(x * x + y * y + z * z);

        // Compute latitude/longitude in radians
        double lat = Math.Asin(z / r);
        double lon = Math.Atan2(y, x);

        // Altitude above the Earth surface
        double alt = r - parent.MeanRadius;

        return new double3(lat, lon, alt);
    }
   // Radar Altimeter UI
    private void DrawRadarAltimeterDebug(Vehicle rocket)
    {
        ImGuiWindowFlags flags = ImGuiWindowFlags.NoCollapse | ImGuiWindowFlags.AlwaysAutoResize | ImGuiWindowFlags.NoSavedSettings;
        // ImGui's close button clears open; storing it back hides the window from the next frame,
        // and nothing in this class sets the flag true again.
        bool open = _showRadarAltWindow;

        if (!ImGui.Begin("Pelvazo RA Debug", ref open, flags))
        {
            ImGui.End();
            _showRadarAltWindow = open;
            return;
        }

        _showRadarAltWindow = open;

        ImGui.Text("Radar Altimeter (AGL)");
        ImGui.Separator();

        ImGui.Checkbox("RA", ref _radarAltEnabled);

        if (_radarAltEnabled)
        {
            if (rocket != null)
            {
                // Radar altitude failures are shown in the window instead of escaping the
                // per-frame callback.
                try
                {
                    double agl = rocket.GetRadarAltitude();
                    ImGui.Text($"AGL: {agl:F1} m");
                }
                catch (Exception)
                {
                    ImGui.TextDisabled("AGL: <error>");
                }
            }
            else
            {
                ImGui.TextDisabled("No active vehicle");
            }
        }

        ImGui.End();
    }

    [StarMapImmediateLoad]
    public void Init(Mod definingMod)
    {
        Console.WriteLine("[TaldaLin] Init called.");

        // Force RadioManager initialization & sanity log
        var manager = RadioManager.Instance;

        // A missing VHF band is only logged; initialization carries on.
        if (!manager.Bands.TryGetValue(RadioBand.VhfSat, out _))
        {
            Console.WriteLine("[TaldaLin] ERROR: VhfSat band not found in manager.Bands");
        }

        Console.WriteLine(
            $"[TaldaLin] Init complete. Band={manager.CurrentBand}, " +
            $"tuned={manager.TunedFrequencyHz} Hz, vessels={manager.GetVesselCountForDebug()}");
    }

    [StarMapAfterGui]
    public void AfterGui(double dt)
    {
        var rm = RadioManager.Instance;

        var rocket = Program.ControlledVehicle;
        if (rocket != null)
        {
            // Refreshes the vehicle's per-frame data before its position and orientation are read
            // below.
            rocket.UpdatePerFrameData();
            var pos = GetGpsPosition(rocket);
            double lat = pos.X * 180.0 / Math.PI;
            double lon = pos.Y * 180.0 / Math.PI;

            Celestial parent = (Celestial)rocket.Orbit.Parent;
            double3 posCcf = parent.GetCci2Ccf() * rocket.GetPositionCci();
            var receiverPosCcf = new System.Numerics.Vector3(
                (float)posCcf.X,
                (float)posCcf.Y,
                (float)posCcf.Z);

            // The receiver boresight is the vehicle's body +X axis, rotated by Body2Cce and then
            // by the parent's CCI-to-CCF matrix.
            double3 mountAxisBody = new double3(1, 0, 0);

            double3 mountCce = rocket.Body2Cce * mountAxisBody;

            double3 mountCcf = parent.GetCci2Ccf() * mountCce;

            var forward = System.Numerics.Vector3.Normalize(new System.Numerics.Vector3(
                (float)mountCcf.X,
                (float)mountCcf.Y,
                (float)mountCcf.Z));

            _radecTimer += dt;
            // Resetting to zero drops any excess over one second, so the log runs at most once per
            // frame and about once per second.
            if (_radecTimer >= 1.0)
            {
                LogPointingRaDec(forward);
                _radecTimer = 0.0;
            }

            // Feed pose into radio system
            _vesselBeacons.Update(rocket, receiverPosCcf);
            // The pose is set before rm.Update below, so the radio update uses this frame's
            // position and pointing.
            rm.SetReceiverPose(receiverPosCcf, forward);
            RadarManager.Instance.SetPose(receiverPosCcf, forward);
            RadarManager.Instance.Update((float)dt);
            // === SKY TARGET AUTOPILOT ===
            ApplySkyTargetAutopilot(rocket);

            RadioAstronomyManager.Instance.Update((float)dt, parent, forward, rm.TunedFrequencyHz);
        }
        else
        {
            rm.SetReceiverPose(
                new System.Numerics.Vector3(0, 0, 0),
                new System.Numerics.Vector3(0, 0, 1));
        }

        rm.Update((float)dt);

        if (_showRadarAltWindow)
            DrawRadarAltimeterDebug(rocket);

        // Draw ImGui receiver panel
        ReceiverPanel.Instance.Draw();
    }
    /// <summary>
    /// Points the vehicle at the radio manager's sky target only when a target exists and
    /// auto-pointing is on; a direction shorter than 0.001 or a missing flight computer leaves the
    /// attitude unchanged.
    /// </summary>
    private void ApplySkyTargetAutopilot(Vehicle rocket)
    {
        var rm = RadioManager.Instance;

        if (!rm.HasSkyTarget || !rm.AutoPointEnabled)
            return;

        var target = rm.SkyTargetDirection;
        if (target.LengthSquared() < 1e-6f)
            return;

        // Convert to KSA vector
        var ksaTarget = new double3(
            target.X,
            target.Y,
            target.Z
        );

        // Feed into KSA flight computer attitude system
        var fc = rocket.FlightComputer;
        if (fc == null)
            return;

        fc.CustomAttitudeTarget = ksaTarget;
        fc.AttitudeTrackTarget = FlightComputerAttitudeTrackTarget.Custom;
    }
}
