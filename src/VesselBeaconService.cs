using System;
using System.Collections.Generic;
using System.Numerics;
using KSA;

namespace TaldaLin.Radio
{
    /// <summary>
    /// Gives each vehicle one beacon radio, registered with RadioManager when the vehicle is first
    /// seen and moved with it on every update.
    /// </summary>
    public sealed class VesselBeaconService
    {
        private readonly Dictionary<Vehicle, VesselRadio> _radios = new();

        public void Update(Vehicle vehicle, Vector3 positionCcf)
        {
            if (!_radios.TryGetValue(vehicle, out var radio))
            {
                var rm = RadioManager.Instance;
                var id = Guid.NewGuid();
                radio = new VesselRadio(
                    id,
                    id.ToString().Substring(0, 6).ToUpperInvariant(),
                    RadioBand.VhfSat,
                    rm.Bands[RadioBand.VhfSat].CenterFrequencyHz);
                _radios.Add(vehicle, radio);
                rm.RegisterTransmitter(radio);
            }

            radio.WorldPosition = positionCcf;
        }
    }
}
