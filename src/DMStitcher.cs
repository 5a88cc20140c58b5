/*
 * Wraps a native panorama-stitching engine loaded at run time: LoadPanoramaDll loads the library,
 * and each wrapper method looks up one export by name, turns the function pointer into a typed
 * delegate and calls it. Calls pass the engine handle kept in mStitcherInstance, so the library
 * must be loaded before anything else, and an instance created before the handle means anything to
 * the engine. Results come back through a native callback (Resultcb), which copies them into
 * managed PanoramaResult objects, frees the engine's arrays and then invokes the user's callback.
 * GetCompleteResultImage goes the other way, building native structures from a managed result in
 * unmanaged memory and freeing them after the call.
 */
using System;

using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

#pragma warning disable 1591


namespace ObreLor
{
    /// <summary>
    /// Holds one loaded engine module and at most one engine handle; every wrapper throws if the
    /// module handle is still zero.
    /// </summary>
    class DMStitcher
    {
        /// <summary>
        /// Shape of the result callback the engine calls; the engine passes the address of its
        /// result-array pointer, which Resultcb reads and then hands back to the engine's free
        /// routine.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CB_PanoramaResult_Internal(ref IntPtr pResultArray, IntPtr pUser);

        #region delegate declaration

        /// <summary>
        /// Each private delegate below mirrors one engine export with the Cdecl convention; string
        /// parameters use the default ANSI marshaling, so text reaches the engine as single-byte
        /// char pointers in the system code page.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr DPS_CreateInstance();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void DPS_DestroyInstance(IntPtr pStitcher);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_InitLicense(IntPtr hSitcher, string keyWin);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_InitLicenseFromServer(IntPtr hSitcher, string keyserver, string keyWin);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_InitLicenseFromLicenseContent(IntPtr hSitcher, string keyWin, string licenseContent);

        /// <summary>
        /// The engine allocates the license text and writes its address into pBuffer; that buffer
        /// is released again through DPS_FreeLicenseString.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_OutputLicenseToString(IntPtr hBarcode, ref IntPtr pBuffer);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_FreeLicenseString(ref IntPtr pBuffer);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_StartPanoramaByFile(IntPtr hSitcher);

        /// <summary>
        /// Starts a buffer-fed session, so that every later frame passed by pointer is read with
        /// this width, height, stride and pixel format.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_StartPanoramaByBuffer(IntPtr hSitcher, int width, int height, int stride, EnumImagePixelFormat format);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_AppendNewFrameByFile(IntPtr hSitcher, string fileName, int isVistaImg);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_AppendNewFrameByBuffer(IntPtr hSitcher, IntPtr pBuffer, int isVistaImg);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void DPS_StopPanorama(IntPtr hSitcher);

        /// <summary>
        /// The engine writes the address of a tagPanoramaResultArray into pResultArray, which is
        /// later released through DPS_FreePanoramaResults.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_GetFinalResults(IntPtr hSitcher, ref IntPtr pResultArray);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void DPS_FreeDMBitmap(ref IntPtr pDMBitmap);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void DPS_FreePanoramaResults(ref IntPtr pResultArray);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void DPS_WaitForFinish(IntPtr hSitcher);

        /// <summary>
        /// error points to a caller-owned buffer of iMsgLen bytes that the engine fills with
        /// message text.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_InitRuntimeSettingsWithString(IntPtr hSitcher, string jsonSetting, IntPtr error, int iMsgLen);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_SetBlockImgSavePath(IntPtr hSitcher, string path);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_SetResultCallBack(IntPtr hSitcher, CB_PanoramaResult_Internal cbFunc, IntPtr pUser);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_SetErrorCodeCallBack(IntPtr hSitcher, CB_PanoramaErrorCode cbFunc, IntPtr pUser);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_GetRunningState(IntPtr hSitcher, IntPtr state);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_GetRuntimeSettings(IntPtr hSitcher, ref DPS_RuntimeSettings pSetting);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_UpdateRuntimeSettings(IntPtr hSitcher, ref DPS_RuntimeSettings pSetting, IntPtr error, int iMsgLen);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_OutputSettingsToStringPtr(IntPtr hSitcher, ref IntPtr pSetting);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_FreeSettingsString(ref IntPtr pSetting);

        /// <summary>
        /// pResult is a pointer to a native tagPanoramaResult, and completeImage receives an
        /// engine-allocated image pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DPS_GetCompleteResultImage(IntPtr pResult, ref IntPtr completeImage);
        #endregion

        #region struct definition

        /// <summary>
        /// Managed-side image description; its byte arrays make it unsuitable as a direct view of
        /// native memory, which is what tagBitmapInfo is for.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct DMBitmap
        {
            public int iWidth;          /* width, in pixels, of the image */
            public int iHeight;         /* height, in pixels, of the image */
            public int iBitCount;       /* number of bits per pixel */
            public int iClrUsed;        /* Number of color indexes in the color table that are actually used by the bitmap */
            public byte[] pPalette;     /* palette */
            public int iImageSize;      /* size, in bytes, of the image pointed to by the lpData member */
            public byte[] pImageData;   /* bitmap bits */
        }

