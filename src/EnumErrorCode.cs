namespace ObreLor
{
    /// <summary>
    /// This enumeration defines all the error codes available while the Dynamsoft Barcode Reader is running.
    /// </summary>
    public enum EnumErrorCode
    {
        /// <summary>
        /// The image cannot be read, probably because the memory is not enough or image data is error.
        /// </summary>
        DPSERR_DBR_IMAGE_READ_FAILED = -11001,
        /// <summary>
        /// Some barcode feature is not included in the license.
        /// </summary>
        DPSERR_DBR_SOME_BARCODE_LICENSE_INVALID = -11002,
        /// <summary>
        /// One or more parameters are not valid
        /// </summary>
        DPSERR_DBR_JSON_FAILED = -11003,
        /// <summary>
        /// Error callback function already exists.
        /// </summary>
        DPSERR_ERROR_CALLBACK_EXISTS = -20001,
        /// <summary>
        /// Result callback function already exists.
        /// </summary>
        DPSERR_RESULT_CALLBACK_EXISTS = -20002,
        /// <summary>
        /// The input parameter of API is null.
        /// </summary>
        DPSERR_INPUT_NULL_POINTER = -20003,
        /// <summary>
        /// The version of DBR library is not supported.
        /// </summary>
        DPSERR_DBR_VERSION_INVALID = -20004,
        /// <summary>
        /// The session is already strated.
        /// </summary>
        DPSERR_PANORAMA_ALREADY_STARTED = -20006,
        /// <summary>
        /// The session is not started.
        /// </summary>
        DPSERR_PANORAMA_NOT_STARTED = -20007,
        /// <summary>
        /// The session is not stop.
        /// </summary>
        DPSERR_PANORAMA_NOT_STOP = -20008,
        /// <summary>
        /// The session has been started by file.
        /// </summary>
        DPSERR_PANORAMA_STARTED_BY_FILE = -20009,
        /// <summary>
        /// The session has been started by buffer.
        /// </summary>
        DPSERR_PANORAMA_STARTED_BY_BUFFER = -20010,
        /// <summary>
        /// The stitched image does not exists.
        /// </summary>
        DPSERR_STITCHED_IMAGE_NOT_EXISTS = -20013,
        /// <summary>
        /// Specifies that the file is not available.
        /// </summary>
        DPSERR_FILE_NOT_AVAILABLE = -20014,
        /// <summary>
        /// Stitch has been interrupted.
        /// </summary>
        DPSERR_STITCH_ALREADY_INTERRUPTTED = -20015,
        /// <summary>
        /// VistaImage not set.
        /// </summary>
        DPSERR_VISTAIMG_NOT_SETTED = -20016,
        /// <summary>
        /// The overlap region is invalid.
        /// </summary>
        DPSERR_OVERLAP_REGION_INVALID = -20030,
        /// <summary>
        /// Stitch in overlap mode has been stoped.
        /// </summary>
        DPSERR_OVERLAP_MODE_STITCH_STOPED = -21001,

        /// <summary>
        ///  the license is not valid for use panorama.
        /// </summary>
        DBRERR_PANORAMA_LICENSE_INVALID = -10060,
        /// <summary>
        /// The DotCode license error sits between the panorama and GS1 composite license codes.
        /// Codes are grouped by range: -100xx and -110xx come from the decoder and license, -20xxx
        /// from the session, and -21001 from overlap mode. The positive values 1 and 2 are also
        /// failures, so success means only DPS_SUCCESS, not a non-negative result.
        /// </summary>
        DBRERR_DOTCODE_LICENSE_INVALID = -10061,
        /// <summary>
        ///  the license is not valid for GS1 composite.
        /// </summary>
        DPSERR_GS1_COMPOSITE_LICENSE_INVALID = -10059,
        /// <summary>
        ///  the license is not valid for GS1 DataBar.
        /// </summary>
        DPSERR_GS1_DATABAR_LICENSE_INVALID = -10058,
        /// <summary>
        ///  the license is not valid for maxicode.
        /// </summary>
        DPSERR_MAXICODE_LICENSE_INVALID = -10057,
        /// <summary>
        ///  the license is not valid for image retreatment.
        /// </summary>
        DPSERR_IRT_LICENSE_INVALID = -10056,
        /// <summary>
        /// The function called is not working under the current DBR mode.
        /// </summary>
        DPSERR_GET_MODE_ARGUMENT_ERROR = -10055,
        /// <summary>
        /// The number of devices that the license allows is used up.
        /// </summary>
        DPSERR_LICENSE_DEVICE_RUNS_OUT = -10054,
        /// <summary>
        /// The license keys cannot be downloaded.
        /// </summary>
        DPSERR_LICENSE_KEY_INVALID = -10053,
        /// <summary>
        /// The license is invaild.Or the license content failed the signature verification, or server time can't be obtained,or network or server exception,or save the license file failed etc.
        /// </summary>
        DPSERR_LICENSE_CONTENT_INVALID = -10052,
        /// <summary>
        /// The value of the mode argument is not correct. 
        /// </summary>
        DPSERR_SET_MODE_ARGUMENT_ERROR = -10051,
        /// <summary>
        /// Stop decoding thread failed
        /// </summary>
        DPSERR_STOP_DECODING_THREAD_FAILED = -10050,
        /// <summary>
        /// decoding thread exists.
        /// </summary>
        DPSERR_FRAME_DECODING_THREAD_EXISTS = -10049,
        /// <summary>
        /// The license is not valid for DPM.
        /// </summary>
        DPSERR_DPM_LICENSE_INVALID = -10048,
        /// <summary>
        /// The license is not valid for POSTALCODE
        /// </summary>
        DPSERR_POSTALCODE_LICENSE_INVALID = -10047,
        /// <summary>
        /// The license is not valid for PatchCode
        /// </summary>
        DPSERR_PATCHCODE_LICENSE_INVALID = -10046,
        /// <summary>
        /// Failed to initialize with the license key
        /// </summary>
        DPSERR_LICENSE_INIT_FAILED = -10045,
        /// <summary>
        /// Failed to request a new license online because it has reported an error. 
        /// </summary>
        DPSERR_REQUESTED_FAILED = -10044,
        /// <summary>
        /// The license key is not matched.
        /// </summary>
        DPSERR_LICENSEKEY_NOT_MATCHED = -10043,
        /// <summary>
        /// The license dll is missing.
        /// </summary>
        DPSERR_LICENSE_DLL_MISSING = -10042,
        /// <summary>
        /// The license is not valid for Aztec.
        /// </summary>
        DPSERR_AZTEC_LICENSE_INVALID = -10041,
        /// <summary>
        /// The reservedInfo is not matched.
        /// </summary>
        DPSERR_RESERVEDINFO_NOT_MATCHED = -10040,
        /// <summary>
        /// The license is locked to another domain.
        /// </summary>
        DPSERR_DOMAIN_NOT_MATCHED = -10039,
        /// <summary>
        /// TerminateSetting failed.You can only input JSON names, instead of the JSON keys, as the references.
        /// </summary>
        DPSERR_PARAMETER_VALUE_INVALID = -10038,
        /// <summary>
        ///  InitSetting failed. The reference name with a "#" prefix references another sub template. You need to remove the sub template name or change the name.
        /// </summary>
        DPSERR_JSON_NAME_REFERENCE_INVALID = -10037,
        /// <summary>
        /// Template Name provided is either Null or empty or contains an invalid character
        /// </summary>
        DPSERR_TEMPLATE_NAME_INVALID = -10036,
        /// <summary>
        /// The JSON key name duplicates with the value of a "Name" key. You need to remove the "Name" key or change the key value.
        /// </summary>
        DPSERR_JSON_NAME_VALUE_DUPLICATED = -10035,
        /// <summary>
        /// When you are only using JSON templates of sub types, the name must be specified. This error occurs when the name is absent.
        /// </summary>
        DPSERR_JSON_NAME_KEY_MISSING = -10034,
        /// <summary>
        /// The JSON value is invalid. You probably assign a wrong value to a setting parameter or its sub parameter.
        /// </summary>
        DPSERR_JSON_VALUE_INVALID = -10033,
        /// <summary>
        /// The JSON key is invalid.
        /// </summary>
        DPSERR_JSON_KEY_INVALID = -10032,
        /// <summary>
        /// The JSON type is invalid.
        /// </summary>
        DPSERR_JSON_TYPE_INVALID = -10031,
        /// <summary>
        /// The JSON string is invalid. Some key does not exist or its value does not follow the specification.
        /// </summary>
        DPSERR_JSON_PARSE_FAILED = -10030,
        /// <summary>
        /// The barcode recognition process is failed due to timeout.
        /// </summary>
        DPSERR_RECOGNITION_TIMEOUT = -10026,
        /// <summary>
        /// The module size of a custom barcode is invalid.
        /// </summary>
        DPSERR_CUSTOM_MODULESIZE_INVALID = -10025,
        /// <summary>
        /// The size of a custom barcode image is invalid.
        /// </summary>
        DPSERR_CUSTOM_SIZE_INVALID = -10024,
        /// <summary>
        /// The page number is not valid. Valid value is LTEQ the total page number in a PDF/TIFF.
        /// </summary>
        DPSERR_PAGE_NUMBER_INVALID = -10023,
        /// <summary>
        /// The PDF Rasterizer module dynamsoftpdfrasterizer*.dll running PDF or TIFF images is not found.
        /// </summary>
        DPSERR_PDF_DLL_MISSING = -10022,
        /// <summary>
        /// Failed to read a PDF file.
        /// </summary>
        DPSERR_PDF_READ_FAILED = -10021,
        /// <summary>
        /// The license is not valid for DataMatrix.
        /// </summary>
        DPSERR_DATAMATRIX_LICENSE_INVALID = -10020,
        /// <summary>
        /// The license is not valid for PDF417.
        /// </summary>
        DPSERR_PDF417_LICENSE_INVALID = -10019,
        /// <summary>
        /// The bitmap buffer is invalid.
        /// </summary>
        DPSERR_DIB_BUFFER_INVALID = -10018,
        /// <summary>
        /// The license is not valid for linear code (1D barcode).
        /// </summary>
        DPSERR_1D_LICENSE_INVALID = -10017,
        /// <summary>
        /// The license is not valid for QR Code.
        /// </summary>
        DPSERR_QR_LICENSE_INVALID = -10016,
        /// <summary>
        /// Failed to read a TIFF file.
        /// </summary>
        DPSERR_TIFF_READ_FAILED = -10013,
        /// <summary>
        /// Cannot read the image data. Probably it is corrupt or its format is not supported.
        /// </summary>
        DPSERR_IMAGE_READ_FAILED = -10012,
        /// <summary>
        /// The value of maximum barcode number is invalid.
        /// </summary>
        DPSERR_MAX_BARCODE_NUMBER_INVALID = -10011,
        /// <summary>
        /// The region of interest (ROI) is invalid.
        /// </summary>
        DPSERR_CUSTOM_REGION_INVALID = -10010,
        /// <summary>
        /// The barcode format type is invalid.
        /// </summary>
        DPSERR_BARCODE_FORMAT_INVALID = -10009,
        /// <summary>
        /// Index is invalid.
        /// </summary>
        DPSERR_INDEX_INVALID = -10008,
        /// <summary>
        /// The specified bit depth of the output image buffer is not supported.
        /// </summary>
        DPSERR_BPP_NOT_SUPPORTED = -10007,
        /// <summary>
        /// The image file type is not supported.
        /// </summary>
        DPSERR_FILETYPE_NOT_SUPPORTED = -10006,
        /// <summary>
        /// The specified image file is not found.
        /// </summary>
        DPSERR_FILE_NOT_FOUND = -10005,
        /// <summary>
        /// The license expired.
        /// </summary>
        DPSERR_LICENSE_EXPIRED = -10004,
        /// <summary>
        /// The license is invalid.
        /// </summary>
        DPSERR_LICENSE_INVALID = -10003,
        /// <summary>
        /// Null pointer detected.
        /// </summary>
        DPSERR_NULL_POINTER = -10002,
        /// <summary>
        /// Memory is not enough.
        /// </summary>
        DPSERR_NO_MEMORY = -10001,
        /// <summary>
        /// Reason unknown.
        /// </summary>
        DPSERR_UNKNOWN = -10000,
        /// <summary>
        /// The function executes successfully.
        /// </summary>
        DPS_SUCCESS = 0,
        /// <summary>
        /// The project is not started, session exists but the init has not been completed.
        /// </summary>
        DPS_SYSTEM_EXCEPTION = 1,
        /// <summary>
        /// Failed to load the module dll.
        /// </summary>
        DPSERR_LOAD_MODULE_DLL_FAILED = 2
    }
}
