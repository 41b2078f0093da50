// Stand-in for the AiForms.SettingsView package: SettingsView, built from plain Xamarin.Forms
// views (a ScrollView over a StackLayout of Sections) so a headless device can show and use it.

using System.Collections.Specialized;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    [ContentProperty(nameof(Root))]
    public class SettingsView : ContentView
    {
        readonly StackLayout stack = new StackLayout { Spacing = 0 };

        public static readonly BindableProperty RootProperty = BindableProperty.Create(
            nameof(Root), typeof(SettingsRoot), typeof(SettingsView), null,
            defaultValueCreator: b => new SettingsRoot(),
            propertyChanged: (b, o, n) => ((SettingsView)b).Root_Changed((SettingsRoot)o, (SettingsRoot)n));

        public static readonly BindableProperty HasUnevenRowsProperty = Look(nameof(HasUnevenRows), typeof(bool), false);
        public static readonly BindableProperty SeparatorColorProperty = Look(nameof(SeparatorColor), typeof(Color), Color.Default);
        public static readonly BindableProperty SelectedColorProperty = Look(nameof(SelectedColor), typeof(Color), Color.Default);
        public static readonly BindableProperty HeaderBackgroundColorProperty = Look(nameof(HeaderBackgroundColor), typeof(Color), Color.Default);
        public static readonly BindableProperty HeaderTextColorProperty = Look(nameof(HeaderTextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty HeaderFontSizeProperty = Look(nameof(HeaderFontSize), typeof(double), -1.0);
        public static readonly BindableProperty FooterTextColorProperty = Look(nameof(FooterTextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty FooterFontSizeProperty = Look(nameof(FooterFontSize), typeof(double), -1.0);
        public static readonly BindableProperty CellBackgroundColorProperty = Look(nameof(CellBackgroundColor), typeof(Color), Color.Default);
        public static readonly BindableProperty CellTitleColorProperty = Look(nameof(CellTitleColor), typeof(Color), Color.Default);
        public static readonly BindableProperty CellTitleFontSizeProperty = Look(nameof(CellTitleFontSize), typeof(double), -1.0);
        public static readonly BindableProperty CellValueTextColorProperty = Look(nameof(CellValueTextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty CellValueTextFontSizeProperty = Look(nameof(CellValueTextFontSize), typeof(double), -1.0);
        public static readonly BindableProperty CellDescriptionColorProperty = Look(nameof(CellDescriptionColor), typeof(Color), Color.Default);
        public static readonly BindableProperty CellDescriptionFontSizeProperty = Look(nameof(CellDescriptionFontSize), typeof(double), -1.0);
        public static readonly BindableProperty CellAccentColorProperty = Look(nameof(CellAccentColor), typeof(Color), Color.Default);

        static BindableProperty Look(string name, System.Type type, object default_Value)
        {
            return BindableProperty.Create(name, type, typeof(SettingsView), default_Value,
                propertyChanged: (b, o, n) => ((SettingsView)b).Apply_Look());
        }

        public SettingsView()
        {
            // Every section and cell is laid out at once inside one ScrollView; the package
            // instead renders through the platform's table view (UITableView on iOS, RecyclerView
            // on Android).
            Content = new ScrollView { Content = stack };
            Root_Changed(null, Root);
        }

        /// <summary>The sections. Sections written directly inside the SettingsView in XAML are
        /// added here.</summary>
        public SettingsRoot Root
        {
            get { return (SettingsRoot)GetValue(RootProperty); }
            set { SetValue(RootProperty, value); }
        }

        /// <summary>False gives every cell the same height (44); true lets each cell take the height
        /// of its content.</summary>
        public bool HasUnevenRows { get { return (bool)GetValue(HasUnevenRowsProperty); } set { SetValue(HasUnevenRowsProperty, value); } }
        public Color SeparatorColor { get { return (Color)GetValue(SeparatorColorProperty); } set { SetValue(SeparatorColorProperty, value); } }
        /// <summary>The background a tapped cell shows for a moment.</summary>
        public Color SelectedColor { get { return (Color)GetValue(SelectedColorProperty); } set { SetValue(SelectedColorProperty, value); } }
        public Color HeaderBackgroundColor { get { return (Color)GetValue(HeaderBackgroundColorProperty); } set { SetValue(HeaderBackgroundColorProperty, value); } }
        public Color HeaderTextColor { get { return (Color)GetValue(HeaderTextColorProperty); } set { SetValue(HeaderTextColorProperty, value); } }
        public double HeaderFontSize { get { return (double)GetValue(HeaderFontSizeProperty); } set { SetValue(HeaderFontSizeProperty, value); } }
        public Color FooterTextColor { get { return (Color)GetValue(FooterTextColorProperty); } set { SetValue(FooterTextColorProperty, value); } }
        public double FooterFontSize { get { return (double)GetValue(FooterFontSizeProperty); } set { SetValue(FooterFontSizeProperty, value); } }
        public Color CellBackgroundColor { get { return (Color)GetValue(CellBackgroundColorProperty); } set { SetValue(CellBackgroundColorProperty, value); } }
        public Color CellTitleColor { get { return (Color)GetValue(CellTitleColorProperty); } set { SetValue(CellTitleColorProperty, value); } }
        public double CellTitleFontSize { get { return (double)GetValue(CellTitleFontSizeProperty); } set { SetValue(CellTitleFontSizeProperty, value); } }
        public Color CellValueTextColor { get { return (Color)GetValue(CellValueTextColorProperty); } set { SetValue(CellValueTextColorProperty, value); } }
        public double CellValueTextFontSize { get { return (double)GetValue(CellValueTextFontSizeProperty); } set { SetValue(CellValueTextFontSizeProperty, value); } }
        public Color CellDescriptionColor { get { return (Color)GetValue(CellDescriptionColorProperty); } set { SetValue(CellDescriptionColorProperty, value); } }
        public double CellDescriptionFontSize { get { return (double)GetValue(CellDescriptionFontSizeProperty); } set { SetValue(CellDescriptionFontSizeProperty, value); } }
        /// <summary>The colour of a switch that is on.</summary>
        public Color CellAccentColor { get { return (Color)GetValue(CellAccentColorProperty); } set { SetValue(CellAccentColorProperty, value); } }

        void Root_Changed(SettingsRoot old_Root, SettingsRoot new_Root)
        {
            if (old_Root != null) old_Root.CollectionChanged -= Sections_Changed;
            if (new_Root != null) new_Root.CollectionChanged += Sections_Changed;
            Rebuild();
        }

        void Sections_Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        void Rebuild()
        {
            stack.Children.Clear();
            if (Root == null) return;
            foreach (Section section in Root)
            {
                section.Owner = this;
                stack.Children.Add(section);
            }
            Apply_Look();
        }

        internal void Apply_Look()
        {
            if (Root == null) return;
            foreach (Section section in Root)
            {
                section.Apply_Look(this);
            }
        }

        internal static void Set_Label_Look(Label label, Color color, double font_Size)
        {
            if (color != Color.Default) label.TextColor = color;
            if (font_Size > 0) label.FontSize = font_Size;
        }
    }
}
