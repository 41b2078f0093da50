/*
 * Holds what the news detail page shows for one news item. Setting News_Data records a stats call
 * and derives the title, the display date and an HTML page for a web view from the item. In that
 * page AutoHyperlinks turns bare addresses into links and line breaks become <br /> tags. Each
 * derived property raises PropertyChanged through SetPropertyField, so bindings update from the
 * single assignment.
 */
#nullable enable
using MideLor;
using MideLor.config;
using static MideLor.CoreDB;
using MideLor.debug;
using MideLor.helper;
using EVTEREX.ic_class;
using EVTEREX.ic_db;
using EVTEREX.evnetix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Essentials;
using Forms9Patch;
using EVTEREX.ic_helper;
using EVTEREX.ic_viewmodel;
using System.Text.RegularExpressions;

namespace EVTEREX.evnetixmodel
{
    public class Pagemodel_News_Detail : INotifyPropertyChanged
    {
        bool Initialized = false;

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                CoreLog.debug("Pagemodel_News_Detail OnPropertyChanged " + e.PropertyName);
                PropertyChangedEventHandler changed = PropertyChanged;

                if (changed != null)
                {
                    changed(this, e);
                }
            }

            //                                             equality check    update           notify
            protected void SetPropertyField<T>(string propertyName, ref T field, T newValue)
            {
                // Raises PropertyChanged only when the default comparer sees a change.
                if (!EqualityComparer<T>.Default.Equals(field, newValue))
                {
                    field = newValue;
                    OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
                }
            }

            public void Dispose()
            {

            }

        /// <summary>
        /// Nullable backing field that stays null until a news item is assigned.
        /// </summary>
        viewmodelNews? news_Data;
        public viewmodelNews? News_Data
        {
            get { return news_Data; }
            set
            {
                SetPropertyField(nameof(News_Data), ref news_Data, value);
                // The stats call runs on every set, even when the same item is assigned again and
                // no change is raised.
                CoreRun.Call_Stats("New_News_Read_Detail");
                News_Title = value.News_Title;
                // Links are added before newlines become <br /> tags, so the link pattern works on
                // plain text, and the param argument adds target="_blank" to each generated
                // anchor.
                string News_Prepared = AutoHyperlinks(value.News_Text_Full, " target=\"_blank\"").Replace("\n", "<br />");
                // A new source object is built on each set, so the web view always receives a
                // change.
                News_Webview_Source = new HtmlWebViewSource
                {
                    Html = @"<HTML><HEAD><meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'/><style> body{margin: 0px; color:#262626;font-size:18px;}a{color:#9ed034}img{border: 0px; max-width: 100%;display:block;height: auto;}</style></HEAD><body><p>"+ News_Prepared + "</p></body></html>",
                };
                News_DateTime_Nice = value.News_DateTime_Nice;
            }
        }

        string news_Title = "";
        public string News_Title
        {
            get { return news_Title; }
            set
            {
                SetPropertyField(nameof(News_Title), ref news_Title, value);
            }

        }

        /// <summary>
        /// Marked non-null with null!, yet it stays null until News_Data is first set.
        /// </summary>
        HtmlWebViewSource news_Webview_Source = null!;
        public HtmlWebViewSource News_Webview_Source
        {
            get { return news_Webview_Source; }
            set
            {
                SetPropertyField(nameof(News_Webview_Source), ref news_Webview_Source, value);
            }

        }

        string news_DateTime_Nice = "";
        public string News_DateTime_Nice
        {
            get { return news_DateTime_Nice; }
            set
            {
                SetPropertyField(nameof(News_DateTime_Nice), ref news_DateTime_Nice, value);
            }

        }

        public Pagemodel_News_Detail()
            {
                try
                {
                    if (!Initialized)
                    {
                        Initialized = true;
                        CoreLog.debug("Pagemodel_News_Detail init");
                    }
                }
                catch (Exception e) { CoreExceptionHandler.SentryException(e); }
            }

        /// <summary>
        /// Wraps bare addresses in &lt;a&gt; tags. Dots inside &lt;nolink&gt; blocks, existing
        /// &lt;a&gt;…&lt;/a&gt; and &lt;img&gt; tags and between digits are masked with a
        /// placeholder first, because the link pattern needs a dot and so cannot match there.
        /// </summary>
        public static string AutoHyperlinks(string strvar, string param)
        {
            //---> Make textview scanable by Autolink
            string ret = strvar;
            // The <nolink> blocks are found in the original input, and string Replace then masks
            // every copy of each block's text in ret.
            System.Text.RegularExpressions.Regex ignore = new System.Text.RegularExpressions.Regex(@"<nolink>(.*?)</nolink>", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.Singleline);
            MatchCollection ignores = ignore.Matches(strvar);
            for (int i = 0; i < ignores.Count; i++)
            {
                ret = ret.Replace(ignores[i].ToString(), ignores[i].ToString().Replace(".", "[[[pk:period]]]"));
            }
            // Existing anchors, from <a to </a>, are masked so their addresses are not wrapped a
            // second time.
            System.Text.RegularExpressions.Regex ignore2 = new System.Text.RegularExpressions.Regex(@"<a(.*?)</a>", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.Singleline);
            MatchCollection ignores2 = ignore2.Matches(ret);
            for (int i = 0; i < ignores2.Count; i++)
            {
                ret = ret.Replace(ignores2[i].ToString(), ignores2[i].ToString().Replace(".", "[[[pk:period]]]"));
            }
            // Image tags are masked so that their src values are not turned into links.
            System.Text.RegularExpressions.Regex ignore3 = new System.Text.RegularExpressions.Regex(@"<img(.*?)>", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.Singleline);
            MatchCollection ignores3 = ignore3.Matches(ret);
            for (int i = 0; i < ignores3.Count; i++)
            {
                ret = ret.Replace(ignores3[i].ToString(), ignores3[i].ToString().Replace(".", "[[[pk:period]]]"));
            }

            // Masks a dot only when there is a digit on both sides, so 3.5 or 1.000 stay as text
            // while ab.cd is still found.
            ret = System.Text.RegularExpressions.Regex.Replace(ret, @"(?<=\d)\.(?=\d)", "[[[pk:period]]]");

            //---> Auto hyperlinks for http
            System.Text.RegularExpressions.Regex html = new System.Text.RegularExpressions.Regex(@"([a-zA-Z0-9\:/\-]*[a-zA-Z0-9\-_]\.[a-zA-Z0-9\-_][a-zA-Z0-9\-_][a-zA-Z0-9\?\=&#_\-/\.]*[^<>,;\.\s\)\(\]\[\""])");
            ret = html.Replace(ret, "<a href=\"http://$&\"" + param + ">$&</a>");

            ret = ret.Replace("http://https://", "https://");
            ret = ret.Replace("http://http://", "http://");
            ret = ret.Replace("http://ftp://", "ftp://");
            ret = ret.Replace("http://rtsp://", "rtsp://");
            ret = ret.Replace("http://mms://", "mms://");
            ret = ret.Replace("http://pcast://", "pcast://");
            ret = ret.Replace("http://sftp://", "sftp://");

            // Restores all masked dots, including those in nolink blocks, tags and numbers.
            ret = ret.Replace("[[[pk:period]]]", ".");

            // The nolink markers are removed last, after they have kept their contents from being
            // linked; the text inside them stays.
            ret = ret.Replace("<nolink>", "");
            ret = ret.Replace("</nolink>", "");


            return ret;

        }
    }
}
