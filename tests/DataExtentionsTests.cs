/*
 * Checks how CreateAttributeValue turns single values, collections and DateTimes into DynamoDB
 * attribute values, and which values it refuses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CaldeDor.Dataspace;
using CaldeDor.Repositories.DynamoDB.Exceptions;
using Xunit;

namespace CaldeDor.Repositories.DynamoDB.Tests
{
    public class DataExtentionsTests
    {
        [Fact]
        public void Numbers_become_N_and_other_single_values_S()
        {
            Assert.Equal("5", 5.CreateAttributeValue().N);
            Assert.Equal("abc", "abc".CreateAttributeValue().S);
            // Only numbers go to N; a bool or an enum is stored in S as its ToString text.
            Assert.Equal("True", true.CreateAttributeValue().S);
            Assert.Equal("Friday", DayOfWeek.Friday.CreateAttributeValue().S);

            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, 1.5 would format as "1,5", but the N text must still use a point. The
            // finally restores the culture for other tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.Equal("1.5", 1.5.CreateAttributeValue().N); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void Arrays_and_lists_become_sets_without_empty_or_repeated_elements_and_empty_ones_become_brackets()
        {
            Assert.Equal(new[] { "1", "2" }, new[] { 1, 2 }.CreateAttributeValue().NS);
            // The null, the empty string and the repeated "a" are dropped, which leaves a and b in
            // order.
            Assert.Equal(new[] { "a", "b" }, new List<string> { "a", null, "", "b", "a" }.CreateAttributeValue().SS);
            // DynamoDB stores no empty set, so a collection with nothing left becomes the text
            // "[]".
            Assert.Equal("[]", new string[] { null, "" }.CreateAttributeValue().S);
        }

        [Fact]
        public void Other_collections_become_sorted_json_text()
        {
            // Elements are turned into text and sorted ordinally, so 1, 2 and b come out in that
            // order whatever the set's order.
            Assert.Equal("[\"1\",\"2\",\"b\"]", new HashSet<object> { "b", 2, 1 }.CreateAttributeValue().S);
        }

        [Fact]
        public void A_DateTime_becomes_text_that_sorts_in_time_order_to_the_microsecond_and_reads_back()
        {
            var at = new DateTime(2026, 12, 13, 9, 30, 0).AddTicks(1234567);
            var text = at.CreateAttributeValue().S;

            // Ten ticks are one microsecond, so the text for a time one microsecond earlier must
            // sort first.
            Assert.True(string.CompareOrdinal(at.AddTicks(-10).CreateAttributeValue().S, text) < 0);
            Assert.True(string.CompareOrdinal(text, at.AddHours(1).CreateAttributeValue().S) < 0);
            Assert.Equal(at, DataHelper.RecognizeString(text));
        }

        [Fact]
        public void Null_and_empty_values_are_refused()
        {
            Assert.Throws<ArgumentNullException>(() => ((object)null).CreateAttributeValue());
            Assert.Throws<DynamoDbRepositoryException>(() => "".CreateAttributeValue());
        }
    }
}
