/*
 * Builds the debug cache page in code: a password form and a debug panel, each shown or hidden
 * through bindings to the binding context. Each value gets an entry, or a row with an age entry
 * and a reset button. Every reset button and the search button get a distinct StyleId and the same
 * Clicked handler, Button_Clicked. The cache list draws its items with LoadCacheItemTemplate.
 */
using MideLor.render;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.debug {
	public partial class pageDebug_Cache : ContentPage {

		// Fields shared by the three parts of this page.
		private Entry MDID;
		private Entry Topic;
		private Entry Lang;
		private Entry First_Start;
		private Entry App_Rating;
		private Entry App_Rating_Ago;
		private Button App_Rating_Reset;
		private Entry User_Reg;
		private Entry User_Reg_Ago;
		private Button User_Reg_Reset;
		private Entry Facebook;
		private Entry Facebook_Ago;
		private Button Facebook_Reset;
		private Entry App_Recommendations;
		private Entry App_Recommendations_Ago;
		private Button App_Recommendations_Reset;
		private Entry Interstitial;
		private Entry Interstitial_Ago;
		private Button Interstitial_Reset;
		private Entry Remote_Config;
		private Entry Remote_Config_Ago;
		private Button Remote_Config_Reset;
		private Entry Key_For_Search;
		private Entry Value_For_Search;
		private Button Search_Button;
		private StackLayout cache_list;

		private void InitializeComponent() {
			Title = "Debug cache";
			BackgroundColor = coreColor( "AppBackground" );

			// password input
			Entry passwordEntry = new Entry { Placeholder = "Passwort", Style = coreStyle( "Form_Entry" ) };
			passwordEntry.SetBinding( Entry.TextProperty, "Debug_Password_Entry" );
			Button showInfoButton = new Button { Text = "Zeige Info", TextColor = coreColor( "TextColor" ) };
			showInfoButton.SetBinding( Button.CommandProperty, "Open_Debug_Menu" );
			StackLayout passwordInput = new StackLayout {
				Children = {
					new Frame {
						Style = coreStyle( "Frame_Element" ),
						Content = new StackLayout { Children = { passwordEntry, showInfoButton } }
					}
				}
			};
			passwordInput.SetBinding( VisualElement.IsVisibleProperty, "Password_Input_Visible" );

			// debug values
			MDID = formEntry( "MDID" );
			Topic = formEntry( "Topic" );
			Lang = formEntry( "Lang" );
			First_Start = formEntry( "First_Start" );
			App_Rating = formEntry( "App_Rating" );
			App_Rating_Ago = formEntry( "App_Rating_Ago" );
			App_Rating_Reset = resetButton( "App_Rating_Reset" );
			User_Reg = formEntry( "User_Reg" );
			User_Reg_Ago = formEntry( "User_Reg_Ago" );
			User_Reg_Reset = resetButton( "User_Reg_Reset" );
			Facebook = formEntry( "Facebook" );
			Facebook_Ago = formEntry( "Facebook_Ago" );
			Facebook_Reset = resetButton( "Facebook_Reset" );
			App_Recommendations = formEntry( "App_Recommendations" );
			App_Recommendations_Ago = formEntry( "App_Recommendations_Ago" );
			App_Recommendations_Reset = resetButton( "App_Recommendations_Reset" );
			Interstitial = formEntry( "Interstitial" );
			Interstitial_Ago = formEntry( "Interstitial_Ago" );
			Interstitial_Reset = resetButton( "Interstitial_Reset" );
			Remote_Config = formEntry( "Remote_Config" );
			Remote_Config_Ago = formEntry( "Remote_Config_Ago" );
			Remote_Config_Reset = resetButton( "Remote_Config_Reset" );

			// search
			Key_For_Search = formEntry( "Key_For_Search" );
			Value_For_Search = formEntry( "Value_For_Search" );
			Search_Button = new Button { Text = "Search", StyleId = "Search_Button" };
			Search_Button.Clicked += Button_Clicked;
			Frame searchFrame = new Frame {
				Style = coreStyle( "Frame_Element" ),
				Content = new StackLayout {
					Children = {
						formLabel( "Search", "Form_Label_Title" ),
						new StackLayout { Children = { formLabel( "Key", "Form_Label_Before_Entry" ), Key_For_Search } },
						new StackLayout { Children = { formLabel( "Value", "Form_Label_Before_Entry" ), Value_For_Search } },
						Search_Button
					}
				}
			};

			// cache list
			cache_list = new StackLayout { StyleId = "cache_list", VerticalOptions = LayoutOptions.FillAndExpand };
			BindableLayout.SetItemTemplate( cache_list, new DataTemplate( LoadCacheItemTemplate ) );

			StackLayout debugContent = new StackLayout {
				Children = {
					new Frame {
						Style = coreStyle( "Frame_Element" ),
						Content = new StackLayout {
							Children = {
								formLabel( "MDID", "Form_Label_Before_Entry" ), MDID,
								formLabel( "Topic", "Form_Label_Before_Entry" ), Topic,
								formLabel( "Lang", "Form_Label_Before_Entry" ), Lang,
								formLabel( "First_Start", "Form_Label_Before_Entry" ), First_Start,
								formLabel( "Layer", "Form_Label_Title" ),
								formLabel( "App_Rating", "Form_Label_Before_Entry" ),
								entryRow( App_Rating, App_Rating_Ago, App_Rating_Reset ),
								formLabel( "User_Reg", "Form_Label_Before_Entry" ),
								entryRow( User_Reg, User_Reg_Ago, User_Reg_Reset ),
								formLabel( "Facebook", "Form_Label_Before_Entry" ),
								entryRow( Facebook, Facebook_Ago, Facebook_Reset ),
								formLabel( "App_Recommendations", "Form_Label_Before_Entry" ),
								entryRow( App_Recommendations, App_Recommendations_Ago, App_Recommendations_Reset ),
								formLabel( "Interstitial", "Form_Label_Before_Entry" ),
								entryRow( Interstitial, Interstitial_Ago, Interstitial_Reset ),
								formLabel( "Remote_Config", "Form_Label_Before_Entry" ),
								entryRow( Remote_Config, Remote_Config_Ago, Remote_Config_Reset ),
								searchFrame,
								formLabel( "Cache", "Form_Label_Title" ),
								cache_list
							}
						}
					}
				}
			};
			debugContent.SetBinding( VisualElement.IsVisibleProperty, "Debug_Content_Visible" );

			Content = new ScrollView {
				Content = new StackLayout { Children = { passwordInput, debugContent } }
			};
		}

		private static Style coreStyle( string name ) {
			// Calls the markup extension directly with a null service provider, and the cast
			// throws if the result is not a Style.
			return (Style)( (IMarkupExtension)new CoreStyle { Property_Name = name } ).ProvideValue( null );
		}

		private static Color coreColor( string name ) {
			return (Color)( (IMarkupExtension)new CoreColor { Property_Name = name } ).ProvideValue( null );
		}

		private static Label formLabel( string text, string styleName ) {
			return new Label { Text = text, Style = coreStyle( styleName ) };
		}

		private static Entry formEntry( string name ) {
			// Text starts empty; StyleId keeps the given name, such as "MDID".
			return new Entry { Text = "", StyleId = name, Style = coreStyle( "Form_Entry" ) };
		}

		private Button resetButton( string name ) {
			Button button = new Button { Text = "Reset", StyleId = name };
			button.Clicked += Button_Clicked;
			return button;
		}

		/// <summary>
		/// Puts a value, its age and its reset button side by side in one row.
		/// </summary>
		private static StackLayout entryRow( Entry value, Entry ago, Button reset ) {
			return new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Children = { value, ago, reset }
			};
		}
	} // class end
} // namespace end