        /// <summary>
        /// Native image layout with Pack = 1, so fields sit with no padding: in a 64-bit process
        /// pPalette starts at byte 16, iImageSize at 24 and pImageData at 28, 36 bytes in total.
        /// Field order and packing must match the engine's definition, or every later offset
        /// shifts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct tagBitmapInfo
        {
            public int iWidth;          /* width, in pixels, of the image */
            public int iHeight;         /* height, in pixels, of the image */
            public int iBitCount;       /* number of bits per pixel */
            public int iClrUsed;        /* Number of color indexes in the color table that are actually used by the bitmap */
            public IntPtr pPalette;     /* palette */
            public int iImageSize;      /* size, in bytes, of the image pointed to by the lpData member */
            public IntPtr pImageData;   /* bitmap bits */
        }

        /// <summary>
        /// With Pack = 1 in a 64-bit process this is 144 bytes: 80 bytes of ints and pointers, then
        /// the 64-byte Reserved block. The string and byte fields are pointers to native text, not
        /// inline data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct tagBarcodeInfo
        {
            public int barcodeFormat;
            public IntPtr barcodeFormatString;
            public int barcodeFormat_2;
            public IntPtr barcodeFormatString_2;
            public IntPtr barcodeText;
            public IntPtr barcodeBytes;
            public int barcodeBytesLength;
            public int confidence;
            public int x1;
            public int y1;
            public int x2;
            public int y2;
            public int x3;
            public int y3;
            public int x4;
            public int y4;
            /// <summary>
            /// ByValTStr with the default ANSI character set stores an inline 64-byte buffer rather
            /// than a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string Reserved;
        }

        /// <summary>
        /// One pair of frame coordinates plus a pointer to an ANSI path string;
        /// GetCompleteResultImage treats a path of three characters or more as meaning the pixels
        /// are not sent.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct tagPositionInfo
        {
            public int Xposition;
            public int Yposition;
            public IntPtr blockImgSavePath;
        }

        /// <summary>
        /// barcodes, resultImgs and positionInfoOfImgs each point to an array of pointers, one per
        /// item, not to an array of structures; barcodeNumber and imageNumber give the element
        /// counts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct tagPanoramaResult
        {
            public int barcodeNumber;
            public IntPtr barcodes;
            public int imageNumber;
            public IntPtr resultImgs;
            public IntPtr positionInfoOfImgs;
            public int leftBorder;
            public int rightBorder;
            public int upperBorder;
            public int lowerBorder;
            public int stitchedImgsNum;
            public int indexOfFirstFrameInResultImg;
            public int indexOfLastFrameInResultImg;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string Reserved;
        }

        /// <summary>
        /// PanoramaResults points to resultCount consecutive pointers, each to a tagPanoramaResult
        /// or zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct tagPanoramaResultArray
        {
            public int resultCount;
            public IntPtr PanoramaResults;
        }
        #endregion
        private enum EnumGetResultMethod
        {
            DPS_GetPanoramaResult = 0,
            DPS_GetStitchedImgAndBarcodeResults = 1
        }

        /// <summary>
        /// Engine handle from DPS_CreateInstance; it is zero until CreateInstance runs and again
        /// after DestroyInstance, and every other wrapper passes it as it stands.
        /// </summary>
        private IntPtr mStitcherInstance = IntPtr.Zero;
        /// <summary>
        /// User callbacks; Resultcb and internalerrorcb forward to these after the native call
        /// arrives.
        /// </summary>
        private CB_PanoramaResult m_resultcb = null;
        private CB_PanoramaErrorCode m_errorcb = null;
        /// <summary>
        /// The delegates handed to the engine are kept in fields so the garbage collector cannot
        /// reclaim them while the engine still holds their function pointers; replacing a field
        /// releases the previous delegate.
        /// </summary>
        private CB_PanoramaResult_Internal delResultcb;
        private CB_PanoramaErrorCode errorcbfunc;

        /// <summary>
        /// Module handle from LoadLibrary; it is the only precondition each wrapper checks.
        /// </summary>
        private IntPtr m_panoramaModule = IntPtr.Zero;
        private IntPtr m_openmpModule = IntPtr.Zero;

        /// <summary>
        /// Copies length bytes between two unmanaged addresses; used to move locked bitmap pixels
        /// into an AllocHGlobal buffer.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern void CopyMemory(IntPtr destination, IntPtr source, int length);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string strDllName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Resolves an export by its exact name in the loaded module; each wrapper calls it afresh,
        /// so a missing export is only detected when that wrapper is used.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string strProcName);

