using System.Windows.Forms;

namespace Solrenor.Windows
{
    /// <summary>
    /// A message box, shown over an owner window (static Show) or on its own (instance Show).
    /// </summary>
    public class MessageBoxEx
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }

        public DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
