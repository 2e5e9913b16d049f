/*
 * Names the three coordinate axes, numbered 0 to 2 for X, Y and Z.
 */
namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    public enum Axis
    {
        X = 0,
        Y = 1,
        Z = 2
    }
}
