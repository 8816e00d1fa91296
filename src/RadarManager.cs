using System;
using System.Numerics;

namespace TaldaLin.Radio
{
    /// <summary>
    /// Singleton that is handed the craft's pose each frame. Nothing reads from the radar yet, so
    /// it keeps the pose and has no model of its own.
    /// </summary>
    public sealed class RadarManager
    {
        private static readonly Lazy<RadarManager> _lazy = new(() => new RadarManager());

        public static RadarManager Instance => _lazy.Value;

        private Vector3 _positionCcf;
        private Vector3 _forwardCcf;

        private RadarManager() { }

        public void SetPose(Vector3 positionCcf, Vector3 forwardCcf)
        {
            _positionCcf = positionCcf;
            _forwardCcf = forwardCcf;
        }

        public void Update(float deltaTime) { }
    }
}
