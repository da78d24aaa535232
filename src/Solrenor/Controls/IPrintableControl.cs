using System.Drawing;

namespace Solrenor.Controls
{
    /// <summary>
    /// A control that PrintConfig places on a printed page and draws into its bounds there.
    /// </summary>
    public interface IPrintableControl
    {
        int Left { get; set; }
        int Top { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        void Print(Graphics g, RectangleF bounds);
    }
}
