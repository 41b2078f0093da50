// Stand-in for the AiForms.SettingsView package: ButtonCell, a cell showing only its title, aligned
// by TitleAlignment, whose tap runs Command.

using System.Windows.Input;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class ButtonCell : CellBase
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(ButtonCell), null);

        public static readonly BindableProperty TitleAlignmentProperty = BindableProperty.Create(
            nameof(TitleAlignment), typeof(TextAlignment), typeof(ButtonCell), TextAlignment.Center,
            propertyChanged: (b, o, n) => ((ButtonCell)b).Title_Label.HorizontalTextAlignment = (TextAlignment)n);

        public ButtonCell()
        {
            Title_Label.HorizontalOptions = LayoutOptions.FillAndExpand;
            Title_Label.HorizontalTextAlignment = TitleAlignment;
            Add_Tap(() =>
            {
                ICommand command = Command;
                // Command always runs with a null parameter here, whereas the package's ButtonCell
                // also has a CommandParameter that it passes to Command.
                if (command != null && command.CanExecute(null)) command.Execute(null);
            });
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public TextAlignment TitleAlignment
        {
            get { return (TextAlignment)GetValue(TitleAlignmentProperty); }
            set { SetValue(TitleAlignmentProperty, value); }
        }
    }
}
