namespace Solrenor.UnitWindow
{
    /// <summary>
    /// A port of the telecom card. The card's T1/J1/E1 mode, chosen on TelecomPort, is passed to
    /// every port so each shows the choices that fit the mode.
    /// </summary>
    internal class TelecomUserControl : UserTabControl
    {
        /// <summary>
        /// The ports set configNew themselves.
        /// </summary>
        public TelecomUserControl()
            : base(null)
        {
        }

        public virtual void Set_T1J1E1(TelecomPort.T1J1E1 mode)
        {
        }
    }
}
