using MideLor.render;
using Xamarin.Forms;

namespace MideLor.viewmodel
{
    /// <summary>
    /// One entry of the side menu. Id is the key handed to CoreMenu.Navigate_To.
    /// </summary>
    public class Menu_Item
    {
        public string Id { get; set; }

        /// <summary>
        /// Icon key for the IconLabel, e.g. "fas-home".
        /// </summary>
        public string Icon { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Optional text colour as hex, e.g. "#c91d20".
        /// </summary>
        public string Text_Color { get; set; }

        /// <summary>
        /// Draws a separator line above the entry.
        /// </summary>
        public bool Is_Line_Break { get; set; }

        /// <summary>
        /// Colour for icon and title: Text_Color when given, otherwise the menu text colour.
        /// </summary>
        public Color Text_Color_Set
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Text_Color))
                {
                    return Color.FromHex(Text_Color);
                }
                return CoreColor.MenuTextColor;
            }
        }
    }
}
