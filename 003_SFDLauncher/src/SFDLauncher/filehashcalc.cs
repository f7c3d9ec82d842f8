using System;
using System.IO;
using System.Security.Cryptography;

namespace M5CalcFiles
{
    /// <summary>
    /// A class that calculates md5 hashes.
    /// </summary>
    public static class FileHashCalc
    {
        /// <summary>
        /// Gets the file list of a specified directory as well as the MD5 hashes.
        /// </summary>
        /// <param name="directory">The directory to get file list and MD5 hashes from.</param>
        /// <returns>A string containing one line per file formatted as [Filename]|[MD5 Hash] and a caret delimiting each line.</returns>
        public static string GetFileList( string directory )
        {
            if ( !Directory.Exists( directory ) )
            {
                // A missing directory and any exception during hashing both return the
                // EXCEPTION_LOCAL sentinel, so callers can tell them apart from an empty
                // directory.
                return EXCEPTION_LOCAL;
            }

            try
            {
            string fileList = "";

            string[] filenames = Directory.GetFiles( directory, "*", SearchOption.AllDirectories );

            // Returning here keeps the Remove below from getting index -1 on an empty string. An
            // empty directory yields "", not EXCEPTION_LOCAL.
            if ( filenames.Length == 0 )
            {
                return "";
            }
            
            foreach ( string filename in filenames )
            {
                // Paths from Directory.GetFiles begin with the directory as passed. For "C:\Game"
                // and "C:\Game\Content\a.xnb" the entry becomes "Content\a.xnb|hash^".
                fileList += filename.Replace( directory + "\\" , "" ) + "|" + MD5CalcFile( filename ) + "^";
            }

            // remove last caret
            fileList = fileList.Remove( fileList.Length - 1 , 1 );

            return fileList;
            }
            catch ( Exception )
            {
                return EXCEPTION_LOCAL;
            }
        }

        /// <summary>
        /// Calculates the MD5 hash of a single file.
        /// </summary>
        /// <param name="filepath">Path to the file to calculate MD5 hash for.</param>
        /// <returns>The MD5 hash for the single file.</returns>
        public static string MD5CalcFile( string filepath )
        {
            string returnValue = "";

            // Opened read-only with the default share mode. This fails if another process holds
            // the file open for writing.
            using ( FileStream openedFile = new FileStream( filepath , System.IO.FileMode.Open , System.IO.FileAccess.Read ) )
            {
                using ( var md5 = new MD5CryptoServiceProvider() )
                {
                    byte[] hashBytes = md5.ComputeHash( openedFile );
                    // Base64 of the 16-byte digest gives 24 characters ending in "==", not the
                    // usual hex form.
                    returnValue = Convert.ToBase64String( hashBytes );
                }
                openedFile.Flush();
                openedFile.Close();
            }

            return returnValue;
        }

        /// <summary>
        /// Calculates the MD5 hash of the specified byte array.
        /// </summary>
        /// <param name="bytes">Byte array to calculate MD5 hash for.</param>
        /// <returns>The MD5 hash for the specified byte array.</returns>
        public static string MD5Calc( byte[] bytes )
        {
            using ( var md5 = new MD5CryptoServiceProvider() )
            {
                var hashBytes = md5.ComputeHash( bytes );
                return Convert.ToBase64String( hashBytes );
            }
        }

        public const string EXCEPTION_LOCAL = "EXCEPTION_LOCAL";
    }
}
