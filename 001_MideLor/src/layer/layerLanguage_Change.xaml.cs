/*
 * Lists the configured possible languages, filtered by the search bar text, and stores the chosen
 * row's key as the selected language. The constructor and both search events rebuild the list
 * through Refresh_View, and tapping or choosing a row closes the layer.
 */
using System;
using System.Linq;
using MideLor.debug;
using MideLor.viewmodel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.layer;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class layerLanguage_Change : helper.LayerPage
{
    public layerLanguage_Change()
    {
        InitializeComponent();

        // Must follow InitializeComponent, since Refresh_View reads Language_Search and binds
        // Language_List.
        Refresh_View();
    }

    void Refresh_View()
    {
        var _Cache = new System.Collections.Generic.Dictionary<string, string>(config.CoreConfig.Language_Possible);
        // Prefix match on key or value, ignoring case, so "en" keeps a value "English"; blank text
        // keeps every entry.
        if (!string.IsNullOrWhiteSpace(Language_Search.Text)) _Cache = _Cache.Where(x => x.Key.ToLower().StartsWith(Language_Search.Text.ToLower())|| x.Value.ToLower().StartsWith(Language_Search.Text.ToLower())).ToDictionary(p => p.Key, p => p.Value);

        var _CacheCSharp = new System.Collections.Generic.List<viewmodelCache>();
        foreach (var _Item in _Cache) _CacheCSharp.Add(new() { Cache_Key = _Item.Key, Cache_Value = _Item.Value });

        BindableLayout.SetItemsSource(Language_List, _CacheCSharp);
    }

    void OnTapped(object sender, EventArgs e)
    {
        CoreLog.debug($"{nameof(layerLanguage_Change)} click on {sender}");

        CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
    }

    private async void Language_ItemSelected(object sender, EventArgs e)
    {
        CoreLog.debugJSON($"{nameof(layerLanguage_Change)} Language_ItemSelected", e);

        try
        {
            // A sender that is not a StackLayout throws and is reported below; other binding
            // contexts are ignored.
            if (((StackLayout)sender).BindingContext is not viewmodelCache _Cache) return;

            CoreViewmodel.CoreLayerNavigation_Instance.Close(this);

            // The stored choice is Cache_Key, the language code of the row.
            CoreViewmodel.CoreRun_Storage_Instance.App_Cache_Data_Language_Selected = _Cache.Cache_Key;
        }
        catch (Exception _Exception)
        {
            // Reported here rather than rethrown, as an async void handler has no caller to catch
            // it.
            CoreExceptionHandler.SentryException(_Exception, true);
        }
    }

    void SearchBar_SearchButtonPressed(object sender, EventArgs e)
    {
        Refresh_View();
    }

    void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
    {
        Refresh_View();
    }
}
