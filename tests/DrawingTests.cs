using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace ZalriTra.KzdLib.Symbol.Tests
{
    /// <summary>
    /// Jobs 2 to 4: symbols drawn, or rasterised, at a size of the caller's.
    /// </summary>
    public class DrawingTests
    {
        const int Margin = 2;

        static readonly int Black = Color.Black.ToArgb();

        static readonly int White = Color.White.ToArgb();

        static readonly int Red = Color.Red.ToArgb();

        static string DataFile(string name) => Path.Combine(SymbolFolderTests.DataFolder, name);

        /// <summary>
        /// Draws onto a red canvas with a margin around the target, as a caller would.
        /// </summary>
        static Bitmap Render(Action<Graphics> draw, int width, int height)
        {
            var canvas = new Bitmap(width + 2 * Margin, height + 2 * Margin);
            using (var g = Graphics.FromImage(canvas))
            {
                g.Clear(Color.Red);
                draw(g);
            }

            return canvas;
        }

        static Bitmap Render(string file, int width, int height)
        {
            return Render(g => SymbolService.DrawImage(g, DataFile(file), Margin, Margin, width, height), width, height);
        }

        static int Pixel(Bitmap canvas, int x, int y) => canvas.GetPixel(Margin + x, Margin + y).ToArgb();

        /// <summary>
        /// A centre symbol paints its whole target: black where expected, white elsewhere, and
        /// nothing outside it.
        /// </summary>
        static void AssertCenterDrawing(Bitmap canvas, int width, int height, Func<int, int, bool> black)
        {
            for (var y = -Margin; y < height + Margin; y++)
            {
                for (var x = -Margin; x < width + Margin; x++)
                {
                    var inside = x >= 0 && y >= 0 && x < width && y < height;
                    var expected = !inside ? Red : black(x, y) ? Black : White;
                    Assert.True(expected == Pixel(canvas, x, y), $"pixel ({x}, {y})");
                }
            }
        }

        [Fact]
        public void CenterFrameKeepsCornersAndEdgeThicknessAtALargerSize()
        {
            using (var canvas = Render("C1.emf", 100, 60))
            {
                AssertCenterDrawing(canvas, 100, 60, (x, y) => x < 2 || x >= 98 || y < 2 || y >= 58);
            }
        }

        [Fact]
        public void CenterFrameSmallerThanItsCornersShowsEachCutToHalf()
        {
            using (var canvas = Render("C1.emf", 3, 3))
            {
                AssertCenterDrawing(canvas, 3, 3, (x, y) => x != 1 || y != 1);
            }
        }

        [Fact]
        public void ThinCenterSymbolIsOneCentredBand()
        {
            // The band is 6 px of a 32 px symbol; (20 - 6 + 1) / 2 puts it at row 7.
            using (var canvas = Render("C2.emf", 40, 20))
            {
                AssertCenterDrawing(canvas, 40, 20, (x, y) => y >= 7 && y < 13);
            }
        }

        [Fact]
        public void CenterSymbolFromABitmapTilesItsRepeatingPart()
        {
            // A 16 px frame with 2 px edges and a tick on every even column inside its top edge:
            // the ticks repeat with the middle, the corners and edges stay as they are.
            var bitmap = new Bitmap(16, 16);
            for (var y = 0; y < 16; y++)
            {
                for (var x = 0; x < 16; x++)
                {
                    if (x < 2 || x >= 14 || y < 2 || y >= 14 || (y == 2 && x % 2 == 0))
                    {
                        bitmap.SetPixel(x, y, Color.Black);
                    }
                }
            }

            using (var symbol = new CenterSymbol(bitmap))
            using (var canvas = Render(g => symbol.Draw(g, Margin, Margin, 40, 30), 40, 30))
            {
                AssertCenterDrawing(canvas, 40, 30,
                    (x, y) => x < 2 || x >= 38 || y < 2 || y >= 28 || (y == 2 && x % 2 == 0));
            }
        }

        [Fact]
        public void MakeBitmapFromEmfScalesTheWholeMetafileToTheSizeAsked()
        {
            // C12 is a 16 px frame: at 32 by 32 all four of its edges are in the bitmap.
            using (var bitmap = SymbolService.MakeBitmapFromEmf(DataFile("C12.emf"), 32, 32))
            {
                Assert.Equal(new Size(32, 32), bitmap.Size);
                foreach (var (x, y) in new[] { (1, 16), (16, 1), (28, 16), (16, 28) })
                {
                    Assert.True(Black == bitmap.GetPixel(x, y).ToArgb(), $"black at ({x}, {y})");
                }

                Assert.Equal(0, bitmap.GetPixel(16, 16).ToArgb());
            }
        }

        [Fact]
        public void LeftRightSymbolIsStretchedOverTheWholeTarget()
        {
            // LR1 is a bar between two caps 4 px wide on a 32 px square; at 64 by 20 each cap is
            // 8 px wide and the space above and below the bar keeps the canvas's colour.
            using (var canvas = Render("LR1.emf", 64, 20))
            {
                foreach (var (x, y) in new[] { (0, 0), (63, 0), (0, 19), (63, 19), (6, 3), (57, 16), (32, 10) })
                {
                    Assert.True(Black == Pixel(canvas, x, y), $"black at ({x}, {y})");
                }

                foreach (var (x, y) in new[] { (10, 3), (32, 3), (53, 16), (32, 17) })
                {
                    Assert.True(Red == Pixel(canvas, x, y), $"untouched at ({x}, {y})");
                }
            }
        }
    }
}
