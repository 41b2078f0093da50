/*
 * Builds in code the card for one child entry on pageChild: a tappable StackLayout of labels,
 * grids and a badge, bound to the item's properties and to translated captions. Bindings set here
 * have no source, so they read from the BindingContext the card inherits. Caption bindings read
 * from the Translator singleton instead. Whole sections are shown or hidden by binding IsVisible
 * to flags on the item. Resources are looked up on the page first, then on the application, and
 * font sizes and colors come from the CoreFont and CoreColor markup extensions.
 */
using MideLor.render;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EVTEREX.evnetix
{
    public partial class pageChild : ContentPage
    {
        private sealed partial class ChildItemTemplate
        {
            /// <summary>The page whose list shows the card: its resources and OnChildSelected.</summary>
            internal pageChild root;

            /// <summary>
            /// Each call builds a new tree and returns it as object. root must be set first: the
            /// tap handler and every GetResource call dereference it, so a null root throws
            /// NullReferenceException. Sections are added top to bottom in this order: name, birth
            /// grid, case, only-count, valid, not-valid, supplement, expired, separator.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var card = new StackLayout();
                var tap = new TapGestureRecognizer();
                // Each card gets its own recognizer subscribed to the page's handler, so tapping a
                // card calls root.OnChildSelected.
                tap.Tapped += root.OnChildSelected;
                card.GestureRecognizers.Add(tap);

                // The cast to Color throws InvalidCastException if the "colorGreen" resource holds
                // another type. If the key exists in neither dictionary, GetResource throws before
                // the cast.
                var nameLabel = new Label
                {
                    TextColor = (Color)GetResource("colorGreen"),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontSize = FontSize("BaseFontSize18")
                };
                nameLabel.SetBinding(Label.TextProperty, "Child_Name");
                card.Children.Add(nameLabel);

                var birthGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Star widths split the row in proportion, 40 to 60. On a 300-unit-wide card, the
                // caption column gets 120 and the value column gets 180. The two Auto rows size to
                // the taller cell in each row.
                birthGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
                birthGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
                birthGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                birthGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var birthdayCaption = new Label
                {
                    TextColor = ThemeColor("TextColor"),
                    FontSize = FontSize("BaseFontSize18")
                };
                // The path "[Birthday]" is an indexer path on Translator.Instance. The caption
                // therefore comes from the translator keyed by Birthday, not from the child item.
                birthdayCaption.SetBinding(Label.TextProperty, Translated("[Birthday]"));
                AddToGrid(birthGrid, birthdayCaption, 0, 0);

                var birthdayValue = new Label
                {
                    TextColor = ThemeColor("TextColor"),
                    FontSize = FontSize("BaseFontSize18"),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                birthdayValue.SetBinding(Label.TextProperty, "Child_Birth_Text");
                AddToGrid(birthGrid, birthdayValue, 0, 1);

                var zodiacCaption = new Label
                {
                    TextColor = ThemeColor("TextColor"),
                    FontSize = FontSize("BaseFontSize18")
                };
                zodiacCaption.SetBinding(Label.TextProperty, Translated("[Zodiac]"));
                AddToGrid(birthGrid, zodiacCaption, 1, 0);

                // Red badge in row 1, column 1, holding the zodiac icon and name side by side.
                // EndAndExpand pushes it to the right edge of its column.
                var zodiacFrame = new Frame
                {
                    BackgroundColor = Color.FromHex("#F24949"),
                    HasShadow = false,
                    CornerRadius = 3,
                    Padding = new Thickness(4),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                var zodiacLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0)
                };
                var zodiacIcon = new MideLor.helper.IconImage();
                zodiacIcon.SetBinding(MideLor.helper.IconImage.IconProperty, "Child_Birthday_Zodiac_Icon");
                // App.xaml defines the size as OnIdiom<x:Double>, which an unboxing cast to double
                // cannot read; its implicit conversion gives the value for this device.
                object zodiacSize = GetResource("IconWidthHeightZodiac");
                double zodiacSide = zodiacSize is OnIdiom<double> idiomSize ? idiomSize : (double)zodiacSize;
                // Height and width use the same resolved value, so the icon is square.
                zodiacIcon.HeightRequest = zodiacSide;
                zodiacIcon.WidthRequest = zodiacSide;
                zodiacIcon.SetValue(MideLor.helper.IconImage.IconColorProperty, Color.FromHex("#F2F2F2"));
                zodiacIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
                zodiacLayout.Children.Add(zodiacIcon);

                var zodiacLabel = new Label
                {
                    TextColor = Color.FromHex("#F2F2F2"),
                    FontSize = FontSize("BaseFontSize15"),
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                zodiacLabel.SetBinding(Label.TextProperty, "Child_Birthday_Zodiac");
                zodiacLayout.Children.Add(zodiacLabel);
                zodiacFrame.Content = zodiacLayout;
                AddToGrid(birthGrid, zodiacFrame, 1, 1);
                card.Children.Add(birthGrid);

                // Hidden Xamarin.Forms elements take no layout space, so when Child_Case_Visible
                // is false the case row drops out of the card entirely.
                var caseGrid = new Grid();
                caseGrid.SetBinding(VisualElement.IsVisibleProperty, "Child_Case_Visible");
                caseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
                caseGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
                caseGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var caseCaption = new Label
                {
                    TextColor = ThemeColor("TextColor"),
                    FontSize = FontSize("BaseFontSize18")
                };
                caseCaption.SetBinding(Label.TextProperty, Translated("[Case]"));
                AddToGrid(caseGrid, caseCaption, 0, 0);

                // A Forms9Patch label is used here, not the Xamarin.Forms one. Lines limits the
                // case text to two wrapped lines, and AutoFit.Width adjusts the font so the text
                // fits the 60 percent column.
                var caseText = new Forms9Patch.Label
                {
                    Lines = 2,
                    AutoFit = Forms9Patch.AutoFit.Width,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = ThemeColor("TextColor"),
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = FontSize("BaseFontSize18")
                };
                // Label.TextProperty is used as the bindable property. This works because the
                // Forms9Patch label is bound through the same property key the statement names.
                caseText.SetBinding(Label.TextProperty, "Child_Case_Text");
                AddToGrid(caseGrid, caseText, 0, 1);
                card.Children.Add(caseGrid);

                var onlyCountLayout = new StackLayout();
                onlyCountLayout.SetBinding(VisualElement.IsVisibleProperty, "Child_Only_Count_Visible");
                var onlyCountLabel = new Label
                {
                    TextColor = ThemeColor("TextColor"),
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = FontSize("BaseFontSize18")
                };
                // This line carries no item data: its text is entirely the translated string. The
                // item controls only whether the line is visible.
                onlyCountLabel.SetBinding(Label.TextProperty, Translated("[Page_Child_Only_Count]"));
                onlyCountLayout.Children.Add(onlyCountLabel);
                card.Children.Add(onlyCountLayout);

                // The valid and not-valid sections bind the same Child_Valid_Text. They differ in
                // color, green against red, and in the flag that shows them. Only the valid one
                // also shows the benefit amount, in an 80 to 20 split.
                var validLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                validLayout.SetBinding(VisualElement.IsVisibleProperty, "Child_Show_Valid_Text");
                var validGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                validGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
                validGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });

                var validText = new Forms9Patch.Label
                {
                    Lines = 1,
                    AutoFit = Forms9Patch.AutoFit.Width,
                    TextColor = (Color)GetResource("colorGreen"),
                    FontSize = FontSize("BaseFontSize18")
                };
                validText.SetBinding(Label.TextProperty, "Child_Valid_Text");
                // Column 0 holds the one-line green text. Its AutoFit lets it fit the 80 percent
                // column.
                AddToGrid(validGrid, validText, 0, 0);

                var benefitAmount = new Label
                {
                    TextColor = ThemeColor("TextColor"),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = FontSize("BaseFontSize18")
                };
                benefitAmount.SetBinding(Label.TextProperty, "Child_Benefit_Amount_Text");
                AddToGrid(validGrid, benefitAmount, 0, 1);
                validLayout.Children.Add(validGrid);
                card.Children.Add(validLayout);

                // Shown when Child_Show_Not_Valid_Text is true. It repeats Child_Valid_Text in
                // red, without an amount.
                var notValidLayout = new StackLayout();
                notValidLayout.SetBinding(VisualElement.IsVisibleProperty, "Child_Show_Not_Valid_Text");
                var notValidText = new Label
                {
                    TextColor = (Color)GetResource("colorRed"),
                    FontSize = FontSize("BaseFontSize18")
                };
                notValidText.SetBinding(Label.TextProperty, "Child_Valid_Text");
                notValidLayout.Children.Add(notValidText);
                card.Children.Add(notValidLayout);

                // The supplement block stacks three rows: caption and amount at 70 to 30,
                // granted-until caption and date at 70 to 30, and the remember-me caption and
                // date. Its single flag shows or hides all three together.
                var supplementLayout = new StackLayout();
                supplementLayout.SetBinding(VisualElement.IsVisibleProperty, "Child_Show_Supplement_Text");

                var supplementGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                supplementGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) });
                supplementGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });

                var supplementCaptionLayout = new StackLayout();
                var supplementCaption = new Forms9Patch.Label
                {
                    Lines = 1,
                    AutoFit = Forms9Patch.AutoFit.Width,
                    TextColor = (Color)GetResource("colorGreen"),
                    FontSize = FontSize("BaseFontSize18")
                };
                supplementCaption.SetBinding(Label.TextProperty, Translated("[Child_Benefit_Supplement]"));
                supplementCaptionLayout.Children.Add(supplementCaption);
                // The caption and amount are each wrapped in their own StackLayout before being
                // placed in the grid.
                AddToGrid(supplementGrid, supplementCaptionLayout, 0, 0);

                var supplementAmountLayout = new StackLayout();
                var supplementAmount = new Forms9Patch.Label
                {
                    Lines = 0,
                    AutoFit = Forms9Patch.AutoFit.Width,
                    TextColor = ThemeColor("TextColor"),
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = FontSize("BaseFontSize18")
                };
                supplementAmount.SetBinding(Label.TextProperty, "Child_Supplement_Amount_Text");
                supplementAmountLayout.Children.Add(supplementAmount);
                AddToGrid(supplementGrid, supplementAmountLayout, 0, 1);
                supplementLayout.Children.Add(supplementGrid);

                var grantedGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                grantedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) });
                grantedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });

                var grantedCaptionLayout = new StackLayout();
                var grantedCaption = new Forms9Patch.Label
                {
                    Lines = 0,
                    AutoFit = Forms9Patch.AutoFit.Width,
                    TextColor = ThemeColor("TextColor"),
                    FontSize = FontSize("BaseFontSize18")
                };
                grantedCaption.SetBinding(Label.TextProperty, Translated("[Granted_Until]"));
                grantedCaptionLayout.Children.Add(grantedCaption);
                AddToGrid(grantedGrid, grantedCaptionLayout, 0, 0);

                var grantedDateLayout = new StackLayout();
                var grantedDate = new Forms9Patch.Label
                {
                    Lines = 0,
                    AutoFit = Forms9Patch.AutoFit.Width,
                    TextColor = ThemeColor("TextColor"),
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = FontSize("BaseFontSize18")
                };
                // The date arrives as text from the item under this exact property name. The card
                // does no date parsing or formatting of its own.
                grantedDate.SetBinding(Label.TextProperty, "Child_Supplement_Valid_Till_Date_DE");
                grantedDateLayout.Children.Add(grantedDate);
                AddToGrid(grantedGrid, grantedDateLayout, 0, 1);
                supplementLayout.Children.Add(grantedGrid);

                // This row uses StartAndExpand and EndAndExpand in a horizontal stack instead of a
                // grid. The caption sits at the left and the date at the right, with no fixed
                // proportion.
                var rememberLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                var rememberCaption = new Label
                {
                    FontSize = FontSize("BaseFontSize18"),
                    TextColor = ThemeColor("TextColor"),
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                rememberCaption.SetBinding(Label.TextProperty, Translated("[Remember_Me_In]"));
                rememberLayout.Children.Add(rememberCaption);

                var rememberDate = new Label
                {
                    TextColor = ThemeColor("TextColor"),
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = FontSize("BaseFontSize18"),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                rememberDate.SetBinding(Label.TextProperty, "Child_Supplement_Valid_Remember_Date_DE");
                rememberLayout.Children.Add(rememberDate);
                supplementLayout.Children.Add(rememberLayout);
                card.Children.Add(supplementLayout);

                var expiredLayout = new StackLayout();
                // The binding path must match the item's property name exactly as spelled here.
                // Xamarin.Forms does not throw for an unresolved path; the element just keeps its
                // default, which for IsVisible is true.
                expiredLayout.SetBinding(VisualElement.IsVisibleProperty, "Child_Show_Supplement_Expericed_Text");
                var expiredText = new Label
                {
                    TextColor = (Color)GetResource("colorRed"),
                    FontSize = FontSize("BaseFontSize18")
                };
                expiredText.SetBinding(Label.TextProperty, "Child_Benefit_Supplement_Expired_Text");
                expiredLayout.Children.Add(expiredText);
                card.Children.Add(expiredLayout);

                // A 1-unit black line added last, so it always closes the card beneath whichever
                // sections are visible.
                var separator = new BoxView
                {
                    HeightRequest = 1,
                    BackgroundColor = Color.Black,
                    VerticalOptions = LayoutOptions.End
                };
                card.Children.Add(separator);

                return card;
            }

            /// <summary>
            /// The page's own dictionary is tried first, and the null check lets a page without one
            /// fall through. Otherwise the key is read from Application.Current.Resources, whose
            /// indexer throws KeyNotFoundException when the key is absent there too.
            /// </summary>
            private object GetResource(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out object value))
                    return value;
                return Application.Current.Resources[key];
            }

            /// <summary>
            /// Static helper used for every caption on the card. The path is passed unchanged, so a
            /// bracketed key like "[Case]" becomes an indexer lookup on Translator.Instance.
            /// </summary>
            private static Binding Translated(string path)
            {
                return new Binding(path, source: MideLor.helper.Translator.Instance);
            }

            private static double FontSize(string propertyName)
            {
                // Creates a CoreFont for the named size and calls ProvideValue with a null service
                // provider, then unboxes the result as double. The size is read once, when the
                // card is built, and assigned as a plain value, not a binding. A card already
                // built keeps its size if the source value later changes.
                return (double)((IMarkupExtension)new CoreFont { Property_Name = propertyName }).ProvideValue(null);
            }

            private static Color ThemeColor(string propertyName)
            {
                // Same pattern as FontSize, for colors. ProvideValue gets a null service provider,
                // and the result is unboxed as Color, which throws InvalidCastException if it is
                // anything else. The color is also fixed at build time.
                return (Color)((IMarkupExtension)new CoreColor { Property_Name = propertyName }).ProvideValue(null);
            }

            /// <summary>
            /// Sets the attached Row and Column properties, then adds the view to the grid. Both
            /// indexes are zero-based, so (1, 1) is the second row and second column.
            /// </summary>
            private static void AddToGrid(Grid grid, View view, int row, int column)
            {
                Grid.SetRow(view, row);
                Grid.SetColumn(view, column);
                grid.Children.Add(view);
            }
        }
    }
}
