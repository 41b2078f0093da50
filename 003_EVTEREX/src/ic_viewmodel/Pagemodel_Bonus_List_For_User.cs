/*
 * Holds view models that wrap database rows and derive display text from them. viewmodelNews
 * derives a short plain-text teaser, a flag for the read-more button and the full text, all based
 * on the <!--more--> marker. viewmodelPay_Date computes its highlight from the stored end number
 * each time it is read. viewmodelPay_Date_Year gets its highlight from whoever builds it.
 */
using System;
using System.Text.RegularExpressions;

namespace EVTEREX.ic_viewmodel
{
	public class viewmodelNews
	{

        public int News_ID   	      { get; set; }
        public string News_Title 	          { get; set; }
        public string News_Text 	          { get; set; }

        /// <summary>
        /// Keeps only the text before the first &lt;!--more--&gt; marker and then removes tags. For
        /// example, "&lt;p&gt;Hi&lt;/p&gt;&lt;!--more--&gt;&lt;p&gt;Rest&lt;/p&gt;" gives
        /// "&lt;p&gt;Hi&lt;/p&gt;", which becomes "Hi".
        /// </summary>
        public string News_Text_Short
        {
            get
            {

                string News_Text_Work = News_Text;
                if(News_Text.Contains("<!--more-->"))
                {
                    string[] arrCard = News_Text.Split("<!--more-->", StringSplitOptions.None);
                    News_Text_Work = arrCard[0];
                }

                // The lazy pattern removes each tag up to its nearest closing bracket, not
                // everything between the first opening bracket and the last closing one.
                return Regex.Replace(News_Text_Work, "<.*?>", String.Empty); // Strip egal was im Text ist
            }
        }

        /// <summary>
        /// True only when the marker is present, which is the case where News_Text_Short has cut
        /// off part of the text.
        /// </summary>
        public bool News_Text_Read_Move_Visible
        {
            get
            {
                if(News_Text.Contains("<!--more-->"))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Removes every marker but keeps the HTML, unlike News_Text_Short.
        /// </summary>
        public string News_Text_Full
        {
            get
            {
                return News_Text.Replace("<!--more-->","");
            }
        }

        public DateTime News_DateTime   { get; set; }
        public string News_DateTime_Nice
        {
            get
            {
                return MideLor.CoreClock.getDate(News_DateTime);
            }
        }

        public viewmodelNews(EVTEREX.ic_db.table_news_list News_Data_In)
		{
            this.News_ID    	      = News_Data_In.News_ID;
            this.News_Title 	      = News_Data_In.News_Title;
            this.News_Text 	          = News_Data_In.News_Text;
            this.News_DateTime 	      = News_Data_In.News_DateTime;
        }
	}

	public class viewmodelPay_Date
	{

        public string Pay_Date   	        { get; set; }
        public int Pay_Date_Day             { get; set; }
        public int Child_Pay_Number         { get; set; }
        public string Pay_Date_Week_Day     { get; set; }

        /// <summary>
        /// Reads the stored end number on every access, with "" as the default. A row whose pay
        /// number as text equals the stored number is shaded, so "3" matches row 3.
        /// </summary>
        public Xamarin.Forms.Color BackgroundColor
        {
            get
            {
                if (Child_Pay_Number.ToString() == MideLor.CoreRun.Get<string>("Child_Benefit_End_Number","",false))
                {
                    return Xamarin.Forms.Color.FromHex("e6e6e6");
                }
                return Xamarin.Forms.Color.Transparent;
            }
        }

        public viewmodelPay_Date(string Pay_Date, int Pay_Date_Day, int Child_Pay_Number, string Pay_Date_Week_Day)
		{
            this.Pay_Date        = Pay_Date;
            this.Pay_Date_Day    = Pay_Date_Day;
            this.Child_Pay_Number= Child_Pay_Number;
            this.Pay_Date_Week_Day	      = Pay_Date_Week_Day;
        }
	}

    public class viewmodelPay_Date_Year
    {

        public string Pay_Date { get; set; }
        public int Pay_Date_Day { get; set; }
        public int Child_Pay_Number { get; set; }
        public string Pay_Date_Month_Name { get; set; }
        public string Pay_Date_Week_Day { get; set; }

        /// <summary>
        /// Set by tabmodelCalender_Year from a Xamarin.Forms color, which is why it is not computed
        /// here the way it is in viewmodelPay_Date.
        /// </summary>
        public System.Drawing.Color BackgroundColor_Year { get; set; }

        public viewmodelPay_Date_Year(string Pay_Date, int Pay_Date_Day, int Child_Pay_Number, string Pay_Date_Month_Name, string Pay_Date_Week_Day)
        {
            this.Pay_Date = Pay_Date;
            this.Pay_Date_Day = Pay_Date_Day;
            this.Child_Pay_Number = Child_Pay_Number;
            this.Pay_Date_Month_Name = Pay_Date_Month_Name;
            this.Pay_Date_Week_Day = Pay_Date_Week_Day;

        }
    }
}
