using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ObreLor
{
    /// <summary>
    /// Wraps one native stitcher instance for its whole lifetime. Every native call goes through
    /// mStitcher, and most failures come back from the engine as integer error codes.
    /// </summary>
    public class PanoramaStitcher
    {
        private DMStitcher mStitcher;

        /// <summary>
        /// The order matters here: the DLL must be loaded before CreateInstance, because every
        /// later call on mStitcher relies on the native instance made here. The finalizer is
        /// registered only once the DLL is loaded, so a constructor that fails to load it leaves
        /// no finalizer to call into the missing engine.
        /// </summary>
        public PanoramaStitcher()
        {
            mStitcher = new DMStitcher();
            GC.SuppressFinalize(this);
            mStitcher.LoadPanoramaDll();
            GC.ReRegisterForFinalize(this);
            mStitcher.CreateInstance();
        }

        /// <summary>
        /// The finalizer calls Release, so StopPanorama and DestroyInstance also run on the
        /// finalizer thread. An explicit call to Release followed by collection reaches them a
        /// second time.
        /// </summary>
        ~PanoramaStitcher()
        {
            Release();
        }

        /*
         * <summary>
         * Init license.
         * </summary>
         * <param name="keyWin">
         * License key
         * </param>
         * <return>
         * Returns an ErrorCode. If it is DPS_SUCCESS, then the operation is successful.
         * </return>
        */
        public EnumErrorCode InitLicense(string keyWin)
        {
            // These licence methods return the native code cast to EnumErrorCode rather than
            // throwing. Callers must compare the result against DPS_SUCCESS themselves.
            int error = mStitcher.InitLicense(keyWin);

            return (EnumErrorCode)error;
        }
        /////////////////////////////////////////////////////////////////////////

        /*
         * <summary>
         * Init license from server.
         * </summary>
         * <param name="licenseServer">
         *  License server
         * </param>
         * <param name="keyWin">
         *  License key
         * </param>
         * <return>
         * Returns an ErrorCode. If it is DPS_SUCCESS, then the operation is successful.
         * </return>
        */
        public EnumErrorCode InitLicenseFromServer(string licenseServer, string keyWin)
        {
            int error = mStitcher.InitLicenseFromServer(licenseServer, keyWin);

            return (EnumErrorCode)error;
        }
        /////////////////////////////////////////////////////////////////////////

        /*
         * <summary>
         * Init license from license content.
         * </summary>
         * <param name="keyWin">
         *  License key
         * </param>
         * <param name="licenseContent">
         *  License content
         * </param>
         * <return>
         * Returns an ErrorCode. If it is DPS_SUCCESS, then the operation is successful.
         * </return>
        */
        public EnumErrorCode InitLicenseFromLicenseContent(string keyWin, string licenseContent)
        {
            int error = mStitcher.InitLicenseFromLicenseContent(keyWin, licenseContent);

            return (EnumErrorCode)error;
        }
        /////////////////////////////////////////////////////////////////////////

        /*
        * <summary>
        * Output license as a string.
        * </summary>
        * <return>
        * Returns the string of output license.
        * </return>
        */
        public string OutputLicenseToString()
        {
            // The native side allocates this string and hands it back through pstring. It must be
            // released with FreeLicenseString and not with a Marshal free method.
            IntPtr pstring = IntPtr.Zero;
            
            int error = mStitcher.OutputLicenseToString(ref pstring);

            // The text is copied into a managed string before the native buffer is freed. After
            // FreeLicenseString, pstring must not be read.
            string licenseString = Marshal.PtrToStringAnsi(pstring);

            // The buffer is freed before the error check, so it is released even when the call
            // throws below.
            mStitcher.FreeLicenseString(ref pstring);

            if (error != (int)EnumErrorCode.DPS_SUCCESS)
            {
                PanoramaException.ThrowException((EnumErrorCode)error);
            }

            return licenseString;
        }
        /////////////////////////////////////////////////////////////////////////

        /*
         * <summary>
         * Start panorama.
         * </summary>
         * <return>
         * Returns an ErrorCode. If it is DPS_SUCCESS, then the operation is successful.
         * </return>
        */
        public int StartPanoramaStitchingByFile()
        {
            // The Start and Append methods throw a PanoramaException on any non-success code, so
            // in practice their int return value is always DPS_SUCCESS.
            int error = mStitcher.StartPanoramaByFile();

            if (error != (int)EnumErrorCode.DPS_SUCCESS)
            {
                PanoramaException.ThrowException((EnumErrorCode)error);
            }

            return error;
        }

        /*
         * <summary>
         * Start panorama.
         * </summary>
         * <param name="width>   the width of the img,
         * </param>
         * <param name="height>   the height of the img,
         * </param>
         * <param name="stride>   stride of one row, it is equal to width * 3 typically
         * </param>
         * <param name="format>   the pixel format of the img
         * </param>
         * <return>
         * Returns an ErrorCode. If it is DPS_SUCCESS, then the operation is successful.
         * </return>
        */
        public int StartPanoramaStitchingByBuffer(int width, int height, int stride, EnumImagePixelFormat format)
        {
            // Per the parameter notes, stride is the number of bytes in one row. For a
            // 640-pixel-wide 3-byte-per-pixel image, that is 640 * 3 = 1920.
            int error = mStitcher.StartPanoramaByBuffer(width, height, stride, format);

            if (error != (int)EnumErrorCode.DPS_SUCCESS)
            {
                PanoramaException.ThrowException((EnumErrorCode)error);
            }

            return error;
        }

        /*
         * <summary>
         * Append new frame.
         * </summary>
         * <param name="fileName>   the file name of the img
         * </param>
         * <param name="isVistaImg>   indicate whether to return the stitched img when one frame is stitched
         * </param>
         * <return>
         * Returns an ErrorCode. If it is DPS_SUCCESS, then the operation is successful.
         * </return>
        */
        public int AppendNewFrameByFile(string fileName, int isVistaImg)
        {
            int error = mStitcher.AppendNewFrameByFile(fileName, isVistaImg);

            if (error != (int)EnumErrorCode.DPS_SUCCESS)
            {
                PanoramaException.ThrowException((EnumErrorCode)error);
            }

            return error;
        }

        /*
        * <summary>
        * Append new frame.
        * </summary>
        * <param name="pBuffer>   the buffer of the img
        * </param>
        * <param name="isVistaImg>   indicate whether to return the stitched img when one frame is stitched
        * </param>
        * <return>
        * Returns an ErrorCode. If it is DPS_SUCCESS, then the operation is successful.
        * </return>
       */
        public int AppendNewFrameByBuffer(IntPtr pBuffer, int isVistaImg)
        {
            // The buffer pointer is passed straight to native code. It must stay valid and match
            // the width, height, stride and format given to StartPanoramaStitchingByBuffer.
            int error = mStitcher.AppendNewFrameByBuffer(pBuffer, isVistaImg);

            if (error != (int)EnumErrorCode.DPS_SUCCESS)
            {
                PanoramaException.ThrowException((EnumErrorCode)error);
            }

            return error;
        }

        /*
        * <summary>
        * Wait for finish stitching.
        * </summary>
       */
        public void WaitForFinishStitching()
        {
            mStitcher.WaitForFinishStitching();
        }

        /*
         * <summary>
         * Stop panorama stitching.
         * </summary>
        */
        public void StopPanoramaStitching()
        {
            mStitcher.StopPanorama();
        }

        /*
        * <summary>
        * Get panorama results.
        * </summary>
        * <return>
        * Returns the array of panorama results.
        * </return>
       */
        public PanoramaResult[] GetFinalResults()
        {
            // This stays null when the engine returns no result array. Callers must handle a null
            // return as well as an empty array.
            PanoramaResult[] resultArray = null;
            IntPtr pResultArray = IntPtr.Zero;

            int error = mStitcher.GetFinalResults(ref pResultArray);
            if (error != (int)EnumErrorCode.DPS_SUCCESS)
            {
                PanoramaException.ThrowException((EnumErrorCode)error);
            }

            // A success code with a null pointer is treated as "no results". In that case nothing
            // is freed.
            if (pResultArray != IntPtr.Zero)
            {
                //get struct array from pointer
                DMStitcher.tagPanoramaResultArray resultArrayStruct = (DMStitcher.tagPanoramaResultArray)Marshal.PtrToStructure(pResultArray, typeof(DMStitcher.tagPanoramaResultArray));
                // The managed copy is sized from resultCount. Entries whose native pointer is null
                // stay null in the returned array.
                resultArray = new PanoramaResult[resultArrayStruct.resultCount];

                if (resultArrayStruct.resultCount != 0)
                {
                    DMStitcher.tagPanoramaResult[] PanoramaResults = new DMStitcher.tagPanoramaResult[resultArrayStruct.resultCount];

                    //get pointer array from pointer
                    IntPtr[] pArrayFromResultArray = new IntPtr[resultArrayStruct.resultCount];
                    // PanoramaResults points to resultCount pointers, one per result struct. They
                    // are copied out first so that each struct can be marshalled separately.
                    Marshal.Copy(resultArrayStruct.PanoramaResults, pArrayFromResultArray, 0, resultArrayStruct.resultCount);

                    for (int i = 0; i < resultArrayStruct.resultCount; i++)
                    {
                        if (pArrayFromResultArray[i] != IntPtr.Zero)
                        {
                            //get first struct
                            PanoramaResults[i] = (DMStitcher.tagPanoramaResult)Marshal.PtrToStructure(pArrayFromResultArray[i], typeof(DMStitcher.tagPanoramaResult));

                            // PanoramaResult copies the barcodes, positions and pixel data into
                            // managed objects. That copy must finish before FreePanoramaResults
                            // releases the native memory.
                            resultArray[i] = new PanoramaResult(PanoramaResults[i]);
                        }
                    }
                }

                // This is freed only after every result has been converted. Moving the call
                // earlier would leave the conversion reading freed memory.
                mStitcher.FreePanoramaResults(ref pResultArray);
            }

            return resultArray;

        }

        /*
         * <summary>
         * Return the panorama running state.
         * </summary>
         * <return>
         * Return RunningState struct
         * </return>
        */
        public RunningState GetRunningState()
        {
            RunningState curRunningState = new RunningState();

            // RunningState is filled in by the native call through the ref parameter. Failure
            // codes throw instead of returning a partly filled struct.
            int error = mStitcher.GetRunningState(ref curRunningState);
            if (error != (int)EnumErrorCode.DPS_SUCCESS)
            {
                PanoramaException.ThrowException((EnumErrorCode)error);
            }

            return curRunningState;

        }


        /*
        * <summary>
        * Get complete result image.
        * </summary>
        * <return>
        * Returns the complete result image.
        * </return>
       */
        public Bitmap GetCompleteResultImage(PanoramaResult panoramaResult)
        {
            Bitmap bitmap = null;
            IntPtr pBitmapInfo = IntPtr.Zero;

            int error = mStitcher.GetCompleteResultImage(panoramaResult, ref pBitmapInfo);

            if (error != (int)EnumErrorCode.DPS_SUCCESS)
            {
                PanoramaException.ThrowException((EnumErrorCode)error);
            }

            // A success code with a null pointer returns null, so no image is produced.
            if (pBitmapInfo != IntPtr.Zero)
            {
                //get struct array from pointer
                DMStitcher.tagBitmapInfo bitmapInfoInDll = (DMStitcher.tagBitmapInfo)Marshal.PtrToStructure(pBitmapInfo, typeof(DMStitcher.tagBitmapInfo));

                // Only the size fields are copied into DMBitmap. The pixels are read straight from
                // pImageData.
                DMStitcher.DMBitmap bitmapinfo = new DMStitcher.DMBitmap();
                bitmapinfo.iHeight = bitmapInfoInDll.iHeight;
                bitmapinfo.iWidth = bitmapInfoInDll.iWidth;
                bitmapinfo.iBitCount = bitmapInfoInDll.iBitCount;
                bitmapinfo.iClrUsed = bitmapInfoInDll.iClrUsed;
                bitmapinfo.iImageSize = bitmapInfoInDll.iImageSize;

                // A zero or negative iImageSize yields a null bitmap, even though the native info
                // is still freed.
                if (bitmapinfo.iImageSize > 0)
                {
                    // The target is always 24bpp RGB. The pixels are converted from iBitCount
                    // and the engine's row length, row by row, into GDI+'s 24bpp rows.
                    bitmap = new System.Drawing.Bitmap(bitmapinfo.iWidth, bitmapinfo.iHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    Rectangle rect = new Rectangle(0, 0, bitmapinfo.iWidth, bitmapinfo.iHeight);
                    BitmapData bitmapData = bitmap.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                    DMStitcher.CopyTo24bppBitmap(bitmapInfoInDll, bitmapData);
                    // UnlockBits commits the copied pixels. The Bitmap must not be used while it
                    // is still locked.
                    bitmap.UnlockBits(bitmapData);
                }
                else
                {
                    bitmap = null;
                }

                //free memory
                mStitcher.FreeDMBitmap(ref pBitmapInfo);
            }

            return bitmap;

        }

        /*
        * <summary>
        * Release resources.
        * </summary> 
        * <return>
        * No return value.
        * </return>
         */
        public void Release()
        {
            // Stitching is stopped before the instance is destroyed, so no native work is running
            // when DestroyInstance frees it.
            StopPanoramaStitching();

            mStitcher.DestroyInstance();
        }

        /*
         * <summary>
         * Init settings with a json string.
         * </summary>
         * <param name="jsonSetting">
         * The json string.
         * </param>
         * <param name="errorMessage">
         * Exception message.
         * </param>
         * <return>
         * Returns an ErrorCode. If it is DPS_SUCCESS, then the operation is successful.
         * </return>
        */
        public EnumErrorCode InitRuntimeSettingsWithString(string jsonSetting, out string errorMessage)
        {
            // The native side writes an ANSI error message into this 512-byte buffer. The size is
            // passed along so it can stay within that limit.
            int size = 512;
            IntPtr pErrorMessage = Marshal.AllocHGlobal(size);

            int error = mStitcher.InitRuntimeSettingsWithString(jsonSetting, pErrorMessage, size);
            // The message is read before FreeHGlobal. It is returned whether the call succeeded or
            // failed.
            errorMessage = Marshal.PtrToStringAnsi(pErrorMessage);
            Marshal.FreeHGlobal(pErrorMessage);

            return (EnumErrorCode)error;
        }
        /////////////////////////////////////////////////////////////////////////

        /*
         * <summary>
         * Set panorama result callback function.
         * </summary>
         * <param name="cb">
         * CB_PanoramaResults
         * </param>
         * <param name="pUser">
         * pUser
         * </param>
         * <return>
         * Returns an ErrorCode. If it is DPS_SUCCESS, then the operation is successful.
         * </return>
        */
        public EnumErrorCode SetResultCallback(CB_PanoramaResult cb, IntPtr pUser)
        {
            // The native side keeps only a function pointer to cb. The caller must hold a
            // reference to the delegate for as long as the callback is registered, or the garbage
            // collector may collect it.
            int error = mStitcher.SetResultCallback(cb, pUser);

            return (EnumErrorCode)error;
        }
        /////////////////////////////////////////////////////////////////////////

        /*
         * <summary>
         * Set panorama error code callback function.
         * </summary>
         * <param name="cb">
         * CB_PanoramaErrorCode
         * </param>
         * <param name="pUser">
         * pUser
         * </param>
         * <return>
         * Returns an ErrorCode. If it is DPS_SUCCESS, then the operation is successful.
         * </return>
        */
        public EnumErrorCode SetErrorCodeCallback(CB_PanoramaErrorCode cb, IntPtr pUser)
        {
            int error = mStitcher.SetErrorCodeCallback(cb, pUser);

            return (EnumErrorCode)error;
        }
        /////////////////////////////////////////////////////////////////////////

        /*
         * <summary>
         * Return the panorama runtime settings.
         * </summary>
         * <return>
         * Return DPS_RuntimeSettings struct
         * </return>
        */
        public DPS_RuntimeSettings GetRuntimeSettings()
        {
            DPS_RuntimeSettings panoramaRuntimeSettings = new DPS_RuntimeSettings();

            // The native call fills in the struct passed by ref. A failure throws instead of
            // returning default values.
            int error = mStitcher.GetRuntimeSettings(ref panoramaRuntimeSettings);
            if (error != (int)EnumErrorCode.DPS_SUCCESS)
            {
                PanoramaException.ThrowException((EnumErrorCode)error);
            }

            return panoramaRuntimeSettings;
        }
        /////////////////////////////////////////////////////////////////////////

        /*
         * <summary>
         * Update runtime settings.
         * </summary>
         * <param name="pSetting">
         * Input the Panorama runtime settings.
         * </param>
         * <param name="errorMsg">
         * error message
         * </param>
         * <return>
         * Returns an ErrorCode. If it is DPS_SUCCESS, then the operation is successful.
         * </return>
        */
        public EnumErrorCode UpdateRuntimeSettings(DPS_RuntimeSettings pSetting, out string errorMsg)
        {
            int size = 512;
            IntPtr pErrorMessage = Marshal.AllocHGlobal(size);

            // pSetting is passed by ref to the native call. Because it is a value copy here, the
            // caller never sees any native changes to it.
            int error = mStitcher.UpdateRuntimeSettings(ref pSetting, pErrorMessage, size);

            errorMsg = Marshal.PtrToStringAnsi(pErrorMessage);
            Marshal.FreeHGlobal(pErrorMessage);

            return (EnumErrorCode)error;
        }
        /////////////////////////////////////////////////////////////////////////

        /*
        * <summary>
        * Output settings as a string.
        * </summary>
        * <return>
        * Returns the string of output settings.
        * </return>
        */
        public string OutputSettingsToString()
        {
            IntPtr pstring = IntPtr.Zero;

            int error = mStitcher.OutputSettingsToStringPtr(ref pstring);

            // As with the licence string, the text is copied out and then freed with the matching
            // native free, before any error is thrown.
            string settingsString = Marshal.PtrToStringAnsi(pstring);

            mStitcher.FreeSettingsString(ref pstring);

            if (error != (int)EnumErrorCode.DPS_SUCCESS)
            {
                PanoramaException.ThrowException((EnumErrorCode)error);
            }

            return settingsString;
        }

        /*
        * <summary>
        * Set image segment save path.
        * </summary>
        * <param name="path">
        * Input the image segment save path.
        * </param>
        * <return>
        * Returns an ErrorCode. If it is DPS_SUCCESS, then the operation is successful.
        * </return>
        */
        public EnumErrorCode SetBlockImgSavePath(string path)
        {
            int error = mStitcher.SetBlockImgSavePath(path);
            return (EnumErrorCode)error;
        }
    }
}
