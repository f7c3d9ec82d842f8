namespace SFDLauncher.Properties
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ( object.ReferenceEquals( resourceMan, null ) )
                {
                    resourceMan = new global::System.Resources.ResourceManager( "SFDLauncher.Properties.Resources", typeof( Resources ).Assembly );
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap logo
        {
            get
            {
                return ( ( System.Drawing.Bitmap )( ResourceManager.GetObject( "logo" ) ) );
            }
        }
    }
}
