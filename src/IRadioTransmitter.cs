using System;
using System.Numerics;

namespace TaldaLin.Radio
{
    /// <summary>
    /// Anything the receiver can hear: a beacon on a band and frequency at a position in the
    /// body-fixed frame.
    /// </summary>
    public interface IRadioTransmitter
    {
        Guid Id { get; }
        string Identifier { get; }
        RadioBand Band { get; }
        double BeaconFrequencyHz { get; }
        bool Enabled { get; }
        Vector3 WorldPosition { get; }
        float PowerWatts { get; }
    }
}
