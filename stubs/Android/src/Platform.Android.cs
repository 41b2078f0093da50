// Stand-in for the renderer part of Xamarin.Forms.Platform.Android: renderers (VisualElementRenderer,
// ViewRenderer, ImageRenderer) whose native views are the host's Android.Views stand-ins, the renderer
// lookup (Platform, RendererFactory), VisualElementTracker, colour conversion and the image source handlers.
// The host (the device) creates a renderer for an element with Platform.CreateRendererWithContext (or gives
// an element to an existing renderer with SetElement / Set_Element), which raises OnElementChanged.
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The old and the new element of a renderer.</summary>
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>What the platform knows of any renderer.</summary>
    public interface IVisualElementRenderer : IDisposable
    {
        VisualElement Element { get; }
        VisualElementTracker Tracker { get; }
        AViewGroup ViewGroup { get; }
        AView View { get; }
        void SetElement(VisualElement element);
        void UpdateLayout();
    }

    /// <summary>Keeps the native view's position and size in step with the element's bounds.</summary>
    public class VisualElementTracker : IDisposable
    {
        IVisualElementRenderer renderer;

        public VisualElementTracker(IVisualElementRenderer renderer)
        {
            this.renderer = renderer ?? throw new ArgumentNullException(nameof(renderer));
        }

        /// <summary>Lays the native view out at the element's bounds, converted from dp to pixels.</summary>
        public void UpdateLayout()
        {
            var element = renderer?.Element;
            var view = renderer?.View;
            if (element == null || view == null) return;
            var density = view.Context.Resources.DisplayMetrics.Density;
            var bounds = element.Bounds;
            int left = (int)Math.Round(bounds.X * density), top = (int)Math.Round(bounds.Y * density);
            int right = left + (int)Math.Round(Math.Max(0, bounds.Width) * density);
            int bottom = top + (int)Math.Round(Math.Max(0, bounds.Height) * density);
            view.Layout(left, top, right, bottom);
        }

        public void Dispose()
        {
            renderer = null;
        }
    }

    /// <summary>A renderer: a native view group that shows a Xamarin.Forms element.</summary>
    public class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        VisualElementTracker tracker;

        public VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public VisualElementTracker Tracker => tracker ??= new VisualElementTracker(this);

        public AViewGroup ViewGroup => this;

        public AView View => this;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            if (element != null && !(element is TElement))
                throw new ArgumentException("Element is not of type " + typeof(TElement), nameof(element));
            SetElement((TElement)element);
        }

        /// <summary>
        /// Gives the renderer its element: the renderer is registered as the element's renderer, follows
        /// its property changes, and OnElementChanged(old, new) runs.
        /// </summary>
        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (ReferenceEquals(oldElement, element)) return;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= Element_Property_Changed;
                if (Platform.GetRenderer(oldElement) == this)
                    Platform.SetRenderer(oldElement, null);
            }
            Element = element;
            if (element != null)
            {
                Platform.SetRenderer(element, this);
                element.PropertyChanged += Element_Property_Changed;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        /// <summary>Host hook, the same as SetElement.</summary>
        public void Set_Element(TElement element) => SetElement(element);

        void Element_Property_Changed(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            ElementChanged?.Invoke(this, e);
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public void UpdateLayout() => Tracker.UpdateLayout();

        /// <summary>The native children fill the renderer.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            for (int i = 0; i < ChildCount; i++)
                GetChildAt(i).Layout(0, 0, r - l, b - t);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= Element_Property_Changed;
                if (Platform.GetRenderer(Element) == this)
                    Platform.SetRenderer(Element, null);
            }
            tracker?.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>A renderer whose element is shown by one native control (Control).</summary>
    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        public ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        /// <summary>The control a renderer creates for its element when it has none.</summary>
        protected virtual TNativeView CreateNativeControl() => default;

        /// <summary>Makes the view the renderer's control (it replaces the old one as the child).</summary>
        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            if (control != null)
            {
                control.Parent?.RemoveView(control);
                AddView(control);
                control.Layout(0, 0, Width, Height);
            }
        }
    }

    /// <summary>A renderer of any view with any native control.</summary>
    public class ViewRenderer : ViewRenderer<View, AView>
    {
        public ViewRenderer(Context context) : base(context) { }
    }

    /// <summary>The renderer of an element with no renderer of its own: its native view is the renderer.</summary>
    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context) { }
    }

    /// <summary>Shows an Image in an ImageView: the source's bitmap, scaled as Aspect says.</summary>
    public class ImageRenderer : ViewRenderer<Image, ImageView>
    {
        CancellationTokenSource loading;

        public ImageRenderer(Context context) : base(context) { }

        protected override ImageView CreateNativeControl() => new ImageView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null)
                SetNativeControl(CreateNativeControl());
            Update_Aspect();
            _ = Update_Source();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Image.SourceProperty.PropertyName)
                _ = Update_Source();
            else if (e.PropertyName == Image.AspectProperty.PropertyName)
                Update_Aspect();
        }

        void Update_Aspect()
        {
            switch (Element.Aspect)
            {
                case Aspect.Fill: Control.SetScaleType(ImageView.ScaleType.FitXy); break;
                case Aspect.AspectFill: Control.SetScaleType(ImageView.ScaleType.CenterCrop); break;
                default: Control.SetScaleType(ImageView.ScaleType.FitCenter); break;
            }
        }

        /// <summary>Loads the source's bitmap with the matching handler and shows it (nothing for no source).</summary>
        async Task Update_Source()
        {
            loading?.Cancel();
            var cancel = loading = new CancellationTokenSource();
            var source = Element?.Source;
            Bitmap bitmap = null;
            var handler = Image_Source_Handlers.For(source);
            if (handler != null)
            {
                try
                {
                    bitmap = await handler.LoadImageAsync(source, Context, cancel.Token);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    Internals.Log.Warning("Image Loading", "Error loading image " + source + ": " + ex.Message);
                }
            }
            if (cancel.IsCancellationRequested || Control == null) return;
            Control.SetImageBitmap(bitmap);
            ((IImageController)Element)?.SetIsLoading(false);
        }
    }

    /// <summary>Where renderers and elements meet.</summary>
    public static class Platform
    {
        public static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        /// <summary>The renderer that shows the element now, or null.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);

        /// <summary>
        /// Creates the renderer for the element: the exported one (Forms.Get_Renderer_Type), else a
        /// DefaultRenderer; gives it the element, which raises its OnElementChanged.
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            var type = Forms.Get_Renderer_Type(element.GetType());
            var renderer = type == null
                ? new DefaultRenderer(context)
                : (IVisualElementRenderer)Activator.CreateInstance(type, context);
            renderer.SetElement(element);
            return renderer;
        }
    }

    /// <summary>Renderer creation with the context Forms was started with.</summary>
    public static class RendererFactory
    {
        [Obsolete("GetRenderer is obsolete as of version 2.5. Please use Platform.CreateRendererWithContext instead.")]
        public static IVisualElementRenderer GetRenderer(VisualElement view)
        {
            return Platform.CreateRendererWithContext(view, Forms.Context ?? global::Android.App.Application.Context);
        }
    }

    public static class ColorExtensions
    {
        /// <summary>The Android colour of a Forms colour (Color.Default gives transparent black).</summary>
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            if (self.IsDefault) return global::Android.Graphics.Color.Transparent;
            byte Byte(double v) => (byte)Math.Round(Math.Clamp(v, 0, 1) * 255);
            return new global::Android.Graphics.Color(Byte(self.R), Byte(self.G), Byte(self.B), Byte(self.A));
        }
    }

    /// <summary>Loads the bitmap of an image source.</summary>
    public interface IImageSourceHandler : IRegisterable
    {
        Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default);
    }

    /// <summary>A FileImageSource: a file path, or the name of a drawable resource.</summary>
    public sealed class FileImageSourceHandler : IImageSourceHandler
    {
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
        {
            var file = (imagesource as FileImageSource)?.File;
            if (string.IsNullOrEmpty(file)) return Task.FromResult<Bitmap>(null);
            if (File.Exists(file)) return Task.Run(() => BitmapFactory.DecodeFile(file), cancelationToken);
            var resources = context.Resources;
            var id = resources.GetIdentifier(System.IO.Path.GetFileNameWithoutExtension(file), "drawable", context.PackageName);
            return Task.FromResult(id == 0 ? null : BitmapFactory.DecodeResource(resources, id, null));
        }
    }

    /// <summary>A StreamImageSource: the stream it gives.</summary>
    public sealed class StreamImagesourceHandler : IImageSourceHandler
    {
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
        {
            return Image_Source_Handlers.From_Stream(imagesource as StreamImageSource, cancelationToken);
        }
    }

    /// <summary>A UriImageSource: the download.</summary>
    public sealed class ImageLoaderSourceHandler : IImageSourceHandler
    {
        public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default)
        {
            var uri = (imagesource as UriImageSource)?.Uri;
            if (uri == null) return null;
            using (var stream = await Device.PlatformServices.GetStreamAsync(uri, cancelationToken).ConfigureAwait(false))
                return stream == null ? null : BitmapFactory.DecodeStream(stream);
        }
    }

    static class Image_Source_Handlers
    {
        internal static IImageSourceHandler For(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource _: return new FileImageSourceHandler();
                case StreamImageSource _: return new StreamImagesourceHandler();
                case UriImageSource _: return new ImageLoaderSourceHandler();
                default: return null;
            }
        }

        internal static async Task<Bitmap> From_Stream(IStreamImageSource source, CancellationToken cancel)
        {
            if (source == null) return null;
            using (var stream = await source.GetStreamAsync(cancel).ConfigureAwait(false))
                return stream == null ? null : BitmapFactory.DecodeStream(stream);
        }
    }
}
