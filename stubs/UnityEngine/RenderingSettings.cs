// Stand-in for Unity's display and system settings (Screen, Resolution, QualitySettings, SystemInfo,
// RenderSettings, Cursor; Unity engine, not available here): plain values that keep what is set.
// There is no display: Screen starts full screen at 1920 x 1080 and lists a few common sizes.
using System.Globalization;

namespace UnityEngine {
    public struct Resolution {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0} x {1} @ {2}Hz", width, height, refreshRate); }
    }

    public static class Screen {
        static Resolution R(int w, int h) { return new Resolution { width = w, height = h, refreshRate = 60 }; }
        static readonly Resolution desktop = R(1920, 1080);
        // Smallest first, as Unity lists them; the setter is the stand-in's own, for hosts (null: these).
        static Resolution[] modes;
        public static Resolution[] resolutions {
            get { return modes != null ? (Resolution[])modes.Clone() : new[] { R(800, 600), R(1024, 768), R(1280, 720), R(1366, 768), R(1600, 900), R(1920, 1080) }; }
            set { modes = value; }
        }
        public static int width { get; private set; } = desktop.width;
        public static int height { get; private set; } = desktop.height;
        public static bool fullScreen { get; set; } = true;
        // Full screen: the screen's mode; windowed: the desktop's.
        public static Resolution currentResolution { get { return fullScreen ? R(width, height) : desktop; } }
        public static void SetResolution(int width, int height, bool fullscreen) {
            // Takes effect at once, unlike Unity, where the switch happens when the current frame
            // ends.
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
        }
    }

    public enum ShadowQuality { Disable, HardOnly, All }

    public static class QualitySettings {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static float shadowDistance { get; set; } = 150f;
    }

    // The machine's figures in MB, fixed so that runs repeat; the setters are the stand-in's own, for hosts.
    public static class SystemInfo {
        public static int systemMemorySize { get; set; } = 16384;
        public static int graphicsMemorySize { get; set; } = 4096;
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public static class RenderSettings {
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogStartDistance { get; set; } = 0f;
        public static float fogEndDistance { get; set; } = 300f;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }
}
