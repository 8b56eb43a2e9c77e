/*
 * Reads and writes "number unit" text with one space between, using XML number formatting so the
 * text does not depend on the current culture.
 */
using System;
using System.Xml;

namespace calnera.browser.importexport
{
    class UnitValues
    {
        public static bool Parse(string inputValue, ref double doubleValue, ref string unitValue)
        {
            if (string.IsNullOrEmpty(inputValue))
            {
                return false;
            }

            char[] seperators = {' '};
            // Splits at the first space only: "1 2 s" gives number 1 and unit "2 s", and text
            // without a space returns false.
            string[] values = inputValue.Split(seperators, 2);
            if (values == null || values.Length != 2)
            {
                return false;
            }

            // A bad number such as "1,5 s" throws inside and returns false, leaving both ref
            // values unchanged.
            try
            {
                doubleValue = XmlConvert.ToDouble(values[0]);
                unitValue = values[1];
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string ToString(double doubleValue, string unitValue)
        {
            // A null unit still gets the separator, giving for example "2.5 ".
            if (unitValue == null)
            {
                unitValue = string.Empty;
            }
            else
            {
                unitValue = unitValue.Trim();
            }


            string result = XmlConvert.ToString(doubleValue) + " " + unitValue;
            return result;
        }
    }
}
