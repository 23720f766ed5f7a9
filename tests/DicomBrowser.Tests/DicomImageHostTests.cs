using System;
using System.IO;
using System.Linq;
using DicomBrowser.ViewModels;
using DicomLibrary;
using Tests.Common;
using Xunit;

namespace DicomBrowser.Tests
{
    public class DicomImageHostTests
    {
        // What ViewerViewModel takes from a file (pixels, LUT, patient info), read from files that dcmtk's
        // dump2dcm makes of stubs/DicomBrowserImage/image.dump in explicit and implicit VR little endian.
        [Fact]
        public void ReadsPixelsWindowAndPatientOfTheFile()
        {
            foreach (string syntax in new[] { "+te", "+ti" })
            {
                string file = Path.Combine(Run.TempDir(), "image.dcm");
                Run.Program("dump2dcm", syntax + " image.dump \"" + file + "\"", out int exitCode);
                Assert.Equal(0, exitCode);

                var image = new DicomImageHost(file);

                // Stored 0, 100, 2047, -100, -2048 and 100 (bits above the high bit dropped), times 2 minus 10,
                // spread from -4106 (black) to 4084 (white).
                Assert.Equal(3, image.Width);
                Assert.Equal(2, image.Height);
                Assert.Equal(new ushort[] { 32776, 34376, 65535, 31175, 0, 34376 }, image.Pixels);

                // Window 40/400 covers -160 to 239, on that scale; MONOCHROME1 inverts.
                var lut = Utils.GetLutParameters(image);
                Assert.Equal(4345 / 8190.0, lut.window, 9);
                Assert.Equal(3946 / 8190.0, lut.level, 9);
                Assert.True(lut.invert);

                // Shown through the LUT (ImageProcessor.ApplyLUT): -10 and 190 within the window, 4084 above it
                // (black once inverted), -210 and -4106 below it (white).
                ushort[] table = Utils.GenerateLinearLut(lut.window, lut.level, lut.invert);
                Assert.Equal(new ushort[] { 40888, 8045, 0, 65535, 65535, 8045 }, image.Pixels.Select(pixel => table[pixel]));

                var patient = new PatientViewModel();
                patient.SetDicomImage(image);
                Assert.Equal("PAT-13", patient.UID);
                Assert.Equal(new DateTime(1980, 2, 29), patient.DOB);
                Assert.Equal("Referrer^Rita", patient.ReferralDoctor);
            }
        }

        [Fact]
        public void InfoTagOfAnImageWithoutPatientNameHasTheAgeAlone()
        {
            string dir = Run.TempDir(), file = Path.Combine(dir, "anonymous.dcm");
            File.WriteAllLines(Path.Combine(dir, "anonymous.dump"), File.ReadAllLines(Path.Combine(Run.Dir, "image.dump")).Where(line => !line.StartsWith("(0010,0010)")));
            Run.Program("dump2dcm", "anonymous.dump anonymous.dcm", out _, null, dir);

            var patient = new PatientViewModel();
            patient.SetDicomImage(new DicomImageHost(file));
            Assert.Matches("^, [0-9]+ y.o.$", patient.InfoTag);
        }
    }
}
