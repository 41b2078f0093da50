using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using MideLor.debug;
using MideLor.render;
using EVTEREX.Converters;
using Xamarin.Forms;

namespace EVTEREX.ic_helper
{ 
    public interface ITabViewControlTabItem
    {
        string TabViewControlTabItemTitle { get; set; }
        ImageSource TabViewControlTabItemIconSource { get; set; }

        void TabViewControlTabItemFocus();
    }

    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
    public delegate void PositionChangingEventHandler(object sender, PositionChangingEventArgs e);

    /// <summary>
    /// Tab bar over one shared content view: a header row with one tappable label per TabItem of
    /// Tab_Page_List (the selected one underlined in HeaderSelectionUnderlineColor) and Tab_Page
    /// below it. The tabs do not own views; the page model behind Tab_Page shows the tab whose
    /// index is SelectedTabIndex (pageMain passes PositionChanged on to
    /// Pagemodel_Main.Tab_Page_Selected). The header scrolls sideways when the tabs are wider than
    /// the control, unless TabSizeOption is a star width, which shares the width among the tabs.
    /// </summary>
    public class TabViewControl : ContentView
    {
        /// <summary>
        /// Applied straight to the header ScrollView, without rebuilding the tabs.
        /// </summary>
        public static readonly BindableProperty HeaderBackgroundColorProperty = BindableProperty.Create(nameof(HeaderBackgroundColor), typeof(Color), typeof(TabViewControl), Color.Default, propertyChanged: On_Header_Background_Color_Changed);

        /// <summary>
        /// Changes to font size, underline colour or tab width all rebuild every tab header.
        /// </summary>
        public static readonly BindableProperty HeaderTabTextFontSizeProperty = BindableProperty.Create(nameof(HeaderTabTextFontSize), typeof(double), typeof(TabViewControl), 14.0, propertyChanged: On_Header_Changed);

        public static readonly BindableProperty HeaderSelectionUnderlineColorProperty = BindableProperty.Create(nameof(HeaderSelectionUnderlineColor), typeof(Color), typeof(TabViewControl), Color.White, propertyChanged: On_Header_Changed);

        /// <summary>
        /// Replacing the collection moves the CollectionChanged handler to the new one and rebuilds
        /// the header.
        /// </summary>
        public static readonly BindableProperty Tab_Page_ListProperty = BindableProperty.Create(nameof(Tab_Page_List), typeof(ObservableCollection<TabItem>), typeof(TabViewControl), null, propertyChanged: On_Tab_Page_List_Changed);

        public static readonly BindableProperty Tab_PageProperty = BindableProperty.Create(nameof(Tab_Page), typeof(ContentView), typeof(TabViewControl), null, propertyChanged: On_Tab_Page_Changed);

        /// <summary>
        /// Two-way, so a tap writes the index back to the bound page model (a one-way binding would
        /// be dropped by the control's own SetValue).
        /// </summary>
        public static readonly BindableProperty SelectedTabIndexProperty = BindableProperty.Create(nameof(SelectedTabIndex), typeof(int), typeof(TabViewControl), 0, BindingMode.TwoWay, propertyChanged: On_Selected_Tab_Index_Changed);

        public static readonly BindableProperty TabSizeOptionProperty = BindableProperty.Create(nameof(TabSizeOption), typeof(GridLength), typeof(TabViewControl), GridLength.Auto, propertyChanged: On_Header_Changed);

        /// <summary>
        /// Raised after SelectedTabIndex changed, by a tap or by the binding.
        /// </summary>
        public event PositionChangedEventHandler PositionChanged;

        /// <summary>
        /// Raised before a tapped tab is selected; Canceled keeps the current tab.
        /// </summary>
        public event PositionChangingEventHandler PositionChanging;

        private readonly ScrollView Header_Scroll;
        private readonly Grid Header_Grid;
        private readonly ContentView Tab_Page_Holder;
        /// <summary>
        /// The collection whose CollectionChanged is hooked, kept so the handler can be removed
        /// when Tab_Page_List is replaced.
        /// </summary>
        private ObservableCollection<TabItem> Tab_Page_List_Subscribed;

        public TabViewControl()
        {
            CoreLog.debug("TabViewControl init", false);

            Header_Grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Build_Header switches Orientation to Neither for star widths; Rescroll only scrolls
            // while it is Horizontal.
            Header_Scroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Content = Header_Grid
            };

            Tab_Page_Holder = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Row 0 (Auto) takes the header's height; row 1 (Star) gives the rest to the shared
            // tab page.
            Grid Main_Grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            Main_Grid.Children.Add(Header_Scroll, 0, 0);
            Main_Grid.Children.Add(Tab_Page_Holder, 0, 1);

