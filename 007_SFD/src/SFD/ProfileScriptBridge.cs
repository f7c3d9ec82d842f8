/*
 * Wraps a Profile so scripts can read its name and gender through the script interface. Dispose
 * drops the reference, after which Name returns an empty string, Gender reports Male and
 * GetProfile returns null.
 */
namespace SFD
{
    public class ProfileScriptBridge : SFDGameScriptInterface.IProfile
    {
        private Profile m_profile;

        public ProfileScriptBridge(Profile profile)
        {
            m_profile = profile;
        }

        public void Dispose()
        {
            m_profile = null;
        }

        ~ProfileScriptBridge()
        {
        }

        public Profile GetProfile()
        {
            return m_profile;
        }

        public override string Name
        {
            get
            {
                if (m_profile == null)
                {
                    return "";
                }
                return m_profile.Name;
            }
        }

        public override SFDGameScriptInterface.Gender Gender
        {
            get
            {
                if (m_profile != null)
                {
                    // Maps the game's GenderType onto the script Gender; any other value, such as
                    // 0, falls through to Male below.
                    switch (m_profile.Gender)
                    {
                        case Player.GenderType.Male:
                            return SFDGameScriptInterface.Gender.Male;
                        case Player.GenderType.Female:
                            return SFDGameScriptInterface.Gender.Female;
                    }
                }
                return SFDGameScriptInterface.Gender.Male;
            }
        }
    }
}
