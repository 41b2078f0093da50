/*
 * Wraps one child_list database row for display in a list. The constructor copies the row's
 * fields, formats the birth date in German, computes the age, and classifies the child as entitled
 * and/or countable from age, case number and the only-count flag. The other properties read those
 * stored values on each get to build translated texts, euro amounts and visibility flags. Date
 * checks against the clock use the moment of reading, but validity and age are never recomputed
 * after construction, even if a setter is used later.
 */
using System;
using static EVTEREX.ic_appsys.ConfigProject;
using MideLor.debug;
using MideLor.helper;
using MideLor;
namespace EVTEREX.ic_viewmodel
{
    public class viewmodelChild_List_Row
    {
        //
        // Table Data
        //
        public ic_db.table_child_list Table_Child_Data { get; set; }

        public int Child_ID { get; set; }
        public string Child_Name { get; set; }
        public DateTime Child_Birth_Date { get; set; }
        public string Child_Birth_Date_DE { get; set; }

        /// <summary>
        /// Moves the birth date into the current year, then one more year if that day has passed.
        /// For example, a May birthday read in August yields next year's May date. The comparison
        /// includes the time of day, so a midnight birth date read later on the birthday itself
        /// already counts as passed.
        /// </summary>
        public DateTime Child_Birthday_Next_Local
        {
            get
            {
                var now = CoreClock.DateTimeNow(CoreClockFormat.Local);
                var nextbirthday = this.Child_Birth_Date.AddYears(now.Year - Child_Birth_Date.Year);
                if (nextbirthday < now)
                {
                    nextbirthday = nextbirthday.AddYears(1);
                }
                return nextbirthday;
            }
        }
        public string Child_Birthday_Zodiac
        {
            get
            {
                return CoreClock.GetZodiac(this.Child_Birth_Date, CoreClockFormat.Local);
            }
        }
        public string Child_Birthday_Zodiac_Icon
        {
            get
            {
                return CoreClock.GetZodiacIcon(this.Child_Birth_Date, CoreClockFormat.Local);
            }
        }

        //
        // Calculate
        //
        public int Child_Age { get; set; }
        public string Child_Birth_Text
        {
            get
            {
                return string.Format("{0} ({1})", this.Child_Birth_Date_DE, this.Child_Age);
            }
        }

        public int Child_Case { get; set; }
        public string Child_Case_Text
        {
            get
            {
                // A positive case number is looked up by ID in Child_Case_List and its translated
                // name is returned. Zero or a negative number returns the translated select
                // prompt.
                if (Child_Case > 0)
                {
                    return Child_Case_List.Find(x => x.ID == this.Child_Case).Name_Lang;
                }
                else
                {
                    return Translator.Instance["Please_Select"];
                }
            }
        }
        public int Child_Case_Text_Color { get; set; }
        /// <summary>
        /// Case selection is shown only from age 18, the age where the constructor's 18 to 25
        /// branch starts reading case numbers 1 to 8.
        /// </summary>
        public bool Child_Case_Visible
        {
            get
            {
                if (this.Child_Age >= 18)
                {
                    return true;
                }
                return false;
            }
        }


        public int Child_Only_Count { get; set; }
        public bool Child_Only_Count_Visible
        {
            get
            {
                if (this.Child_Only_Count == 1)
                {
                    return true;
                }
                return false;
            }
        }

        public decimal Child_Supplement_Amount { get; set; }
        /// <summary>
        /// Uses the decimal's default string form, unlike the sum text below, which fixes two
        /// decimals with N2.
        /// </summary>
        public string Child_Supplement_Amount_Text
        {
            get
            {
                return string.Format("{0}€", this.Child_Supplement_Amount);
            }
        }
        public DateTime Child_Supplement_Valid_Till_DateTime { get; set; }
        public string Child_Supplement_Valid_Till_Date_DE
        {
            get
            {
                // Formats the valid-till date as a day with the German culture held by App.
                return CoreClock.getDate(Child_Supplement_Valid_Till_DateTime, CoreClockFormat.Day, App.CultureInfoDE);
            }
        }

