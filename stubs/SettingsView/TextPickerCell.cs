// Stand-in for the AiForms.SettingsView package: TextPickerCell, a title with a Picker over Items;
// the picked item goes two-way to SelectedItem.

using System.Collections;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class TextPickerCell : CellBase
    {
        /// <summary>
        /// An ordinary Xamarin.Forms Picker at the end of the row shows each item by its ToString
        /// here. The package's SelectedCommand, which runs after a pick, is absent.
        /// </summary>
        readonly Picker picker = new Picker { HorizontalOptions = LayoutOptions.End };
        bool syncing;

        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(
            nameof(Items), typeof(IList), typeof(TextPickerCell), null,
            propertyChanged: (b, o, n) => ((TextPickerCell)b).Fill_Items());

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(TextPickerCell), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TextPickerCell)b).Select_Item());

        public TextPickerCell()
        {
            picker.SelectedIndexChanged += (s, e) =>
            {
                if (syncing || Items == null || picker.SelectedIndex < 0 || picker.SelectedIndex >= Items.Count) return;
                SelectedItem = Items[picker.SelectedIndex];
            };
            Row.Children.Add(picker);
        }

        public IList Items
        {
            get { return (IList)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        void Fill_Items()
        {
            syncing = true;
            try { picker.ItemsSource = Items; }
            finally { syncing = false; }
            Select_Item();
        }

        void Select_Item()
        {
            int index = Items == null || SelectedItem == null ? -1 : Items.IndexOf(SelectedItem);
            syncing = true;
            try { picker.SelectedIndex = index; }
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
