/*
 * Three rotation choices; only ScreenAxes has an explicit value, 0.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    public enum RotationMode
    {
        ScreenAxes = 0,
        Trackball,
        TrackballWithFeedback
    }
}
