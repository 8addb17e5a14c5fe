/*
 * Checks a command-line image drawer end to end. Tests write small PNGs into the output folder,
 * run the program as a child process through Run, then sample single screen pixels with
 * AssertScreen. Run captures standard output, so usage text and error messages are compared as
 * whole strings. The tests place their images at separate screen coordinates and expect black
 * wherever nothing was drawn.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using sd = System.Drawing;

namespace InsertPNG.Tests
{
    // Runs InsertPNG.exe with mono and the kernel32 stand-in, without WINDOWID, so that it draws on
    // the whole X screen, and reads that screen back.
    public class ProgramTests
    {
        static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        static string Run(params string[] args)
        {
            var Info = new ProcessStartInfo("mono", "InsertPNG.exe " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Folder
            };
            Info.EnvironmentVariables.Remove("WINDOWID");
            // LD_PRELOAD makes the dynamic loader load this shared library into mono first. The
            // path climbs four folders up from the test output folder to reach the stubs folder.
            Info.EnvironmentVariables["LD_PRELOAD"] = Path.GetFullPath(Path.Combine(Folder, "../../../../stubs/kernel32.so"));
            using (var Process = System.Diagnostics.Process.Start(Info))
            {
                // Output is read to the end before WaitForExit, because waiting first could block
                // if the child fills the redirected pipe.
                var Output = Process.StandardOutput.ReadToEnd();
                Process.WaitForExit();
                return Output;
            }
        }

        // A PNG one pixel high, a pixel a colour.
        static string Png(string Name, params sd.Color[] Colors)
        {
            using (var Image = new sd.Bitmap(Colors.Length, 1))
            {
                // Pixel X gets Colors[X], so the image is as wide as the number of colours given.
                for (var X = 0; X < Colors.Length; X++)
                    Image.SetPixel(X, 0, Colors[X]);
                Image.Save(Path.Combine(Folder, Name), sd.Imaging.ImageFormat.Png);
            }
            // Only the file name is returned, and it resolves because Run starts the program with
            // Folder as its working directory.
            return Name;
        }

        static void AssertScreen(int X, int Y, sd.Color Color)
        {
            using (var Screen = new sd.Bitmap(1, 1))
            {
                using (var Graphics = sd.Graphics.FromImage(Screen))
                    Graphics.CopyFromScreen(X, Y, 0, 0, Screen.Size);
                // ARGB values are compared so that a named colour and the unnamed colour read back
                // from the screen count as equal.
                Assert.Equal(Color.ToArgb(), Screen.GetPixel(0, 0).ToArgb());
            }
        }

        [Fact]
        public void NoArgumentPrintsUsage()
        {
            var Output = Run();
            Assert.StartsWith("InsertPNG - v1.0", Output);
            Assert.Contains("Usage: InsertPNG <Path:X:Y:Z or 'clear'>[...]", Output);
        }

        [Fact]
        public void DrawsEachImageAtItsPlaceAndZoom()
        {
            // At 300%, the 2x1 image covers 6x3 pixels from (10,20). Columns 10–12 are red and
            // 13–15 are lime, so column 16 and row 23 stay black.
            Run(Png("first.png", sd.Color.Red, sd.Color.Lime) + ":10:20:300", Png("second.png", sd.Color.Blue, sd.Color.Yellow, sd.Color.Blue) + ":100:50:150");
            AssertScreen(10, 20, sd.Color.Red);
            AssertScreen(12, 22, sd.Color.Red);
            AssertScreen(15, 22, sd.Color.Lime);
            AssertScreen(16, 20, sd.Color.Black);
            AssertScreen(10, 23, sd.Color.Black);
            // 3x1 at 150% is 4x1.
            AssertScreen(100, 50, sd.Color.Blue);
            AssertScreen(102, 50, sd.Color.Yellow);
            AssertScreen(103, 50, sd.Color.Blue);
            AssertScreen(104, 50, sd.Color.Black);
        }

        [Fact]
        public void ClearWipesTheWindowAndIgnoresTheRest()
        {
            var Image = Png("clear.png", sd.Color.Red);
            Run(Image + ":200:200:100");
            // This run starts with clear, so the earlier red at 200 is wiped and the image at 210
            // is never drawn.
            Run("clear", Image + ":210:200:100");
            AssertScreen(200, 200, sd.Color.Black);
            AssertScreen(210, 200, sd.Color.Black);
        }

        [Fact]
        public void MistakeEndsTheRunAndKeepsWhatIsDrawn()
        {
            // Three colon-separated fields instead of four are rejected before anything is drawn.
            Assert.Equal("Command Line Exception: Invaild syntax (a.png:1:2) with length of 3\n", Run("a.png:1:2"));
            var Image = Png("mistake.png", sd.Color.Lime);
            // The first image is drawn, the missing file stops the run, and the third image at 310
            // is never reached.
            Assert.Equal("Command Line Exception: File not found (missing.png:0:0:100)\n", Run(Image + ":300:300:100", "missing.png:0:0:100", Image + ":310:300:100"));
            AssertScreen(300, 300, sd.Color.Lime);
            AssertScreen(310, 300, sd.Color.Black);
        }
    }
}
