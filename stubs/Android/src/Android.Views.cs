// Stand-in for Mono.Android's Android.Views and Android.Widget namespaces: a tree of native views with their
// layout (position and size in pixels), background and drawing, windows, and the widgets the project's
// Android files use (LinearLayout, FrameLayout, ImageView).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    /// <summary>A native view: a rectangle in its parent, laid out in pixels, that can draw itself.</summary>
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;

        /// <summary>The top of the view tree this view is in.</summary>
        public View RootView
        {
            get
            {
                View view = this;
                while (view.Parent != null) view = view.Parent;
                return view;
            }
        }

        /// <summary>Places the view in its parent (pixels).</summary>
        public void Layout(int l, int t, int r, int b)
        {
            Left = l; Top = t; Right = r; Bottom = b;
            OnLayout(true, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        /// <summary>Draws the background and then the content into the canvas (view coordinates).</summary>
        public virtual void Draw(Canvas canvas)
        {
            if (Background != null)
            {
                Background.SetBounds(0, 0, Width, Height);
                Background.Draw(canvas);
            }
            OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas) { }
    }

    /// <summary>A view that holds child views.</summary>
    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child)
        {
            if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent.");
            children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child)) child.Parent = null;
        }

        /// <summary>Draws itself, then each child at its position.</summary>
        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            foreach (var child in children.ToArray())
            {
                canvas.Save();
                canvas.Translate(child.Left, child.Top);
                child.Draw(canvas);
                canvas.Restore();
            }
        }

        /// <summary>How big a child wants to be in its parent.</summary>
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    /// <summary>An activity's window: its top-level view fills the display and has a white background.</summary>
    public class Window : Java.Lang.Object
    {
        readonly Context context;
        Android.Widget.FrameLayout decorView;

        public Window(Context context)
        {
            this.context = context;
        }

        public View DecorView
        {
            get
            {
                if (decorView == null)
                {
                    var metrics = context.Resources.DisplayMetrics;
                    decorView = new Android.Widget.FrameLayout(context) { Background = new ColorDrawable(Color.White) };
                    decorView.Layout(0, 0, metrics.WidthPixels, metrics.HeightPixels);
                }
                return decorView;
            }
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    /// <summary>A view group that stacks its children.</summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    /// <summary>A view group that lines its children up in a row or column.</summary>
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    /// <summary>Shows a drawable, scaled as its ScaleType says.</summary>
    public class ImageView : View
    {
        public enum ScaleType { Center, CenterCrop, CenterInside, FitCenter, FitEnd, FitStart, FitXy, Matrix }

        ScaleType scale_type = ScaleType.FitCenter;

        public ImageView(Context context) : base(context) { }

        public Drawable Drawable { get; private set; }

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;

        public void SetImageBitmap(Bitmap bitmap) => Drawable = bitmap == null ? null : new BitmapDrawable(Context.Resources, bitmap);

        public void SetImageResource(int resId) => Drawable = Context.Resources.GetDrawable(resId);

        public void SetScaleType(ScaleType scaleType) => scale_type = scaleType;

        /// <summary>Draws the drawable: unscaled and centred (Center), stretched (FitXy), else fitted keeping its aspect.</summary>
        protected override void OnDraw(Canvas canvas)
        {
            if (Drawable == null) return;
            int w = Drawable.IntrinsicWidth, h = Drawable.IntrinsicHeight;
            if (w <= 0 || h <= 0 || scale_type == ScaleType.FitXy)
            {
                Drawable.SetBounds(0, 0, Width, Height);
            }
            else
            {
                double scale = scale_type == ScaleType.Center ? 1 : Math.Min((double)Width / w, (double)Height / h);
                int sw = (int)(w * scale), sh = (int)(h * scale);
                int x = (Width - sw) / 2, y = (Height - sh) / 2;
                Drawable.SetBounds(x, y, x + sw, y + sh);
            }
            Drawable.Draw(canvas);
        }
    }
}
