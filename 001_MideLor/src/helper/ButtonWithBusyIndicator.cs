using System;
using System.Windows.Input;
using MideLor.debug;
using MideLor.render;
using Xamarin.Forms;

namespace MideLor.helper
{
    /// <summary>
    /// A button (style CoreStyle.Button_With_Busy_Indicator_Button) with a spinner over it. A tap
    /// raises ButtonClicked (sender is this control) and runs ButtonCommand. ButtonClickStart
    /// disables the button and shows the spinner in place of the text; ButtonClickEnd brings the
    /// text back.
    /// </summary>
    public class ButtonWithBusyIndicator : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ButtonWithBusyIndicator), default(string), propertyChanged: On_Text_Changed);

        public static readonly BindableProperty ButtonCommandProperty = BindableProperty.Create(nameof(ButtonCommand), typeof(ICommand), typeof(ButtonWithBusyIndicator), default(ICommand));

        public static readonly BindableProperty ButtonBgColorProperty = BindableProperty.Create(nameof(ButtonBgColor), typeof(Color), typeof(ButtonWithBusyIndicator), Color.Default, propertyChanged: On_ButtonBgColor_Changed);

        public event EventHandler ButtonClicked;

        private readonly Button Inner_Button;

        private readonly ActivityIndicator Busy_Indicator;

        private bool Is_Busy;

        public ButtonWithBusyIndicator()
        {
            Inner_Button = new Button();
            if (CoreStyle.Button_With_Busy_Indicator_Button != null)
            {
                Inner_Button.Style = CoreStyle.Button_With_Busy_Indicator_Button;
            }
            Inner_Button.Clicked += Inner_Button_Clicked;

            Busy_Indicator = new ActivityIndicator
            {
                Color = CoreColor.ButtonTextColor,
                IsRunning = false,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };

            Content = new Grid
            {
                Children = { Inner_Button, Busy_Indicator }
            };
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ICommand ButtonCommand
        {
            get { return (ICommand)GetValue(ButtonCommandProperty); }
            set { SetValue(ButtonCommandProperty, value); }
        }

        /// <summary>
        /// Color.Default keeps the style's background.
        /// </summary>
        public Color ButtonBgColor
        {
            get { return (Color)GetValue(ButtonBgColorProperty); }
            set { SetValue(ButtonBgColorProperty, value); }
        }

        /// <summary>
        /// Shows the spinner and blocks further taps until ButtonClickEnd.
        /// </summary>
        public void ButtonClickStart()
        {
            CoreLog.debug("ButtonWithBusyIndicator ButtonClickStart " + Text);
            Is_Busy = true;
            Inner_Button.IsEnabled = false;
            Inner_Button.Text = "";
            Busy_Indicator.IsVisible = true;
            Busy_Indicator.IsRunning = true;
        }

        public void ButtonClickEnd()
        {
            CoreLog.debug("ButtonWithBusyIndicator ButtonClickEnd " + Text);
            Is_Busy = false;
            Busy_Indicator.IsRunning = false;
            Busy_Indicator.IsVisible = false;
            Inner_Button.Text = Text;
            Inner_Button.IsEnabled = true;
        }

        private void Inner_Button_Clicked(object sender, EventArgs e)
        {
            CoreLog.debug("ButtonWithBusyIndicator Clicked " + Text);
            try
            {
                if (Is_Busy)
                {
                    return;
                }
                ButtonClicked?.Invoke(this, e);

                ICommand Command = ButtonCommand;
                if (Command != null && Command.CanExecute(null))
                {
                    Command.Execute(null);
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        private static void On_Text_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            ButtonWithBusyIndicator Self = (ButtonWithBusyIndicator)bindable;
            // A text arriving while busy waits for ButtonClickEnd.
            if (!Self.Is_Busy)
            {
                Self.Inner_Button.Text = (string)newValue;
            }
        }

        private static void On_ButtonBgColor_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            ButtonWithBusyIndicator Self = (ButtonWithBusyIndicator)bindable;
            Color Bg_Color = (Color)newValue;
            if (Bg_Color.IsDefault)
            {
                Self.Inner_Button.ClearValue(Button.BackgroundColorProperty);
            }
            else
            {
                Self.Inner_Button.BackgroundColor = Bg_Color;
            }
        }
    }
}