        public DateTime Child_Supplement_Valid_Remember_DateTime { get; set; }
        public string Child_Supplement_Valid_Remember_Date_DE
        {
            get
            {
                return CoreClock.getDate(Child_Supplement_Valid_Remember_DateTime, CoreClockFormat.Day, App.CultureInfoDE);
            }
        }


        public string Child_Benefit_Supplement_Expired_Text
        {
            get
            {
                // Inserts the German-formatted valid-till date as the {0} argument of the
                // translated expiry text.
                return string.Format(Translator.Instance["Child_Benefit_Supplement_Expired"], Child_Supplement_Valid_Till_Date_DE);
            }
        }


        /// <summary>
        /// Child_Number, the benefit amounts and the sum are not set by the constructor, so they
        /// stay 0 until assigned through their setters.
        /// </summary>
        public int Child_Number { get; set; }
        public int Child_Benefit_Amount { get; set; }
        public int Child_Benefit_Bonus_Amount { get; set; }
        public string Child_Benefit_Amount_Text
        {
            get
            {
                return string.Format("{0}€", this.Child_Benefit_Amount);
            }
        }

        public decimal Child_Benefit_Amount_Sum { get; set; }
        public string Child_Benefit_Amount_Sum_Text
        {
            get
            {
                return string.Format("{0}€", Child_Benefit_Amount_Sum.ToString("N2"));
            }
        }


        public bool Child_Is_Valid { get; set; }
        public bool Child_Is_Countable { get; set; }

        public string Child_Valid_Text
        {
            get
            {
                if (Child_Is_Valid == true)
                {
                    // Child_Number is passed as the format argument to both translated texts.
                    return string.Format(Translator.Instance["Child_Entitled_To_Child_Benefit"], Child_Number);
                }
                else
                {
                    return string.Format(Translator.Instance["Child_Not_Entitled_To_Child_Benefit"], Child_Number);
                }
            }
        }

