using System;

namespace ObreLor
{
    /// <summary>
    /// Defines the pixel format of an image. ( IPF : image pixel format )
    /// </summary>
    [Flags]
    public enum EnumImagePixelFormat
    {
        /// <summary>
        /// Binary
        /// </summary>
        IPF_BINARY,
        /// <summary>
        /// Binary inverted
        /// </summary>
        IPF_BINARY_INVERTED,
        /// <summary>
        /// Gray
        /// </summary>
        IPF_GRAYSCALED,
        /// <summary>
        /// NV21
        /// </summary>
        IPF_NV21,
        /// <summary>
        /// RGB 565
        /// </summary>
        IPF_RGB_565,
        /// <summary>
        /// RGB 555
        /// </summary>
        IPF_RGB_555,
        /// <summary>
        /// RGB 888
        /// </summary>
        IPF_RGB_888,
        /// <summary>
        /// ARGB 8888
        /// </summary>
        IPF_ARGB_8888,
        /// <summary>
        /// RGB 161616
        /// </summary>
        IPF_RGB_161616,
        /// <summary>
        /// ARGB 16161616
        /// </summary>
        IPF_ARGB_16161616
    }
}
