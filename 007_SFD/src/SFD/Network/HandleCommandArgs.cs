namespace SFD
{
    /// <summary>
    /// A command to run (e.g. "/SLOMO 1") with who gave it; globalMessageCommand returns the text to show everyone
    /// </summary>
    public class HandleCommandArgs
    {
        public string command;
        public string globalMessageCommand;
        public HandleCommandOrigin origin;
        public int UserIdentifier;

        public HandleCommandArgs()
        {
            this.command = "";
            this.globalMessageCommand = "";
            this.origin = HandleCommandOrigin.User;
            this.UserIdentifier = 0;
        }
    }
}
