/*
 * Finds symbol EMF files, turns each into a drawable symbol chosen by its file-name prefix, and
 * caches the results. The folder comes from a registry value, with a fixed fallback path.
 * DrawImage keeps one ISymbol per path and reuses it at every size. ToBitmapSource renders into an
 * off-screen bitmap, converts it to a WPF BitmapSource and caches that per path and size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace ZalriTra.KzdLib.Symbol
{
    public class SymbolService
    {
        /// <summary>
        /// Keyed by path, width and height, because a rendered image is valid at one size only.
        /// </summary>
        static readonly Dictionary<Tuple<string, int, int>, BitmapSource> bitmapSourceDict = new Dictionary<Tuple<string, int, int>, BitmapSource>();

        static readonly Dictionary<string, ISymbol> symbolDict = new Dictionary<string, ISymbol>();

        public const string CenterSymbolPrefix = "C";

        public const string LeftRightSymbolPrefix = "LR";

        private SymbolService()
        {
        }

        public static IEnumerable<SymbolFile> GetSymbolFiles(string prefix)
        {
            // Index is the file name after the prefix, so C12.emf gives 12 for prefix "C".
            // int.Parse throws if that remainder is not a whole number.
            return Directory.GetFiles(GetSymbolFolder(), prefix + "*.emf")
                .Select(f => new SymbolFile
                {
                    Path = f,
                    Index = int.Parse(Path.GetFileNameWithoutExtension(f).Substring(prefix.Length))
                });
        }

        public static string GetSymbolFolder()
        {
            // Reads the 32-bit view of HKLM, so a 64-bit process sees the same key. A missing key
            // or value falls through to the default folder.
            using (var hkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .OpenSubKey(@"Software\ZalriTra\Kouteizu"))
            {
                if (hkey != null)
                {
                    var value = hkey.GetValue("DIR_SYMBOL");
                    if (value != null)
                    {
                        return value.ToString();
                    }
                }
            }

            return @"C:\Program Files (x86)\ZalriTra\kouteizu\symbol";
        }

        public static BitmapSource ToBitmapSource(string path, int width, int height)
        {
            if (bitmapSourceDict.TryGetValue(Tuple.Create(path, width, height), out var source))
            {
                return source;
            }

            using (var bmp = new Bitmap(width, height))
            using (var g = Graphics.FromImage(bmp))
            {
                // Builds a new symbol instead of using symbolDict and disposes it right after
                // drawing. The cast works because both symbol types implement IDisposable.
                var symbol = CreateSymbol(path);
                DrawSymbol(g, symbol, 0, 0, width, height);
                ((IDisposable) symbol).Dispose();

                // GetHbitmap creates a GDI bitmap that must be freed, so DeleteObject releases it
                // once the BitmapSource has been made.
                var hBitmap = bmp.GetHbitmap();
                source = System.Windows.Interop.Imaging
                    .CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty,
                        BitmapSizeOptions.FromWidthAndHeight(width, height));
                DeleteObject(hBitmap);
                bitmapSourceDict.Add(Tuple.Create(path, width, height), source);
                return source;
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        public static void DrawImage(Graphics g, string path, int x, int y, int width, int height)
        {
            if (!symbolDict.TryGetValue(path, out var symbol))
            {
                symbol = CreateSymbol(path);
                symbolDict.Add(path, symbol);
            }

            DrawSymbol(g, symbol, x, y, width, height);
        }

        static void DrawSymbol(Graphics g, ISymbol symbol, int x, int y, int width, int height)
        {
            symbol.Draw(g, x, y, width, height);
        }

        static ISymbol CreateSymbol(string path)
        {
            // Names starting with the centre prefix become nine-slice CenterSymbols; every other
            // file is drawn as a stretched metafile.
            return IsCenterSymbol(path) ? new CenterSymbol(path) : (ISymbol) new LeftRightSymbol(path);
        }

        public static Bitmap MakeBitmapFromEmf(string path, int width, int height)
        {
            using (var emf = new Metafile(path))
            {
                var bmp = new Bitmap(width, height);
                // The bitmap takes the metafile's resolution while drawing and is tagged 96 DPI
                // afterwards. The caller owns the returned bitmap.
                bmp.SetResolution(emf.HorizontalResolution, emf.VerticalResolution);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.DrawImage(emf, 0, 0, width, height);
                    bmp.SetResolution(96, 96);
                    return bmp;
                }
            }
        }


        static bool IsCenterSymbol(string path)
        {
            return Path.GetFileName(path).StartsWith(CenterSymbolPrefix);
        }
    }

    public class SymbolFile
    {
        public string Path { get; set; }

        public int Index { get; set; }

        public BitmapSource ToBitmapSource(int width, int height)
        {
            return SymbolService.ToBitmapSource(Path, width, height);
        }

        public void Draw(Graphics g, int x, int y, int width, int height)
        {
            SymbolService.DrawImage(g, Path, x, y, width, height);
        }
    }
}
