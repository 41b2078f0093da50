// Stand-in for the AiForms.SettingsView package: CellBase, the base of the cells, a ContentView
// laid out as a row (title label, then the cell's value view) with a description label below.

using System;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public abstract class CellBase : ContentView
    {
        protected readonly Label Title_Label = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand };
        protected readonly Label Description_Label = new Label { IsVisible = false };
        /// <summary>The row: title label first; a cell adds its value view after it.</summary>
        protected readonly StackLayout Row = new StackLayout { Orientation = StackOrientation.Horizontal };

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title), typeof(string), typeof(CellBase), null,
            propertyChanged: (b, o, n) => ((CellBase)b).Title_Label.Text = (string)n);

        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(
            nameof(Description), typeof(string), typeof(CellBase), null,
            propertyChanged: (b, o, n) =>
            {
                CellBase cell = (CellBase)b;
                cell.Description_Label.Text = (string)n;
                cell.Description_Label.IsVisible = !string.IsNullOrEmpty((string)n);
            });

        protected CellBase()
        {
            Padding = new Thickness(14, 8);
            Row.Children.Add(Title_Label);
            Content = new StackLayout { Spacing = 2, Children = { Row, Description_Label } };
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>A smaller text under the title.</summary>
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        internal Section Section { get; set; }

        SettingsView Owner
        {
            get { return Section?.Owner; }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                Enabled_Changed(IsEnabled);
            }
        }

        /// <summary>XF 5 does not pass IsEnabled on to child views, so a cell passes it to its
        /// control itself.</summary>
        protected virtual void Enabled_Changed(bool enabled)
        {
        }

        /// <summary>Adds a tap on the whole cell that runs <paramref name="action"/> while the cell is
        /// enabled, showing the SettingsView's SelectedColor for a moment.</summary>
        protected void Add_Tap(Action action)
        {
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                if (!IsEnabled) return;
                Flash_Selected();
                action();
            };
            GestureRecognizers.Add(tap);
        }

        void Flash_Selected()
        {
            SettingsView view = Owner;
            if (view == null || view.SelectedColor == Color.Default) return;
            Color normal = BackgroundColor;
            BackgroundColor = view.SelectedColor;
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                BackgroundColor = normal;
                return false;
            });
        }

        internal virtual void Apply_Look(SettingsView view)
        {
            if (view.CellBackgroundColor != Color.Default) BackgroundColor = view.CellBackgroundColor;
            HeightRequest = view.HasUnevenRows ? -1 : 44;
            SettingsView.Set_Label_Look(Title_Label, view.CellTitleColor, view.CellTitleFontSize);
            SettingsView.Set_Label_Look(Description_Label, view.CellDescriptionColor, view.CellDescriptionFontSize);
        }
    }
}
