/*
 * Holds the launcher's fixed folder paths under the user's local application data, plus the file
 * names of the back-office executable and its config.
 */
using System;
using System.IO;
using System.Windows;
using pelvaZa.Models;

namespace pelvaZa.Configuration
{
    static class Utils
    {
        public static readonly String LOCAL_APPDATA = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "velleVex", "Launcher");
        /// <summary>
        /// LOCAL_APPDATA must stay above these because static fields initialize in textual order.
        /// </summary>
        public static readonly String APPLICATION_APPS_FOLDER = Path.Combine(LOCAL_APPDATA, "Apps");
        public static readonly String ADDITIONAL_TMP_FOLDER = Path.Combine(LOCAL_APPDATA, "Tmp");
        public static readonly String BACK_OFFICE_EXECUTABLE = "BackOffice.exe";
        public static readonly String BACK_OFFICE_CONFIG = "backclient.config.xml";
    }
}
