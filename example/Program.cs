/*
 * Lists the centre and then the left-right symbol files, each group in index order, and prints
 * each one's prefix, index and path. It draws every symbol into one PNG, one row per symbol, at a
 * wide size and then at a small size to its right. When a second argument is given, that folder is
 * first written to the DIR_SYMBOL registry value, which the listing is looked up through.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using ZalriTra.KzdLib.Symbol;

namespace ZalriTra.KzdLib.Example
{
    /// <summary>
    /// Lists the centre and left-right symbols of the symbol folder and draws each at a wide and a
    /// small size into one PNG: <c>KzdLib.Example.exe OUTPUT.png [SYMBOL_FOLDER]</c>.
    /// </summary>
    static class Program
    {
        const int Gap = 8;

        static readonly Size Wide = new Size(160, 48);

        static readonly Size Small = new Size(24, 16);

        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: KzdLib.Example.exe OUTPUT.png [SYMBOL_FOLDER]");
                return 1;
            }

            if (args.Length > 1)
            {
                // Stored where the main program's installer stores it.
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                    .CreateSubKey(@"Software\ZalriTra\Kouteizu"))
                {
                    // GetFullPath resolves a relative argument against the current directory, so
                    // the stored value names the same folder wherever it is read later.
                    key.SetValue("DIR_SYMBOL", Path.GetFullPath(args[1]));
                }
            }

            // Each file is paired with its prefix so that the console line can label it.
            var symbols = new[] { SymbolService.CenterSymbolPrefix, SymbolService.LeftRightSymbolPrefix }
                .SelectMany(prefix => SymbolService.GetSymbolFiles(prefix).OrderBy(f => f.Index)
                    .Select(file => (prefix, file)))
                .ToList();

            // Width is gap, wide, gap, small, gap: 8+160+8+24+8 = 208. Each row takes 48+8 and
            // there is one more top gap, so 4 symbols give 4*56+8 = 232; with none, the image is 8
            // high.
            using (var bitmap = new Bitmap(Wide.Width + Small.Width + 3 * Gap,
                symbols.Count * (Wide.Height + Gap) + Gap))
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.LightGray);
                var y = Gap;
                foreach (var (prefix, file) in symbols)
                {
                    Console.WriteLine($"{prefix} {file.Index}: {file.Path}");
                    file.Draw(g, Gap, y, Wide.Width, Wide.Height);
                    // The small copy starts at 160+2*8 = 176, one gap right of the wide one.
                    file.Draw(g, Wide.Width + 2 * Gap, y, Small.Width, Small.Height);
                    y += Wide.Height + Gap;
                }

                bitmap.Save(args[0], ImageFormat.Png);
            }

            Console.WriteLine($"Wrote {Path.GetFullPath(args[0])}");
            return 0;
        }
    }
}
