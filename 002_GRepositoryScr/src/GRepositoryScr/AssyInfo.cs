using System;
using System.Collections.Generic;
using System.Reflection;

namespace GRepositories.Models
{
    /// <summary>
    /// This class contains basic information about the entry assenbly, to be exploited in the About... dialog.
    /// Tt uses a singleton approach.
    /// </summary>
    public sealed class AssyInfo
    {
        /// <summary>
        /// Title of the application
        /// </summary>
        public static string AppTitle { get; set; }
        /// <summary>
        /// Version of the application as a string
        /// </summary>
        public static string AppVersion { get; set; }
        /// <summary>
        /// Copyright information
        /// </summary>
        public static string AppCopyright { get; set; }
        /// <summary>
        /// As the title says ... List of versions of third party libraries used by the application
        /// </summary>
        public static Dictionary<string, string> LibraryVersionList { get; set; }

        /// <summary>
        /// Returns the instance of the AssyInfo. It will be instantiated the first time
        /// and will return the same instance any time is needed.
        /// </summary>
        public static AssyInfo Instance
        {
            get
            {
                return instance;
            }
        }
        /// <summary>
        /// Initialises the values based on the values in the assembly manifest
        /// </summary>
        AssyInfo()
        {

            // Get the executing assembly
            Assembly thisAssembly = Assembly.GetExecutingAssembly();

            // Get the values
            AppTitle = ((AssemblyTitleAttribute)thisAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0]).Title;
            AppVersion = thisAssembly.GetName().Version.ToString();
            AppCopyright = ((AssemblyCopyrightAttribute)thisAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0]).Copyright;
             LibraryVersionList = new Dictionary<string, string>();
        }

        // This is the instance available to the application. 
        private static readonly AssyInfo instance = new AssyInfo();
    }
}
