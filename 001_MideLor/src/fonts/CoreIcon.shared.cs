/*
 * Pairs one icon character with the CoreIconModule it belongs to; both are set only at
 * construction.
 */
using Xamarin.Forms;

namespace MideLor.fonts
{
    public class CoreIcon
    {
        public char IconChar { get; }

        public CoreIconModule IconModule { get; }
        
        public CoreIcon(char iconChar, CoreIconModule iconModule)
        {
            IconChar = iconChar;
            IconModule = iconModule;
        }
    }
}
