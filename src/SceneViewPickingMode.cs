/*
 * Flags for when picking runs; powers of two, so modes combine.
 */
using System;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    [Flags]
    public enum SceneViewPickingMode
    {
        OnMouseDown     = 1,
        OnMouseMove     = 2,
        OnMouseUp       = 4
    }
}
