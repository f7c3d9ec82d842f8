namespace SFD
{
    public partial class Profile
    {
        /// <summary>
        /// Set when the server took the profile of a joining user
        /// </summary>
        public bool Updated { get; set; }
    }
}
