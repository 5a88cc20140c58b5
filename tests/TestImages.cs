using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using ObreLor;
using Xunit;

// Tests change the process-wide current directory, so none of them runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObreLor.Tests
{
    /// <summary>
    /// Makes stitchers, textured pictures and crops of them, and compares pictures pixel for
    /// pixel.
    /// </summary>
    internal static class TestImages
    {
        /// <summary>
        /// The folder of the test binaries, where ObreLorx64.dll and the test data lie.
        /// </summary>
        public static readonly string Binaries = Path.GetDirectoryName(typeof(TestImages).Assembly.Location);

        /// <summary>
        /// The engine is loaded from the current directory, so it is set to the folder of the
        /// test binaries.
        /// </summary>
        public static PanoramaStitcher NewStitcher()
        {
            Environment.CurrentDirectory = Binaries;
            return new PanoramaStitcher();
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "obrelor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A picture of random colours, one a pixel, so that only the right shift matches.
        /// </summary>
        public static Bitmap Textured(int width, int height, int seed)
        {
            Random random = new Random(seed);
            Bitmap picture = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData data = picture.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, picture.PixelFormat);
            byte[] bytes = new byte[data.Stride * height];
            random.NextBytes(bytes);
            Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            picture.UnlockBits(data);
            return picture;
        }

        public static Bitmap Crop(Bitmap picture, int x, int width)
        {
            return picture.Clone(new Rectangle(x, 0, width, picture.Height), PixelFormat.Format24bppRgb);
        }

        /// <summary>
        /// Saves crops of the picture at the given left edges as PNG files and gives their paths.
        /// </summary>
        public static string[] SaveCrops(Bitmap picture, int width, params int[] lefts)
        {
            string folder = NewFolder();
            string[] files = new string[lefts.Length];
            for (int i = 0; i < lefts.Length; i++)
            {
                files[i] = Path.Combine(folder, "frame" + i + ".png");
                Crop(picture, lefts[i], width).Save(files[i], ImageFormat.Png);
            }
            return files;
        }

        public static PanoramaResult[] StitchFiles(PanoramaStitcher stitcher, params string[] files)
        {
            stitcher.StartPanoramaStitchingByFile();
            foreach (string file in files)
            {
                stitcher.AppendNewFrameByFile(file, 0);
            }
            stitcher.WaitForFinishStitching();
            stitcher.StopPanoramaStitching();
            return stitcher.GetFinalResults();
        }

        public static void AssertSamePixels(Bitmap expected, Bitmap actual)
        {
            Assert.Equal(expected.Size, actual.Size);
            Assert.Equal(Pixels(expected), Pixels(actual));
        }

        private static byte[] Pixels(Bitmap picture)
        {
            Rectangle all = new Rectangle(0, 0, picture.Width, picture.Height);
            BitmapData data = picture.LockBits(all, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] pixels = new byte[picture.Width * 3 * picture.Height];
            for (int y = 0; y < picture.Height; y++)
            {
                Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * picture.Width * 3, picture.Width * 3);
            }
            picture.UnlockBits(data);
            return pixels;
        }
    }
}
