/*
 * Three icon font modules, for brand, regular and solid icons, that only pass fixed values to the
 * CoreIconModule constructor: a short key, two font names, the font file and the matching icon
 * collection from DefaultCollection. They add no members of their own.
 */
using Xamarin.Forms;

namespace MideLor.fonts
{
    public sealed class FontAwesomeBrandsModule : CoreIconModule
    {
        public FontAwesomeBrandsModule() : base("fab", "Font Awesome 6 Brands", "FontAwesome6Brands-Regular", "iconize-fontawesome-brands.ttf", DefaultCollection.AwesomeBrandIcons) { }
    }

    public sealed class FontAwesomeRegularModule : CoreIconModule
    {
        public FontAwesomeRegularModule() : base("far", "Font Awesome 6 Free Regular", "FontAwesome6Free-Regular", "iconize-fontawesome-regular.ttf", DefaultCollection.AwesomeRegularIcons) { }
    }

    public sealed class FontAwesomeSolidModule : CoreIconModule
    {
        public FontAwesomeSolidModule() : base("fas", "Font Awesome 6 Free Solid", "FontAwesome6Free-Solid", "iconize-fontawesome-solid.ttf", DefaultCollection.AwesomeSolidIcons) { }
    }
}
