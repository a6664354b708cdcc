/*
 * Draws an EMF metafile stretched to fill the requested rectangle. The metafile is opened once in
 * the constructor and released on Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ZalriTra.KzdLib.Symbol
{
    public class LeftRightSymbol : ISymbol, IDisposable
    {
        readonly Metafile emf;

        public LeftRightSymbol(string path)
        {
            emf = new Metafile(path);
        }

        public void Dispose()
        {
            emf?.Dispose();
        }

        public void Draw(Graphics g, int x, int y, int width, int height)
        {
            g.DrawImage(emf, x, y, width, height);
        }
    }
}
