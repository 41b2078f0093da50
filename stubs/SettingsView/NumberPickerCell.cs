// Stand-in for the AiForms.SettingsView package: NumberPickerCell, a title with a Picker of the
// whole numbers Min..Max; the picked number goes two-way to Number.

using System.Collections.Generic;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class NumberPickerCell : CellBase
    {
        /// <summary>
        /// An ordinary Xamarin.Forms Picker lists every whole number from Min to Max as a string
        /// here, so the defaults Min 0 and Max 9999 give 10,000 items. The package's
        /// SelectedCommand, which runs after a pick, is absent.
        /// </summary>
        readonly Picker picker = new Picker { HorizontalOptions = LayoutOptions.End };
        bool syncing;

        public static readonly BindableProperty NumberProperty = BindableProperty.Create(
            nameof(Number), typeof(int), typeof(NumberPickerCell), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((NumberPickerCell)b).Select_Number());

        public static readonly BindableProperty MinProperty = BindableProperty.Create(
            nameof(Min), typeof(int), typeof(NumberPickerCell), 0,
            propertyChanged: (b, o, n) => ((NumberPickerCell)b).Fill_Numbers());

        public static readonly BindableProperty MaxProperty = BindableProperty.Create(
            nameof(Max), typeof(int), typeof(NumberPickerCell), 9999,
            propertyChanged: (b, o, n) => ((NumberPickerCell)b).Fill_Numbers());

        public static readonly BindableProperty PickerTitleProperty = BindableProperty.Create(
            nameof(PickerTitle), typeof(string), typeof(NumberPickerCell), null,
            propertyChanged: (b, o, n) => ((NumberPickerCell)b).picker.Title = (string)n);

        public NumberPickerCell()
        {
            picker.SelectedIndexChanged += (s, e) =>
            {
                if (syncing || picker.SelectedIndex < 0) return;
                Number = Min + picker.SelectedIndex;
            };
            Fill_Numbers();
            Row.Children.Add(picker);
        }

        public int Number
        {
            get { return (int)GetValue(NumberProperty); }
            set { SetValue(NumberProperty, value); }
        }

        public int Min
        {
            get { return (int)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        /// <summary>The title of the picker dialog.</summary>
        public string PickerTitle
        {
            get { return (string)GetValue(PickerTitleProperty); }
            set { SetValue(PickerTitleProperty, value); }
        }

        void Fill_Numbers()
        {
            List<string> numbers = new List<string>();
            for (int i = Min; i <= Max; i++) numbers.Add(i.ToString());
            syncing = true;
            try { picker.ItemsSource = numbers; }
            finally { syncing = false; }
            Select_Number();
        }

        void Select_Number()
        {
            int index = Number - Min;
            syncing = true;
            try { picker.SelectedIndex = index >= 0 && Number <= Max ? index : -1; }
            finally { syncing = false; }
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
