using System.Runtime.InteropServices;

namespace ObreLor
{
    /// <summary>
    /// With Pack = 1 the layout is float, int, int, then 64 reserved characters marshalled as ANSI
    /// by default. That gives 4 + 4 + 4 + 64 = 76 bytes, which must match the native struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RunningState
    {
        /// <summary>
        /// The overlapping degree of the frame before and after stitching.
        /// </summary>
        public float overlapAreaRate;
        
        /// <summary>
        /// Overall progress, between 0-100
        /// </summary>
        public int stitchRate;
        
        /// <summary>
        /// The total decoding number of frame
        /// </summary>
        public int totalDecodeFrameCount;

        /// <summary>
        ///  Reserved bytes, occupied 64 bytes
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Reserved;
    }
}
