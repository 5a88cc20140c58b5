/*
 * Turns engine error codes and wrapped .NET exceptions into one exception type whose Message and
 * StackTrace come from its own fields instead of the base class. A static table, built once when
 * the type is first used, maps error codes to English text; the default constructor and the Code
 * setter read it. The ThrowException overloads are the entry points: one wraps another exception,
 * one looks up text for a code, and one takes code and text as given. The Code setter is what ties
 * code and text together, so the code-only path must construct first and then assign Code.
 */
using System;

namespace ObreLor
{
    /*
    * <summary>
    * Panorama Exception.
    * </summary>
    */
    public class PanoramaException : Exception
    {
        /// <summary>
        /// Text returned by Message; it can be null when a null message reaches the two-argument
        /// constructor and Code is never set afterwards.
        /// </summary>
        private string m_strErrorString;
        /// <summary>
        /// Error code exposed by Code; DPS_SYSTEM_EXCEPTION marks an exception that wraps another
        /// .NET exception.
        /// </summary>
        private EnumErrorCode m_enumErrorCode;
        /// <summary>
        /// Trace returned by the StackTrace override; it stays empty unless copied from a wrapped
        /// exception or set through SetStackTrace, because the runtime's own trace is never
        /// consulted.
        /// </summary>
        private string m_strStackTrace;

        /// <summary>
        /// Shared by every instance and keyed by boxed EnumErrorCode values, so a lookup with a
        /// code of the same enum type matches by value.
        /// </summary>
        private static System.Collections.Hashtable m_hashError = null;

        /*
         * <summary>
         * Constructor.
         * </summary>
         */
        internal PanoramaException()
        {
            m_enumErrorCode = EnumErrorCode.DPS_SUCCESS;
            // A PanoramaException made this way starts with the success text. ThrowException then
            // calls SetException to replace it.
            m_strErrorString = (string)m_hashError[m_enumErrorCode];
            // An empty string rather than null, so StackTrace reports an empty trace for
            // exceptions built from a code.
            m_strStackTrace = "";
        }

