// Stand-in for the AiForms.SettingsView package: SwitchCell, a title with a Switch bound two-way
// to On.

using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class SwitchCell : CellBase
    {
        readonly Switch toggle = new Switch { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };

        public static readonly BindableProperty OnProperty = BindableProperty.Create(
            nameof(On), typeof(bool), typeof(SwitchCell), false, BindingMode.TwoWay);

        public SwitchCell()
        {
            toggle.SetBinding(Switch.IsToggledProperty, new Binding(nameof(On), BindingMode.TwoWay, source: this));
            Row.Children.Add(toggle);
        }

        public bool On
        {
            get { return (bool)GetValue(OnProperty); }
            set { SetValue(OnProperty, value); }
        }

        protected override void Enabled_Changed(bool enabled)
        {
            toggle.IsEnabled = enabled;
        }

        internal override void Apply_Look(SettingsView view)
        {
            base.Apply_Look(view);
            // Only the view-wide CellAccentColor colours the switch here, whereas the package's
            // SwitchCell also has its own AccentColor.
            if (view.CellAccentColor != Color.Default) toggle.OnColor = view.CellAccentColor;
        }
    }
}
