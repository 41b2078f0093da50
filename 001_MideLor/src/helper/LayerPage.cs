using System;
using MideLor.debug;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace MideLor.helper
{
    /// <summary>
    /// Base of every layer: a page that CoreLayerNavigation pushes as modal over the current page.
    /// The page itself is a dimmed see-through background; ContentToPrepare (the layer's body from
    /// its XAML) sits on it at VerticalPosition / HorizontalPosition, or fills the whole screen with
    /// FullScreen. A tap on the background, SendBackgroundClick() or the back key closes the layer
    /// when CloseWhenBackgroundIsClicked is set.
    /// </summary>
    [ContentProperty(nameof(ContentToPrepare))]
    public class LayerPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(LayerPage), true);

        public static readonly BindableProperty VerticalPositionProperty = BindableProperty.Create(nameof(VerticalPosition), typeof(LayoutOptions), typeof(LayerPage), LayoutOptions.Center, propertyChanged: On_Layout_Changed);

        public static readonly BindableProperty HorizontalPositionProperty = BindableProperty.Create(nameof(HorizontalPosition), typeof(LayoutOptions), typeof(LayerPage), LayoutOptions.Center, propertyChanged: On_Layout_Changed);

        public static readonly BindableProperty FullScreenProperty = BindableProperty.Create(nameof(FullScreen), typeof(bool), typeof(LayerPage), false, propertyChanged: On_Layout_Changed);

        public static readonly BindableProperty ContentToPrepareProperty = BindableProperty.Create(nameof(ContentToPrepare), typeof(View), typeof(LayerPage), default(View), propertyChanged: On_ContentToPrepare_Changed);

        /// <summary>
        /// Space between the screen edge and a layer body that is not full screen.
        /// </summary>
        private const double Layer_Margin = 20;

        private readonly ContentView Layer_Body;

        public LayerPage()
        {
            // The modal page's own colour is what lies over the page below: a see-through dimming.
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.6);
            On<iOS>().SetModalPresentationStyle(UIModalPresentationStyle.OverFullScreen);

            TapGestureRecognizer Background_Tap = new TapGestureRecognizer();
            Background_Tap.Tapped += (sender, e) => SendBackgroundClick();
            BoxView Layer_Background = new BoxView
            {
                Color = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Layer_Background.GestureRecognizers.Add(Background_Tap);

            // Its own tap recognizer keeps taps on the body (outside its buttons and links) from
            // reaching the background below, which would close the layer.
            Layer_Body = new ContentView();
            Layer_Body.GestureRecognizers.Add(new TapGestureRecognizer());

            Content = new Grid
            {
                Padding = 0,
                Children = { Layer_Background, Layer_Body }
            };
            Update_Layout();
        }

        /// <summary>
        /// Whether a background tap or the back key closes the layer (default true).
        /// </summary>
        public bool CloseWhenBackgroundIsClicked
        {
            get { return (bool)GetValue(CloseWhenBackgroundIsClickedProperty); }
            set { SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        }

        public LayoutOptions VerticalPosition
        {
            get { return (LayoutOptions)GetValue(VerticalPositionProperty); }
            set { SetValue(VerticalPositionProperty, value); }
        }

        public LayoutOptions HorizontalPosition
        {
            get { return (LayoutOptions)GetValue(HorizontalPositionProperty); }
            set { SetValue(HorizontalPositionProperty, value); }
        }

        /// <summary>
        /// The body fills the whole screen with no margin and no dimmed frame (interstitial ads).
        /// </summary>
        public bool FullScreen
        {
            get { return (bool)GetValue(FullScreenProperty); }
            set { SetValue(FullScreenProperty, value); }
        }

        /// <summary>
        /// The layer's body, set by the XAML of each layer.
        /// </summary>
        public View ContentToPrepare
        {
            get { return (View)GetValue(ContentToPrepareProperty); }
            set { SetValue(ContentToPrepareProperty, value); }
        }

        /// <summary>
        /// Acts as a tap on the background: closes the layer through CoreLayerNavigation when
        /// CloseWhenBackgroundIsClicked is set.
        /// </summary>
        public void SendBackgroundClick()
        {
            CoreLog.debug("LayerPage SendBackgroundClick " + GetType().ToString() + " close " + CloseWhenBackgroundIsClicked.ToString());
            try
            {
                if (CloseWhenBackgroundIsClicked)
                {
                    CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// A layer is never popped by the system back key on its own: a closable layer closes
        /// through CoreLayerNavigation (so its stack stays right), any other layer stays.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CoreLog.debug("LayerPage OnBackButtonPressed " + GetType().ToString());
            SendBackgroundClick();
            return true;
        }

        private void Update_Layout()
        {
            if (FullScreen)
            {
                Layer_Body.Margin = 0;
                Layer_Body.HorizontalOptions = LayoutOptions.Fill;
                Layer_Body.VerticalOptions = LayoutOptions.Fill;
            }
            else
            {
                Layer_Body.Margin = Layer_Margin;
                Layer_Body.HorizontalOptions = HorizontalPosition;
                Layer_Body.VerticalOptions = VerticalPosition;
            }
        }

        private static void On_Layout_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            ((LayerPage)bindable).Update_Layout();
        }

        private static void On_ContentToPrepare_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            ((LayerPage)bindable).Layer_Body.Content = (View)newValue;
        }
    }
}
