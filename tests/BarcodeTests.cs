/*
 * Checks barcode reading across a stitch. A QR image is pasted into a textured picture, and the
 * picture is cut into two overlapping crops. Both crops are stitched, and the result's barcode
 * list is checked against the formats asked for and the duplicate setting. The complete result
 * image must still match the pasted picture pixel for pixel.
 */
using System.Drawing;
using System.IO;
using ObreLor;
using Xunit;

namespace ObreLor.Tests
{
    /// <summary>
    /// Barcodes read in stitched frames: a QR code seen whole in both of two overlapping crops.
    /// </summary>
    public class BarcodeTests
    {
        /// <summary>
        /// With ifExistDuplicateCode at 1, the code seen in both crops is reported once. At 0 it is
        /// reported twice. Asking only for NULL or CODE_128 finds nothing.
        /// </summary>
        [Theory]
        [InlineData(EnumBarcodeFormat.DPS_BF_QR_CODE, 1, 1)]
        [InlineData(EnumBarcodeFormat.DPS_BF_QR_CODE, 0, 2)]
        [InlineData(EnumBarcodeFormat.DPS_BF_NULL, 1, 0)]
        [InlineData(EnumBarcodeFormat.DPS_BF_CODE_128, 1, 0)]
        public void QrCodeIsReadAsAsked(EnumBarcodeFormat formats, int leaveOutDuplicates, int count)
        {
            Bitmap picture = TestImages.Textured(400, 160, 3);
            Bitmap code = new Bitmap(Path.Combine(TestImages.Binaries, "data", "qr.png"));
            for (int y = 0; y < code.Height; y++)
            {
                for (int x = 0; x < code.Width; x++)
                {
                    // The code goes at left edge 140 and top 14. That lies inside both crops of
                    // the 400-wide picture, which cover x 0 to 300 and x 100 to 400.
                    picture.SetPixel(140 + x, 14 + y, code.GetPixel(x, y));
                }
            }
            PanoramaStitcher stitcher = TestImages.NewStitcher();
            DPS_RuntimeSettings settings = stitcher.GetRuntimeSettings();
            settings.barcodeFormatIds = (int)formats;
            settings.ifExistDuplicateCode = leaveOutDuplicates;
            string message;
            stitcher.UpdateRuntimeSettings(settings, out message);

            // Two 300-wide crops at left edges 0 and 100 overlap by 200 pixels. Assert.Single
            // requires them to give one stitched result.
            PanoramaResult result = Assert.Single(TestImages.StitchFiles(stitcher, TestImages.SaveCrops(picture, 300, 0, 100)));

            Assert.Equal(count, result.barcodeNumber);
            Assert.Equal(count, result.barcodes == null ? 0 : result.barcodes.Length);
            for (int i = 0; i < count; i++)
            {
                BarcodeInfo barcode = result.barcodes[i];
                Assert.Equal("ObreLor barcode test", barcode.barcodeText);
                Assert.Equal("ObreLor barcode test", barcode.barcodeBytes);
                Assert.Equal(EnumBarcodeFormat.DPS_BF_QR_CODE, barcode.barcodeFormat);
                Assert.Equal("QR_CODE", barcode.barcodeFormatString);
                Assert.Equal(EnumBarcodeFormat_2.DPS_BF2_NULL, barcode.barcodeFormat_2);
                Assert.Equal("", barcode.barcodeFormatString_2);
                // Corners are in picture coordinates. Corner 4 is top-left and corner 2
                // bottom-right, both within the pasted area. The last assertion requires an
                // axis-aligned box: corner 1 shares x with corner 4 and y with corner 2, and
                // corner 3 the other way round.
                Assert.InRange(barcode.x4, 140, barcode.x2 - 1);
                Assert.InRange(barcode.x2, barcode.x4 + 1, 140 + code.Width);
                Assert.InRange(barcode.y4, 14, barcode.y1 - 1);
                Assert.InRange(barcode.y1, barcode.y4 + 1, 14 + code.Height);
                Assert.Equal(new int[] { barcode.x1, barcode.y1, barcode.x3, barcode.y3 }, new int[] { barcode.x4, barcode.y2, barcode.x2, barcode.y4 });
            }
            TestImages.AssertSamePixels(picture, stitcher.GetCompleteResultImage(result));
            stitcher.Release();
        }
    }
}
