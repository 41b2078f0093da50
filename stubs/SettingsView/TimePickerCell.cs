// Stand-in for the AiForms.SettingsView package: TimePickerCell, a title with a TimePicker bound
// two-way to Time.

using System;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class TimePickerCell : CellBase
    {
        /// <summary>
        /// The time format is fixed to "HH:mm" here, whereas the package's TimePickerCell has a
        /// Format property to set it.
        /// </summary>
        readonly TimePicker picker = new TimePicker { Format = "HH:mm", HorizontalOptions = LayoutOptions.End };

        public static readonly BindableProperty TimeProperty = BindableProperty.Create(
            nameof(Time), typeof(TimeSpan), typeof(TimePickerCell), TimeSpan.Zero, BindingMode.TwoWay);

        public TimePickerCell()
        {
            picker.SetBinding(TimePicker.TimeProperty, new Binding(nameof(Time), BindingMode.TwoWay, source: this));
            Row.Children.Add(picker);
        }

        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        protected override void Enabled_Changed(bool enabled)
        {
            picker.IsEnabled = enabled;
        }

        internal override void Apply_Look(SettingsView view)
        {
            base.Apply_Look(view);
            if (view.CellValueTextColor != Color.Default) picker.TextColor = view.CellValueTextColor;
            if (view.CellValueTextFontSize > 0) picker.FontSize = view.CellValueTextFontSize;
        }
    }
}
