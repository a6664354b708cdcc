/*
 * Draws a symbol at any target size by cutting it into nine pieces instead of stretching it. The
 * source is rasterized to 32×32 or supplied as a bitmap, and BitmapDivider scans its pixels once.
 * That scan finds the bounding box of opaque black pixels and, in each direction, a periodic span
 * inside it. Draw copies the four corners unscaled, tiles the horizontal span along the top and
 * bottom edges and the vertical span down the sides, then fills the middle with both spans.
 * Symbols whose black area is at most FIXEDH rows tall are not tiled vertically; they are drawn as
 * one vertically centred strip.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ZalriTra.KzdLib.Symbol
{
    /// <summary>
    /// Half-open pixel interval [Low, High) used for either axis. Left/Right and Top/Bottom are
    /// aliases so the same value reads naturally for columns or rows, and Width and Height are both
    /// High − Low.
    /// </summary>
    struct Range
    {
        public int Left => Low;

        public int Right => High;

        public int Width => High - Low;

        public int Top => Low;

        public int Bottom => High;

        public int Height => High - Low;

        public int Low;

        public int High;

        public Range(int lo, int hi)
        {
            Low = lo;
            High = hi;
        }
    }

    class Region
    {
        public int Lo { get; }

        public int Mid { get; }

        public int Hi { get; }

        public Region(int lo, int mid, int hi)
        {
            Lo = lo;
            Mid = mid;
            Hi = hi;
        }
    }

    public class CenterSymbol : ISymbol, IDisposable
    {
        /// <summary>
        /// Set once by Divide. horizontal and vertical are the end-exclusive black bounding box;
        /// the two Repeat ranges are the sub-spans that Draw tiles to fill extra width or height.
        /// </summary>
        Range horizontal, horizontalRepeat, vertical, verticalRepeat;

        /// <summary>
        /// Owned by this instance and released in Dispose, including a bitmap handed to the second
        /// constructor.
        /// </summary>
        readonly Bitmap bitmap;

        public CenterSymbol(string path)
        {
            // The EMF is rasterized at a fixed 32×32, so the slicing and every pixel Draw copies
            // come from that resolution.
            this.bitmap = SymbolService.MakeBitmapFromEmf(path, 32, 32);
            Divide(bitmap);
        }

        public CenterSymbol(Bitmap bitmap)
        {
            this.bitmap = bitmap;
            Divide(bitmap);
        }

        public void Dispose()
        {
            bitmap?.Dispose();
        }

        /// <summary>
        /// Right and bottom get +1 so the ranges are end-exclusive. The repeat searches take both
        /// bounding ranges, so they must run after them.
        /// </summary>
        private void Divide(Bitmap bitmap)
        {
            var divider = new BitmapDivider(bitmap);
            var l = divider.FirstColumnWithBlackPixel();
            var r = divider.LastColumnWithBlackPixel() + 1;

            horizontal = new Range(l, r);

            var t = divider.FirstRowWithBlackPixel();
            var b = divider.LastRowWithBlackPixel() + 1;
            vertical = new Range(t, b);

            horizontalRepeat = divider.GetHorizontalRepeat(horizontal, vertical);
            verticalRepeat = divider.GetVerticalRepeat(horizontal, vertical);
        }

        /// <summary>
        /// 中心シンボルを描画する
        /// </summary>
        public void Draw(Graphics g, int dx, int dy, int dw, int dh)
        {
            // A bounding box with zero width or height has nothing to slice, so nothing is drawn,
            // not even the white background.
            if (horizontal.Width == 0 || vertical.Height == 0)
            {
                return;
            }

            // Clears the target to white, so any area no piece covers ends up white. One such area
            // is above and below the centred strip of a short symbol.
            g.FillRectangle(Brushes.White, dx, dy, dw, dh);

            // xlo and xhi are the unscaled left and right corner widths, and xmd is the width left
            // for tiling; the y values are the same for rows. Example: dw=100 with horizontal
            // [4,28) and horizontalRepeat [10,14) gives (6, 14, 80).
            var (xlo, xhi, xmd) = DivideToRegion(dw, horizontal, horizontalRepeat);
            var (ylo, yhi, ymd) = DivideToRegion(dh, vertical, verticalRepeat);

            // 左上
            if (xlo > 0 && ylo > 0)
            {
                // Corners are copied pixel for pixel from the corners of the bounding box.
                var rectangle = new Rectangle(horizontal.Left, vertical.Top, xlo, ylo);
                g.DrawImage(bitmap, dx, dy, rectangle, GraphicsUnit.Pixel);
            }

            // 右上
            if (xhi > 0 && ylo > 0)
            {
                // Right-hand pieces take the last xhi columns of the box and sit flush with the
                // target's right edge, so they keep their size whatever dw is.
                var rectangle = new Rectangle(horizontal.Right - xhi, vertical.Top, xhi, ylo);
                g.DrawImage(bitmap, dx + dw - xhi, dy, rectangle, GraphicsUnit.Pixel);
            }

            // 左下
            if (xlo > 0 && yhi > 0)
            {
                var rectangle = new Rectangle(horizontal.Left, vertical.Bottom - yhi, xlo, yhi);
                g.DrawImage(bitmap, dx, dy + dh - yhi, rectangle, GraphicsUnit.Pixel);
            }

            // 右下
            if (xhi > 0 && yhi > 0)
            {
                var rectangle = new Rectangle(horizontal.Right - xhi, vertical.Bottom - yhi, xhi, yhi);
                g.DrawImage(bitmap, dx + dw - xhi, dy + dh - yhi, rectangle, GraphicsUnit.Pixel);
            }

            // 上
            if (xmd > 0 && ylo > 0)
            {
                // Places copies of the horizontal repeat span side by side, from the end of the
                // left corner to the start of the right one. Each step is clipped to the room
                // left, so 10 pixels with a 4-wide span draws 4, 4 and 2. width starts at 1 only
                // to enter the loop; the width > 0 test stops the loop if a step comes out as
                // zero.
                for (int width = 1, x = dx + xlo; width > 0 && x < dx + dw - xhi; x += width)
                {
                    width = Math.Min(horizontalRepeat.Width, (dx + dw - xhi) - x);
                    var rectangle = new Rectangle(horizontalRepeat.Left, vertical.Top, width, ylo);
                    g.DrawImage(bitmap, x, dy, rectangle, GraphicsUnit.Pixel);
                }
            }

            // 下
            if (xmd > 0 && yhi > 0)
            {
                // Same tiling as the top edge, but sourced from the last yhi rows of the box.
                for (int width = 1, x = dx + xlo; width > 0 && x < dx + dw - xhi; x += width)
                {
                    width = Math.Min(horizontalRepeat.Width, dx + dw - xhi - x);
                    var rectangle = new Rectangle(horizontalRepeat.Left, vertical.Bottom - yhi, width, yhi);
                    g.DrawImage(bitmap, x, dy + dh - yhi, rectangle, GraphicsUnit.Pixel);
                }
            }

            // 左
            if (xlo > 0 && ymd > 0)
            {
                // At most FIXEDH rows tall, GetVerticalRepeat returned the whole vertical range,
                // so for dh > 1 DivideToRegion gave ylo = yhi = 0 and ymd = dh. One strip of the
                // full symbol height, cut to ymd if taller, is drawn centred. Example: dh=20 and
                // height 8 give a top offset of (20−8+1)/2 = 6.
                if (vertical.Height <= BitmapDivider.FIXEDH)
                {
                    var height = Math.Min(verticalRepeat.Height, ymd);
                    var rectangle = new Rectangle(horizontal.Left, verticalRepeat.Top, xlo, height);
                    g.DrawImage(bitmap, dx, dy + (dh - height + 1) / 2, rectangle, GraphicsUnit.Pixel);
                }
                else
                {
                    // Taller symbols tile the vertical repeat span down the left edge between the
                    // corners, clipped like the horizontal loops.
                    for (int height = 1, y = dy + ylo; height > 0 && y < dy + dh - yhi; y += height)
                    {
                        height = Math.Min(verticalRepeat.Height, dy + dh - yhi - y);
                        var rectangle = new Rectangle(horizontal.Left, verticalRepeat.Top, xlo, height);
                        g.DrawImage(bitmap, dx, y, rectangle, GraphicsUnit.Pixel);
                    }
                }
            }

            // 右
            if (xhi > 0 && ymd > 0)
            {
                // Same centring and tiling as the left edge, using the rightmost xhi columns.
                if (vertical.Height <= BitmapDivider.FIXEDH)
                {
                    var height = Math.Min(verticalRepeat.Height, ymd);
                    var rectangle = new Rectangle(horizontal.Right - xhi, verticalRepeat.Top, xhi, height);
                    g.DrawImage(bitmap, dx + dw - xhi, dy + (dh - height + 1) / 2, rectangle, GraphicsUnit.Pixel);
                }
                else
                {
                    for (int height = 1, y = dy + ylo; height > 0 && y < (dy + dh) - yhi; y += height)
                    {
                        height = Math.Min(verticalRepeat.Height, (dy + dh) - yhi - y);
                        var rectangle = new Rectangle(horizontal.Right - xhi, verticalRepeat.Top, xhi, height);
                        g.DrawImage(bitmap, dx + dw - xhi, y, rectangle, GraphicsUnit.Pixel);
                    }
                }
            }

            // 中心
            if (xmd > 0 && ymd > 0)
            {
                // Short symbols get a single row of horizontal tiles at the same centred offset as
                // the side strips. Taller ones get a grid of tiles, rows outer and columns inner,
                // each clipped at the right and bottom.
                if (vertical.Height <= BitmapDivider.FIXEDH)
                {
                    var height = Math.Min(verticalRepeat.Height, ymd);
                    var width = 1;
                    var x = dx + xlo;
                    while (width > 0 && x < dx + dw - xhi)
                    {
                        width = Math.Min(horizontalRepeat.Width, (dx + dw - xhi) - x);
                        var rectangle = new Rectangle(horizontalRepeat.Left, verticalRepeat.Top, width, height);
                        g.DrawImage(bitmap, x, dy + (dh - height + 1) / 2, rectangle, GraphicsUnit.Pixel);
                        x += width;
                    }
                }
                else
                {
                    for (int height = 1, y = dy + ylo; height > 0 && y < (dy + dh) - yhi; y += height)
                    {
                        height = Math.Min(verticalRepeat.Height, (dy + dh) - yhi - y);
                        for (int width = 1, x = dx + xlo; width > 0 && x < dx + dw - xhi; x += width)
                        {
                            width = Math.Min(horizontalRepeat.Width, dx + dw - xhi - x);
                            var rectangle = new Rectangle(horizontalRepeat.Left, verticalRepeat.Top, width, height);
                            g.DrawImage(bitmap, x, y, rectangle, GraphicsUnit.Pixel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits a target length into head, tail and middle. head is the gap from outer's start to
        /// inner's start, and tail the gap from inner's end to outer's end, each capped at half the
        /// length. Example: value=15 with outer [4,28) and inner [10,14) gives head=min(6,7)=6,
        /// tail=min(14,7)=7 and mid=2. A length of 0 or 1 returns a one-pixel head only.
        /// </summary>
        private (int head, int tail, int mid) DivideToRegion(int value, Range outer, Range inner)
        {
            if (value <= 1)
            {
                return (1, 0, 0);
            }

            var head = Math.Min(inner.Low - outer.Low, value / 2);
            var tail = Math.Min(outer.High - inner.High, value / 2);
            var mid = value - head - tail;
            return (head, tail, Math.Max(mid, 0));
        }
    }

    /// <summary>
    /// Holds a copy of a bitmap's pixels and answers black-pixel queries: bounding rows and
    /// columns, and the repeating spans CenterSymbol tiles. Black means exactly opaque black, so
    /// greys and transparent pixels count as background.
    /// </summary>
    class BitmapDivider
    {
        /// <summary>
        /// Height in pixels at or below which rows are neither searched for a repeat nor tiled by
        /// Draw.
        /// </summary>
        public const int FIXEDH = 10;

        int Width { get; }

        int Height { get; }

        readonly int stride;

        readonly byte[] imageData;

        public BitmapDivider(Bitmap bitmap)
        {
            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // Locking as 32bppArgb gives 4 bytes per pixel whatever the source format. The rows
            // are copied into a managed array, so the bitmap is unlocked at once and later reads
            // only index that array.
            var bmpData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            Width = bmpData.Width;
            Height = bmpData.Height;
            // A row's byte length can exceed Width × 4, so pixel offsets use stride instead of the
            // width.
            stride = bmpData.Stride;
            imageData = new byte[stride * Height];
            Marshal.Copy(bmpData.Scan0, imageData, 0, imageData.Length);
            bitmap.UnlockBits(bmpData);
        }

        Color GetPixel(int x, int y)
        {
            // In memory this format stores blue, green, red, then alpha, hence the reversed
            // indexes.
            var offset = y * stride + x * 4;
            return Color.FromArgb(imageData[offset + 3], imageData[offset + 2], imageData[offset + 1],
                imageData[offset + 0]);
        }

        /// <summary>
        /// 最初に黒が存在する列インデックス
        /// </summary>
        public int FirstColumnWithBlackPixel()
        {
            for (var x = 0; x < Width; x++)
            {
                if (HasBlackPixelInColumn(x))
                {
                    return x;
                }
            }

            // −1 means no column holds a black pixel; the Last and row variants return −1 in the
            // same case.
            return -1;
        }

        /// <summary>
        /// 最後に黒が存在する列インデックス
        /// </summary>
        public int LastColumnWithBlackPixel()
        {
            for (var x = Width - 1; x >= 0; x--)
            {
                if (HasBlackPixelInColumn(x))
                {
                    return x;
                }
            }

            return -1;
        }

        /// <summary>
        /// 最初に黒が含まれる行インデックス
        /// </summary>
        public int FirstRowWithBlackPixel()
        {
            for (var y = 0; y < Height; y++)
            {
                if (HasBlackPixelInRow(y))
                {
                    return y;
                }
            }

            return -1;
        }

        /// <summary>
        /// 最後に黒が含まれる行インデックス
        /// </summary>
        public int LastRowWithBlackPixel()
        {
            for (var y = Height - 1; y >= 0; y--)
            {
                if (HasBlackPixelInRow(y))
                {
                    return y;
                }
            }

            return -1;
        }

        /// <summary>
        /// 指定列に黒が存在するか
        /// </summary>
        public bool HasBlackPixelInColumn(int x)
        {
            for (var y = 0; y < Height; y++)
            {
                if (IsBlack(x, y))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 指定行に黒が含まれるか
        /// </summary>
        public bool HasBlackPixelInRow(int y)
        {
            for (var x = 0; x < Width; x++)
            {
                if (IsBlack(x, y))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 指定ピクセルが黒であるか
        /// </summary>
        public bool IsBlack(int x, int y)
        {
            return IsBlack(GetPixel(x, y).ToArgb());
        }

        /// <summary>
        /// 指定カラーコードが黒であるか
        /// </summary>
        static bool IsBlack(int color)
        {
            // Compares the whole ARGB value, so only alpha 255 with zero red, green and blue
            // matches.
            return color == unchecked((int)0xFF000000);
        }

        /// <summary>
        /// Compares two w×h blocks, with top-left corners at (x1,y1) and (x2,y2), by black or
        /// non-black only, stopping at the first mismatch. Callers must keep both blocks inside the
        /// bitmap, because indexes are not checked.
        /// </summary>
        public bool SamePattern(int x1, int y1, int w, int h, int x2, int y2)
        {
            for (var y = 0; y < h; y++)
            {
                for (var x = 0; x < w; x++)
                {
                    if (IsBlack(x1 + x, y1 + y) != IsBlack(x2 + x, y2 + y))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Looks for a column block that repeats to the right over the box's full height. Start
        /// columns j go left to right, and for each one, block widths i run from the largest that
        /// fits twice down to 1. The first block whose copies reach the midpoint wins, so an
        /// earlier start beats a wider block further right. If none does, the single middle column
        /// is returned.
        /// </summary>
        public Range GetHorizontalRepeat(Range horizontal, Range vertical)
        {
            var l = horizontal.Low;
            var r = horizontal.High;
            var t = vertical.Low;
            var h = vertical.Height;

            // 圧縮してできるだけ中央寄り
            var m1 = (l + r) / 2;
            var m2 = Math.Min(m1 + 1, r);
            var found = false;
            for (var j = l; j < r && !found; j++)
            {
                for (var i = (r - j) / 2; i > 0 && !found; i--)
                {
                    // Walks copies at j+i, j+2i and so on while they match the block at j. This
                    // loop does not test found, so after a hit it keeps extending m2 to the end of
                    // the last matching copy. Example: l=4, r=28, j=4, i=12 compares columns 4–15
                    // with 16–27; a match ends at 28 ≥ 16, giving [4,28).
                    for (var x = j + i; x <= r - i; x += i)
                    {
                        if (!SamePattern(j, t, i, h, x, t))
                            break;
                        if (x + i >= (l + r) / 2)
                        {
                            found = true;
                            m1 = j;
                            m2 = x + i;
                        }
                    }
                }
            }

            return new Range(m1, m2);
        }

        /// <summary>
        /// Row-wise counterpart of GetHorizontalRepeat. It compares row blocks across the box's
        /// full width.
        /// </summary>
        public Range GetVerticalRepeat(Range horizontal, Range vertical)
        {
            // 高さが FIXEDH 以下なら、垂直方向に圧縮しない
            if (vertical.Height <= FIXEDH)
            {
                return vertical;
            }

            var t = vertical.Low;
            var b = vertical.High;
            var l = horizontal.Low;
            var w = horizontal.Width;
            var m1 = (t + b) / 2;
            var m2 = Math.Min(m1 + 1, b);
            var found = false;
            for (var j = t; j < b && !found; j++)
            {
                for (var i = (b - j) / 2; i > 0 && !found; i--)
                {
                    for (var y = j + i; y <= b - i; y += i)
                    {
                        if (!SamePattern(l, j, w, i, l, y))
                            break;
                        if (y + i >= (t + b) / 2)
                        {
                            found = true;
                            m1 = j;
                            m2 = y + i;
                        }
                    }
                }
            }

            return new Range(m1, m2);
        }
    }
}
