/*
 * Static helpers for checking and converting values: whether a string or boxed object is numeric,
 * parsing decimals, doubles and ints from text that may use dots or commas, basic e-mail
 * validation, bool/int conversion and case-insensitive enum parsing. The parse methods return 0
 * when TryParse fails. ParseDecimal and ParseDouble throw when both dots and commas appear more
 * than once.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
namespace MideLor
{
    /// <summary>
    /// class that contains static methods for interaction with variables
    /// </summary>
    public class CoreValue
    {
        /// <summary>
        /// Returns false for the empty string and for text that int.TryParse rejects, such as "12a"
        /// or "3000000000", which exceeds the int range; "42" and "-7" give true.
        /// </summary>
        public static bool IsNum(string ValueToCheck)
        {
            bool result = true;
            if (ValueToCheck != "")
            {
                int tInt;
                bool worked = int.TryParse(ValueToCheck, out tInt);
                if ((!string.IsNullOrWhiteSpace(ValueToCheck)) && (!worked))
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }
        public static bool IsNum(object value)
        {

            // Checks the boxed runtime type only, so a numeric string such as "5", a char or null
            // gives false.
            return value is sbyte
                    || value is byte
                    || value is short
                    || value is ushort
                    || value is int
                    || value is uint
                    || value is long
                    || value is ulong
                    || value is float
                    || value is double
                    || value is decimal;
        }

        public static bool IsDec(string ValueToCheck)
        {
            bool result = true;
            decimal tInt;

            // Dots are turned into commas before parsing with the current culture, so whether
            // "1.5" passes depends on whether that culture accepts a comma in numbers; empty and
            // whitespace input give false.
            bool worked = decimal.TryParse(ValueToCheck.Replace('.', ','), out tInt);
            if ((string.IsNullOrWhiteSpace(ValueToCheck)) || (!worked))
            {
                result = false;
            }

            return result;

        }

        /// <summary>
        /// The count of separators picks the format. One separator at most is read as a decimal
        /// point, so "1,5" gives 1.5. With more separators but at most one dot, commas are dropped,
        /// so "1,000.50" gives 1000.50. With at most one comma, dots are dropped and the comma
        /// becomes the point, so "1.000.000,50" gives 1000000.50.
        /// </summary>
        public static decimal ParseDecimal(object value)
        {
            decimal convertedPrice;
            string PriceFromDatabase_CorrectCul = value.ToString();

            //check if has more than one decimal seperator
            var ToParse_charList = PriceFromDatabase_CorrectCul.ToList();
            if (ToParse_charList.Where(ch => ch == '.' || ch == ',').Count() <= 1)
            {
                decimal.TryParse(PriceFromDatabase_CorrectCul.Replace(',', '.'), NumberStyles.AllowExponent | NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out convertedPrice);
            }
            else if (ToParse_charList.Where(ch => ch == '.').Count() <= 1) //= 1000.00
            {
                decimal.TryParse(PriceFromDatabase_CorrectCul.Replace(",", ""), NumberStyles.AllowExponent | NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out convertedPrice);
            }
            else if (ToParse_charList.Where(ch => ch == ',').Count() <= 1) //= 1.000,00
            {
                decimal.TryParse(PriceFromDatabase_CorrectCul.Replace(".", "").Replace(',', '.'), NumberStyles.AllowExponent | NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out convertedPrice);
            }
            else
            {
                throw new Exception("Error parsing " + PriceFromDatabase_CorrectCul + " as decimal, try removing thousand separators (if any)");
            }

            return convertedPrice;
        }

        /// <summary>
        /// Uses the same separator rules and exception as ParseDecimal, but returns a double.
        /// </summary>
        public static double ParseDouble(object value)
        {
            double convertedPrice;
            string PriceFromDatabase_CorrectCul = value.ToString();

            //check if has more than one decimal seperator
            var ToParse_charList = PriceFromDatabase_CorrectCul.ToList();
            if (ToParse_charList.Where(ch => ch == '.' || ch == ',').Count() <= 1)
            {
                double.TryParse(PriceFromDatabase_CorrectCul.Replace(',', '.'), NumberStyles.AllowExponent | NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out convertedPrice);
            }
            else if (ToParse_charList.Where(ch => ch == '.').Count() <= 1) //= 1000.00
            {
                double.TryParse(PriceFromDatabase_CorrectCul.Replace(",", ""), NumberStyles.AllowExponent | NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out convertedPrice);
            }
            else if (ToParse_charList.Where(ch => ch == ',').Count() <= 1) //= 1.000,00
            {
                double.TryParse(PriceFromDatabase_CorrectCul.Replace(".", "").Replace(',', '.'), NumberStyles.AllowExponent | NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out convertedPrice);
            }
            else
            {
                throw new Exception("Error parsing " + PriceFromDatabase_CorrectCul + " as decimal, try removing thousand separators (if any)");
            }

            return convertedPrice;
        }

        public static int ParseInt(object value)
        {
            int convertedItems = 0;
            // NumberStyles.Any with the invariant culture accepts thousands separators, so "1,234"
            // gives 1234; text that fails to parse gives 0.
            int.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out convertedItems);

            return convertedItems;
        }

        public static bool IsValidMail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                if (addr.Host.Split('.').Count() == 1)
                {
                    //  - is not a valid mail, host must contain at least one dot
                    return false;
                }
                else if (addr.Host.Split('.').Last().Length < 2)
                {
                    return false;
                }


                // The parsed address must equal the input exactly, which rejects forms such as a
                // display name with the address in angle brackets.
                return addr.Address == email;
                
            }
            catch
            {
                return false;
            }
        }

        public static int ConvertBoolToInt(bool ValueToConvert)
        {
            if (ValueToConvert == true)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Only 1 maps to true; 0, 2 and -1 all give false.
        /// </summary>
        public static bool ConvertIntToBool(int ValueToConvert)
        {
            if (ValueToConvert == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool InvertBool(bool ValueToConvert)
        {
            if(ValueToConvert == true)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static T ParseEnum<T>(string value)
        {
            // Matching ignores case, so "red" finds Red; an unknown name throws from Enum.Parse,
            // as does a T that is not an enum.
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
