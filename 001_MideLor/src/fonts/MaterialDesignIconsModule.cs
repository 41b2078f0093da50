/*
 * Passes the fixed key, font names, font file and icon collection for this icon font to
 * CoreIconModule.
 */
using Xamarin.Forms;

namespace MideLor.fonts
{
    public sealed class MaterialDesignIconsModule : CoreIconModule
    {
        public MaterialDesignIconsModule() : base("mdi", "Material Design Icons", "Material-Design-Icons", "iconize-materialdesignicons.ttf", DefaultCollection.MaterialDesignIcons) { }
    }
}
