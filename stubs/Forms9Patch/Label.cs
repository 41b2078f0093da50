// Stand-in for the Forms9Patch package: Forms9Patch.Label, a Xamarin.Forms.Label with HtmlText,
// Lines and AutoFit, written from the project's callers.

using System;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Forms9Patch
{
    public class Label : Xamarin.Forms.Label
    {
        static readonly Regex Line_Break_Tags = new Regex(@"<\s*br\s*/?\s*>|<\s*/\s*(p|div|li|h[1-6])\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static readonly Regex Tags = new Regex(@"<[^>]*>", RegexOptions.Compiled);
        static readonly Regex Spaces = new Regex(@"[ \t\r\n]+", RegexOptions.Compiled);

        public static readonly BindableProperty HtmlTextProperty = BindableProperty.Create(
            nameof(HtmlText), typeof(string), typeof(Label), null,
            propertyChanged: (b, o, n) => ((Label)b).Text = Html_To_Text((string)n));

        public static readonly BindableProperty LinesProperty = BindableProperty.Create(
            nameof(Lines), typeof(int), typeof(Label), 0,
            propertyChanged: (b, o, n) => ((Label)b).Lines_Changed());

        public static readonly BindableProperty AutoFitProperty = BindableProperty.Create(
            nameof(AutoFit), typeof(AutoFit), typeof(Label), AutoFit.None,
            propertyChanged: (b, o, n) => ((Label)b).Lines_Changed());

        // The font size the caller asked for; AutoFit.Width shrinks from it, never above it.
        double requested_Font_Size = -1;
        bool fitting;

        /// <summary>The text as HTML. The label shows it with the tags stripped and the entities
        /// decoded; &lt;br&gt; and the end of a paragraph become line breaks.</summary>
        public string HtmlText
        {
            get { return (string)GetValue(HtmlTextProperty); }
            set { SetValue(HtmlTextProperty, value); }
        }

        /// <summary>How many lines the text may take; 0 means no limit.</summary>
        public int Lines
        {
            get { return (int)GetValue(LinesProperty); }
            set { SetValue(LinesProperty, value); }
        }

        public AutoFit AutoFit
        {
            get { return (AutoFit)GetValue(AutoFitProperty); }
            set { SetValue(AutoFitProperty, value); }
        }

        static string Html_To_Text(string html)
        {
            if (string.IsNullOrEmpty(html)) return html;
            string text = Line_Break_Tags.Replace(html, "\u0001");
            text = Tags.Replace(text, "");
            text = Spaces.Replace(text, " ");
            text = WebUtility.HtmlDecode(text);
            string[] lines = text.Split('\u0001');
            for (int i = 0; i < lines.Length; i++) lines[i] = lines[i].Trim();
            return string.Join("\n", lines).Trim('\n');
        }

        void Lines_Changed()
        {
            MaxLines = Lines > 0 ? Lines : -1;
            if (AutoFit != AutoFit.Width && requested_Font_Size > 0 && FontSize != requested_Font_Size)
            {
                Set_Fitted_Font_Size(requested_Font_Size);
            }
            InvalidateMeasure();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == FontSizeProperty.PropertyName && !fitting)
            {
                requested_Font_Size = FontSize;
            }
        }

        void Set_Fitted_Font_Size(double size)
        {
            fitting = true;
            try { FontSize = size; }
            finally { fitting = false; }
        }

        /// <summary>AutoFit.Width: when the text, at the requested size, is wider than the width
        /// offered times Lines, the font is shrunk in proportion so it fits.</summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            if (AutoFit == AutoFit.Width && !double.IsInfinity(widthConstraint) && widthConstraint > 0 && !string.IsNullOrEmpty(Text) && FontSize > 0)
            {
                if (requested_Font_Size <= 0) requested_Font_Size = FontSize;
                // One-line width of the text at the current size, scaled to the requested size.
                double natural = base.OnMeasure(double.PositiveInfinity, heightConstraint).Request.Width * requested_Font_Size / FontSize;
                double room = widthConstraint * Math.Max(1, Lines);
                double target = natural > room && natural > 0 ? Math.Max(1, requested_Font_Size * room / natural) : requested_Font_Size;
                if (Math.Abs(target - FontSize) > 0.25)
                {
                    Set_Fitted_Font_Size(target);
                }
            }
            return base.OnMeasure(widthConstraint, heightConstraint);
        }
    }
}