        /// <summary>
        /// Copies an engine image into a locked 24bpp bitmap, row by row. The engine's rows are
        /// iImageSize / iHeight bytes long, with iBitCount / 8 bytes a pixel: one grey byte, or
        /// B,G,R first. For example, an 8-bit image 10 pixels wide has rows of 10 or 12 bytes,
        /// and each grey byte becomes three equal bytes.
        /// </summary>
        internal static void CopyTo24bppBitmap(tagBitmapInfo image, BitmapData target)
        {
            // Row length comes from the total byte count, so engine row padding is kept; e.g.
            // iImageSize 3600 with iHeight 100 gives 36-byte rows.
            int sourceStride = image.iImageSize / image.iHeight;
            // 8 gives one byte a pixel and 24 gives three; with 32 the fourth byte of each pixel
            // is never read.
            int sourceBytes = image.iBitCount / 8;
            byte[] source = new byte[sourceStride];
            byte[] row = new byte[target.Stride];
            for (int y = 0; y < image.iHeight; y++)
            {
                // Reads one whole source row, padding included, into the reused managed buffer.
                Marshal.Copy(image.pImageData + y * sourceStride, source, 0, sourceStride);
                // Only iWidth pixels are converted, so target row bytes past iWidth * 3 are never
                // written and stay zero from the allocation.
                for (int x = 0; x < image.iWidth; x++)
                {
                    int from = x * sourceBytes;
                    row[x * 3] = source[from];
                    // For grey input all three channels take the same byte; for wider input the
                    // first three bytes are copied in order.
                    row[x * 3 + 1] = source[sourceBytes < 3 ? from : from + 1];
                    row[x * 3 + 2] = source[sourceBytes < 3 ? from : from + 2];
                }
                // Writes the full target stride, so a 10-pixel row copies 32 bytes: 30 of pixel
                // data and 2 zero padding bytes.
                Marshal.Copy(row, 0, target.Scan0 + y * target.Stride, target.Stride);
            }
        }

