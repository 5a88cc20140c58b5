using System.Runtime.InteropServices;

namespace ObreLor
{
    /// <summary>
    /// This structure defines the runtime settings for a panorama session.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DPS_RuntimeSettings
    {
        /// <summary>
        /// This member integer specifies the barcode format to be read. If multiple barcode formats need to be read, the formats can be OR ed together.
        ///more information in <see cref="EnumBarcodeFormat"/>
        ///The default value is DPS_BF_NULL, which means not to process barcode reading.
        /// </summary>
        public int barcodeFormatIds;

        /// <summary>
        /// This member integer specifies the barcode format to be read. If multiple barcode formats need to be read, the formats can be OR ed together.
        ///more information in <see cref="EnumBarcodeFormat_2"/>
        ///The default value is DPS_BF2_NULL, which means not to process barcode reading.
        /// </summary>
        public int barcodeFormatIds_2;

        /// <summary>
        /// This member specifies the functional mode of a panorama session. More information in <see cref="EnumFunctionalMode"/>
        /// The default value is DPS_FM_STANDARD.
        /// </summary>
        public int functionalMode;

        /// <summary>
        /// This member specifies the scaling ratio of preview image. It's not recommended to change this value.
        /// The default value is 0.125.
        /// It's valid under <see cref="functionalMode"/> of DPS_FM_STANDARD, DPS_FM_NORMAL_MODE and DPS_FM_OVERLAP_MODE which will offer preview image.
        /// </summary>
        public float previewImgScaleRatio;

        /// <summary>
        /// This member specifies the panoramic image scaling ratio. The narrower the panoramic image is, the less time it will take to encode when saving the image.
        /// The default value is 1.
        /// </summary>
        public float resultImgScaleRatio;

        /// <summary>
        /// This member specifies the stitching accuracy level. The lower the level is, the more memory it will consume.
        /// The default value is DPS_SAL_MEDIUM.
        /// </summary>
        public int stitchingAccuracyLevel;

        /// <summary>
        /// This member specifies whether the duplicate barcode will be kicked off. Default value is True.
        /// </summary>
        public int ifExistDuplicateCode;

        /// <summary>
        /// This member specifies the maximum thread working together to a panorama session.
        /// </summary>
        public int maxThreadNumber;

        /// <summary>
        /// This member specifies the capacity of frame cache buffer of a panorama session.
        /// </summary>
        public int frameBufferSize;

        /// <summary>
        /// This member specifies the maximum memory size(unit:M) that a panorama session can use while running.
        /// </summary>
        public int maxMemorySize;

        /// <summary>
        /// This member specifies the input source mode
        /// </summary>
        public int inputSourceMode;

        /// <summary>
        /// Specifies the scan path mode.
        /// </summary>
        public int scanPathMode;

        /// <summary>
        /// previous frame's value in this member's array is the rate of the overlap area's left\top\right\bottom accounts for the total width or height of the previous frame,
        ///The default value is 0.2,0.2,0.8,0.8, which means that the width of the overlap area accounts for 60% of the width of the entire picture.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] previousFrameOverlapRegion;

        /// <summary>
        /// next frame's value in this member's array is the rate of the overlap area's left\top\right\bottom accounts for the total width or height of the next frame,
        /// The default value is 0.2,0.2,0.8,0.8, which means that the width of the overlap area accounts for 60% of the width of the entire picture.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] nextFrameOverlapRegion;

        /// <summary>
        /// 0 - Do not check whether the square image is at the beginning .
        /// 1 - Check whether the square image is at the beginning
        /// default value is 0
        /// 
        /// For field service engineer scenario
        /// </summary>
        public int isVistaImgValid;

        /// <summary>
        /// 0 - Do not segment the panoramic image
        /// 1 - Allow segmented image 
        /// defualt value is 1
        /// </summary>
        public int ifAllowImgSegmentation;

        /// <summary>
        /// The Preview image shows the entire image.
        /// 0 - Display only part of the image
        /// 1 - Show all picture
        /// defualt value is 1
        /// </summary>
        public int previewImgCoverage;

        /// <summary>
        /// Reserved bytes for internal use.
        /// The actual length: 52 bytes , according to "Pack = 1" for byte alignment.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 52)]
        public string reserved;
    }

}
