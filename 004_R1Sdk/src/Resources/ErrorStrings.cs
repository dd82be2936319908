using System;
using System.ComponentModel;
using System.Resources;
using System.Globalization;

namespace R1Sdk.Resources
{
    /// <summary>
    /// Turns a device error code byte into localized text.
    /// </summary>
    public class ErrorStrings
    {
        private static ResourceManager resourceMan;

        internal ErrorStrings() { }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                // The manager is created lazily on first use and then reused.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("R1Sdk.Resources.R1Resources", typeof(R1Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        ///   Looks up a localized string similar to Error {0}.
        /// </summary>
        public static string Error(byte code)
        {
            // Keys are built as "R1_Error_" plus the decimal code, for example code 12 gives
            // "R1_Error_12".
            var resKey = "R1_Error_" + code;
            string localizedText = null;
            try
            {
                // A failed lookup leaves the text null, so it falls through to the generic
                // message.
                localizedText = ResourceManager.GetString(resKey, Culture);
            }
            catch (Exception)
            {
                // Well nevermind then, fallback to generic.
            }
            // Codes with no resource of their own get the generic "Error {0}" text with the code
            // filled in.
            return localizedText ?? String.Format(R1Resources.R1_Error, code);
        }
    }
}