        /*
        * <summary>
        * Constructor.
        * </summary>
        * <param name="errCode">
        * Exception error code.
        * </param>
        * <param name="errMsg">
        * Exception error message.
        * </param>
        */
        internal PanoramaException(EnumErrorCode errCode, string errMsg)
        {
            // The message is stored as given without consulting the table, so code and text can
            // disagree until Code is set.
            m_enumErrorCode = errCode;
            m_strErrorString = errMsg;
            m_strStackTrace = "";
        }
        /// <summary>
        /// Runs once, before the type is first used, so the table is filled before any constructor
        /// or the Code setter reads it.
        /// </summary>
        static PanoramaException()
        {
            if (m_hashError == null)
            {
                m_hashError = new System.Collections.Hashtable();

                // Hashtable.Add rejects a key that is already present, so each code may appear
                // only once; a repeated code would throw here and leave the type unusable.
                m_hashError.Add(EnumErrorCode.DPS_SUCCESS, "Successful.");

                m_hashError.Add(EnumErrorCode.DPSERR_UNKNOWN, "Unknown error.");
                m_hashError.Add(EnumErrorCode.DPSERR_NO_MEMORY, "Not enough memory to perform operation.");
                m_hashError.Add(EnumErrorCode.DPSERR_NULL_POINTER, "Null pointer.");
                m_hashError.Add(EnumErrorCode.DPSERR_LICENSE_INVALID, "The license is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_LICENSE_EXPIRED, "The license has expired.");
                m_hashError.Add(EnumErrorCode.DPSERR_FILE_NOT_FOUND, "The file is not found.");
                m_hashError.Add(EnumErrorCode.DPSERR_FILETYPE_NOT_SUPPORTED, "The file type is not supported.");
                m_hashError.Add(EnumErrorCode.DPSERR_BPP_NOT_SUPPORTED, "The BPP(Bits per pixel) is not supported.");
                m_hashError.Add(EnumErrorCode.DPSERR_INDEX_INVALID, "The index is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_BARCODE_FORMAT_INVALID, "The barcode format is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_CUSTOM_REGION_INVALID, "The input region value parameter is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_MAX_BARCODE_NUMBER_INVALID, "The maximum barcode number is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_IMAGE_READ_FAILED, "Failed to read the image.");
                m_hashError.Add(EnumErrorCode.DPSERR_TIFF_READ_FAILED, "Failed to read the TIFF image.");
                m_hashError.Add(EnumErrorCode.DPSERR_QR_LICENSE_INVALID, "The QR Code license is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_1D_LICENSE_INVALID, "The 1D Barcode license is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_DIB_BUFFER_INVALID, "The DIB(Device-independent bitmaps) buffer is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_PDF417_LICENSE_INVALID, "The PDF417 license is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_DATAMATRIX_LICENSE_INVALID, "The DATAMATRIX license is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_PDF_READ_FAILED, "Failed to read the PDF file.");
                m_hashError.Add(EnumErrorCode.DPSERR_PDF_DLL_MISSING, "The PDF DLL is missing.");
                m_hashError.Add(EnumErrorCode.DPSERR_PAGE_NUMBER_INVALID, "The page number is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_CUSTOM_SIZE_INVALID, "The custom size is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_CUSTOM_MODULESIZE_INVALID, "The custom module size is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_RECOGNITION_TIMEOUT, "Recognition timeout.");
                m_hashError.Add(EnumErrorCode.DPSERR_JSON_PARSE_FAILED, "Failed to parse json string.");
                m_hashError.Add(EnumErrorCode.DPSERR_JSON_TYPE_INVALID, "The value type is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_JSON_KEY_INVALID, "The key is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_JSON_VALUE_INVALID, "The value is invalid or out of range.");
                m_hashError.Add(EnumErrorCode.DPSERR_JSON_NAME_KEY_MISSING, "The mandatory key \"Name\" is missing.");
                m_hashError.Add(EnumErrorCode.DPSERR_JSON_NAME_VALUE_DUPLICATED, "The value of the key \"Name\" is duplicated.");
                m_hashError.Add(EnumErrorCode.DPSERR_TEMPLATE_NAME_INVALID, "The template name is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_JSON_NAME_REFERENCE_INVALID, "The name reference is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_PARAMETER_VALUE_INVALID, "The parameter value is invalid or out of range.");
                m_hashError.Add(EnumErrorCode.DPSERR_DOMAIN_NOT_MATCHED, "The domain of your current site does not match the domain bound in the current product key.");
                m_hashError.Add(EnumErrorCode.DPSERR_RESERVEDINFO_NOT_MATCHED, "The reserved info does not match the reserved info bound in the current product key.");
                m_hashError.Add(EnumErrorCode.DPSERR_AZTEC_LICENSE_INVALID, "The AZTEC license is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_LICENSE_DLL_MISSING, "The License DLL is missing.");
                m_hashError.Add(EnumErrorCode.DPSERR_LICENSEKEY_NOT_MATCHED, "The license key does not match the license file.");
                m_hashError.Add(EnumErrorCode.DPSERR_REQUESTED_FAILED, "Failed to request the license file.");
                m_hashError.Add(EnumErrorCode.DPSERR_LICENSE_INIT_FAILED, "Failed to init the license.");
                m_hashError.Add(EnumErrorCode.DPSERR_PATCHCODE_LICENSE_INVALID, "The Patchcode license is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_POSTALCODE_LICENSE_INVALID, "The Postal code license is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_DPM_LICENSE_INVALID, "The DPM license is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_FRAME_DECODING_THREAD_EXISTS, "The frame decoding thread is already existed.");
                m_hashError.Add(EnumErrorCode.DPSERR_STOP_DECODING_THREAD_FAILED, "Failed to stop the frame decoding thread.");
                m_hashError.Add(EnumErrorCode.DPSERR_SET_MODE_ARGUMENT_ERROR, "Failed to set mode's argument.");
                m_hashError.Add(EnumErrorCode.DPSERR_LICENSE_CONTENT_INVALID, "The license content is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_LICENSE_KEY_INVALID, "The license key is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_LICENSE_DEVICE_RUNS_OUT, "The device number in the license key runs out.");
                m_hashError.Add(EnumErrorCode.DPSERR_GET_MODE_ARGUMENT_ERROR, "Failed to get mode's argument.");
                m_hashError.Add(EnumErrorCode.DPSERR_IRT_LICENSE_INVALID, "The Intermediate Result Types license is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_MAXICODE_LICENSE_INVALID, "The Maxicode license is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_LOAD_MODULE_DLL_FAILED, "Failed to load module dll");
                m_hashError.Add(EnumErrorCode.DPSERR_GS1_DATABAR_LICENSE_INVALID, "The GS1 Databar license is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_GS1_COMPOSITE_LICENSE_INVALID, "The GS1 Composite code license is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_ERROR_CALLBACK_EXISTS, "Errorcode call-back function is already existed.");
                m_hashError.Add(EnumErrorCode.DPSERR_RESULT_CALLBACK_EXISTS, "Result call-back function is already existed.");
                m_hashError.Add(EnumErrorCode.DPSERR_INPUT_NULL_POINTER, "NULL input pointer in Panorama.");
                m_hashError.Add(EnumErrorCode.DPSERR_DBR_VERSION_INVALID, "The DBR Version is invalid.");
                m_hashError.Add(EnumErrorCode.DPSERR_PANORAMA_ALREADY_STARTED, "Panorama has been started.");
                m_hashError.Add(EnumErrorCode.DPSERR_PANORAMA_NOT_STARTED, "Panorama is not started before appending frames.");
                m_hashError.Add(EnumErrorCode.DPSERR_PANORAMA_NOT_STOP, "Panorama is not stopped before getting final results.");
                m_hashError.Add(EnumErrorCode.DPSERR_PANORAMA_STARTED_BY_FILE, "Panorama is already started by file.");
                m_hashError.Add(EnumErrorCode.DPSERR_PANORAMA_STARTED_BY_BUFFER, "Panorama is already started by buffer.");
                m_hashError.Add(EnumErrorCode.DPSERR_STITCHED_IMAGE_NOT_EXISTS, "No stitched images exist.");
                m_hashError.Add(EnumErrorCode.DPSERR_FILE_NOT_AVAILABLE, "The size of the incoming img is different from before.");
                m_hashError.Add(EnumErrorCode.DPSERR_STITCH_ALREADY_INTERRUPTTED, "The stitching is up to stop as image segmentation is not allowed by settings.");
                m_hashError.Add(EnumErrorCode.DPSERR_OVERLAP_REGION_INVALID, "The overlap region is invalid. ");
                m_hashError.Add(EnumErrorCode.DPSERR_OVERLAP_MODE_STITCH_STOPED, "The frames can not continue to be stitched in overlap mode.");
            }
        }

        /*
         * <summary>
         * Set exception.
         * </summary>
         * <param name="exp">
         * Exception class.
         * </param>
         */
        internal void SetException(Exception exp)
        {
            // With a null exp nothing changes, so the exception keeps DPS_SUCCESS and the text
            // "Successful." from the default constructor.
            if (exp != null)
            {
                // Any wrapped exception, whatever its type, is reported under this one code, with
                // its message and trace copied as text.
                m_enumErrorCode = EnumErrorCode.DPS_SYSTEM_EXCEPTION;
                m_strErrorString = exp.Message;
                m_strStackTrace = exp.StackTrace;
                // Source and HelpLink are settable base properties, so the wrapped values show
                // through the usual Exception members.
                Source = exp.Source;
                HelpLink = exp.HelpLink;
            }
        }

        /*
         * <summary>
         * Throw exception.
         * </summary>
         * <param name="exp">
         * Exception class.
         * </param>
         */
        internal static void ThrowException(Exception exp)
        {
            // The default constructor fills in the success text first, and SetException overwrites
            // code and text when exp is given.
            PanoramaException panoramaExp = new PanoramaException();

            panoramaExp.SetException(exp);

            // The original exception is not attached as InnerException; only its message, trace,
            // source and help link travel with this one.
            throw panoramaExp;
        }

        /*
         * <summary>
         * Throw exception.
         * </summary>
         * <param name="ec">
         * Error code.
         * </param>
         */
        internal static void ThrowException(EnumErrorCode ec)
        {
            // The exception starts with no text, so setting Code looks up the matching message and
            // an unmapped code falls back to "Unknown error.".
            PanoramaException panoramaExp = new PanoramaException(ec, null);
            // With a null message, a mapped code takes its table entry and an unmapped one falls
            // back to "Unknown error.".
            panoramaExp.Code = ec;

            throw panoramaExp;
        }

        /*
         * <summary>
         * Throw exception.
         * </summary>
         * <param name="ec">
         * Error code.
         * </param>
         * <param name="msg">
         * Error message.
         * </param>
         */
        internal static void ThrowException(EnumErrorCode ec, string msg)
        {
            // msg is kept exactly as given with no table lookup, so a null msg leaves Message
            // null.
            throw new PanoramaException(ec, msg);
        }

        /*
         * <summary>
         * Error Code.
         * </summary>
         */
        public EnumErrorCode Code
        {
            get
            {
                return m_enumErrorCode;
            }
            set
            {
                m_enumErrorCode = value;
                // A mapped code always overwrites the current text, even a custom one: setting
                // Code to DPSERR_FILE_NOT_FOUND on an exception carrying "disk gone" leaves "The
                // file is not found.".
                if (m_hashError.Contains(value))
                {
                    m_strErrorString = (string)m_hashError[value];
                }
                else
                {
                    // The fallback applies when the text is null or empty, as it is for an
                    // exception made by ThrowException(EnumErrorCode).
                    if (m_strErrorString == null || m_strErrorString.Length == 0)
                    {
                        // An unmapped code with existing text keeps that text; for example
                        // DPS_SYSTEM_EXCEPTION has no table entry, so setting it on a wrapped
                        // exception leaves the wrapped message untouched.
                        m_strErrorString = (string)m_hashError[EnumErrorCode.DPSERR_UNKNOWN];
                    }
                }
            }
        }

        /*
        * <summary>
        * Error message.
        * </summary>
        */
        public override string Message
        {
            get
            {
                // Overrides the base message entirely; no text from the Exception base constructor
                // is used, so a null m_strErrorString yields a null Message.
                return m_strErrorString;
            }
        }
        /// <summary>
        /// Replaces the text without changing the code, unlike the Code setter, which may also
        /// change the text.
        /// </summary>
        internal void SetMessage(string value)
        {
            m_strErrorString = value;
        }

        /*
        * <summary>
        * StackTrace message.
        * </summary>
        */
        public override string StackTrace
        {
            get
            {
                // After a throw this still returns the stored trace, not the frames the runtime
                // records for this exception.
                return m_strStackTrace;
            }
        }
        internal void SetStackTrace(string value)
        {
            // Overwrites any trace copied by SetException.
            m_strStackTrace = value;
        }
    }
}
