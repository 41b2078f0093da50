// Stand-in for the AiForms.SettingsView package: LabelCell, a title with a value text on the right.

using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class LabelCell : CellBase
    {
        protected readonly Label Value_Label = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.End, HorizontalOptions = LayoutOptions.End };

        public static readonly BindableProperty ValueTextProperty = BindableProperty.Create(
            nameof(ValueText), typeof(string), typeof(LabelCell), null,
            propertyChanged: (b, o, n) => ((LabelCell)b).Value_Label.Text = (string)n);

        public LabelCell()
        {
            Row.Children.Add(Value_Label);
        }

        public string ValueText
        {
            get { return (string)GetValue(ValueTextProperty); }
            set { SetValue(ValueTextProperty, value); }
        }

        internal override void Apply_Look(SettingsView view)
        {
            base.Apply_Look(view);
            // Only the SettingsView-wide colour and size apply to the value text here, whereas the
            // package's LabelCell also has its own ValueTextColor and ValueTextFontSize.
            SettingsView.Set_Label_Look(Value_Label, view.CellValueTextColor, view.CellValueTextFontSize);
        }
    }
}
