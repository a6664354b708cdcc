/*
 * Contract for drawing a symbol into a target pixel rectangle on a Graphics.
 */
using System.Drawing;

namespace ZalriTra.KzdLib.Symbol
{
    public interface ISymbol
    {
        void Draw(Graphics g, int x, int y, int width, int height);
    }
}
