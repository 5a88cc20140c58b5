/*
 * Drives whole stitching sessions over crops of one random 360 by 120 picture. Only the true shift
 * lines frames up, so stitched images can be compared with the picture pixel for pixel. Sessions
 * fed by file or by raw buffer are checked for frame positions, borders, per-frame bitmaps and the
 * complete image. Other tests cover segmentation versus interruption on an unrelated frame, the
 * result and error callbacks, block images saved to a folder, running-state counters, and the
 * exception each misuse of a session throws. Results are read after stopping a session; reading
 * them before is one of the checked errors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using ObreLor;
using Xunit;

namespace ObreLor.Tests
{
    /// <summary>
    /// File and buffer sessions, final results, the complete image, saved blocks, callbacks,
    /// running state and the session errors.
    /// </summary>
    public class StitchingTests
    {
        /// <summary>
        /// Seed 1 fixes the pixels, so every run sees the same picture. xUnit makes a new class
        /// instance per test, so each test gets its own copy.
        /// </summary>
        private readonly Bitmap m_picture = TestImages.Textured(360, 120, 1);

        [Fact]
        public void CropsStitchedByFileGiveThePicture()
        {
            PanoramaStitcher stitcher = TestImages.NewStitcher();

            // Three 160-wide crops at 0, 100 and 200 overlap by 60 pixels each, and together they
            // span the full 360 width.
            PanoramaResult[] results = TestImages.StitchFiles(stitcher, TestImages.SaveCrops(m_picture, 160, 0, 100, 200));

            PanoramaResult result = Assert.Single(results);
            Assert.Equal(3, result.imageNumber);
            // Positions are each crop's left edge relative to the first frame. The borders then
            // span 0 to 360 across and 0 to 120 down.
            Assert.Equal(new int[] { 0, 100, 200 }, Array.ConvertAll(result.positionsInfo, p => p.Xposition));
            Assert.All(result.positionsInfo, p => Assert.Equal(0, p.Yposition));
            Assert.Equal(new int[] { 0, 360, 0, 120 }, new int[] { result.leftBorder, result.rightBorder, result.upperBorder, result.lowerBorder });
            Assert.Equal(3, result.stitchedImageNum);
            Assert.Equal(0, result.indexOfFirstFrameInResultImg);
            Assert.Equal(2, result.indexOfLastFrameInResultImg);
            // Each entry of bitmaps is its frame as given, here the crop starting at 100.
            TestImages.AssertSamePixels(TestImages.Crop(m_picture, 100, 160), result.bitmaps[1]);
            TestImages.AssertSamePixels(m_picture, stitcher.GetCompleteResultImage(result));
            stitcher.Release();
        }

        /// <summary>
        /// The frames come from right to left, so each goes left of the one before it.
        /// </summary>
        [Theory]
        [InlineData(PixelFormat.Format24bppRgb, 480, EnumImagePixelFormat.IPF_RGB_888)]
        [InlineData(PixelFormat.Format32bppArgb, 640, EnumImagePixelFormat.IPF_ARGB_8888)]
        public void CropsStitchedByBufferGiveThePicture(PixelFormat layout, int stride, EnumImagePixelFormat format)
        {
            PanoramaStitcher stitcher = TestImages.NewStitcher();
            // Stride is bytes per row. 160 pixels times 3 for RGB_888 gives 480, and times 4 for
            // ARGB_8888 gives 640. These match what LockBits yields for those layouts at this
            // width.
            stitcher.StartPanoramaStitchingByBuffer(160, 120, stride, format);
            foreach (int left in new int[] { 200, 100, 0 })
            {
                Bitmap crop = TestImages.Crop(m_picture, left, 160);
                // LockBits converts the 24-bit crop into the layout under test, so the buffer's
                // bytes match the format declared to the engine.
                BitmapData data = crop.LockBits(new Rectangle(0, 0, 160, 120), ImageLockMode.ReadOnly, layout);
                // Scan0 is only valid until UnlockBits, so the frame is appended while the bits
                // are locked.
                stitcher.AppendNewFrameByBuffer(data.Scan0, 0);
                crop.UnlockBits(data);
            }
            stitcher.StopPanoramaStitching();

            PanoramaResult result = Assert.Single(stitcher.GetFinalResults());
            // With frames coming right to left, positions go negative, reaching -100 and -200
            // relative to the first frame. The left border follows at -200, while the right border
            // stays at 160, the first frame's right edge.
            Assert.Equal(new int[] { 0, -100, -200 }, Array.ConvertAll(result.positionsInfo, p => p.Xposition));
            Assert.Equal(-200, result.leftBorder);
            Assert.Equal(160, result.rightBorder);
            TestImages.AssertSamePixels(m_picture, stitcher.GetCompleteResultImage(result));
            stitcher.Release();
        }

        [Fact]
        public void UnrelatedPicturesSegmentOrInterrupt()
        {
            string[] files = TestImages.SaveCrops(m_picture, 160, 0, 100);
            string other = Path.Combine(Path.GetDirectoryName(files[0]), "other.png");
            TestImages.Textured(160, 120, 2).Save(other, ImageFormat.Png);
            PanoramaStitcher stitcher = TestImages.NewStitcher();

            // Two overlapping crops are followed by a differently seeded picture that matches
            // nothing. With segmentation allowed, the unrelated frame starts a second result at
            // frame index 2, placed at 0 in its own coordinates.
            PanoramaResult[] results = TestImages.StitchFiles(stitcher, files[0], files[1], other);
            Assert.Equal(2, results.Length);
            Assert.Equal(1, results[0].indexOfLastFrameInResultImg);
            Assert.Equal(2, results[1].indexOfFirstFrameInResultImg);
            Assert.Equal(0, results[1].positionsInfo[0].Xposition);

            DPS_RuntimeSettings settings = stitcher.GetRuntimeSettings();
            // With segmentation off, the unrelated third frame interrupts stitching. The error
            // callback fires once with DPSERR_STITCH_ALREADY_INTERRUPTTED, the single result holds
            // only the first two frames, and stitchRate reads 50.
            settings.ifAllowImgSegmentation = 0;
            string message;
            stitcher.UpdateRuntimeSettings(settings, out message);
            List<int> codes = new List<int>();
            // The user value 1 is added to the code, so the assertion also proves that the pointer
            // given to SetErrorCodeCallback reaches the callback.
            CB_PanoramaErrorCode callback = (code, user) => codes.Add(code + (int)user);
            stitcher.SetErrorCodeCallback(callback, (IntPtr)1);

            results = TestImages.StitchFiles(stitcher, files[0], files[1], other, files[1]);
            Assert.Equal(new int[] { (int)EnumErrorCode.DPSERR_STITCH_ALREADY_INTERRUPTTED + 1 }, codes);
            Assert.Equal(2, Assert.Single(results).stitchedImageNum);
            Assert.Equal(50, stitcher.GetRunningState().stitchRate);
            stitcher.Release();
        }

        [Fact]
        public void VistaFrameReachesTheResultCallback()
        {
            string[] files = TestImages.SaveCrops(m_picture, 160, 0, 100);
            PanoramaStitcher stitcher = TestImages.NewStitcher();
            List<PanoramaResult[]> calls = new List<PanoramaResult[]>();
            CB_PanoramaResult callback = (ref PanoramaResult[] results, IntPtr user) =>
            {
                // Checking the user value inside the callback makes a wrong pass-through fail at
                // the call itself.
                Assert.Equal((IntPtr)7, user);
                calls.Add(results);
            };
            stitcher.SetResultCallback(callback, (IntPtr)7);

            stitcher.StartPanoramaStitchingByFile();
            stitcher.AppendNewFrameByFile(files[0], 0);
            // Only this append passes 1 as its last argument. After stopping, the callback must
            // have fired exactly once, with one result covering both frames.
            stitcher.AppendNewFrameByFile(files[1], 1);
            stitcher.StopPanoramaStitching();

            PanoramaResult result = Assert.Single(Assert.Single(calls));
            Assert.Equal(2, result.stitchedImageNum);
            // Crops at 0 and 100, 160 wide, together cover x 0 to 260.
            TestImages.AssertSamePixels(TestImages.Crop(m_picture, 0, 260), stitcher.GetCompleteResultImage(result));

            // An empty result array, as the engine would hand it to the callback, is freed through
            // the engine and throws nothing. Under Mono AllocHGlobal is the engine's malloc.
            object engine = typeof(PanoramaStitcher).GetField("mStitcher", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(stitcher);
            // The block copies the layout of the native result array: a 4-byte count, here 0,
            // followed by a null pointer at offset 4.
            IntPtr empty = Marshal.AllocHGlobal(4 + IntPtr.Size);
            Marshal.WriteInt32(empty, 0);
            Marshal.WriteIntPtr(empty, 4, IntPtr.Zero);
            object[] arguments = new object[] { empty, (IntPtr)7 };
            // Resultcb is a private handler on the stitcher's inner engine object. Passing the
            // pointer inside an argument array lets the test read back the by-ref value after the
            // call.
            engine.GetType().GetMethod("Resultcb", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(engine, arguments);
            // The handler clears the pointer it freed, and with no results the user callback is
            // not called a second time.
            Assert.Equal(IntPtr.Zero, arguments[0]);
            Assert.Single(calls);
            stitcher.Release();
        }

        [Fact]
        public void SavedBlocksRebuildTheCompleteImage()
        {
            string folder = TestImages.NewFolder();
            PanoramaStitcher stitcher = TestImages.NewStitcher();
            // A path that does not exist is refused with DPSERR_FILE_NOT_FOUND, while the existing
            // folder is accepted.
            Assert.Equal(EnumErrorCode.DPSERR_FILE_NOT_FOUND, stitcher.SetBlockImgSavePath(Path.Combine(folder, "missing")));
            Assert.Equal(EnumErrorCode.DPS_SUCCESS, stitcher.SetBlockImgSavePath(folder));

            PanoramaResult result = Assert.Single(TestImages.StitchFiles(stitcher, TestImages.SaveCrops(m_picture, 160, 0, 100, 200)));

            // With a save folder set, frames are written there instead of kept in memory. Every
            // bitmap is null, every block path lies in the folder, and the third file holds the
            // crop at 200.
            Assert.All(result.bitmaps, Assert.Null);
            Assert.All(result.positionsInfo, p => Assert.StartsWith(folder, p.blockImgSavePath));
            TestImages.AssertSamePixels(TestImages.Crop(m_picture, 200, 160), new Bitmap(result.positionsInfo[2].blockImgSavePath));
            TestImages.AssertSamePixels(m_picture, stitcher.GetCompleteResultImage(result));

            // Setting the path to "" turns saving off again. The next result keeps its bitmap in
            // memory and reports "" as its block path.
            Assert.Equal(EnumErrorCode.DPS_SUCCESS, stitcher.SetBlockImgSavePath(""));
            result = Assert.Single(TestImages.StitchFiles(stitcher, TestImages.SaveCrops(m_picture, 160, 0)));
            Assert.Equal("", result.positionsInfo[0].blockImgSavePath);
            Assert.NotNull(result.bitmaps[0]);
            stitcher.Release();
        }

        [Fact]
        public void RunningStateCountsThreeFrames()
        {
            PanoramaStitcher stitcher = TestImages.NewStitcher();

            // Crops at 0, 100 and 140 make the last pair overlap by 120 of 160 pixels, which
            // matches the overlapAreaRate expected below.
            TestImages.StitchFiles(stitcher, TestImages.SaveCrops(m_picture, 160, 0, 100, 140));

            RunningState state = stitcher.GetRunningState();
            Assert.Equal(3, state.totalDecodeFrameCount);
            Assert.Equal(100, state.stitchRate);
            Assert.Equal(120f / 160f, state.overlapAreaRate);
            stitcher.Release();
        }

        [Fact]
        public void SessionErrorsThrowTheirCodes()
        {
            string[] files = TestImages.SaveCrops(m_picture, 160, 0);
            string small = Path.Combine(Path.GetDirectoryName(files[0]), "small.png");
            string text = Path.Combine(Path.GetDirectoryName(files[0]), "text.png");
            TestImages.Crop(m_picture, 0, 100).Save(small, ImageFormat.Png);
            File.WriteAllText(text, "not a picture");
            PanoramaStitcher stitcher = TestImages.NewStitcher();

            // The steps run in one order on one stitcher, so each error comes from a known session
            // state. In turn: append before start, a second start, a buffer append into a file
            // session, a missing file, a text file, then after one good frame a narrower frame and
            // results before stop.
            AssertFails(EnumErrorCode.DPSERR_PANORAMA_NOT_STARTED, "Panorama is not started before appending frames.", () => stitcher.AppendNewFrameByFile(files[0], 0));
            stitcher.StartPanoramaStitchingByFile();
            AssertFails(EnumErrorCode.DPSERR_PANORAMA_ALREADY_STARTED, "Panorama has been started.", () => stitcher.StartPanoramaStitchingByFile());
            AssertFails(EnumErrorCode.DPSERR_PANORAMA_STARTED_BY_FILE, "Panorama is already started by file.", () => stitcher.AppendNewFrameByBuffer((IntPtr)1, 0));
            AssertFails(EnumErrorCode.DPSERR_FILE_NOT_FOUND, "The file is not found.", () => stitcher.AppendNewFrameByFile(files[0] + ".missing", 0));
            AssertFails(EnumErrorCode.DPSERR_IMAGE_READ_FAILED, "Failed to read the image.", () => stitcher.AppendNewFrameByFile(text, 0));
            stitcher.AppendNewFrameByFile(files[0], 0);
            // The 100-wide crop differs in size from the 160-wide first frame, so it is refused.
            AssertFails(EnumErrorCode.DPSERR_FILE_NOT_AVAILABLE, "The size of the incoming img is different from before.", () => stitcher.AppendNewFrameByFile(small, 0));
            AssertFails(EnumErrorCode.DPSERR_PANORAMA_NOT_STOP, "Panorama is not stopped before getting final results.", () => stitcher.GetFinalResults());
            stitcher.StopPanoramaStitching();

            // RGB_565 is refused at start. The RGB_888 start that follows succeeds, showing that
            // the failed start left no session open.
            AssertFails(EnumErrorCode.DPSERR_BPP_NOT_SUPPORTED, "The BPP(Bits per pixel) is not supported.", () => stitcher.StartPanoramaStitchingByBuffer(160, 120, 320, EnumImagePixelFormat.IPF_RGB_565));
            stitcher.StartPanoramaStitchingByBuffer(160, 120, 480, EnumImagePixelFormat.IPF_RGB_888);
            AssertFails(EnumErrorCode.DPSERR_PANORAMA_STARTED_BY_BUFFER, "Panorama is already started by buffer.", () => stitcher.AppendNewFrameByFile(files[0], 0));
            stitcher.StopPanoramaStitching();
            // A buffer session stopped with no frames has no stitched image, so reading results
            // throws.
            AssertFails(EnumErrorCode.DPSERR_STITCHED_IMAGE_NOT_EXISTS, "No stitched images exist.", () => stitcher.GetFinalResults());
            stitcher.Release();
        }

        /// <summary>
        /// Checks both the code and the exact message of the PanoramaException the action throws.
        /// </summary>
        private static void AssertFails(EnumErrorCode code, string message, Action action)
        {
            PanoramaException error = Assert.Throws<PanoramaException>(action);
            Assert.Equal(code, error.Code);
            Assert.Equal(message, error.Message);
        }
    }
}
