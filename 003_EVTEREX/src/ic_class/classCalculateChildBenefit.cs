/*
 * Works out one month's child benefit for a list of children and returns the list with the amounts
 * for each child, plus the month's totals. The rates come from CoreRun settings keyed by year. A
 * bonus is added to every rate when the month matches one of up to three stored bonus months.
 * Children are sorted by birth date, and only those born before the next pay date get numbered and
 * counted. For each valid child, the running count of countable children picks which of the three
 * rates it gets.
 */
using MideLor.debug;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MideLor;
using Xamarin.Forms;
using EVTEREX.ic_viewmodel;
using static MideLor.debug.CoreExceptionHandler;

namespace EVTEREX.ic_class
{
    class classCalculateChildBenefit
    {
        /// <summary>
        /// Year and Month pick the rates and the bonus month, and Next_Pay_Timestamp decides which
        /// children take part. The result holds the keys Child_Benefit_Sum, Child_Benefit_Bonus_Sum
        /// and Child_List. All three are added only at the end, so any exception leaves the
        /// returned dictionary empty. Callers must therefore check for the keys.
        /// </summary>
        public static Dictionary<string, object> Child_List_Enrich(ObservableCollection<viewmodelChild_List_Row> Child_List, int Year, int Month, DateTime Next_Pay_Timestamp)
        {

            Dictionary<string, object> Child_List_With_Benefit = new Dictionary<string, object>();


            // These totals add up only children that are born before the next pay date and are
            // valid.
            decimal Child_Benefit_Amount_Sum = 0;
            decimal Child_Benefit_Bonus_Amount_Sum = 0;
            try
            {


                // Unset bonus slots are skipped, and when two slots hold the same month string only
                // the first one counts.
                Dictionary<string, int> Month_Bonus_Dictionary = new Dictionary<string, int>();
                string MonthBonusDataYM_1 = CoreRun.Get<string>("Month_Bonus_1");

                int MonthBonusAmount_1 = CoreRun.Get<int>("Month_Bonus_1_Amount");

                if (!string.IsNullOrEmpty(MonthBonusDataYM_1) && !Month_Bonus_Dictionary.ContainsKey(MonthBonusDataYM_1))
                    Month_Bonus_Dictionary.Add(MonthBonusDataYM_1, MonthBonusAmount_1);

                string MonthBonusDataYM_2 = CoreRun.Get<string>("Month_Bonus_2");

                int MonthBonusAmount_2 = CoreRun.Get<int>("Month_Bonus_2_Amount");

                if (!string.IsNullOrEmpty(MonthBonusDataYM_2) && !Month_Bonus_Dictionary.ContainsKey(MonthBonusDataYM_2))
                    Month_Bonus_Dictionary.Add(MonthBonusDataYM_2, MonthBonusAmount_2);

                string MonthBonusDataYM_3 = CoreRun.Get<string>("Month_Bonus_3");

                int MonthBonusAmount_3 = CoreRun.Get<int>("Month_Bonus_3_Amount");

                if (!string.IsNullOrEmpty(MonthBonusDataYM_3) && !Month_Bonus_Dictionary.ContainsKey(MonthBonusDataYM_3))
                    Month_Bonus_Dictionary.Add(MonthBonusDataYM_3, MonthBonusAmount_3);
                // There are three rates for the given year. The first is for the first two
                // countable children, the second for the third, and the last for the fourth and
                // later. Each is read from its own key: for example, Year 2024 reads
                // Child_Benefit_2024_1, Child_Benefit_2024_3 and Child_Benefit_2024_4.
                int Child_Benefit = CoreRun.Get<int>("Child_Benefit_" + Year + "_1");
                int Child_Benefit_1_2 = CoreRun.Get<int>("Child_Benefit_" + Year + "_3");
                int Child_Benefit_3 = CoreRun.Get<int>("Child_Benefit_" + Year + "_4");

                int Month_Bonus_Amount = 0;
                // Bonus slots are matched as "yyyy-MM" text, so Month 3 gives a string ending in
                // "-03". A slot stored in any other format never matches.
                string YearMonth = Year + "-" + Month.ToString("00");
                MideLor.debug.CoreLog.debug("classCalculateChildBenefit Month_Bonus_Dictionary search " + YearMonth);
                // The bonus is added into all three rates and also kept apart in
                // Month_Bonus_Amount. A valid child's Child_Benefit_Amount therefore already
                // includes it, while Child_Benefit_Bonus_Amount reports the bonus part alone.
                if (Month_Bonus_Dictionary.ContainsKey(YearMonth))
                {
                    Child_Benefit += Month_Bonus_Dictionary[YearMonth];
                    Child_Benefit_1_2 += Month_Bonus_Dictionary[YearMonth];
                    Child_Benefit_3 += Month_Bonus_Dictionary[YearMonth];
                    Month_Bonus_Amount += Month_Bonus_Dictionary[YearMonth];
                }


                MideLor.debug.CoreLog.debug("classCalculateChildBenefit Child_List_OC count " + Child_List.Count);

                int childBenefitCounter = 0;

                if (Child_List.Count > 0)
                {

                    var Child_List_OC_2 = Child_List;
                    MideLor.debug.CoreLog.debug("classCalculateChildBenefit to_sort count " + Child_List_OC_2.Count);
                    foreach (var childRow in Child_List_OC_2)
                    {
                        MideLor.debug.CoreLog.debug("classCalculateChildBenefit to_sort run " + childRow.Child_Birth_Date);
                    }

                    // Sorting by birth date ascending puts the oldest child first, which fixes
                    // both the numbering and the order of rates. The sorted collection replaces
                    // the parameter, so the returned Child_List is in this order.
                    var sorted = Child_List_OC_2.OrderBy(x => x.Child_Birth_Date);
                    Child_List = new ObservableCollection<viewmodelChild_List_Row>(sorted);

                    foreach (viewmodelChild_List_Row childTmp in Child_List)
                    {
                        MideLor.debug.CoreLog.debug("classCalculateChildBenefit Child_List_OC run " + childTmp.Child_Birth_Date);
                    }

                    for (int i = 0; i < Child_List.Count; i++)
                    {
                        viewmodelChild_List_Row Child_List_OC_Row = Child_List[i];

                        MideLor.debug.CoreLog.debug("classCalculateChildBenefit Child " + i + " age is " + Child_List_OC_Row.Child_Age);
                        // Children born on or after the next pay date are skipped completely. They
                        // get no number, don't raise the counter and keep whatever amounts they
                        // had.
                        if (Child_List_OC_Row.Child_Birth_Date < Next_Pay_Timestamp)
                        {

                            // Child_Number is the position in the sorted list and also counts
                            // children that are not countable, while childBenefitCounter counts
                            // only countable ones. For example, if the second child is not
                            // countable, the third child gets Child_Number 3, but the counter is
                            // 2, so it still gets the first rate.
                            Child_List_OC_Row.Child_Number = (i + 1);
                            if (Child_List_OC_Row.Child_Is_Countable)
                            {
                                childBenefitCounter++;
                            }

                            MideLor.debug.CoreLog.debug("Child " + i + " Case " + Child_List_OC_Row.Child_Case + " Child_Is_Valid " + Child_List_OC_Row.Child_Is_Valid + " Child_Is_Countable " + Child_List_OC_Row.Child_Is_Countable + " Child_Number " + childBenefitCounter);
                            // A child that is countable but not valid still raises the counter. It
                            // pushes later children towards higher rates without being paid
                            // itself.
                            if (Child_List_OC_Row.Child_Is_Valid)
                            {

                                // The counter can be 0 here when a valid child is not countable
                                // and no countable child came before it. That case also falls into
                                // this branch and gets the first rate.
                                if (childBenefitCounter <= 2)
                                {
                                    Child_List_OC_Row.Child_Benefit_Amount = Child_Benefit;
                                    Child_List_OC_Row.Child_Benefit_Bonus_Amount = Month_Bonus_Amount;
                                }
                                if (childBenefitCounter == 3)
                                {
                                    Child_List_OC_Row.Child_Benefit_Amount = Child_Benefit_1_2;
                                    Child_List_OC_Row.Child_Benefit_Bonus_Amount = Month_Bonus_Amount;
                                }
                                if (childBenefitCounter >= 4)
                                {
                                    Child_List_OC_Row.Child_Benefit_Amount = Child_Benefit_3;
                                    Child_List_OC_Row.Child_Benefit_Bonus_Amount = Month_Bonus_Amount;

                                }

                                // The supplement is added only while its end date lies after both
                                // now and the next pay date. For example, a supplement ending the
                                // day before the pay date is left out.
                                Child_List_OC_Row.Child_Benefit_Amount_Sum = Child_List_OC_Row.Child_Benefit_Amount;

                                if (Child_List_OC_Row.Child_Supplement_Valid_Till_DateTime >= DateTime.Now
                                    && Child_List_OC_Row.Child_Supplement_Valid_Till_DateTime > Next_Pay_Timestamp)
                                {
                                    Child_List_OC_Row.Child_Benefit_Amount_Sum += Child_List_OC_Row.Child_Supplement_Amount;
                                }

                                Child_Benefit_Amount_Sum += Child_List_OC_Row.Child_Benefit_Amount_Sum;
                                Child_Benefit_Bonus_Amount_Sum += Child_List_OC_Row.Child_Benefit_Bonus_Amount;
                            }
                        }
                    }
                }


                // These keys are the ones callers read back. Renaming them means changing every
                // reader.
                Child_List_With_Benefit.Add("Child_Benefit_Sum", Child_Benefit_Amount_Sum);
                Child_List_With_Benefit.Add("Child_Benefit_Bonus_Sum", Child_Benefit_Bonus_Amount_Sum);

                Child_List_With_Benefit.Add("Child_List", Child_List);
            }
            catch (Exception e)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(e);
            }

            return Child_List_With_Benefit;


        }

    }
}
