/*
 * Holds the position of one result image and the path of its saved block image, copied from a
 * native structure once at construction and read-only afterwards.
 */
using System.Runtime.InteropServices;

namespace ObreLor
{
    /*
    * <summary>
    * Position information of images.
    * </summary>
    */
    public class PositionInfo
    {
        private int m_Xposition;
        private int m_Yposition;
        private string m_blockImgSavePath;

        internal PositionInfo(DMStitcher.tagPositionInfo tagPI)
        {
            m_Xposition = tagPI.Xposition;
            m_Yposition = tagPI.Yposition;
            // Marshal.PtrToStringAnsi returns null for a zero pointer, so blockImgSavePath is null
            // when the engine gives no path.
            m_blockImgSavePath = Marshal.PtrToStringAnsi(tagPI.blockImgSavePath);
        }
        public int Xposition
        {
            get
            {
                return m_Xposition;
            }
        }

        public int Yposition
        {
            get
            {
                return m_Yposition;
            }
        }

        public string blockImgSavePath
        {
            get
            {
                return m_blockImgSavePath;
            }
        }
    }
}
