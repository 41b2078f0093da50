// Stand-in for the AiForms.SettingsView package: CommandCell, a LabelCell whose tap runs Command.

using System.Windows.Input;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class CommandCell : LabelCell
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(CommandCell), null);

        public CommandCell()
        {
            Row.Children.Add(new Label { Text = ">", VerticalTextAlignment = TextAlignment.Center });
            Add_Tap(() =>
            {
                ICommand command = Command;
                // As in ButtonCell, Command gets a null parameter here, and the package's
                // CommandParameter is absent.
                if (command != null && command.CanExecute(null)) command.Execute(null);
            });
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }
}
