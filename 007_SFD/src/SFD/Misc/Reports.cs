using System;
using System.IO;

namespace SFD
{
    /// <summary>
    /// Writes reports (crash logs) into the Reports folder of the user data.
    /// </summary>
    public static class Reports
    {
        /// <summary>Writes text into "[name]_[date time].txt" and returns the file path (null when it could not be written)</summary>
        public static string Create(string name, string text)
        {
            try
            {
                string folder = Constants.Paths.ReportPath;
                if (String.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Path.GetTempPath(), "Superfighters Deluxe Reports");
                }
                Directory.CreateDirectory(folder);
                string filePath = Path.Combine(folder, String.Format("{0}_{1:yyyyMMdd_HHmmss_fff}.txt", name, DateTime.Now));
                File.WriteAllText(filePath, text);
                return filePath;
            }
            catch (Exception e)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Could not write report '" + name + "'. " + e.Message);
                return null;
            }
        }
    }
}
