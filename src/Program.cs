/*
 * Reads each command-line argument in turn and either paints a picture directly onto the console
 * window through GDI+ or wipes that window with the "clear" keyword. Each argument has the form
 * Path:X:Y:Z. The image is loaded from disk, scaled to Z percent of its size and drawn with its
 * top-left corner at pixel X,Y of the window's surface. Drawing uses a Graphics object built from
 * the handle that GetConsoleWindow returns. The first bad argument, missing file or "clear" ends
 * the run, so any arguments after it are not handled.
 */
using System;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using sd = System.Drawing;

namespace InsertPNG
{
    class Program
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr GetConsoleWindow();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr CreateFile(
            string lpFileName,
            int dwDesiredAccess,
            int dwShareMode,
            IntPtr lpSecurityAttributes,
            int dwCreationDisposition,
            int dwFlagsAndAttributes,
            IntPtr hTemplateFile
        );

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GetCurrentConsoleFont(IntPtr hConsoleOutput, bool bMaximumWindow,
            [Out][MarshalAs(UnmanagedType.LPStruct)]ConsoleFontInfo lpConsoleCurrentFont);

        /// <summary>
        /// Two 16-bit fields at offsets 0 and 2, matching the Win32 COORD layout.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct Coord
        {
            [FieldOffset(0)]
            internal short X;
            [FieldOffset(2)]
            internal short Y;
        }

        /// <summary>
        /// Sequential layout mirrors Win32 CONSOLE_FONT_INFO: a font index followed by the font's
        /// cell size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class ConsoleFontInfo
        {
            internal int nFont;
            internal Coord dwFontSize;
        }


        const int GENERIC_READ = unchecked((int)0x80000000);
        const int GENERIC_WRITE = 0x40000000;
        const int FILE_SHARE_READ = 0x00000001;
        const int FILE_SHARE_WRITE = 0x00000002;
        const int INVALID_HANDLE_VALUE = -1;
        const int OPEN_EXISTING = 3;

        static void Main(string[] args)
        {
            // With no arguments, only the usage text is printed.
            if (args.Length == 0)
            {
                Console.WriteLine("InsertPNG - v1.0");
                Console.WriteLine("Usage: InsertPNG <Path:X:Y:Z or 'clear'>[...]");
                Console.WriteLine("Path           Path to file");
                Console.WriteLine("X/Y            Location");
                Console.WriteLine("Z              Zooming");
                Console.WriteLine("clear          Clear all (Use this before cls command!)");
                Console.WriteLine("Because this is PNG support, a .NET Framework 3.0 is required");
                return;
            }

            foreach (var command in args)
            {
                if (command == "clear")
                {
                    var Graphics = sd.Graphics.FromHwnd(GetConsoleWindow());
                    // Returning straight after the clear means any arguments that follow "clear"
                    // are ignored.
                    Graphics.Clear(sd.Color.Transparent);
                    return;
                }

                // Only the first four colon-separated fields are read, and any extra fields are
                // ignored.
                var Split = command.Split(':');
                if (Split.Length < 4)
                {
                    Console.WriteLine($"Command Line Exception: Invaild syntax ({command}) with length of {Split.Length}");
                    return;
                }

                var Path = Split[0];
                // int.Parse throws FormatException on non-numeric text, and nothing here catches
                // it.
                var X = int.Parse(Split[1]);
                var Y = int.Parse(Split[2]);
                var Z = int.Parse(Split[3]);

               if (File.Exists(Path))
               {
                    using (var Image = new sd.Bitmap(Path))
                    {
                        // Z is a percentage applied with integer division: a 200x50 image at Z=150
                        // becomes 300x75, and Z=0 gives a zero size.
                        var Size = new sd.Size(Image.Width * Z / 100, Image.Height * Z / 100);
                        using (var Graphics = sd.Graphics.FromHwnd(GetConsoleWindow()))
                        {
                            // Nearest-neighbor keeps pixel edges hard when scaling instead of
                            // blending neighbouring pixels.
                            Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                            Graphics.DrawImage(Image, X, Y, Size.Width, Size.Height);
                        }
                    }
               }
               else
               {
                    // A missing file stops the loop, so later images are not drawn.
                    Console.WriteLine($"Command Line Exception: File not found ({command})");
                    return;
               }
            }
        }
    }
}
