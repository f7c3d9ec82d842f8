// Stand-in for Microsoft.VisualBasic's Interaction.InputBox: plain replacement written for this project
// (Mono here has no Microsoft.VisualBasic). A small WinForms dialog with the prompt, a text box, OK and Cancel.
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.VisualBasic
{
    public static class Interaction
    {
        /// <summary>Asks for a line of text; returns it on OK and "" on Cancel. XPos/YPos -1 centre the box on the screen.</summary>
        public static string InputBox(string Prompt, string Title, string DefaultResponse, int XPos, int YPos)
        {
            using (Form form = new Form())
            {
                form.Text = Title;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new Size(360, 130);

                Label label = new Label { Text = Prompt, Location = new Point(9, 9), Size = new Size(260, 80) };
                TextBox textBox = new TextBox { Text = DefaultResponse, Location = new Point(9, 98), Size = new Size(342, 20) };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(276, 9), Size = new Size(75, 23) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(276, 38), Size = new Size(75, 23) };
                form.Controls.AddRange(new Control[] { label, textBox, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                // Here only both at -1 centre the box; in Microsoft.VisualBasic each coordinate at
                // -1 takes its default placement on its own.
                if (XPos == -1 && YPos == -1)
                {
                    form.StartPosition = FormStartPosition.CenterScreen;
                }
                else
                {
                    form.StartPosition = FormStartPosition.Manual;
                    form.Location = new Point(XPos, YPos);
                }

                return form.ShowDialog() == DialogResult.OK ? textBox.Text : "";
            }
        }
    }
}
