/*
 * Builds the runtime side of a debug page that shows cached values. It loads the page's XAML,
 * binds the named controls to fields, and creates the item view used for each cache entry. Item
 * views read their text through bindings, so each one shows whatever object is set as its
 * BindingContext. Styles for the item views come from the CoreStyle markup extension, looked up by
 * name.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Sentry;

using MideLor.render;

namespace MideLor.debug
{
	public partial class pageDebug_Cache : ContentPage
	{

	    /// <summary>
	    /// Loads the XAML at runtime and then assigns each named control to its field.
	    /// </summary>
	    private void __InitComponentRuntime () {
	        // This must run first: the FindByName lookups below only find names that the loaded
	        // XAML has registered on this page.
	        global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof (global::MideLor.debug.pageDebug_Cache));
	        MDID = this.FindByName<global::Xamarin.Forms.Entry> ("MDID");
	        Topic = this.FindByName<global::Xamarin.Forms.Entry> ("Topic");
	        Lang = this.FindByName<global::Xamarin.Forms.Entry> ("Lang");
	        First_Start = this.FindByName<global::Xamarin.Forms.Entry> ("First_Start");
	        App_Rating = this.FindByName<global::Xamarin.Forms.Entry> ("App_Rating");
	        App_Rating_Ago = this.FindByName<global::Xamarin.Forms.Entry> ("App_Rating_Ago");
	        App_Rating_Reset = this.FindByName<global::Xamarin.Forms.Button> ("App_Rating_Reset");
	        User_Reg = this.FindByName<global::Xamarin.Forms.Entry> ("User_Reg");
	        User_Reg_Ago = this.FindByName<global::Xamarin.Forms.Entry> ("User_Reg_Ago");
	        User_Reg_Reset = this.FindByName<global::Xamarin.Forms.Button> ("User_Reg_Reset");
	        Facebook = this.FindByName<global::Xamarin.Forms.Entry> ("Facebook");
	        Facebook_Ago = this.FindByName<global::Xamarin.Forms.Entry> ("Facebook_Ago");
	        Facebook_Reset = this.FindByName<global::Xamarin.Forms.Button> ("Facebook_Reset");
	        App_Recommendations = this.FindByName<global::Xamarin.Forms.Entry> ("App_Recommendations");
	        App_Recommendations_Ago = this.FindByName<global::Xamarin.Forms.Entry> ("App_Recommendations_Ago");
	        App_Recommendations_Reset = this.FindByName<global::Xamarin.Forms.Button> ("App_Recommendations_Reset");
	        Interstitial = this.FindByName<global::Xamarin.Forms.Entry> ("Interstitial");
	        Interstitial_Ago = this.FindByName<global::Xamarin.Forms.Entry> ("Interstitial_Ago");
	        Interstitial_Reset = this.FindByName<global::Xamarin.Forms.Button> ("Interstitial_Reset");
	        Remote_Config = this.FindByName<global::Xamarin.Forms.Entry> ("Remote_Config");
	        Remote_Config_Ago = this.FindByName<global::Xamarin.Forms.Entry> ("Remote_Config_Ago");
	        Remote_Config_Reset = this.FindByName<global::Xamarin.Forms.Button> ("Remote_Config_Reset");
	        // The search key and value entries, the search button and the cache_list container are
	        // assigned here like the other controls.
	        Key_For_Search = this.FindByName<global::Xamarin.Forms.Entry> ("Key_For_Search");
	        Value_For_Search = this.FindByName<global::Xamarin.Forms.Entry> ("Value_For_Search");
	        Search_Button = this.FindByName<global::Xamarin.Forms.Button> ("Search_Button");
	        cache_list = this.FindByName<global::Xamarin.Forms.StackLayout> ("cache_list");
	    }

	    // Item layout for a single cache entry: key and type on one line, the value below.
	    private View LoadCacheItemTemplate () {
	        // Builds a fresh view tree on each call, so every cache entry gets its own controls.
	        var item = new StackLayout ();

	        var header = new StackLayout { Orientation = StackOrientation.Horizontal };

	        var keyLabel = new Label { FontAttributes = FontAttributes.Bold };
	        // The binding paths resolve against the item's BindingContext, which must expose
	        // Cache_Key, Cache_Type and Cache_Value.
	        keyLabel.SetBinding (Label.TextProperty, "Cache_Key");
	        keyLabel.Style = GetCoreStyle ("Form_Label_Before_Entry");
	        header.Children.Add (keyLabel);

	        var typeLabel = new Label ();
	        typeLabel.SetBinding (Label.TextProperty, "Cache_Type");
	        typeLabel.Style = GetCoreStyle ("Form_Label_Before_Entry");
	        header.Children.Add (typeLabel);

	        item.Children.Add (header);

	        var valueEntry = new Entry ();
	        valueEntry.SetBinding (Entry.TextProperty, "Cache_Value");
	        valueEntry.Style = GetCoreStyle ("Form_Entry");
	        // Read-only, so the value can be viewed but not edited from this page.
	        valueEntry.IsReadOnly = true;
	        item.Children.Add (valueEntry);

	        return item;
	    }

	    /// <summary>
	    /// The markup extension is used from code by calling ProvideValue through the
	    /// IMarkupExtension interface with a null service provider. The returned object is cast to
	    /// Style, and the cast throws if the result is some other type.
	    /// </summary>
	    private static Style GetCoreStyle (string propertyName) {
	        var coreStyle = new CoreStyle { Property_Name = propertyName };
	        return (Style)((IMarkupExtension)coreStyle).ProvideValue (null);
	    }
	}
}
