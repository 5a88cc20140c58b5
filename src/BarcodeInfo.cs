using System.Text;
using System.Runtime.InteropServices;

namespace ObreLor
{
    /*
    * <summary>
    * Barcode information.
    * </summary>
    */
    public class BarcodeInfo
    {
        /// <summary>
        /// Each char* field is copied into a managed string right away, because the native memory
        /// is freed once the enclosing result has been converted.
        /// </summary>
        internal BarcodeInfo(DMStitcher.tagBarcodeInfo tagBI)
        {
            m_barcodeText = Marshal.PtrToStringAnsi(tagBI.barcodeText);

            // barcodeBytesLength bytes are copied. A length of zero gives an empty array and an
            // empty string.
            byte[] array = new byte[tagBI.barcodeBytesLength];
            Marshal.Copy(tagBI.barcodeBytes, array, 0, tagBI.barcodeBytesLength);
            // The bytes are decoded with the system default code page, not UTF-8. Non-ASCII
            // data may therefore decode differently on different machines.
            m_barcodeBytes = Encoding.Default.GetString(array);

            m_barcodeFormat = (EnumBarcodeFormat)tagBI.barcodeFormat;
            m_barcodeFormatString = Marshal.PtrToStringAnsi(tagBI.barcodeFormatString);
            m_barcodeFormat_2 = (EnumBarcodeFormat_2)tagBI.barcodeFormat_2;
            m_barcodeFormatString_2 = Marshal.PtrToStringAnsi(tagBI.barcodeFormatString_2);
            m_confidence = tagBI.confidence;
            m_x1 = tagBI.x1;
            m_y1 = tagBI.y1;
            m_x2 = tagBI.x2;
            m_y2 = tagBI.y2;
            m_x3 = tagBI.x3;
            m_y3 = tagBI.y3;
            m_x4 = tagBI.x4;
            m_y4 = tagBI.y4;
        }

        /// <summary>
        /// The public constructor gives empty strings, NULL formats and zeroed corners, so no
        /// property is null.
        /// </summary>
        public BarcodeInfo()
        {
            m_barcodeText = "";
            m_barcodeBytes = "";
            m_barcodeFormat = EnumBarcodeFormat.DPS_BF_NULL;
            m_barcodeFormatString = "";
            m_barcodeFormat_2 = EnumBarcodeFormat_2.DPS_BF2_NULL;
            m_barcodeFormatString_2 = "";
            m_confidence = 0;
            m_x1 = 0;
            m_y1 = 0;
            m_x2 = 0;
            m_y2 = 0;
            m_x3 = 0;
            m_y3 = 0;
            m_x4 = 0;
            m_y4 = 0;
        }
  
        #region Public Properties

        /*
        * <summary>
        * The barcode text.
        * </summary>
        */
        public string barcodeText
        {
            get
            {
                return m_barcodeText;
            }
            set
            {
                m_barcodeText = value;
            }
        }

        /*
        * <summary>
        * The barcode data string.
        * </summary>
        */
        public string barcodeBytes
        {
            get
            {
                return m_barcodeBytes;
            }
            set
            {
                m_barcodeBytes = value;
            }
        }

        /*
        * <summary>
        * The barcode format.
        * </summary>
        */
        public EnumBarcodeFormat barcodeFormat // 1D-barcode, QR code, Datamatrix, PDF417
        {
            get
            {
                return m_barcodeFormat;
            }
            set
            {
                m_barcodeFormat = value;
            }
        }

        /*
        * <summary>
        * The barcode format string.
        * </summary>
        */
        public string barcodeFormatString
        {
            get
            {
                return m_barcodeFormatString;
            }
            set
            {
                m_barcodeFormatString = value;
            }
        }

        /*
        * <summary>
        * The second barcode format. More barcode format to express. 
        * </summary>
        */
        public EnumBarcodeFormat_2 barcodeFormat_2
        {
            get
            {
                return m_barcodeFormat_2;
            }
            set
            {
                m_barcodeFormat_2 = value;
            }
        }

        /*
        * <summary>
        * The barcode format string to express barcodeFormat_2.
        * </summary>
        */
        public string barcodeFormatString_2
        {
            get
            {
                return m_barcodeFormatString_2;
            }
            set
            {
                m_barcodeFormatString_2 = value;
            }
        }

        /*
        * <summary>
        * The barcode confidence.
        * </summary>
        */
        public int confidence
        {
            get
            {
                return m_confidence;
            }
            set
            {
                m_confidence = value;
            }
        }

        /*
        * <summary>
        * X-coordinate of the lower left corner. 
        * </summary>
        */
        public int x1
        {
            get
            {
                return m_x1;
            }
            set
            {
                m_x1 = value;
            }
        }

        /*
        * <summary>
        * Y-coordinate of the lower left corner.
        * </summary>
        */
        public int y1
        {
            get
            {
                return m_y1;
            }
            set
            {
                m_y1 = value;
            }
        }

        /*
        * <summary>
        * X-coordinate of the lower right corner.
        * </summary>
        */
        public int x2
        {
            get
            {
                return m_x2;
            }
            set
            {
                m_x2 = value;
            }
        }

        /*
        * <summary>
        * Y-coordinate of the lower right corner.
        * </summary>
        */
        public int y2
        {
            get
            {
                return m_y2;
            }
            set
            {
                m_y2 = value;
            }
        }

        /*
        * <summary>
        * X-coordinate of the upper right corner.
        * </summary>
        */
        public int x3
        {
            get
            {
                return m_x3;
            }
            set
            {
                m_x3 = value;
            }
        }

        /*
        * <summary>
        * Y-coordinate of the upper right corner.
        * </summary>
        */
        public int y3
        {
            get
            {
                return m_y3;
            }
            set
            {
                m_y3 = value;
            }
        }

        /*
        * <summary>
        * X-coordinate of the upper left corner.
        * </summary>
        */
        public int x4
        {
            get
            {
                return m_x4;
            }
            set
            {
                m_x4 = value;
            }
        }

        /*
        * <summary>
        * Y-coordinate of the upper left corner.
        * </summary>
        */
        public int y4
        {
            get
            {
                return m_y4;
            }
            set
            {
                m_y4 = value;
            }
        }
        #endregion

        #region Private Members
      
        private string m_barcodeText; // The string value that is the type of the char*.
        private string m_barcodeBytes; // The barcode data bytes decoded as a string.

        private EnumBarcodeFormat m_barcodeFormat; // 1D-barcode, QR code, Datamatrix, PDF417.
        private string m_barcodeFormatString;

        private EnumBarcodeFormat_2 m_barcodeFormat_2; // More barcode format to express. 
        private string m_barcodeFormatString_2; // The string value that is the type of the char*.

        private int m_confidence;

        private int m_x1; // x-coordinate of the lower left corner. 
        private int m_y1; // y-coordinate of the lower left corner.
        private int m_x2; // x-coordinate of the lower right corner.
        private int m_y2; // y-coordinate of the lower right corner.
        private int m_x3; // x-coordinate of the upper right corner.
        private int m_y3; // y-coordinate of the upper right corner.
        private int m_x4; // x-coordinate of the upper left corner.
        private int m_y4; // y-coordinate of the upper left corner.

        #endregion
    }
}
