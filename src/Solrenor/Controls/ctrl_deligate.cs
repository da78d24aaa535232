namespace Solrenor.Controls
{
    /// <summary>
    /// Holds the callback a clock face makes when it is clicked.
    /// </summary>
    public class ctrl_deligate
    {
        public delegate void ClickDelegate();
    }
}
