using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ObreLor;

namespace ObreLor.Example
{
    /// <summary>
    /// Stitches the image files named on the command line into panorama pictures:
    /// Example OUT.png FRAME...
    /// Each final result is written to OUT.png, then OUT-2.png, OUT-3.png and so on.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: Example OUT.png FRAME...");
                return 2;
            }
            // The paths are taken from the folder the program was started in. The engine is
            // loaded from the current directory, which then becomes the program's own folder,
            // where ObreLorx64.dll and the other stand-ins lie.
            string output = Path.GetFullPath(args[0]);
            string[] frames = new string[args.Length - 1];
            for (int i = 0; i < frames.Length; i++)
            {
                frames[i] = Path.GetFullPath(args[i + 1]);
            }
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            PanoramaStitcher stitcher = new PanoramaStitcher();
            try
            {
                DPS_RuntimeSettings settings = stitcher.GetRuntimeSettings();
                settings.barcodeFormatIds = (int)EnumBarcodeFormat.DPS_BF_ALL;
                string message;
                stitcher.UpdateRuntimeSettings(settings, out message);

                stitcher.StartPanoramaStitchingByFile();
                foreach (string frame in frames)
                {
                    stitcher.AppendNewFrameByFile(frame, 0);
                }
                stitcher.WaitForFinishStitching();
                stitcher.StopPanoramaStitching();

                PanoramaResult[] results = stitcher.GetFinalResults();
                for (int i = 0; i < results.Length; i++)
                {
                    string file = i == 0 ? output : Path.Combine(Path.GetDirectoryName(output),
                        Path.GetFileNameWithoutExtension(output) + "-" + (i + 1) + Path.GetExtension(output));
                    Bitmap image = stitcher.GetCompleteResultImage(results[i]);
                    image.Save(file, ImageFormat.Png);
                    Console.WriteLine("{0}: {1} x {2}, frames {3} to {4}", file, image.Width, image.Height,
                        results[i].indexOfFirstFrameInResultImg, results[i].indexOfLastFrameInResultImg);
                    for (int b = 0; b < results[i].barcodeNumber; b++)
                    {
                        Console.WriteLine("  {0}: {1}", results[i].barcodes[b].barcodeFormatString, results[i].barcodes[b].barcodeText);
                    }
                }
                return 0;
            }
            catch (PanoramaException error)
            {
                Console.Error.WriteLine("Error {0} ({1}): {2}", (int)error.Code, error.Code, error.Message);
                return 1;
            }
            finally
            {
                stitcher.Release();
            }
        }
    }
}
