// Stand-in for the phone's screen (the part of Xamarin.Forms' Android platform that shows pages):
// finds the page on screen (main page, flyout detail, navigation page's current page, top modal),
// sends Appearing/Disappearing as pages come and go, lays pages out at the display size, creates the
// exported renderers of the elements on screen, creates the item views of a CollectionView, and
// writes the screen as text with every usable element numbered [N].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Device
{
    /// <summary>What the screen keeps between two drawings; used on the main thread only.</summary>
    internal sealed class Screen_State
    {
        public List<Page> Shown_Pages = new List<Page>();
        public readonly ConditionalWeakTable<ItemsView, List<Item_View>> Item_Views = new ConditionalWeakTable<ItemsView, List<Item_View>>();
        public readonly ConditionalWeakTable<VisualElement, object> Hooked = new ConditionalWeakTable<VisualElement, object>();
        public readonly ConditionalWeakTable<VisualElement, object> Renderer_Failed = new ConditionalWeakTable<VisualElement, object>();

        /// <summary>The element that has the input focus.</summary>
        public VisualElement Focused;

        /// <summary>The context renderers are created with (the activity).</summary>
        public Android.Content.Context Context;

        /// <summary>Called when the app asks an element for focus (Focus/Unfocus).</summary>
        public Action<VisualElement, bool> Focus_Requested;

        /// <summary>Problems of the screen itself (a renderer or an Appearing handler threw).</summary>
        public Action<string> Report;
    }

    internal sealed class Item_View
    {
        public Item_View(object item, View view)
        {
            Item = item;
            View = view;
        }

        public object Item { get; }
        public View View { get; }
    }

    internal sealed class Screen_Builder
    {
        const string Indent = "    ";
        const int Max_Row_Length = 160;
        static readonly System.Reflection.FieldInfo Tapped_Field = typeof(TapGestureRecognizer).GetField("Tapped", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        static readonly Regex Html_Hidden = new Regex(@"<(style|script|head)[^>]*>.*?</\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
        static readonly Regex Html_Tags = new Regex(@"<[^>]*>", RegexOptions.Compiled);
        static readonly Regex Spaces = new Regex(@"\s+", RegexOptions.Compiled);
        static readonly Regex Html_Links = new Regex(@"<a\s[^>]*?href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        readonly Screen_State state;
        readonly bool collect;

        public Screen_Builder(Screen_State state, bool collect = true)
        {
            this.state = state;
            this.collect = collect;
        }

        /// <summary>The numbered things of the screen, [1] first.</summary>
        public List<Shown_Item> Items { get; } = new List<Shown_Item>();

        /// <summary>Draws the screen: the pages shown get Appearing and a layout; returns the text.</summary>
        public string Build(Application app, IList<AlertArguments> alerts)
        {
            Page main = app?.MainPage;
            if (main == null)
            {
                return "(no page yet)";
            }
            IReadOnlyList<Page> modals = main.Navigation.ModalStack;
            Page top = modals.Count > 0 ? modals[modals.Count - 1] : null;
            List<Page> chain = new List<Page>();
            Add_Chain(top ?? main, chain);
            foreach (Page page in chain) Enable(page);
            Update_Appearing(chain);
            string text = Build_Text(main, top, chain, alerts);
            Layout_Pages(chain);
            return text;
        }

        string Build_Text(Page main, Page top, List<Page> chain, IList<AlertArguments> alerts)
        {
            List<string> lines = new List<string>();

            Page main_leaf = Leaf(main);
            FlyoutPage flyout = Find_Flyout(main);
            if (flyout != null) Hook_Drawer(flyout);
            lines.Add(Title_Line(main_leaf, main, flyout));

            if (alerts.Count > 0)
            {
                AlertArguments alert = alerts[alerts.Count - 1];
                lines.Add("-- dialog" + (string.IsNullOrEmpty(alert.Title) ? "" : ": " + alert.Title) + " --");
                lines.AddRange(Text_Lines(alert.Message));
                List<string> buttons = new List<string>();
                if (!string.IsNullOrEmpty(alert.Accept)) buttons.Add(Number(new Shown_Item(Item_Kind.Dialog_Button, alert) { Accept = true }) + " (" + alert.Accept + ")");
                if (!string.IsNullOrEmpty(alert.Cancel)) buttons.Add(Number(new Shown_Item(Item_Kind.Dialog_Button, alert) { Accept = false }) + " (" + alert.Cancel + ")");
                lines.Add(string.Join("  ", buttons));
                return string.Join("\n", lines);
            }

            if (top != null)
            {
                Page top_leaf = Leaf(top);
                string layer_title = Page_Title(top_leaf, top);
                lines.Add("-- layer" + (layer_title.Length > 0 ? ": " + layer_title : "") + " (" + top_leaf.GetType().Name + ") --");
                Add_Toolbar(chain, lines);
                lines.AddRange(Render_Page(top_leaf));
            }
            else if (flyout != null && flyout.IsPresented)
            {
                lines.Add("-- menu --");
                lines.AddRange(Render_Page(flyout.Flyout));
                new Screen_Builder(state, false).Render_Page(main_leaf);
            }
            else
            {
                Add_Toolbar(chain, lines);
                lines.AddRange(Render_Page(main_leaf));
                if (flyout?.Flyout != null)
                {
                    // The drawer is on the phone's screen too, only pushed aside.
                    new Screen_Builder(state, false).Render_Page(flyout.Flyout);
                }
            }
            return string.Join("\n", lines);
        }

        // ---- pages ----

        /// <summary>The pages that are on screen, outermost first.</summary>
        static void Add_Chain(Page page, List<Page> chain)
        {
            if (page == null || chain.Contains(page)) return;
            chain.Add(page);
            if (page is FlyoutPage flyout)
            {
                Add_Chain(flyout.Flyout, chain);
                Add_Chain(flyout.Detail, chain);
            }
            else if (page is IPageContainer<Page> container)
            {
                Add_Chain(container.CurrentPage, chain);
            }
        }

        /// <summary>The page whose content fills the screen.</summary>
        static Page Leaf(Page page)
        {
            while (true)
            {
                if (page is FlyoutPage flyout && flyout.Detail != null) page = flyout.Detail;
                else if (page is IPageContainer<Page> container && container.CurrentPage != null) page = container.CurrentPage;
                else return page;
            }
        }

        static FlyoutPage Find_Flyout(Page page)
        {
            while (page != null)
            {
                if (page is FlyoutPage flyout) return flyout;
                page = page is IPageContainer<Page> container ? container.CurrentPage : null;
            }
            return null;
        }

        /// <summary>Pages that left the screen get Disappearing, pages that came get Appearing.</summary>
        void Update_Appearing(List<Page> chain)
        {
            List<Page> old = state.Shown_Pages;
            state.Shown_Pages = new List<Page>(chain);
            for (int i = old.Count - 1; i >= 0; i--)
            {
                if (chain.Contains(old[i])) continue;
                try
                {
                    old[i].SendDisappearing();
                }
                catch (Exception ex)
                {
                    state.Report?.Invoke("Disappearing of " + old[i].GetType().FullName + " threw: " + ex);
                }
            }
            foreach (Page page in chain)
            {
                if (old.Contains(page)) continue;
                try
                {
                    page.SendAppearing();
                }
                catch (Exception ex)
                {
                    state.Report?.Invoke("Appearing of " + page.GetType().FullName + " threw: " + ex);
                }
            }
        }

        /// <summary>Each page on screen is laid out at the display size (in device-independent units).</summary>
        void Layout_Pages(List<Page> chain)
        {
            Xamarin.Essentials.DisplayInfo display = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            double density = display.Density > 0 ? display.Density : 1;
            Rectangle screen = new Rectangle(0, 0, Math.Round(display.Width / density), Math.Round(display.Height / density));
            foreach (Page page in chain)
            {
                if (page.Bounds == screen) continue;
                try
                {
                    page.Layout(screen);
                }
                catch (Exception ex)
                {
                    state.Report?.Invoke("Layout of " + page.GetType().FullName + " threw: " + ex);
                }
            }
        }

        static string Page_Title(Page leaf, Page outer)
        {
            for (Element element = leaf; element != null; element = element.Parent)
            {
                if (element is Page page && !string.IsNullOrWhiteSpace(page.Title)) return page.Title;
                if (element == outer) break;
            }
            return "";
        }

        static string Title_Line(Page leaf, Page main, FlyoutPage flyout)
        {
            string title = Page_Title(leaf, main);
            StringBuilder line = new StringBuilder(title.Length > 0 ? "== " + title + " == (" + leaf.GetType().Name + ")" : "== (" + leaf.GetType().Name + ") ==");
            if (flyout != null) line.Append("  [menu]");
            if (leaf.Parent is NavigationPage navigation && navigation.Navigation.NavigationStack.Count > 1) line.Append("  [back]");
            return line.ToString();
        }

        void Add_Toolbar(List<Page> chain, List<string> lines)
        {
            List<string> parts = new List<string>();
            HashSet<ToolbarItem> seen = new HashSet<ToolbarItem>();
            foreach (Page page in chain)
            {
                foreach (ToolbarItem item in page.ToolbarItems)
                {
                    if (!seen.Add(item)) continue;
                    string text = !string.IsNullOrWhiteSpace(item.Text) ? item.Text : Image_Name(item.IconImageSource);
                    parts.Add(Number(new Shown_Item(Item_Kind.Toolbar, item)) + " " + text + (item.IsEnabled ? "" : " (disabled)"));
                }
            }
            if (parts.Count > 0) lines.Add("toolbar: " + string.Join("  ", parts));
        }

        public List<string> Render_Page(Page page)
        {
            if (page is ContentPage content_page) return Render(content_page.Content);
            List<string> lines = new List<string>();
            if (page == null) return lines;
            foreach (Element child in page.LogicalChildren)
            {
                if (child is Page) continue;
                lines.AddRange(Render(child));
            }
            return lines;
        }

        // ---- views ----

        List<string> Render(Element element)
        {
            List<string> lines = new List<string>();
            if (element == null) return lines;
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible) return lines;
                Enable(visual);
                Hook_Focus(visual);
                Ensure_Renderer(visual);
            }
            View view = element as View;
            bool tappable = view != null && Has_Tap(view);

            switch (element)
            {
                case MideLor.helper.IconLabel icon:
                    return Leaf_Lines(view, tappable, string.IsNullOrEmpty(icon.Text) ? null : "<" + icon.Text + ">");
                case Label label:
                    return Leaf_Lines(view, tappable, Label_Text(label));
                case Button button:
                    {
                        string text = !string.IsNullOrEmpty(button.Text) ? button.Text : Image_Name(button.ImageSource);
                        lines.Add(Number(new Shown_Item(Item_Kind.Button, button)) + " (" + (text ?? "button") + ")" + (button.IsEnabled ? "" : " (disabled)"));
                        return lines;
                    }
                case Entry entry:
                    lines.Add(Number(new Shown_Item(Item_Kind.Entry, entry)) + " Entry" + Quote(entry.Placeholder) + ": " + (entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : One_Line(entry.Text)) + Enabled(entry));
                    return lines;
                case Editor editor:
                    lines.Add(Number(new Shown_Item(Item_Kind.Editor, editor)) + " Editor" + Quote(editor.Placeholder) + ": " + One_Line(editor.Text) + Enabled(editor));
                    return lines;
                case SearchBar search:
                    lines.Add(Number(new Shown_Item(Item_Kind.Search, search)) + " Search" + Quote(search.Placeholder) + ": " + One_Line(search.Text) + Enabled(search));
                    return lines;
                case Switch toggle:
                    lines.Add(Number(new Shown_Item(Item_Kind.Switch, toggle)) + " Switch: " + (toggle.IsToggled ? "on" : "off") + Enabled(toggle));
                    return lines;
                case Picker picker:
                    lines.Add(Number(new Shown_Item(Item_Kind.Picker, picker)) + " Picker" + Quote(picker.Title) + ": " + Picker_Text(picker) + Enabled(picker));
                    return lines;
                case DatePicker date:
                    lines.Add(Number(new Shown_Item(Item_Kind.Date, date)) + " Date: " + date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + Enabled(date));
                    return lines;
                case TimePicker time:
                    lines.Add(Number(new Shown_Item(Item_Kind.Time, time)) + " Time: " + time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture) + Enabled(time));
                    return lines;
                case ActivityIndicator busy:
                    if (busy.IsRunning) lines.Add("(busy)");
                    return lines;
                case WebView web:
                    lines.Add(Number(new Shown_Item(Item_Kind.Web, web)) + " Web: " + Web_Text(web));
                    foreach (Match link in Web_Links(web))
                    {
                        string href = WebUtility.HtmlDecode(link.Groups[1].Value);
                        lines.Add(Number(new Shown_Item(Item_Kind.Web_Link, web) { Data = href }) + " link: " + One_Line(WebUtility.HtmlDecode(Html_Tags.Replace(link.Groups[2].Value, " "))) + " <" + href + ">");
                    }
                    return lines;
                case MideLor.helper.PictureView picture_view:
                    return Leaf_Lines(view, tappable, "(picture " + Picture_Size(picture_view.ImageSource) + ")");
                case MideLor.helper.IconImage icon_image:
                    return Leaf_Lines(view, tappable, tappable ? "<" + icon_image.Icon + ">" : null);
                case Image image:
                    return Leaf_Lines(view, tappable, tappable ? ("(image " + Image_Name(image.Source)).Trim() + ")" : null);
                case BoxView _:
                    return Leaf_Lines(view, tappable, null);
                case ListView list:
                    return Wrap_Tap(view, tappable, () => Render_List_View(list));
                case ItemsView items:
                    return Wrap_Tap(view, tappable, () => Render_Items_View(items));
                case ScrollView scroll:
                    return Wrap_Tap(view, tappable, () => Render(scroll.Content));
                case ContentView content:
                    return Wrap_Tap(view, tappable, () => Render(content.Content));
                case Grid grid:
                    return Wrap_Tap(view, tappable, () => Render_Grid(grid));
                case StackLayout stack when stack.Orientation == StackOrientation.Horizontal:
                    return Wrap_Tap(view, tappable, () => Merge_Row(stack.Children.Select(child => Render(child)).ToList()));
                case Layout<View> rows when BindableLayout.GetItemsSource(rows) != null:
                    return Wrap_Tap(view, tappable, () => Render_Bindable_Rows(rows));
                case Layout<View> layout:
                    return Wrap_Tap(view, tappable, () => layout.Children.SelectMany(child => Render(child)).ToList());
            }
            if (view != null && Hosted_Element(view) is Element hosted)
            {
                // A renderer whose native control shows Xamarin.Forms content (e.g. an ad banner).
                return Wrap_Tap(view, tappable, () => Render(hosted));
            }
            return Wrap_Tap(view, tappable, () => element.LogicalChildren.SelectMany(child => Render(child)).ToList());
        }

        /// <summary>A view without children: its text, numbered when it can be tapped.</summary>
        List<string> Leaf_Lines(View view, bool tappable, string text)
        {
            List<string> lines = Text_Lines(text);
            if (!tappable) return lines;
            int number = Add(new Shown_Item(Item_Kind.Tap, view));
            return Prefix(number, lines, "(tap " + view.GetType().Name + ")");
        }

        /// <summary>A container: numbered first when it can be tapped, then its content.</summary>
        List<string> Wrap_Tap(View view, bool tappable, Func<List<string>> content)
        {
            if (!tappable) return content();
            int number = Add(new Shown_Item(Item_Kind.Tap, view));
            return Prefix(number, content(), "(tap " + view.GetType().Name + ")");
        }

        List<string> Render_Grid(Grid grid)
        {
            List<View> children = grid.Children.Where(child => child.IsVisible).ToList();
            List<IGrouping<int, View>> rows = children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn).GroupBy(Grid.GetRow).ToList();
            int columns = children.Count == 0 ? 0 : children.Max(Grid.GetColumn) + 1;
            List<List<(int Column, List<string> Lines, View Cell)>> rendered = rows
                .Select(row => row.Select(child => (Grid.GetColumn(child), Render(child), child)).ToList())
                .ToList();

            bool table = columns >= 3 && rendered.Count >= 2 && rendered.All(row => row.All(cell => Fits_In_Row(cell.Lines)));
            if (!table)
            {
                return rendered.SelectMany(row => Merge_Row(row.Select(cell => cell.Lines).ToList())).ToList();
            }

            // A table (e.g. a month grid): one line a row, columns padded; a cell whose background
            // differs from the grid's usual one is marked with its colour.
            List<Color> colours = rendered.SelectMany(row => row.Select(cell => Cell_Colour(cell.Cell))).ToList();
            Color usual = colours.GroupBy(colour => colour).OrderByDescending(group => group.Count()).First().Key;
            string[,] cells = new string[rendered.Count, columns];
            for (int r = 0; r < rendered.Count; r++)
            {
                bool uniform = rendered[r].Select(cell => Cell_Colour(cell.Cell)).Distinct().Count() == 1;
                foreach ((int column, List<string> cell_lines, View cell) in rendered[r])
                {
                    string text = string.Join(" ", cell_lines.Select(line => line.Trim()));
                    Color colour = Cell_Colour(cell);
                    if (text.Length > 0 && colour != usual && !(uniform && r == 0)) text += " [" + Hex(colour) + "]";
                    cells[r, column] = cells[r, column] == null ? text : (cells[r, column] + " " + text).Trim();
                }
            }
            int[] widths = new int[columns];
            for (int c = 0; c < columns; c++)
            {
                for (int r = 0; r < rendered.Count; r++) widths[c] = Math.Max(widths[c], (cells[r, c] ?? "").Length);
            }
            List<string> lines = new List<string>();
            for (int r = 0; r < rendered.Count; r++)
            {
                string line = string.Join(" | ", Enumerable.Range(0, columns).Select(c => (cells[r, c] ?? "").PadRight(widths[c]))).TrimEnd();
                if (line.Replace("|", "").Trim().Length > 0) lines.Add(line);
            }
            return lines;
        }

        /// <summary>
        /// The rows a bindable layout made from its item template: a row whose background differs
        /// from that of most rows (a highlighted row) is marked with its colour.
        /// </summary>
        List<string> Render_Bindable_Rows(Layout<View> layout)
        {
            List<View> rows = layout.Children.Where(child => child.IsVisible).ToList();
            Color usual = rows.Count == 0 ? Color.Default : rows.GroupBy(row => row.BackgroundColor).OrderByDescending(group => group.Count()).First().Key;
            List<string> lines = new List<string>();
            foreach (View row in rows)
            {
                List<string> row_lines = Render(row);
                if (row_lines.Count > 0 && row.BackgroundColor != usual) row_lines[0] += " [" + Hex(row.BackgroundColor) + "]";
                lines.AddRange(row_lines);
            }
            return lines;
        }

        static Color Cell_Colour(View cell)
        {
            if (cell.BackgroundColor != Color.Default) return cell.BackgroundColor;
            if (cell is ContentView content && content.Content != null) return content.Content.BackgroundColor;
            return Color.Default;
        }

        static string Hex(Color colour)
        {
            if (colour == Color.Default) return "default";
            int To_Byte(double value) => (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
            string hex = "#" + To_Byte(colour.R).ToString("X2") + To_Byte(colour.G).ToString("X2") + To_Byte(colour.B).ToString("X2");
            return colour.A < 1 ? hex + "/" + To_Byte(colour.A).ToString("X2") : hex;
        }

        static bool Fits_In_Row(List<string> lines)
        {
            return lines.Count <= 3 && lines.Sum(line => line.Trim().Length + 1) <= 80;
        }

        /// <summary>Views side by side: one line when each is short, else one after the other.</summary>
        static List<string> Merge_Row(List<List<string>> parts)
        {
            parts = parts.Where(part => part.Count > 0).ToList();
            if (parts.Count > 1 && parts.All(Fits_In_Row))
            {
                string line = string.Join("  ", parts.Select(part => string.Join(" ", part.Select(text => text.Trim()))));
                if (line.Length <= Max_Row_Length) return new List<string> { line };
            }
            return parts.SelectMany(part => part).ToList();
        }

        List<string> Render_List_View(ListView list)
        {
            List<string> lines = new List<string>();
            if (list.Header is View header) lines.AddRange(Render(header));
            else if (list.Header != null) lines.AddRange(Text_Lines(list.Header.ToString()));
            ITemplatedItemsList<Cell> cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < cells.Count; g++)
                {
                    ITemplatedItemsList<Cell> group = cells.GetGroup(g);
                    if (group == null) continue;
                    if (group.HeaderContent != null) lines.AddRange(Render_Cell(group.HeaderContent));
                    for (int i = 0; i < group.Count; i++) lines.AddRange(List_Item(list, group[i], g, i));
                }
            }
            else
            {
                for (int i = 0; i < cells.Count; i++) lines.AddRange(List_Item(list, cells[i], -1, i));
            }
            if (list.Footer is View footer) lines.AddRange(Render(footer));
            else if (list.Footer != null) lines.AddRange(Text_Lines(list.Footer.ToString()));
            return lines;
        }

        List<string> List_Item(ListView list, Cell cell, int group, int index)
        {
            if (cell == null) return new List<string>();
            if (cell is ViewCell view_cell && view_cell.View != null && Has_Any_Tap(view_cell.View)) return Render_Cell(cell);
            int number = Add(new Shown_Item(Item_Kind.List_Item, cell) { Owner = list, Data = cell.BindingContext, Group = group, Index = index });
            List<string> lines = Render_Cell(cell);
            if (lines.Count > 0 && list.SelectedItem != null && Equals(list.SelectedItem, cell.BindingContext)) lines[0] += " (selected)";
            return Prefix(number, lines, cell.BindingContext?.ToString() ?? "(item)");
        }

        List<string> Render_Cell(Cell cell)
        {
            switch (cell)
            {
                case ViewCell view_cell:
                    return Render(view_cell.View);
                case TextCell text_cell:
                    {
                        List<string> lines = Text_Lines(text_cell.Text);
                        lines.AddRange(Text_Lines(text_cell.Detail));
                        return lines;
                    }
                default:
                    return Text_Lines(cell.BindingContext?.ToString());
            }
        }

        List<string> Render_Items_View(ItemsView items_view)
        {
            List<string> lines = new List<string>();
            List<object> items = items_view.ItemsSource == null ? new List<object>() : items_view.ItemsSource.Cast<object>().ToList();
            if (items.Count == 0)
            {
                if (items_view.EmptyView is View empty_view)
                {
                    if (empty_view.Parent == null) items_view.AddLogicalChild(empty_view);
                    lines.AddRange(Render(empty_view));
                }
                else if (items_view.EmptyView != null)
                {
                    lines.AddRange(Text_Lines(items_view.EmptyView.ToString()));
                }
                return lines;
            }
            SelectableItemsView selectable = items_view as SelectableItemsView;
            bool can_select = selectable != null && selectable.SelectionMode != SelectionMode.None;
            foreach (Item_View item_view in Item_Views(items_view, items))
            {
                if (!can_select || (item_view.View != null && Has_Any_Tap(item_view.View)))
                {
                    lines.AddRange(item_view.View != null ? Render(item_view.View) : Text_Lines(item_view.Item?.ToString()));
                    continue;
                }
                int number = Add(new Shown_Item(Item_Kind.Collection_Item, items_view) { Data = item_view.Item });
                List<string> item_lines = item_view.View != null ? Render(item_view.View) : Text_Lines(item_view.Item?.ToString());
                bool selected = selectable.SelectionMode == SelectionMode.Single
                    ? Equals(selectable.SelectedItem, item_view.Item)
                    : selectable.SelectedItems != null && selectable.SelectedItems.Contains(item_view.Item);
                if (item_lines.Count > 0 && selected) item_lines[0] += " (selected)";
                lines.AddRange(Prefix(number, item_lines, "(item)"));
            }
            return lines;
        }

        /// <summary>The views of the items, made from the item template as the platform does; kept while the item stays.</summary>
        List<Item_View> Item_Views(ItemsView items_view, List<object> items)
        {
            List<Item_View> known = state.Item_Views.GetValue(items_view, _ => new List<Item_View>());
            List<Item_View> unused = new List<Item_View>(known);
            List<Item_View> result = new List<Item_View>();
            // A view is made from the template for every item in the source. Xamarin.Forms'
            // Android CollectionView, which sits on a RecyclerView, creates views only for the
            // items in or near the visible area and reuses them as the list scrolls.
            foreach (object item in items)
            {
                Item_View item_view = unused.FirstOrDefault(candidate => Equals(candidate.Item, item));
                if (item_view != null)
                {
                    unused.Remove(item_view);
                }
                else
                {
                    item_view = new Item_View(item, Create_Item_View(items_view, item));
                }
                result.Add(item_view);
            }
            foreach (Item_View gone in unused)
            {
                if (gone.View != null) items_view.RemoveLogicalChild(gone.View);
            }
            known.Clear();
            known.AddRange(result);
            return result;
        }

        View Create_Item_View(ItemsView items_view, object item)
        {
            DataTemplate template = items_view.ItemTemplate;
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, items_view);
            if (template == null) return null;
            object content = template.CreateContent();
            View view = content is ViewCell cell ? cell.View : content as View;
            if (view == null) return null;
            view.BindingContext = item;
            items_view.AddLogicalChild(view);
            return view;
        }

        /// <summary>The Forms element shown by the native control of the view's renderer, if any.</summary>
        static Element Hosted_Element(View view)
        {
            if (Platform.GetRenderer(view) is ViewRenderer<View, Android.Views.View> renderer && renderer.Control is IVisualElementRenderer hosted)
            {
                return hosted.Element;
            }
            return null;
        }

        // ---- platform work for the elements on screen ----

        /// <summary>Creates the exported renderer of an element on screen once (it raises OnElementChanged).</summary>
        void Ensure_Renderer(VisualElement element)
        {
            // Only element types that have an exported renderer get one here. Xamarin.Forms'
            // Android platform instead creates a renderer for every visual element it shows, and
            // uses its own default renderers for the built-in views.
            if (Forms.Get_Renderer_Type(element.GetType()) == null) return;
            if (Platform.GetRenderer(element) != null || state.Renderer_Failed.TryGetValue(element, out _)) return;
            try
            {
                Platform.CreateRendererWithContext(element, state.Context);
            }
            catch (Exception ex)
            {
                state.Renderer_Failed.AddOrUpdate(element, null);
                state.Report?.Invoke("renderer of " + element.GetType().FullName + " threw: " + ex);
            }
        }

        /// <summary>
        /// The element is shown by the platform (on Android: it has a renderer): Xamarin.Forms then lays
        /// it out and runs what waited for the platform (e.g. a page's DisplayAlert).
        /// </summary>
        static void Enable(VisualElement element)
        {
            if (!element.IsPlatformEnabled) element.IsPlatformEnabled = true;
        }

        /// <summary>Answers the element's Focus()/Unfocus() as the platform does.</summary>
        void Hook_Focus(VisualElement element)
        {
            if (state.Hooked.TryGetValue(element, out _)) return;
            state.Hooked.AddOrUpdate(element, null);
            element.FocusChangeRequested += (sender, args) =>
            {
                state.Focus_Requested?.Invoke((VisualElement)sender, args.Focus);
                // The request is always answered as granted here. The Xamarin.Forms Android
                // renderer instead asks the native view for focus (or to clear it) and reports
                // whether that succeeded.
                args.Result = true;
            };
        }

        /// <summary>As the platform's drawer does: the back key closes an open menu first.</summary>
        void Hook_Drawer(FlyoutPage flyout)
        {
            if (state.Hooked.TryGetValue(flyout, out _)) return;
            state.Hooked.AddOrUpdate(flyout, null);
            flyout.BackButtonPressed += (sender, args) =>
            {
                if (!flyout.IsPresented) return;
                ((IElementController)flyout).SetValueFromRenderer(FlyoutPage.IsPresentedProperty, false);
                args.Handled = true;
            };
        }

        // ---- helpers ----

        /// <summary>Whether the view has a tap recognizer that does something (a command or a handler).</summary>
        static bool Has_Tap(View view)
        {
            foreach (IGestureRecognizer recognizer in view.GestureRecognizers)
            {
                if (recognizer is TapGestureRecognizer tap && (tap.Command != null || tap.TappedCallback != null || Tapped_Field == null || Tapped_Field.GetValue(tap) != null)) return true;
            }
            return false;
        }

        static bool Has_Any_Tap(Element element)
        {
            if (element is View view && view.IsVisible && Has_Tap(view)) return true;
            if (element is VisualElement visual && !visual.IsVisible) return false;
            foreach (Element child in element.LogicalChildren)
            {
                if (Has_Any_Tap(child)) return true;
            }
            return false;
        }

        int Add(Shown_Item item)
        {
            if (!collect) return 0;
            Items.Add(item);
            return Items.Count;
        }

        string Number(Shown_Item item)
        {
            int number = Add(item);
            return number == 0 ? "[-]" : "[" + number + "]";
        }

        static List<string> Prefix(int number, List<string> lines, string fallback)
        {
            string mark = number == 0 ? "[-]" : "[" + number + "]";
            if (lines.Count == 0) return new List<string> { mark + " " + fallback };
            List<string> result = new List<string> { mark + " " + lines[0].TrimStart() };
            result.AddRange(lines.Skip(1).Select(line => Indent + line));
            return result;
        }

        static List<string> Text_Lines(string text)
        {
            List<string> lines = new List<string>();
            if (string.IsNullOrEmpty(text)) return lines;
            foreach (string line in text.Replace("\r", "").Split('\n'))
            {
                if (line.Trim().Length > 0) lines.Add(line.TrimEnd());
            }
            return lines;
        }

        static string Label_Text(Label label)
        {
            string text = label.Text;
            if (text == null && label.FormattedText != null)
            {
                text = string.Concat(label.FormattedText.Spans.Select(span => span.Text));
            }
            if (string.IsNullOrEmpty(text)) return text;
            return label.UpdateFormsText(text, label.TextTransform);
        }

        static string Picker_Text(Picker picker)
        {
            IList<string> items = picker.Items;
            string selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : "(none)";
            IEnumerable<int> shown = items.Count <= 15
                ? Enumerable.Range(0, items.Count)
                : Enumerable.Range(0, 10).Concat(new[] { -1 }).Concat(Enumerable.Range(items.Count - 2, 2));
            string list = string.Join(" ", shown.Select(i => i < 0 ? "…" : i + "=" + items[i]));
            return selected + "  (" + (items.Count > 15 ? items.Count + " items: " : "") + list + ")";
        }

        static string Web_Text(WebView web)
        {
            string text;
            switch (web.Source)
            {
                case HtmlWebViewSource html:
                    text = WebUtility.HtmlDecode(Html_Tags.Replace(Html_Hidden.Replace(html.Html ?? "", " "), " "));
                    break;
                case UrlWebViewSource url:
                    text = url.Url;
                    break;
                default:
                    text = "";
                    break;
            }
            text = Spaces.Replace(text, " ").Trim();
            return text.Length > 300 ? text.Substring(0, 300) + "…" : text;
        }

        /// <summary>The links (a href) of the page a web view shows from HTML: each can be tapped.</summary>
        static IEnumerable<Match> Web_Links(WebView web)
        {
            return web.Source is HtmlWebViewSource html ? Html_Links.Matches(html.Html ?? "").Cast<Match>() : Enumerable.Empty<Match>();
        }

        /// <summary>The pixel size of a picture as the phone decodes it (e.g. "200x200"), or its file name.</summary>
        static string Picture_Size(ImageSource source)
        {
            if (!(source is StreamImageSource stream_source) || stream_source.Stream == null) return Image_Name(source) ?? "";
            try
            {
                using (System.IO.Stream stream = stream_source.Stream(System.Threading.CancellationToken.None).Result)
                using (SkiaSharp.SKCodec codec = stream == null ? null : SkiaSharp.SKCodec.Create(stream))
                {
                    return codec == null ? "unreadable" : codec.Info.Width + "x" + codec.Info.Height;
                }
            }
            catch (Exception)
            {
                return "unreadable";
            }
        }

        static string Image_Name(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case FontImageSource font: return font.Glyph;
                default: return "";
            }
        }

        static string One_Line(string text)
        {
            return (text ?? "").Replace("\r", "").Replace("\n", " ⏎ ");
        }

        static string Quote(string text)
        {
            return string.IsNullOrEmpty(text) ? "" : " \"" + text + "\"";
        }

        static string Enabled(VisualElement element)
        {
            return element.IsEnabled ? "" : " (disabled)";
        }
    }
}
