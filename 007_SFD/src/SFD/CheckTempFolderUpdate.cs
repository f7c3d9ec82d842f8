/*
 * Reads the start-up arguments, setting Constants.UpToDate when "upToDate" is present. It then has
 * TempFolder move all staged files, or run its DeleteIfEmpty action otherwise.
 */
namespace SFD
{
    /// <summary>
    /// Applies the files the launcher staged in temp/ when the game is started with "processTemp"
    /// </summary>
    public class CheckTempFolderUpdate
    {
        public StartStatus CheckTempFolder(string[] args)
        {
            bool processTemp = false;
            // Null args counts as no arguments, unknown arguments are ignored, and the order of
            // arguments does not matter.
            if (args != null)
            {
                foreach (string arg in args)
                {
                    if (arg == "processTemp")
                    {
                        processTemp = true;
                    }
                    else if (arg == "upToDate")
                    {
                        Constants.UpToDate = true;
                    }
                }
            }

            if (processTemp)
            {
                return TempFolder.ProcessTempFolder(TempFolderAction.MoveAll);
            }
            return TempFolder.ProcessTempFolder(TempFolderAction.DeleteIfEmpty);
        }
    }
}
