using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ObreLor
{
    /*
    * <summary>
    * Panorama final result.
    * </summary>
    */
    public class PanoramaResult
    {
        /// <summary>
        /// This copies everything out of the native result. The native struct and the memory it
        /// points to may be freed once the constructor returns.
        /// </summary>
        internal PanoramaResult(DMStitcher.tagPanoramaResult tagPR)
        {
            m_barcodeNumber = tagPR.barcodeNumber;

            // When barcodeNumber is zero or negative, m_barcodes stays null rather than an empty
            // array.
            if (tagPR.barcodeNumber > 0)
            {
                IntPtr[] pArrayFromResult = new IntPtr[tagPR.barcodeNumber];

                m_barcodes = new BarcodeInfo[tagPR.barcodeNumber];

                // barcodes points to an array of barcodeNumber pointers, each to a tagBarcodeInfo.
                // The pointers are copied first, then each struct is marshalled.
                Marshal.Copy(tagPR.barcodes, pArrayFromResult, 0, tagPR.barcodeNumber);//get pointer array from pointer

                for (int i = 0; i < tagPR.barcodeNumber; i++)
                {
                    DMStitcher.tagBarcodeInfo bi = (DMStitcher.tagBarcodeInfo)Marshal.PtrToStructure(pArrayFromResult[i], typeof(DMStitcher.tagBarcodeInfo));

                    m_barcodes[i] = new BarcodeInfo(bi);
                }
            }


            m_imageNumber = tagPR.imageNumber;

            // When imageNumber is zero or negative, m_bitmaps and m_positionsInfo stay null.
            if (tagPR.imageNumber > 0)
            {
                IntPtr[] pResultImgs = new IntPtr[tagPR.imageNumber];
                IntPtr[] pPositionInfos = new IntPtr[tagPR.imageNumber];
                m_bitmaps = new Bitmap[tagPR.imageNumber];
                m_positionsInfo = new PositionInfo[tagPR.imageNumber];

                // resultImgs and positionInfoOfImgs are parallel arrays. Entry i of one matches
                // entry i of the other, and both must hold imageNumber pointers.
                Marshal.Copy(tagPR.resultImgs, pResultImgs, 0, tagPR.imageNumber);//get pointer array from pointer
                Marshal.Copy(tagPR.positionInfoOfImgs, pPositionInfos, 0, tagPR.imageNumber);//get pointer array from pointer

                for (int i = 0; i < tagPR.imageNumber; i++)
                {
                    DMStitcher.tagBitmapInfo bitmapInfoInDll = (DMStitcher.tagBitmapInfo)Marshal.PtrToStructure(pResultImgs[i], typeof(DMStitcher.tagBitmapInfo));
                    DMStitcher.tagPositionInfo positionInfoInDll = (DMStitcher.tagPositionInfo)Marshal.PtrToStructure(pPositionInfos[i], typeof(DMStitcher.tagPositionInfo));

                    DMStitcher.DMBitmap bitmapinfo = new DMStitcher.DMBitmap();
                    bitmapinfo.iHeight = bitmapInfoInDll.iHeight;
                    bitmapinfo.iWidth = bitmapInfoInDll.iWidth;
                    bitmapinfo.iBitCount = bitmapInfoInDll.iBitCount;
                    bitmapinfo.iClrUsed = bitmapInfoInDll.iClrUsed;
                    bitmapinfo.iImageSize = bitmapInfoInDll.iImageSize;
                    // An image with no data leaves m_bitmaps[i] null, but its PositionInfo is
                    // still recorded, so the two arrays keep the same length and indexing.
                    if (bitmapinfo.iImageSize > 0)
                    {
                        m_bitmaps[i] = new System.Drawing.Bitmap(bitmapinfo.iWidth, bitmapinfo.iHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                        Rectangle rect = new Rectangle(0, 0, bitmapinfo.iWidth, bitmapinfo.iHeight);
                        BitmapData bitmapData = m_bitmaps[i].LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                        // As in GetCompleteResultImage, the pixels are converted row by row into a
                        // 24bpp bitmap, whatever the native bit count and row length.
                        DMStitcher.CopyTo24bppBitmap(bitmapInfoInDll, bitmapData);
                        m_bitmaps[i].UnlockBits(bitmapData);
                    }

                    m_positionsInfo[i] = new PositionInfo(positionInfoInDll);
              
                }
            }

            m_leftBorder = tagPR.leftBorder;
            m_rightBorder = tagPR.rightBorder;
            m_upperBorder = tagPR.upperBorder;
            m_lowerBorder = tagPR.lowerBorder;

            // stitchedImgsNum and the first and last frame indexes are copied as given. This
            // constructor does not check them against imageNumber.
            m_stitchedImageNum = tagPR.stitchedImgsNum;
            m_indexOfFirstFrameInResultImg = tagPR.indexOfFirstFrameInResultImg;
            m_indexOfLastFrameInResultImg = tagPR.indexOfLastFrameInResultImg;

        }

        #region Public Properties
      
        /*
         * <summary>
         * The current barcode number.
         * </summary>
        */
        public int barcodeNumber
        {
            get
            {
                return m_barcodeNumber;
            }
        }

        /*
         * <summary>
         * The array of BarcodeInfo.
         * </summary>
        */
        public BarcodeInfo[] barcodes
        {
            get
            {
                return m_barcodes;
            }
        }

        /*
         * <summary>
         * The current image number.
         * </summary>
        */
        public int imageNumber
        {
            get
            {
                return m_imageNumber;
            }
        }

        /*
         * <summary>
         * The array of images.
         * </summary>
        */
        public Bitmap[] bitmaps
        {
            get
            {
                return m_bitmaps;
            }
        }

        /*
         * <summary>
         * The array of positionInfo.
         * </summary>
        */
        public PositionInfo[] positionsInfo
        {
            get
            {
                return m_positionsInfo;
            }
        }

        /*
         * <summary>
         * Distance of left border and left edge of bitmaps.
         * </summary>
        */
        public int leftBorder
        {
            get
            {
                return m_leftBorder;
            }
        }

        /*
         * <summary>
         * Distance of right border and left edge of bitmaps.
         * </summary>
        */
        public int rightBorder
        {
            get
            {
                return m_rightBorder;
            }
        }

        /*
         * <summary>
         * Distance of upper border and top edge of bitmaps.
         * </summary>
        */
        public int upperBorder
        {
            get
            {
                return m_upperBorder;
            }
        }

        /*
         * <summary>
         * Distance of lower border and top edge of bitmaps.
         * </summary>
        */
        public int lowerBorder
        {
            get
            {
                return m_lowerBorder;
            }
        }

        /*
         * <summary>
         * Number of images that contribute to the result bitmaps.
         * </summary>
        */
        public int stitchedImageNum
        {
            get
            {
                return m_stitchedImageNum;
            }
        }

        /*
         * <summary>
         * The first frame index of the result frames.
         * </summary>
        */
        public int indexOfFirstFrameInResultImg
        {
            get
            {
                return m_indexOfFirstFrameInResultImg;
            }
        }

        /*
         * <summary>
         * The last frame index of the result frames.
         * </summary>
        */
        public int indexOfLastFrameInResultImg
        {
            get
            {
                return m_indexOfLastFrameInResultImg;
            }
        }
        #endregion

        #region Private Members
        private int m_barcodeNumber;
        private BarcodeInfo[] m_barcodes;

        private int m_imageNumber;
        private Bitmap[] m_bitmaps;
        private PositionInfo[] m_positionsInfo;

        private int m_leftBorder;
        private int m_rightBorder;
        private int m_upperBorder;
        private int m_lowerBorder;

        private int m_stitchedImageNum;
        private int m_indexOfFirstFrameInResultImg;
        private int m_indexOfLastFrameInResultImg;

        #endregion
    }
}
