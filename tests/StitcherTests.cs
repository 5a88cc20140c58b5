/*
 * Exercises the stitcher apart from stitching itself. It covers construction and release, and
 * construction without the engine in a process of its own. It covers the licence calls, which
 * report an invalid licence, and settings round trips through the struct and through JSON. It
 * checks that rejected settings leave the stored ones as they were, and the text a
 * PanoramaException carries for its code. Each test makes its stitcher through
 * TestImages.NewStitcher, so the engine is found in the test binaries folder, and releases it at
 * the end.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.CSharp;
using ObreLor;
using Xunit;

namespace ObreLor.Tests
{
    /// <summary>
    /// The stitcher's life cycle, the licence calls, the runtime settings and PanoramaException.
    /// </summary>
    public class StitcherTests
    {
        [Fact]
        public void StitcherIsMadeAndReleased()
        {
            PanoramaStitcher stitcher = TestImages.NewStitcher();
            // 0.125 is the preview scale a new stitcher reports.
            Assert.Equal(0.125f, stitcher.GetRuntimeSettings().previewImgScaleRatio);

            stitcher.Release();
            // Dropping the reference and forcing collection and finalization checks that
            // finalizing a released stitcher throws nothing into the test host.
            stitcher = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// The test host outlives an exception on the finalizer thread where a program ends, so
        /// a small program makes the stitcher in a folder without the engine, in a process of
        /// its own.
        /// </summary>
        [Fact]
        public void MissingEngineFailsTheConstructorAndTheProcessLivesOn()
        {
            // Make catches the constructor's exception and prints its message. Main then forces a
            // collection, so the finalizer of the half-made stitcher runs before exit, and the
            // exit code must still be 0.
            string source = "class Probe { static void Make() { try { new ObreLor.PanoramaStitcher(); }"
                + " catch (System.Exception e) { System.Console.WriteLine(e.Message); } }"
                + " static void Main() { Make(); System.GC.Collect(); System.GC.WaitForPendingFinalizers(); } }";
            // The probe references the built library and is written into the same folder, so it
            // finds ObreLor.dll beside itself.
            CompilerParameters options = new CompilerParameters(new string[] { Path.Combine(TestImages.Binaries, "ObreLor.dll") });
            options.GenerateExecutable = true;
            options.OutputAssembly = Path.Combine(TestImages.Binaries, "Probe.exe");
            Assert.Empty(new CSharpCodeProvider().CompileAssemblyFromSource(options, source).Errors);

            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + options.OutputAssembly + "\"");
            // A new empty temporary folder as working directory means the engine cannot be loaded
            // from the current directory.
            start.WorkingDirectory = TestImages.NewFolder();
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process probe = Process.Start(start))
            {
                Assert.Equal("Failed to found Panorama file.", probe.StandardOutput.ReadLine());
                probe.WaitForExit();
                Assert.Equal(0, probe.ExitCode);
            }
        }

        [Fact]
        public void LicenceCallsAreRefused()
        {
            PanoramaStitcher stitcher = TestImages.NewStitcher();

            // Each licence entry point returns DPSERR_LICENSE_INVALID whatever key, server or
            // content is given. OutputLicenseToString throws that code instead of returning it.
            Assert.Equal(EnumErrorCode.DPSERR_LICENSE_INVALID, stitcher.InitLicense("any key"));
            Assert.Equal(EnumErrorCode.DPSERR_LICENSE_INVALID, stitcher.InitLicenseFromServer("localhost", "any key"));
            Assert.Equal(EnumErrorCode.DPSERR_LICENSE_INVALID, stitcher.InitLicenseFromLicenseContent("any key", "any content"));
            PanoramaException error = Assert.Throws<PanoramaException>(() => stitcher.OutputLicenseToString());
            Assert.Equal(EnumErrorCode.DPSERR_LICENSE_INVALID, error.Code);
            Assert.Equal("The license is invalid.", error.Message);
            stitcher.Release();
        }

        [Fact]
        public void SettingsGoRoundTrips()
        {
            PanoramaStitcher stitcher = TestImages.NewStitcher();
            DPS_RuntimeSettings settings = stitcher.GetRuntimeSettings();
            // The default overlap region is 20, 20, 80, 80 followed by four zeros.
            Assert.Equal(new int[] { 20, 20, 80, 80, 0, 0, 0, 0 }, settings.nextFrameOverlapRegion);
            settings.barcodeFormatIds = (int)EnumBarcodeFormat.DPS_BF_ALL;
            settings.resultImgScaleRatio = 0.5f;
            settings.ifAllowImgSegmentation = 0;
            // Changing one element of the array inside the struct must still reach the engine. The
            // later comparison checks that the whole array came back.
            settings.nextFrameOverlapRegion[2] = 70;
            string message;

            Assert.Equal(EnumErrorCode.DPS_SUCCESS, stitcher.UpdateRuntimeSettings(settings, out message));
            DPS_RuntimeSettings stored = stitcher.GetRuntimeSettings();
            Assert.Equal((int)EnumBarcodeFormat.DPS_BF_ALL, stored.barcodeFormatIds);
            Assert.Equal(0.5f, stored.resultImgScaleRatio);
            Assert.Equal(0, stored.ifAllowImgSegmentation);
            Assert.Equal(settings.nextFrameOverlapRegion, stored.nextFrameOverlapRegion);

            // JSON written by one stitcher and loaded into a fresh one must be written back
            // identically, so the text round trip loses nothing.
            string json = stitcher.OutputSettingsToString();
            PanoramaStitcher fresh = TestImages.NewStitcher();
            Assert.Equal(EnumErrorCode.DPS_SUCCESS, fresh.InitRuntimeSettingsWithString(json, out message));
            Assert.Equal(json, fresh.OutputSettingsToString());
            Assert.Equal(0.5f, fresh.GetRuntimeSettings().resultImgScaleRatio);
            stitcher.Release();
            fresh.Release();
        }

        /// <summary>
        /// Each case is one failure kind: unterminated JSON, an unknown key, a number for an array
        /// key, and a scale of 0. The message must name the part at fault, and the stored settings
        /// must be exactly as before.
        /// </summary>
        [Theory]
        [InlineData("{\"maxThreadNumber\": 4", EnumErrorCode.DPSERR_JSON_PARSE_FAILED, "JSON")]
        [InlineData("{\"noSuchKey\": 4}", EnumErrorCode.DPSERR_JSON_KEY_INVALID, "noSuchKey")]
        [InlineData("{\"nextFrameOverlapRegion\": 4}", EnumErrorCode.DPSERR_JSON_TYPE_INVALID, "nextFrameOverlapRegion")]
        [InlineData("{\"previewImgScaleRatio\": 0}", EnumErrorCode.DPSERR_PARAMETER_VALUE_INVALID, "previewImgScaleRatio")]
        public void BadSettingsStringComesBackAsItsCode(string json, EnumErrorCode code, string named)
        {
            PanoramaStitcher stitcher = TestImages.NewStitcher();
            string before = stitcher.OutputSettingsToString();
            string message;

            Assert.Equal(code, stitcher.InitRuntimeSettingsWithString(json, out message));
            Assert.Contains(named, message);
            Assert.Equal(before, stitcher.OutputSettingsToString());
            stitcher.Release();
        }

        [Fact]
        public void BadOverlapRegionIsNotStored()
        {
            PanoramaStitcher stitcher = TestImages.NewStitcher();
            DPS_RuntimeSettings settings = stitcher.GetRuntimeSettings();
            // A fourth element of 101 is rejected, and the stored value stays at the default 80.
            settings.nextFrameOverlapRegion[3] = 101;
            string message;

            Assert.Equal(EnumErrorCode.DPSERR_OVERLAP_REGION_INVALID, stitcher.UpdateRuntimeSettings(settings, out message));
            Assert.Contains("nextFrameOverlapRegion", message);
            Assert.Equal(80, stitcher.GetRuntimeSettings().nextFrameOverlapRegion[3]);
            stitcher.Release();
        }

        /// <summary>
        /// A code with no text of its own gets the generic Unknown error. message.
        /// </summary>
        [Theory]
        [InlineData(EnumErrorCode.DPSERR_FILE_NOT_FOUND, "The file is not found.")]
        [InlineData(EnumErrorCode.DPSERR_VISTAIMG_NOT_SETTED, "Unknown error.")]
        public void ExceptionCarriesTheTextOfItsCode(EnumErrorCode code, string text)
        {
            // ThrowException is private, so it is found by reflection on its single EnumErrorCode
            // parameter. Invoke wraps what it throws in TargetInvocationException, which is
            // unwrapped to check the code and text.
            MethodInfo thrower = typeof(PanoramaException).GetMethod("ThrowException",
                BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(EnumErrorCode) }, null);

            TargetInvocationException thrown = Assert.Throws<TargetInvocationException>(() => thrower.Invoke(null, new object[] { code }));
            PanoramaException error = Assert.IsType<PanoramaException>(thrown.InnerException);
            Assert.Equal(code, error.Code);
            Assert.Equal(text, error.Message);
        }
    }
}
