/*
 * Turns .NET values into DynamoDB AttributeValues. A dynamic call picks an overload by runtime
 * type: arrays and lists become string or number sets, and other values become a single string or
 * number. ToStandardString gives each value its stored text, with DateTime as a timestamp and
 * other collections as sorted JSON text. IsNumber then chooses N or NS over S or SS.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Amazon.DynamoDBv2.Model;
using CaldeDor.Extensions;
using CaldeDor.Repositories.DynamoDB.Exceptions;

namespace CaldeDor.Repositories.DynamoDB
{
    public static class DataExtentions
    {
        public static AttributeValue CreateAttributeValue(this object val)
        {
            if (val == null)
                throw new ArgumentNullException("val", "Cannot write null to DynamoDB");

            // The dynamic cast binds at runtime, so a boxed int reaches the generic overload with
            // T as int and an int[] reaches the array overload; a boxed int? arrives as int,
            // because boxing drops the nullable wrapper.
            return CreateAttributeValueInternal((dynamic)val);
        }

        public static AttributeValue CreateAttributeValueInternal<T>(T val)
        {
            var strValue = val.ToStandardString();
            if (string.IsNullOrEmpty(strValue))
                throw new DynamoDbRepositoryException("Cannot write null or empty values to DynamoDB", null);

            // Decides by type, not by the text: a char '7' gives S "7", while the int 7 gives N
            // "7".
            if (!IsNumber(typeof(T)))
                return new AttributeValue { S = strValue };

            return new AttributeValue { N = strValue };
        }

        public static AttributeValue CreateAttributeValueInternal<T>(T[] val)
        {
            return CreateEnumerableAttributeValue(val);
        }

        public static AttributeValue CreateAttributeValueInternal<T>(List<T> val)
        {
            return CreateEnumerableAttributeValue(val);
        }

        /// <summary>
        /// Null and empty elements are dropped and repeats kept once, as a set holds neither; a
        /// sequence with none left is stored as the text "[]", because sets cannot be empty.
        /// </summary>
        public static AttributeValue CreateEnumerableAttributeValue<T>(IEnumerable<T> val)
        {
            List<string> strValues = val.Select(v => v.ToStandardString()).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();

            if (!strValues.Any())
                return new AttributeValue { S = "[]" };

            // T is the element type, so a List<int?> has type code Object and becomes a string
            // set.
            if (!IsNumber(typeof(T)))
                return new AttributeValue { SS = strValues };

            return new AttributeValue { NS = strValues };
        }

        private static bool IsNumber(Type type)
        {
            // An enum has its underlying integer's type code, but its text is the member name.
            var typeCode = type.IsEnum ? TypeCode.String : Type.GetTypeCode(type);
            switch (typeCode)
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;

                default:
                    return false;
            }
        }

        public static string ToStandardString(this object o)
        {
            if (o == null)
                return null;

            if (o is DateTime)
                return ((DateTime) o).ToTimestamp();

            var objects = o.AsObjectsCollection();
            // Other values use the invariant culture, so 1.5 is written 1.5 even where the culture
            // uses a comma; collection text is sorted as strings, so 9 and 10 give 10 before 9.
            return objects != null
                ? objects.Select(ToStandardString).Where(s => !string.IsNullOrEmpty(s)).OrderBy(x => x).SerializeToJson()
                : Convert.ToString(o, CultureInfo.InvariantCulture);
        }
    }
}
