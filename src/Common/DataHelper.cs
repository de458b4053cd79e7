using System;
using System.Globalization;
using CaldeDor.Extensions;

namespace CaldeDor.Dataspace
{
    public static class DataHelper
    {
        /// <summary>
        /// Turns stored text back into the value it was written from: a Guid, a timestamp made by
        /// ToTimestamp, a whole or a decimal number; any other text stays a string.
        /// </summary>
        public static object RecognizeString(string text)
        {
            Guid guid;
            if (Guid.TryParse(text, out guid))
                return guid;

            DateTime date;
            if (DateTime.TryParseExact(text, DateTimeExtensions.TimestampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;

            long integer;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
                return integer;

            double number;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number;

            return text;
        }
    }
}