        /// <summary>
        /// Requires a loaded module; a second call overwrites the held handle with a new one.
        /// </summary>
        internal void CreateInstance()
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_CreateInstance");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of CreateInstance.");
            }
            DPS_CreateInstance createInstance = (DPS_CreateInstance)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_CreateInstance));
            // A zero return from the engine is stored as is, leaving later calls with a zero
            // handle.
            mStitcherInstance = createInstance();
        }

        /// <summary>
        /// Returns quietly when no instance is held, but still throws if the module was never
        /// loaded.
        /// </summary>
        internal void DestroyInstance()
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            if (mStitcherInstance == IntPtr.Zero)
            {
                return;
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_DestroyInstance");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DestroyInstance.");
            }
            DPS_DestroyInstance destroyInstance = (DPS_DestroyInstance)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_DestroyInstance));
            // A full garbage collection runs both before and after the native destroy call.
            GC.Collect();
            destroyInstance(mStitcherInstance);
            GC.Collect();
            // Clearing the handle makes a repeated DestroyInstance return early at the zero check.
            mStitcherInstance = IntPtr.Zero;
        }

        /// <summary>
        /// Must run before any other method, since they all require m_panoramaModule.
        /// </summary>
        internal void LoadPanoramaDll()
        {
            string dllfilename = "ObreLorx64.dll";
            // File.Exists resolves the bare name against the current directory, while LoadLibrary
            // searches the system DLL search order, so both must find the same file.
            if (File.Exists(dllfilename))
            {
                this.m_panoramaModule = LoadLibrary(dllfilename);
                if (m_panoramaModule == IntPtr.Zero)
                {
                    throw new Exception("Failed to load Panorama dll.");
                }
            }
            else
            {
                throw new Exception("Failed to found Panorama file.");
            }
        }

        /// <summary>
        /// The three license methods pass the held handle with key text and return the engine's
        /// status code unchanged; none of them checks that an instance exists.
        /// </summary>
        internal int InitLicense(string keyWin)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_InitLicense");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_InitLicense");
            }
            DPS_InitLicense initLicense = (DPS_InitLicense)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_InitLicense));
            return initLicense(mStitcherInstance, keyWin);
        }

        internal int InitLicenseFromServer(string licenseSever, string keyWin)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_InitLicenseFromServer");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_InitLicenseFromServer");
            }
            DPS_InitLicenseFromServer initLicenseFromServer = (DPS_InitLicenseFromServer)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_InitLicenseFromServer));
            return initLicenseFromServer(mStitcherInstance, licenseSever, keyWin);
        }

        internal int InitLicenseFromLicenseContent(string keyWin, string licenseContent)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_InitLicenseFromLicenseContent");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_InitLicenseFromLicenseContent");
            }
            DPS_InitLicenseFromLicenseContent initLicenseFromLicenseContent = (DPS_InitLicenseFromLicenseContent)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_InitLicenseFromLicenseContent));
            return initLicenseFromLicenseContent(mStitcherInstance, keyWin, licenseContent);
        }

        /// <summary>
        /// Looks up DPS_OutputLicenseToStringPtr, a name that differs from the delegate's; the
        /// buffer written to pMsg is released with FreeLicenseString.
        /// </summary>
        internal int OutputLicenseToString(ref IntPtr pMsg)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_OutputLicenseToStringPtr");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_OutputLicenseToStringPtr");
            }
            DPS_OutputLicenseToString outputLicenseToString = (DPS_OutputLicenseToString)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_OutputLicenseToString));
            return outputLicenseToString(mStitcherInstance, ref pMsg);
        }

        /// <summary>
        /// Passes pMsg by reference so the engine can update the caller's pointer when it frees the
        /// buffer.
        /// </summary>
        internal int FreeLicenseString(ref IntPtr pMsg)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_FreeLicenseString");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_FreeLicenseString");
            }
            DPS_FreeLicenseString freeLicenseString = (DPS_FreeLicenseString)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_FreeLicenseString));
            return freeLicenseString(ref pMsg);
        }

        /// <summary>
        /// The export name here is DPS_StartPanoramaStitchingByFile, not the delegate's name, so a
        /// rename must follow the string.
        /// </summary>
        internal int StartPanoramaByFile()
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_StartPanoramaStitchingByFile");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_StartPanoramaStitchingByFile");
            }
            DPS_StartPanoramaByFile startPanorama= (DPS_StartPanoramaByFile)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_StartPanoramaByFile));
            return startPanorama(mStitcherInstance);
        }

        /// <summary>
        /// Begins a buffer-fed session; frames appended later with AppendNewFrameByBuffer are read
        /// with these dimensions and format.
        /// </summary>
        internal int StartPanoramaByBuffer(int width,int height,int stride, EnumImagePixelFormat format)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_StartPanoramaStitchingByBuffer");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_StartPanoramaStitchingByBuffer");
            }
            DPS_StartPanoramaByBuffer startPanorama = (DPS_StartPanoramaByBuffer)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_StartPanoramaByBuffer));
            return startPanorama(mStitcherInstance,width,height,stride,format);
        }

        /// <summary>
        /// The file name is marshaled as ANSI text, and the status code comes back unchanged.
        /// </summary>
        internal int AppendNewFrameByFile(string fileName,int isVistaImg)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_AppendNewFrameByFile");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_AppendNewFrameByFile");
            }
            DPS_AppendNewFrameByFile appendFrame = (DPS_AppendNewFrameByFile)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_AppendNewFrameByFile));
            return appendFrame(mStitcherInstance, fileName,isVistaImg);
        }

        /// <summary>
        /// pBuffer is passed straight through, so it must hold one frame in the layout given to
        /// StartPanoramaByBuffer.
        /// </summary>
        internal int AppendNewFrameByBuffer(IntPtr pBuffer, int isVistaImg)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_AppendNewFrameByBuffer");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_AppendNewFrameByBuffer");
            }
            DPS_AppendNewFrameByBuffer appendFrame = (DPS_AppendNewFrameByBuffer)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_AppendNewFrameByBuffer));
            return appendFrame(mStitcherInstance,pBuffer, isVistaImg);
        }

        /// <summary>
        /// Looks up DPS_StopPanoramaStitching; returns no status.
        /// </summary>
        internal void StopPanorama()
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_StopPanoramaStitching");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_StopPanoramaStitching");
            }
            DPS_StopPanorama stopPanorama = (DPS_StopPanorama)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_StopPanorama));
            stopPanorama(mStitcherInstance);
        }

        /// <summary>
        /// A filled pResultArray belongs to the engine and is released with FreePanoramaResults.
        /// </summary>
        internal int GetFinalResults(ref IntPtr pResultArray)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_GetFinalResults");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_GetFinalResults.");
            }
            DPS_GetFinalResults getFinalResults = (DPS_GetFinalResults)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_GetFinalResults));
            return getFinalResults(mStitcherInstance, ref pResultArray);
        }

        /// <summary>
        /// Builds a native tagPanoramaResult in unmanaged memory from a managed PanoramaResult,
        /// asks the engine to produce the full stitched image into completeImage, then frees the
        /// built result with FreeHGlobal, the pair of the AllocHGlobal that made it. The return
        /// value is the engine's status code.
        /// </summary>
        internal int GetCompleteResultImage(PanoramaResult pResult, ref IntPtr completeImage)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_GetCompleteResultImage");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_GetCompleteResultImage.");
            }
            tagPanoramaResult inPanoramaResult = new tagPanoramaResult();
            inPanoramaResult.barcodeNumber = pResult.barcodeNumber;
            // With zero or fewer barcodes the barcodes field stays IntPtr.Zero, and the free loop
            // below never runs.
            if (pResult.barcodeNumber > 0)
            {
                tagBarcodeInfo[] tmpBarcodeInfo = new tagBarcodeInfo[pResult.barcodeNumber];
                for (int index = 0; index < pResult.barcodeNumber; index++)
                {
                    tmpBarcodeInfo[index].barcodeFormat = (int)(pResult.barcodes[index].barcodeFormat);
                    // Each string is copied into its own AllocHGlobal block, freed after the
                    // engine call.
                    tmpBarcodeInfo[index].barcodeFormatString = Marshal.StringToHGlobalAnsi(pResult.barcodes[index].barcodeFormatString);
                    tmpBarcodeInfo[index].barcodeFormat_2 = (int)(pResult.barcodes[index].barcodeFormat_2);
                    tmpBarcodeInfo[index].barcodeFormatString_2 = Marshal.StringToHGlobalAnsi(pResult.barcodes[index].barcodeFormatString_2);
                    tmpBarcodeInfo[index].barcodeText = Marshal.StringToHGlobalAnsi(pResult.barcodes[index].barcodeText);
                    // The length counts the ANSI bytes that StringToHGlobalAnsi writes, in the
                    // code page that BarcodeInfo decodes them with.
                    tmpBarcodeInfo[index].barcodeBytesLength = System.Text.Encoding.Default.GetByteCount(pResult.barcodes[index].barcodeBytes);
                    tmpBarcodeInfo[index].barcodeBytes = Marshal.StringToHGlobalAnsi(pResult.barcodes[index].barcodeBytes);
                    tmpBarcodeInfo[index].confidence = pResult.barcodes[index].confidence;
                    tmpBarcodeInfo[index].x1 = pResult.barcodes[index].x1;
                    tmpBarcodeInfo[index].y1 = pResult.barcodes[index].y1;
                    tmpBarcodeInfo[index].x2 = pResult.barcodes[index].x2;
                    tmpBarcodeInfo[index].y2 = pResult.barcodes[index].y2;
                    tmpBarcodeInfo[index].x3 = pResult.barcodes[index].x3;
                    tmpBarcodeInfo[index].y3 = pResult.barcodes[index].y3;
                    tmpBarcodeInfo[index].x4 = pResult.barcodes[index].x4;
                    tmpBarcodeInfo[index].y4 = pResult.barcodes[index].y4;
                }
                // Each barcode struct gets its own block, and the field then points to an array of
                // those block addresses, matching the pointer-array layout the engine reads.
                IntPtr[] ptrArray = new IntPtr[pResult.barcodeNumber];
                int barcodeInfoSize = Marshal.SizeOf(tmpBarcodeInfo[0]);
                for (int index = 0; index < pResult.barcodeNumber; index++)
                {
                    ptrArray[index] = Marshal.AllocHGlobal(barcodeInfoSize);
                    Marshal.StructureToPtr(tmpBarcodeInfo[index], ptrArray[index], true);
                }
                // Pointer size times count, e.g. 8 * 3 = 24 bytes for three barcodes in a 64-bit
                // process.
                inPanoramaResult.barcodes = Marshal.AllocHGlobal(Marshal.SizeOf(ptrArray[0]) * pResult.barcodeNumber);
                Marshal.Copy(ptrArray, 0, inPanoramaResult.barcodes, pResult.barcodeNumber);
            }
            inPanoramaResult.imageNumber = pResult.imageNumber;
            if (pResult.imageNumber > 0)
            {
                tagBitmapInfo[] tmpBitmapInfo = new tagBitmapInfo[pResult.imageNumber];
                tagPositionInfo[] tmpPositionInfo = new tagPositionInfo[pResult.imageNumber];
                for (int index = 0; index < pResult.imageNumber; index++)
                {

                    tmpPositionInfo[index].Xposition = pResult.positionsInfo[index].Xposition;
                    tmpPositionInfo[index].Yposition = pResult.positionsInfo[index].Yposition;
                    tmpPositionInfo[index].blockImgSavePath = Marshal.StringToHGlobalAnsi(pResult.positionsInfo[index].blockImgSavePath);
                    // Pixels are copied only when the path is shorter than three characters;
                    // otherwise the bitmap entry stays all zero, with pImageData at IntPtr.Zero.
                    // For example, an empty path sends the bitmap, and a full file path sends only
                    // the path and position.
                    if (pResult.positionsInfo[index].blockImgSavePath.Length < 3)
                    {
                        tmpBitmapInfo[index].iWidth = pResult.bitmaps[index].Width;
                        tmpBitmapInfo[index].iHeight = pResult.bitmaps[index].Height;
                        // Any pixel format other than 24bpp RGB is reported as 8 bits a pixel.
                        tmpBitmapInfo[index].iBitCount = pResult.bitmaps[index].PixelFormat == PixelFormat.Format24bppRgb ? 24 : 8;
                        tmpBitmapInfo[index].iClrUsed = 0;
                        tmpBitmapInfo[index].pPalette = IntPtr.Zero;
                        Rectangle rect = new Rectangle(0, 0, pResult.bitmaps[index].Width, pResult.bitmaps[index].Height);
                        BitmapData bmpData = pResult.bitmaps[index].LockBits(rect, ImageLockMode.ReadWrite, pResult.bitmaps[index].PixelFormat);
                        // The size includes stride padding, e.g. a 100 x 50 24bpp bitmap with
                        // stride 300 gives 15000 bytes.
                        tmpBitmapInfo[index].iImageSize = bmpData.Height * bmpData.Stride;
                        tmpBitmapInfo[index].pImageData = Marshal.AllocHGlobal(tmpBitmapInfo[index].iImageSize);
                        // The pixels are copied while the bitmap is locked, and the lock is
                        // released immediately after, so the engine reads the AllocHGlobal copy
                        // rather than the bitmap's own memory.
                        CopyMemory(tmpBitmapInfo[index].pImageData, bmpData.Scan0, tmpBitmapInfo[index].iImageSize);
                        pResult.bitmaps[index].UnlockBits(bmpData);
                    }
                }
                IntPtr[] ptrArrayBmp = new IntPtr[pResult.imageNumber];
                IntPtr[] ptrArrayPosition = new IntPtr[pResult.imageNumber];
                // Bitmap and position entries are built in parallel, one pair per image index.
                int sizeBmp = Marshal.SizeOf(tmpBitmapInfo[0]);
                int sizePositionInfo = Marshal.SizeOf(tmpPositionInfo[0]);
                for (int index = 0; index < pResult.imageNumber; index++)
                {
                    ptrArrayBmp[index] = Marshal.AllocHGlobal(sizeBmp);
                    ptrArrayPosition[index] = Marshal.AllocHGlobal(sizePositionInfo);
                    Marshal.StructureToPtr(tmpBitmapInfo[index], ptrArrayBmp[index], true);
                    Marshal.StructureToPtr(tmpPositionInfo[index], ptrArrayPosition[index], true);
                }
                // Both pointer arrays are sized for imageNumber entries; with zero images these
                // fields stay IntPtr.Zero.
                inPanoramaResult.resultImgs = Marshal.AllocHGlobal(Marshal.SizeOf(ptrArrayBmp[0]) * pResult.imageNumber);
                inPanoramaResult.positionInfoOfImgs = Marshal.AllocHGlobal(Marshal.SizeOf(ptrArrayPosition[0]) * pResult.imageNumber);
                Marshal.Copy(ptrArrayBmp, 0, inPanoramaResult.resultImgs, pResult.imageNumber);
                Marshal.Copy(ptrArrayPosition, 0, inPanoramaResult.positionInfoOfImgs, pResult.imageNumber);
            }
            inPanoramaResult.leftBorder = pResult.leftBorder;
            inPanoramaResult.rightBorder = pResult.rightBorder;
            inPanoramaResult.upperBorder = pResult.upperBorder;
            inPanoramaResult.lowerBorder = pResult.lowerBorder;
            inPanoramaResult.stitchedImgsNum = pResult.stitchedImageNum;
            inPanoramaResult.indexOfFirstFrameInResultImg = pResult.indexOfFirstFrameInResultImg;
            inPanoramaResult.indexOfLastFrameInResultImg = pResult.indexOfLastFrameInResultImg;
            // The outer result struct is marshaled last, once every nested pointer is in place.
            int sizeofResult = Marshal.SizeOf(inPanoramaResult);
            IntPtr resultPtr = Marshal.AllocHGlobal(sizeofResult);
            Marshal.StructureToPtr(inPanoramaResult, resultPtr, true);


            DPS_GetCompleteResultImage getResultImg = (DPS_GetCompleteResultImage)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_GetCompleteResultImage));
            // completeImage is written by the engine and is not released here.
            int ret = getResultImg(resultPtr, ref completeImage);

            // Every block of the built result was allocated here with AllocHGlobal, so each is
            // freed here with FreeHGlobal and not through the engine's free routine.
            for (int index = 0; index < inPanoramaResult.barcodeNumber; index++)
            {
                // Nested pointers are read back from the marshaled blocks, the same addresses
                // created above.
                IntPtr barcodePtr = Marshal.ReadIntPtr(inPanoramaResult.barcodes, index * IntPtr.Size);
                tagBarcodeInfo barcode = (tagBarcodeInfo)Marshal.PtrToStructure(barcodePtr, typeof(tagBarcodeInfo));
                Marshal.FreeHGlobal(barcode.barcodeFormatString);
                Marshal.FreeHGlobal(barcode.barcodeFormatString_2);
                Marshal.FreeHGlobal(barcode.barcodeText);
                Marshal.FreeHGlobal(barcode.barcodeBytes);
                Marshal.FreeHGlobal(barcodePtr);
            }
            for (int index = 0; index < inPanoramaResult.imageNumber; index++)
            {
                IntPtr bitmapPtr = Marshal.ReadIntPtr(inPanoramaResult.resultImgs, index * IntPtr.Size);
                IntPtr positionPtr = Marshal.ReadIntPtr(inPanoramaResult.positionInfoOfImgs, index * IntPtr.Size);
                // FreeHGlobal does nothing for IntPtr.Zero, so entries whose pixels were never
                // copied free safely.
                Marshal.FreeHGlobal(((tagBitmapInfo)Marshal.PtrToStructure(bitmapPtr, typeof(tagBitmapInfo))).pImageData);
                Marshal.FreeHGlobal(((tagPositionInfo)Marshal.PtrToStructure(positionPtr, typeof(tagPositionInfo))).blockImgSavePath);
                Marshal.FreeHGlobal(bitmapPtr);
                Marshal.FreeHGlobal(positionPtr);
            }
            // These may be IntPtr.Zero when the counts were zero, which FreeHGlobal ignores.
            Marshal.FreeHGlobal(inPanoramaResult.barcodes);
            Marshal.FreeHGlobal(inPanoramaResult.resultImgs);
            Marshal.FreeHGlobal(inPanoramaResult.positionInfoOfImgs);
            Marshal.FreeHGlobal(resultPtr);
            return ret;
        }

        /// <summary>
        /// Releases an engine-allocated image through the engine's own free routine.
        /// </summary>
        internal void FreeDMBitmap(ref IntPtr pDMBitmap)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_FreeDMBitmap");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_FreeDMBitmap.");
            }
            DPS_FreeDMBitmap freeDMBitmap = (DPS_FreeDMBitmap)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_FreeDMBitmap));
            freeDMBitmap(ref pDMBitmap);
        }

        /// <summary>
        /// Releases a result array obtained from GetFinalResults through the engine.
        /// </summary>
        internal void FreePanoramaResults(ref IntPtr pResults)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_FreePanoramaResults");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_FreePanoramaResults.");
            }
            DPS_FreePanoramaResults freePanoramaResults = (DPS_FreePanoramaResults)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_FreePanoramaResults));
            freePanoramaResults(ref pResults);
        }

        /// <summary>
        /// Blocks until the engine reports that stitching has finished; the export looked up is
        /// DPS_WaitForFinishStitching.
        /// </summary>
        internal void WaitForFinishStitching()
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_WaitForFinishStitching");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_WaitForFinishStitching");
            }
            DPS_WaitForFinish waitForFinish = (DPS_WaitForFinish)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_WaitForFinish));
            waitForFinish(mStitcherInstance);
        }

        /// <summary>
        /// pMsg must point to a buffer of at least len bytes that the engine can write its error
        /// text into.
        /// </summary>
        internal int InitRuntimeSettingsWithString(string jsonSetting, IntPtr pMsg, int len)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_InitRuntimeSettingsWithString");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_InitRuntimeSettingsWithString");
            }
            DPS_InitRuntimeSettingsWithString initRuntimeSettingsWithString = (DPS_InitRuntimeSettingsWithString)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_InitRuntimeSettingsWithString));
            return initRuntimeSettingsWithString(mStitcherInstance, jsonSetting, pMsg, len);
        }

        /// <summary>
        /// Sends an ANSI path string to the engine and returns its status code.
        /// </summary>
        internal int SetBlockImgSavePath(string path)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_SetBlockImgSavePath");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_SetBlockImgSavePath");
            }
            DPS_SetBlockImgSavePath setPath = (DPS_SetBlockImgSavePath)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_SetBlockImgSavePath));
            return setPath(mStitcherInstance, path);
        }

        /// <summary>
        /// Called by the engine through delResultcb, on whatever thread the engine uses.
        /// </summary>
        private void Resultcb(ref IntPtr pResultArray, IntPtr pUser)
        {
            // A zero array pointer means nothing to convert or free.
            if (pResultArray == IntPtr.Zero)
            {
                return;
            }
            tagPanoramaResultArray pPanoramaResultArray = (tagPanoramaResultArray)Marshal.PtrToStructure(pResultArray, typeof(tagPanoramaResultArray));
            // An empty array holds nothing for the user callback, so it is only freed through the
            // engine. No exception may leave here, as it would cross the native callback frames.
            if (pPanoramaResultArray.resultCount == 0)
            {
                FreePanoramaResults(ref pResultArray);
                return;
            }
            PanoramaResult[] results = null;
            // One native struct and one pointer for each result the engine reported.
            tagPanoramaResult[] tmpResult = new tagPanoramaResult[pPanoramaResultArray.resultCount];
            IntPtr[] ptrPanoramaResult = new IntPtr[pPanoramaResultArray.resultCount];
            // Copies resultCount pointers, e.g. 3 * 8 = 24 bytes in a 64-bit process.
            Marshal.Copy(pPanoramaResultArray.PanoramaResults, ptrPanoramaResult, 0, pPanoramaResultArray.resultCount);
            results = new PanoramaResult[pPanoramaResultArray.resultCount];
            for (int index = 0; index < pPanoramaResultArray.resultCount; index++)
            {
                // A zero entry leaves a null slot in the results array handed to the user
                // callback.
                if (ptrPanoramaResult[index] != IntPtr.Zero)
                {
                    tmpResult[index] = (tagPanoramaResult)Marshal.PtrToStructure(ptrPanoramaResult[index], typeof(tagPanoramaResult));
                    results[index] = new PanoramaResult(tmpResult[index]);
                }
            }
            // Conversion happens before this free, so every PanoramaResult is built while the
            // native data is still valid.
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_FreePanoramaResults");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_FreePanoramaResults.");
            }
            DPS_FreePanoramaResults freePanoramaResults = (DPS_FreePanoramaResults)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_FreePanoramaResults));
            freePanoramaResults(ref pResultArray);
            // Without a user callback the converted results are simply dropped after the engine
            // has freed its copy.
            if (m_resultcb != null)
            {
                m_resultcb(ref results, pUser);
            }
        }

        /// <summary>
        /// Registers Resultcb with the engine, which forwards each batch to cb together with pUser.
        /// </summary>
        internal int SetResultCallback(CB_PanoramaResult cb, IntPtr pUser)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            // The user callback is stored before the export lookup, so it stays set even when the
            // lookup throws.
            this.m_resultcb = cb;
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_SetResultCallback");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_SetResultCallback");
            }
            DPS_SetResultCallBack setCallBack = (DPS_SetResultCallBack)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_SetResultCallBack));

            // A new wrapper delegate is created and kept in delResultcb on each registration.
            delResultcb = new DMStitcher.CB_PanoramaResult_Internal(Resultcb);
            return setCallBack(mStitcherInstance, delResultcb, pUser);
        }

        /// <summary>
        /// Forwards the engine's error code to the user callback and throws when none is stored.
        /// </summary>
        private void internalerrorcb(int errorcode, IntPtr pUser)
        {
            if (m_errorcb != null)
            {
                m_errorcb(errorcode, pUser);
            }
            else
                throw new Exception("error call back");
        }
        /// <summary>
        /// Registers internalerrorcb; cb is stored first and read each time an error arrives.
        /// </summary>
        internal int SetErrorCodeCallback(CB_PanoramaErrorCode cb, IntPtr pUser)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            this.m_errorcb = cb;
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_SetErrorCodeCallback");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_SetErrorCodeCallback");
            }
            DPS_SetErrorCodeCallBack setCallBack = (DPS_SetErrorCodeCallBack)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_SetErrorCodeCallBack));

            // Kept in a field for the same reason as delResultcb.
            errorcbfunc = new CB_PanoramaErrorCode(internalerrorcb);
            return setCallBack(mStitcherInstance, errorcbfunc, pUser);
        }

        /// <summary>
        /// The caller's current state is marshaled into a temporary unmanaged block, the engine
        /// updates it, and it is read back into state before the block is freed.
        /// </summary>
        internal int GetRunningState(ref RunningState state)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_GetRunningState");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_GetRunningState");
            }
            DPS_GetRunningState getRunningState = (DPS_GetRunningState)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_GetRunningState));
            // The block size is the marshaled size of RunningState, not its managed size.
            int size = Marshal.SizeOf(state);
            IntPtr pState = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(state, pState, true);
            int ret = getRunningState(mStitcherInstance, pState);
            // Reading back happens before FreeHGlobal, since the block is invalid afterwards.
            state = (RunningState)Marshal.PtrToStructure(pState, typeof(RunningState));
            Marshal.FreeHGlobal(pState);
            return ret;
        }

        /// <summary>
        /// The settings struct is marshaled by reference, so the engine fills the caller's value
        /// directly.
        /// </summary>
        internal int GetRuntimeSettings(ref DPS_RuntimeSettings pSetting)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_GetRuntimeSettings");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_GetRuntimeSettings");
            }
            DPS_GetRuntimeSettings getSetting = (DPS_GetRuntimeSettings)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_GetRuntimeSettings));

            return getSetting(mStitcherInstance, ref pSetting);
        }

        /// <summary>
        /// error and iMsgLen describe a caller-owned buffer for the engine's error text, in the
        /// same way as for InitRuntimeSettingsWithString.
        /// </summary>
        internal int UpdateRuntimeSettings(ref DPS_RuntimeSettings pSetting, IntPtr error, int iMsgLen)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_UpdateRuntimeSettings");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_UpdateRuntimeSettings");
            }
            DPS_UpdateRuntimeSettings updateSetting = (DPS_UpdateRuntimeSettings)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_UpdateRuntimeSettings));
            return updateSetting(mStitcherInstance, ref pSetting, error, iMsgLen);
        }


        /// <summary>
        /// The engine allocates the settings text and writes its address; release it with
        /// FreeSettingsString.
        /// </summary>
        internal int OutputSettingsToStringPtr(ref IntPtr pSetting)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_OutputSettingsToStringPtr");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_OutputSettingsToStringPtr");
            }
            DPS_OutputSettingsToStringPtr outputSettingsToStringPtr = (DPS_OutputSettingsToStringPtr)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_OutputSettingsToStringPtr));
            return outputSettingsToStringPtr(mStitcherInstance, ref pSetting);
        }

        /// <summary>
        /// Takes the pointer by reference, as in FreeLicenseString, so the engine can update the
        /// caller's copy.
        /// </summary>
        internal int FreeSettingsString(ref IntPtr pSetting)
        {
            if (m_panoramaModule == IntPtr.Zero)
            {
                throw new Exception("Load Panorama dll first.");
            }
            IntPtr intPtr = GetProcAddress(m_panoramaModule, "DPS_FreeSettingsString");
            if (intPtr == IntPtr.Zero)
            {
                throw new Exception("Failed to get address of DPS_FreeSettingsString");
            }
            DPS_FreeSettingsString freeSettingsString = (DPS_FreeSettingsString)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(DPS_FreeSettingsString));
            return freeSettingsString(ref pSetting);
        }
    }
}
