/*
 * Describes one toast image: its source, where it is placed, and how it may be cropped.
 */
using System;

namespace Quavilor.Toast
{
    public class ToastImage
    {
        public string Source { get; set; }
        public PlacementOption Placement { get; set; }
        public HintCropOption HintCrop { get; set; }
    }

    #region Enum

    public enum HintCropOption
    {
        None,

        Circle
    }

    #endregion
}
