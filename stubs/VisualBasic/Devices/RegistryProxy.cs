// Stand-in for Microsoft.VisualBasic.Devices's registry view: plain replacement written for this project,
// over Microsoft.Win32.Registry (Mono keeps its own registry store).
using Microsoft.Win32;

namespace Microsoft.VisualBasic.Devices
{
    public class RegistryProxy
    {
        public RegistryKey CurrentUser
        {
            get { return Registry.CurrentUser; }
        }
    }
}
