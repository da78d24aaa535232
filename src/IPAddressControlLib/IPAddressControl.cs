using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace IPAddressControlLib
{
    /// <summary>
    /// A four-field IPv4 address entry. Each field holds only digits, at most three, and at most
    /// 255. Text and ToString give the dotted address, with an empty field left empty, so a blank
    /// control reads "...". Setting Text reads a dotted address by the same field rule.
    /// </summary>
    public class IPAddressControl : UserControl
    {
        private const int FieldCount = 4;

        private FieldControl[] _fields = new FieldControl[FieldCount];
        private Label[] _dots = new Label[FieldCount - 1];
        private bool _allowInternalTab;
        private bool _autoHeight;
        private bool _readOnly;
        // Above zero while several fields are set at once, so TextChanged is raised only once.
        private int _bulkSet;

        public IPAddressControl()
        {
            SuspendLayout();
            for (int i = 0; i < FieldCount; i++)
            {
                _fields[i] = new FieldControl(this, i);
                _fields[i].Click += new EventHandler(Field_Click);
                Controls.Add(_fields[i]);
                if (i < FieldCount - 1)
                {
                    _dots[i] = new Label();
                    _dots[i].Text = ".";
                    _dots[i].TextAlign = ContentAlignment.MiddleCenter;
                    _dots[i].Click += new EventHandler(Field_Click);
                    Controls.Add(_dots[i]);
                }
            }
            BackColor = SystemColors.Window;
            AllowInternalTab = false;
            ResumeLayout(false);
        }

        /// <summary>
        /// Raised for each field whose text changed.
        /// </summary>
        public event EventHandler<FieldChangedEventArgs> FieldChangedEvent;

        #region Public properties

        /// <summary>
        /// When true, Tab moves from field to field inside the control; when false, only the first
        /// field is a tab stop, so Tab leaves the control.
        /// </summary>
        public bool AllowInternalTab
        {
            get { return _allowInternalTab; }
            set
            {
                _allowInternalTab = value;
                for (int i = 1; i < FieldCount; i++)
                    _fields[i].TabStop = value;
            }
        }

        /// <summary>
        /// When true, the height follows the font: one field's height inside the border.
        /// </summary>
        public bool AutoHeight
        {
            get { return _autoHeight; }
            set
            {
                _autoHeight = value;
                if (value)
                    Height = AutoSizedHeight();
            }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                foreach (FieldControl field in _fields)
                    field.ReadOnly = value;
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get
            {
                string[] parts = new string[FieldCount];
                for (int i = 0; i < FieldCount; i++)
                    parts[i] = _fields[i].Text.Length == 0 ? "" : int.Parse(_fields[i].Text).ToString();
                return string.Join(".", parts);
            }
            set
            {
                // Missing fields are left empty and fields past the fourth are ignored.
                string[] parts = (value ?? "").Split('.');
                SetFields(i => i < parts.Length ? parts[i] : "");
            }
        }

        #endregion

        #region Public methods

        public byte[] GetAddressBytes()
        {
            // An empty field counts as 0.
            byte[] bytes = new byte[FieldCount];
            for (int i = 0; i < FieldCount; i++)
                bytes[i] = _fields[i].Text.Length == 0 ? (byte)0 : byte.Parse(_fields[i].Text);
            return bytes;
        }

        public void SetAddressBytes(byte[] bytes)
        {
            SetFields(i => bytes[i].ToString());
        }

        public override string ToString()
        {
            return Text;
        }

        #endregion

        #region Field handling

        /// <summary>
        /// The rule for a field's text: its digits only, the first three of them, and 255 at most.
        /// </summary>
        internal static string CleanField(string text)
        {
            string digits = "";
            foreach (char c in text)
                if (c >= '0' && c <= '9' && digits.Length < 3)
                    digits += c;
            if (digits.Length > 0 && int.Parse(digits) > 255)
                digits = "255";
            return digits;
        }

        private void SetFields(Func<int, string> fieldText)
        {
            string before = Text;
            _bulkSet++;
            try
            {
                for (int i = 0; i < FieldCount; i++)
                    _fields[i].Text = CleanField(fieldText(i));
            }
            finally
            {
                _bulkSet--;
            }
            if (Text != before)
                OnTextChanged(EventArgs.Empty);
        }

        internal void OnFieldChanged(FieldChangedEventArgs e)
        {
            if (FieldChangedEvent != null)
                FieldChangedEvent(this, e);
            if (_bulkSet == 0)
                OnTextChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Passes the caret from one field to its neighbour. The action tells the field that takes
        /// the focus where its caret goes: Home or End of its text, Trim to drop its last digit (a
        /// backspace that crossed the dot), None to select its whole text.
        /// </summary>
        internal void CedeFocus(int fieldIndex, Direction direction, Action action)
        {
            int next = direction == Direction.Forward ? fieldIndex + 1 : fieldIndex - 1;
            if (next < 0 || next >= FieldCount)
                return;
            FieldControl field = _fields[next];
            field.Focus();
            switch (action)
            {
                case Action.None:
                    field.SelectAll();
                    break;
                case Action.Home:
                    field.Select(0, 0);
                    break;
                case Action.End:
                    field.Select(field.Text.Length, 0);
                    break;
                case Action.Trim:
                    if (field.Text.Length > 0 && !field.ReadOnly)
                        field.Text = field.Text.Substring(0, field.Text.Length - 1);
                    field.Select(field.Text.Length, 0);
                    break;
            }
        }

        private void Field_Click(object sender, EventArgs e)
        {
            OnClick(e);
        }

        #endregion

        #region Layout

        private int AutoSizedHeight()
        {
            return SizeFromClientSize(new Size(0, _fields[0].PreferredHeight)).Height;
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if (_autoHeight)
                height = AutoSizedHeight();
            base.SetBoundsCore(x, y, width, height, specified);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            if (_fields[0] == null)
                return;
            if (_autoHeight)
                Height = AutoSizedHeight();
            PerformLayout();
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            if (_fields[0] == null)
                return;
            foreach (FieldControl field in _fields)
                field.BackColor = BackColor;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // Layout can run from the base constructor, before the fields exist.
            if (_fields[0] == null)
                return;
            Rectangle area = ClientRectangle;
            int dotWidth = TextRenderer.MeasureText(".", Font, Size.Empty, TextFormatFlags.NoPadding).Width + 2;
            int fieldWidth = Math.Max(0, (area.Width - dotWidth * (FieldCount - 1)) / FieldCount);
            int height = _fields[0].PreferredHeight;
            int top = area.Top + Math.Max(0, (area.Height - height) / 2);
            int x = area.Left;
            for (int i = 0; i < FieldCount; i++)
            {
                _fields[i].SetBounds(x, top, fieldWidth, height);
                x += fieldWidth;
                if (i < FieldCount - 1)
                {
                    _dots[i].SetBounds(x, top, dotWidth, height);
                    x += dotWidth;
                }
            }
        }

        #endregion

        /// <summary>
        /// One of the four number fields.
        /// </summary>
        private class FieldControl : TextBox
        {
            private IPAddressControl _owner;
            private int _index;

            public FieldControl(IPAddressControl owner, int index)
            {
                _owner = owner;
                _index = index;
                BorderStyle = BorderStyle.None;
                TextAlign = HorizontalAlignment.Center;
                MaxLength = 3;
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                bool caretAtStart = SelectionStart == 0 && SelectionLength == 0;
                bool caretAtEnd = SelectionStart == TextLength && SelectionLength == 0;
                if (e.KeyCode == Keys.Left && caretAtStart)
                {
                    _owner.CedeFocus(_index, Direction.Reverse, Action.End);
                    e.Handled = e.SuppressKeyPress = true;
                }
                else if (e.KeyCode == Keys.Right && caretAtEnd)
                {
                    _owner.CedeFocus(_index, Direction.Forward, Action.Home);
                    e.Handled = e.SuppressKeyPress = true;
                }
                else if (e.KeyCode == Keys.Back && caretAtStart)
                {
                    _owner.CedeFocus(_index, Direction.Reverse, Action.Trim);
                    e.Handled = e.SuppressKeyPress = true;
                }
                base.OnKeyDown(e);
            }

            protected override void OnKeyPress(KeyPressEventArgs e)
            {
                // A dot or a space moves on to the next field; other characters that are not
                // digits are refused. Control characters (backspace, paste) pass.
                if (e.KeyChar == '.' || e.KeyChar == ' ')
                {
                    if (TextLength > 0 && SelectionLength == 0)
                        _owner.CedeFocus(_index, Direction.Forward, Action.None);
                    e.Handled = true;
                }
                else if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
                {
                    e.Handled = true;
                }
                base.OnKeyPress(e);
            }

            protected override void OnTextChanged(EventArgs e)
            {
                // Pasted text is brought to the field rule; the assignment comes back here once.
                string clean = CleanField(Text);
                if (clean != Text)
                {
                    Text = clean;
                    Select(TextLength, 0);
                    return;
                }
                base.OnTextChanged(e);
                FieldChangedEventArgs args = new FieldChangedEventArgs();
                args.FieldIndex = _index;
                args.Text = Text;
                _owner.OnFieldChanged(args);
                // A full field typed by the user moves on to the next one.
                if (Focused && TextLength == 3 && SelectionStart == 3)
                    _owner.CedeFocus(_index, Direction.Forward, Action.None);
            }
        }
    }
}
