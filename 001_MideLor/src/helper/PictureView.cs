using System.Windows.Input;
using Xamarin.Forms;

namespace MideLor.helper
{
    /// <summary>
    /// A round picture of Size x Size with a ring of BorderSize in FullColor (the user picture in
    /// the menu and on the account page). A tap runs Command when one is set.
    /// </summary>
    public class PictureView : ContentView
    {
        public static readonly BindableProperty FullColorProperty = BindableProperty.Create(nameof(FullColor), typeof(Color), typeof(PictureView), Color.White, propertyChanged: On_Look_Changed);

        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(PictureView), default(ImageSource), propertyChanged: On_Image_Changed);

        public static readonly BindableProperty BorderSizeProperty = BindableProperty.Create(nameof(BorderSize), typeof(double), typeof(PictureView), 3d, propertyChanged: On_Look_Changed);

        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(double), typeof(PictureView), 100d, propertyChanged: On_Look_Changed);

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(PictureView), default(ICommand), propertyChanged: On_Command_Changed);

        private readonly Frame Ring_Frame;

        private readonly Frame Picture_Frame;

        private readonly Image Picture_Image;

        private readonly TapGestureRecognizer Picture_Tap;

        public PictureView()
        {
            Picture_Image = new Image { Aspect = Aspect.AspectFill };
            Picture_Frame = new Frame
            {
                Padding = 0,
                HasShadow = false,
                IsClippedToBounds = true,
                Content = Picture_Image
            };
            Ring_Frame = new Frame
            {
                HasShadow = false,
                IsClippedToBounds = true,
                Content = Picture_Frame
            };
            Picture_Tap = new TapGestureRecognizer();

            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            Content = Ring_Frame;
            Update_Look();
        }

        public Color FullColor
        {
            get { return (Color)GetValue(FullColorProperty); }
            set { SetValue(FullColorProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public double BorderSize
        {
            get { return (double)GetValue(BorderSizeProperty); }
            set { SetValue(BorderSizeProperty, value); }
        }

        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        private void Update_Look()
        {
            double Inner_Size = System.Math.Max(0, Size - 2 * BorderSize);

            WidthRequest = Size;
            HeightRequest = Size;

            Ring_Frame.BackgroundColor = FullColor;
            Ring_Frame.BorderColor = FullColor;
            Ring_Frame.Padding = new Thickness(BorderSize);
            Ring_Frame.CornerRadius = (float)(Size / 2);
            Ring_Frame.WidthRequest = Size;
            Ring_Frame.HeightRequest = Size;

            Picture_Frame.CornerRadius = (float)(Inner_Size / 2);
            Picture_Frame.WidthRequest = Inner_Size;
            Picture_Frame.HeightRequest = Inner_Size;
            Picture_Image.WidthRequest = Inner_Size;
            Picture_Image.HeightRequest = Inner_Size;
        }

        private static void On_Look_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            ((PictureView)bindable).Update_Look();
        }

        private static void On_Image_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            ((PictureView)bindable).Picture_Image.Source = (ImageSource)newValue;
        }

        /// <summary>
        /// The view is only tappable while a command is set.
        /// </summary>
        private static void On_Command_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            PictureView Self = (PictureView)bindable;
            Self.Picture_Tap.Command = (ICommand)newValue;
            if (newValue != null && !Self.GestureRecognizers.Contains(Self.Picture_Tap))
            {
                Self.GestureRecognizers.Add(Self.Picture_Tap);
            }
            if (newValue == null)
            {
                Self.GestureRecognizers.Remove(Self.Picture_Tap);
            }
        }
    }
}