            Content = Main_Grid;
        }

        public Color HeaderBackgroundColor
        {
            get { return (Color)GetValue(HeaderBackgroundColorProperty); }
            set { SetValue(HeaderBackgroundColorProperty, value); }
        }

        public double HeaderTabTextFontSize
        {
            get { return (double)GetValue(HeaderTabTextFontSizeProperty); }
            set { SetValue(HeaderTabTextFontSizeProperty, value); }
        }

        /// <summary>
        /// Colour of the line under the selected tab (read by SelectedTabHeaderToTabBackgroundColorConverter).
        /// </summary>
        public Color HeaderSelectionUnderlineColor
        {
            get { return (Color)GetValue(HeaderSelectionUnderlineColorProperty); }
            set { SetValue(HeaderSelectionUnderlineColorProperty, value); }
        }

        /// <summary>
        /// The tab headers; adding, removing or clearing items rebuilds the header.
        /// </summary>
        public ObservableCollection<TabItem> Tab_Page_List
        {
            get { return (ObservableCollection<TabItem>)GetValue(Tab_Page_ListProperty); }
            set { SetValue(Tab_Page_ListProperty, value); }
        }

        /// <summary>
        /// The view shown under the header for every tab.
        /// </summary>
        public ContentView Tab_Page
        {
            get { return (ContentView)GetValue(Tab_PageProperty); }
            set { SetValue(Tab_PageProperty, value); }
        }

