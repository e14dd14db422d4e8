using UnityEngine;

namespace FENVEVEX
{
    public class PHPerformance : IPerformance {
        public PHPerformance() {
        }

        override protected void ConfigFrameRate() {
            // Read from the Performance/DefaultFrameRate config entry; in Unity, -1 means the
            // platform default rate.
            Application.targetFrameRate = Config.GetInt("Performance", "DefaultFrameRate");
        }

        override protected void ConfigPostProcess() {
            // Post-processing is always on for this platform.
            postProcessActive = true;
        }
    }
}
