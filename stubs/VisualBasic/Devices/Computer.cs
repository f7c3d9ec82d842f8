// Stand-in for Microsoft.VisualBasic.Devices.Computer: plain replacement written for this project
// (the game reads its file-type keys through Computer.Registry).
namespace Microsoft.VisualBasic.Devices
{
    public class Computer
    {
        private readonly RegistryProxy m_registry = new RegistryProxy();

        public RegistryProxy Registry
        {
            get { return m_registry; }
        }
    }
}
