// Stand-in for the AiForms.SettingsView package: Section, a titled group of cells with a footer,
// built as a ContentView over a StackLayout (header label, cells with separator lines, footer label).

using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    [ContentProperty(nameof(Cells))]
    public class Section : ContentView
    {
        readonly StackLayout stack = new StackLayout { Spacing = 0 };
        readonly Label header = new Label { IsVisible = false, Padding = new Thickness(14, 12, 14, 6), FontAttributes = FontAttributes.Bold };
        readonly Label footer = new Label { IsVisible = false, Padding = new Thickness(14, 6, 14, 12) };
        readonly ObservableCollection<CellBase> cells = new ObservableCollection<CellBase>();
        readonly List<BoxView> separators = new List<BoxView>();

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title), typeof(string), typeof(Section), null,
            propertyChanged: (b, o, n) => ((Section)b).Show_Text(((Section)b).header, (string)n));

        public static readonly BindableProperty FooterTextProperty = BindableProperty.Create(
            nameof(FooterText), typeof(string), typeof(Section), null,
            propertyChanged: (b, o, n) => ((Section)b).Show_Text(((Section)b).footer, (string)n));

        public Section()
        {
            Content = stack;
            cells.CollectionChanged += Cells_Changed;
            Rebuild();
        }

        /// <summary>The section header text.</summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string FooterText
        {
            get { return (string)GetValue(FooterTextProperty); }
            set { SetValue(FooterTextProperty, value); }
        }

        /// <summary>The cells, in order. Cells written inside the Section in XAML are added here.</summary>
        public IList<CellBase> Cells
        {
            get { return cells; }
        }

        internal SettingsView Owner { get; set; }

        void Show_Text(Label label, string text)
        {
            label.Text = text;
            label.IsVisible = !string.IsNullOrEmpty(text);
        }

        void Cells_Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        void Rebuild()
        {
            stack.Children.Clear();
            separators.Clear();
            stack.Children.Add(header);
            for (int i = 0; i < cells.Count; i++)
            {
                if (i > 0)
                {
                    BoxView line = new BoxView { HeightRequest = 1 };
                    separators.Add(line);
                    stack.Children.Add(line);
                }
                cells[i].Section = this;
                stack.Children.Add(cells[i]);
            }
            stack.Children.Add(footer);
            if (Owner != null) Apply_Look(Owner);
        }

        internal void Apply_Look(SettingsView view)
        {
            if (view.HeaderBackgroundColor != Color.Default) header.BackgroundColor = view.HeaderBackgroundColor;
            SettingsView.Set_Label_Look(header, view.HeaderTextColor, view.HeaderFontSize);
            SettingsView.Set_Label_Look(footer, view.FooterTextColor, view.FooterFontSize);
            foreach (BoxView line in separators)
            {
                line.Color = view.SeparatorColor;
            }
            foreach (CellBase cell in cells)
            {
                cell.Apply_Look(view);
            }
        }
    }
}
