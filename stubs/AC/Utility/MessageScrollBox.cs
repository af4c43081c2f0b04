// Stand-in for the maker's scrollable message box (AC.Shared.Utility.MessageScrollBox).
using System.Drawing;
using System.Windows.Forms;

namespace AC.Shared.Utility
{
    /// <summary>A modal message box whose text scrolls, for long messages.</summary>
    public class MessageScrollBox : Form
    {
        MessageScrollBox(string text)
        {
            Text = Application.ProductName;
            ClientSize = new Size(520, 320);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            var ok = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var box = new TextBox { Name = "messageTextBox", Text = text, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
            Controls.Add(box);
            Controls.Add(ok);
            AcceptButton = CancelButton = ok;
        }

        public static DialogResult Show(string text)
        {
            using (var box = new MessageScrollBox(text)) return box.ShowDialog();
        }
    }
}
