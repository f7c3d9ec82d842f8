/*
 * A one-column row placed in a given list view group, and SetText replaces its only text.
 */
using System.Windows.Forms;

namespace SFD.DedicatedServer
{
    public class ServerStatusListItem : ListViewItem
    {
        public ServerStatusListItem(ListViewGroup group)
            :
            base(new string[1] { "" }, group)
        {

        }

        public void SetText(string text)
        {
            this.SubItems[0].Text = text;
        }
    }
}
