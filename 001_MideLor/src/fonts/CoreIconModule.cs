using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace MideLor.fonts
{
    /// <summary>
    /// Each subclass describes one icon font and its name-to-character table.
    /// </summary>
    public class CoreIconModule
    {
        public string FontPrefix { get; }
        
        public string FontFamily { get; }
        
        public string FontName { get; }
        
        /// <summary>
        /// The path of the font file.
        /// </summary>
        public string FontPath { get; }
        
        /// <summary>
        /// Contains a dictionary with all icon keys and icon values.
        /// </summary>
        public Dictionary<string, char> Icons { get; } = new Dictionary<string, char>();

        /// <summary>
        /// Only subclasses can build a module; the given dictionary replaces the initializer and is
        /// kept as passed, so it must not be null.
        /// </summary>
        protected CoreIconModule(string fontPrefix, string fontFamily, string fontName, string fontPath, Dictionary<string, char> icons)
        {
            FontPrefix = fontPrefix;
            FontFamily = fontFamily;
            FontName = fontName;
            FontPath = fontPath;
            Icons = icons;
        }

        /// <summary>
        /// Returns the unicode char of the icon, or '\0' if the icon doesn't exist within the module.
        /// </summary>
        public char GetIcon(string iconKey)
        {
            // A null key makes ContainsKey throw ArgumentNullException instead of giving '\0'.
            if (!HasIcon(iconKey))
            {
                return '\0';
            }

            return Icons[iconKey];
        }

        /// <summary>
        /// Is used to verify the requested icon exists within the module.
        /// </summary>
        /// <returns>Returns true if the icon was found, false if the icon wasn't found.</returns>
        public bool HasIcon(string icon)
        {
            return Icons.ContainsKey(icon);
        }
    }
}
