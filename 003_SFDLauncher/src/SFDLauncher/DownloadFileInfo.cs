/*
 * Describes one file named in the server's file list. The listed relative path is used as is for
 * the final local copy, and with "temp/" in front for a staging copy; for example, Content/a.xnb
 * stages at temp/Content/a.xnb. The constructor resolves both paths against the working directory
 * and throws ArgumentException when either one falls outside its root.
 */
using System;
using System.IO;

namespace SFDLauncher
{
    public class DownloadFileInfo
    {
        public string SourceFile { get; private set; }

        public string LocalFile { get; private set; }

        public string FullPath { get; private set; }

        public string TempLocalFile { get; private set; }

        public string TempFullPath { get; private set; }

        public string FilenameOnly { get; private set; }

        public string SourceMD5 { get; set; }

        public DownloadFileInfo( string sourceFile , string md5 )
        {
            SourceFile = sourceFile;
            LocalFile = sourceFile;
            TempLocalFile = @"temp/" + sourceFile;
            SourceMD5 = md5;
            FullPath = Path.GetFullPath( LocalFile );
            TempFullPath = Path.GetFullPath( TempLocalFile );
            FilenameOnly = Path.GetFileName( LocalFile );

            if ( !IsInsideFolder( FullPath , "." ) || !IsInsideFolder( TempFullPath , "temp" ) )
            {
                throw new ArgumentException( "File path is outside the game folder: " + sourceFile , "sourceFile" );
            }
        }

        private static bool IsInsideFolder( string fullPath , string folder )
        {
            string root = Path.GetFullPath( folder );
            // The trailing separator makes the check match whole folder names. With root
            // C:\G\temp\, the path C:\G\tempX\a passes no test, while C:\G\temp\a does.
            if ( !root.EndsWith( Path.DirectorySeparatorChar.ToString() ) )
            {
                root += Path.DirectorySeparatorChar;
            }
            return fullPath.StartsWith( root , StringComparison.OrdinalIgnoreCase );
        }

        public override string ToString()
        {
            return LocalFile + " - " + SourceMD5;
        }
    }
}