        /// <summary>
        /// Index of the selected tab in Tab_Page_List. An index outside the list is kept (the list
        /// may arrive after the index) and underlines no tab.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return (int)GetValue(SelectedTabIndexProperty); }
            set { SetValue(SelectedTabIndexProperty, value); }
        }

        /// <summary>
        /// Width of each tab header: Auto fits the text, an absolute value fixes it, a star width
        /// shares the control's width (no scrolling then).
        /// </summary>
        public GridLength TabSizeOption
        {
            get { return (GridLength)GetValue(TabSizeOptionProperty); }
            set { SetValue(TabSizeOptionProperty, value); }
        }

        /// <summary>
        /// Scrolls the header so the selected tab is in view, e.g. after the size changed.
        /// </summary>
        public void Rescroll()
        {
            CoreLog.debug("TabViewControl Rescroll " + SelectedTabIndex.ToString(), false);
            try
            {
                // Checked against Header_Grid.Children, which Build_Header keeps at one child per
                // tab; an out-of-range index or a star layout skips scrolling.
                if (Header_Scroll.Orientation == ScrollOrientation.Horizontal && SelectedTabIndex >= 0 && SelectedTabIndex < Header_Grid.Children.Count)
                {
                    // Not awaited and not animated; the method returns before the scroll finishes.
                    Header_Scroll.ScrollToAsync(Header_Grid.Children[SelectedTabIndex], ScrollToPosition.Center, false);
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// One column per tab: the label (with its tap) and the underline below it.
        /// </summary>
        private void Build_Header()
        {
            // Old headers and columns are removed first, so repeated rebuilds never stack copies.
            Header_Grid.Children.Clear();
            Header_Grid.ColumnDefinitions.Clear();

            // Set before the null check, so the orientation follows TabSizeOption even when there
            // is no list.
            Header_Scroll.Orientation = TabSizeOption.IsStar ? ScrollOrientation.Neither : ScrollOrientation.Horizontal;

            ObservableCollection<TabItem> Tab_List = Tab_Page_List;
            if (Tab_List == null)
            {
                return;
            }

            CoreLog.debug("TabViewControl Build_Header " + Tab_List.Count.ToString(), false);

            // One converter serves all tabs; it gets this control as parameter to read
            // HeaderSelectionUnderlineColor.
            SelectedTabHeaderToTabBackgroundColorConverter Underline_Converter = new SelectedTabHeaderToTabBackgroundColorConverter();

            for (int Tab_Index = 0; Tab_Index < Tab_List.Count; Tab_Index++)
            {
                TabItem Tab = Tab_List[Tab_Index];
                // Captured instead of Tab_Index: a for loop shares one variable across iterations,
                // so capturing it would make every tap pass Tab_List.Count, e.g. 3 with three
                // tabs.
                int Tab_Position = Tab_Index;

                Label Tab_Label = new Label
                {
                    FontSize = HeaderTabTextFontSize,
                    TextColor = CoreColor.AppHighlightTextColor,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(12, 10)
                };
                // Resolved against the TabItem set as BindingContext on Tab_Layout below, which
                // the label inherits.
                Tab_Label.SetBinding(Label.TextProperty, nameof(TabItem.HeaderText));

                TapGestureRecognizer Tab_Tap = new TapGestureRecognizer();
                Tab_Tap.Tapped += (sender, e) => { Select_Tab(Tab_Position); };
                Tab_Label.GestureRecognizers.Add(Tab_Tap);

                BoxView Tab_Underline = new BoxView
                {
                    HeightRequest = 3,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The underline follows IsCurrent, so Update_Current_Tab moves it without a
                // rebuild; a new underline colour arrives through the rebuild that
                // On_Header_Changed runs.
                Tab_Underline.SetBinding(BoxView.ColorProperty, new Binding(nameof(TabItem.IsCurrent), converter: Underline_Converter, converterParameter: this));

                StackLayout Tab_Layout = new StackLayout
                {
                    Spacing = 0,
                    Padding = 0,
                    BindingContext = Tab,
                    Children = { Tab_Label, Tab_Underline }
                };

                // Every column gets the same width; with a star width, three tabs in a 300-unit
                // control get 100 each.
                Header_Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = TabSizeOption });
                Header_Grid.Children.Add(Tab_Layout, Tab_Index, 0);
            }

            // Items of a new list may carry old IsCurrent flags; this aligns them with
            // SelectedTabIndex.
            Update_Current_Tab();
        }

        private void Update_Current_Tab()
        {
            ObservableCollection<TabItem> Tab_List = Tab_Page_List;
            if (Tab_List == null)
            {
                return;
            }
            for (int Tab_Index = 0; Tab_Index < Tab_List.Count; Tab_Index++)
            {
                // One tab is current when the index is in range and none otherwise, e.g. index 5
                // with three tabs clears all.
                Tab_List[Tab_Index].IsCurrent = (Tab_Index == SelectedTabIndex);
            }
        }

        /// <summary>
        /// A tap: asks PositionChanging, then selects the tab.
        /// </summary>
        private void Select_Tab(int New_Position)
        {
            CoreLog.debug("TabViewControl Select_Tab " + New_Position.ToString(), false);
            try
            {
                // Tapping the selected tab raises neither event.
                if (New_Position == SelectedTabIndex)
                {
                    return;
                }

                PositionChangingEventArgs Changing_Args = new PositionChangingEventArgs { NewPosition = New_Position, OldPosition = SelectedTabIndex, Canceled = false };
                PositionChanging?.Invoke(this, Changing_Args);
                // A handler that sets Canceled keeps the current tab, and PositionChanged is not
                // raised.
                if (Changing_Args.Canceled)
                {
                    return;
                }

                // Runs On_Selected_Tab_Index_Changed, and TwoWay mode writes the index back to the
                // bound source.
                SelectedTabIndex = New_Position;
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        private void Tab_Page_List_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change, even one added item, rebuilds all headers.
            Build_Header();
        }

        private static void On_Header_Background_Color_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            ((TabViewControl)bindable).Header_Scroll.BackgroundColor = (Color)newValue;
        }

        private static void On_Header_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            ((TabViewControl)bindable).Build_Header();
        }

        private static void On_Tab_Page_List_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            TabViewControl Self = (TabViewControl)bindable;

            // Unhooking the old collection stops it rebuilding this header and holding a reference
            // to this control through the handler.
            if (Self.Tab_Page_List_Subscribed != null)
            {
                Self.Tab_Page_List_Subscribed.CollectionChanged -= Self.Tab_Page_List_CollectionChanged;
            }
            Self.Tab_Page_List_Subscribed = newValue as ObservableCollection<TabItem>;
            if (Self.Tab_Page_List_Subscribed != null)
            {
                Self.Tab_Page_List_Subscribed.CollectionChanged += Self.Tab_Page_List_CollectionChanged;
            }

            Self.Build_Header();
        }

        private static void On_Tab_Page_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            ((TabViewControl)bindable).Tab_Page_Holder.Content = newValue as ContentView;
        }

        /// <summary>
        /// Bindable properties call this only when the value differs, including values set by a
        /// binding, while PositionChanging is raised only for taps. The flags are updated before
        /// PositionChanged so handlers see the new underline state.
        /// </summary>
        private static void On_Selected_Tab_Index_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            TabViewControl Self = (TabViewControl)bindable;
            Self.Update_Current_Tab();
            Self.PositionChanged?.Invoke(Self, new PositionChangedEventArgs { NewPosition = (int)newValue, OldPosition = (int)oldValue });
            Self.Rescroll();
        }
    }
}
