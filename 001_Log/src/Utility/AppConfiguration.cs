/*
 * Reads application settings from the config file on every property access, converting the flag
 * and interval text into typed values.
 */
using System;
using System.Configuration;

namespace Utility
{
    public class AppConfiguration
    {
        #region Properties

        public static string PdfPath
        {
            get { return ConfigurationManager.AppSettings["PdfPath"]; }

        }        
        
        public static string SwfPath
        {
            get { return ConfigurationManager.AppSettings["SwfPath"]; }

        }

        public static bool DeleteConvertedPdf
        {
            // A missing key yields false; text other than true or false throws FormatException.
            get { return Convert.ToBoolean(ConfigurationManager.AppSettings["DeleteConvertedPdf"]); }
        }
        public static int Interval
        {
            // A missing key yields 0; non-numeric text throws FormatException.
            get { return Convert.ToInt32(ConfigurationManager.AppSettings["Interval"]); }

        }

        #endregion

    }
}