        public bool Child_Show_Valid_Text
        {
            get
            {
                // This flag and the next are complements, so exactly one of the two texts is
                // shown.
                if (Child_Is_Valid == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public bool Child_Show_Not_Valid_Text
        {
            get
            {
                if (Child_Is_Valid != true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool Child_Show_Supplement_Text
        {
            get
            {
                // True while a supplement exists and its valid-till date is today or later by
                // CoreClock's Day value. With a positive amount, exactly one of this and the
                // expired flag below is true. With a zero or negative amount, both are false.
                if (Child_Supplement_Amount > 0 && this.Child_Supplement_Valid_Till_DateTime >= CoreClock.DateTimeNow(CoreClockFormat.Day))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public bool Child_Show_Supplement_Expericed_Text
        {
            get
            {
                if (Child_Supplement_Amount > 0 && this.Child_Supplement_Valid_Till_DateTime < CoreClock.DateTimeNow(CoreClockFormat.Day))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public DateTime Child_Insert_DateTime { get; set; }
        public DateTime Child_Last_Update_DateTime { get; set; }


        /// <summary>
        /// Instantsiert des viewmodelChild anhand eines Datenbanksatzes (Table).
        /// Berechnet zudem Alter, gültigkeit uvm ab.
        /// </summary>
        public viewmodelChild_List_Row(EVTEREX.ic_db.table_child_list Child_Data_In)
        {
            // Any exception during mapping is reported through SentryException and swallowed. The
            // instance then keeps only the fields set before the failure.
            try
            {
                Table_Child_Data = Child_Data_In;

                CoreLog.debug("viewmodelChild create with " + Table_Child_Data.Child_ID.ToString() + " / " + Table_Child_Data.Child_Name + " / " + Table_Child_Data.Child_Birth_Date.ToString() + " / Case " + Table_Child_Data.Child_Case.ToString() + " / " + Table_Child_Data.Child_Only_Count.ToString() + " / Child_Insert_DateTime " + Table_Child_Data.Child_Insert_DateTime.ToString() +" / Child_Last_Update_DateTime "+ Table_Child_Data.Child_Last_Update_DateTime.ToString(), true);

                // These defaults stand for every branch below that does not assign both flags,
                // such as an unmatched case number in the 18 to 25 branch.
                this.Child_Is_Valid = false;
                this.Child_Is_Countable = true;

                this.Child_ID = Table_Child_Data.Child_ID;
                this.Child_Name = Table_Child_Data.Child_Name;
                //
                // Kind Geburtstag
                //
                this.Child_Birth_Date = Table_Child_Data.Child_Birth_Date;
                this.Child_Birth_Date_DE = CoreClock.getDate(this.Child_Birth_Date, CoreClockFormat.Local, App.CultureInfoDE);
                // Age is computed once here, so Child_Age and every property derived from it stay
                // fixed for this instance.
                this.Child_Age = CoreClock.getAge(this.Child_Birth_Date, CoreClockFormat.Local);
                this.Child_Case = Table_Child_Data.Child_Case;
                this.Child_Only_Count = Table_Child_Data.Child_Only_Count;

                this.Child_Supplement_Amount = Table_Child_Data.Child_Supplement_Amount;
                this.Child_Supplement_Valid_Till_DateTime = Table_Child_Data.Child_Supplement_Valid_Till_DateTime;
                this.Child_Supplement_Valid_Remember_DateTime = Table_Child_Data.Child_Supplement_Valid_Remember_DateTime;

                this.Child_Insert_DateTime = Table_Child_Data.Child_Insert_DateTime;
                this.Child_Last_Update_DateTime = Table_Child_Data.Child_Last_Update_DateTime;

                // Branches are tried in order and the first match wins. A child under 18 with
                // only-count 1 skips this branch, can still match case 9, and otherwise falls
                // through to the only-count branch.
                if (Child_Age < 18 && this.Child_Only_Count != 1)
                {
                    //
                    // Kind ist unter 18 Punkt
                    //
                    this.Child_Is_Valid = true;
                }
                else if (Child_Case == 9)
                {
                    //
                    // Kind ist unter 18 Punkt
                    //
                    this.Child_Is_Valid = true;
                    this.Child_Is_Countable = true;
                }
                else if (Child_Age >= 18 && Child_Age <= 25 & this.Child_Only_Count != 1)
                {
                    //
                    // Sonderfall 1 von 18 bis 25 Jahre
                    //
                    if (Child_Case == 1)
                    {
                        this.Child_Is_Valid = true;
                    }
                    else if (Child_Case == 2)
                    {
                        this.Child_Is_Valid = true;
                    }
                    else if (Child_Case == 3)
                    {
                        this.Child_Is_Valid = true;
                    }
                    else if (Child_Case == 4)
                    {
                        this.Child_Is_Valid = true;
                    }
                    else if (Child_Case == 5)
                    {
                        this.Child_Is_Valid = true;
                    }
                    else if (Child_Case == 6)
                    {
                        this.Child_Is_Countable = false;
                    }
                    else if (Child_Case == 7)
                    {
                        this.Child_Is_Valid = true;
                    }
                    else if (Child_Case == 8)
                    {
                        this.Child_Is_Countable = false;
                    }

                }

                else if (this.Child_Only_Count == 1)
                {
                    this.Child_Is_Valid = false;
                    this.Child_Is_Countable = true;
                }
                else
                {
                    this.Child_Is_Valid = false;
                    this.Child_Is_Countable = false;
                }

                // Written only after every branch completes, so its absence in the log points to
                // an exception above.
                CoreLog.debug("viewmodelChild start fertig", false);
            }
            catch (Exception exi)
            {
                CoreExceptionHandler.SentryException(exi, true);
            }
        }



    }
}
