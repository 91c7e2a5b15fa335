/*
 * Tests StringListOfViewModel, which splits a separated string into labelled items, validates each
 * item and joins them back through GetValue. The cases cover integer parsing and normalisation,
 * label numbering, range and count errors, day-first dates, the separator inside text items, and
 * the add-item command.
 */
using System;
using System.Linq;
using Dornebex.Noah.Lib.DataDefinitionInput;
using Xunit;

namespace Dornebex.Noah.Lib.Tests
{
    public class StringListOfViewModelTests
    {
        /// <summary>
        /// Builds an integer list with ", " between items and ": " after each label, as the values
        /// below show, and leaves the other limits unset.
        /// </summary>
        private static StringListOfViewModel Integers(string value, int? minItems = null, int? maxItems = null, decimal? maxValue = null) =>
            new StringListOfViewModel(value, ", ", false, minItems, maxItems, null, null, maxValue, null, ": ", validateAsInteger: true);

        [Fact]
        public void IntegerFieldsAreSplitLabelledAndJoinedBack()
        {
            var model = Integers("#1: 5, #2: 007");

            Assert.Equal(2, model.ItemsCount);
            Assert.Equal(new[] { "#1", "#2" }, model.Items.Select(x => x.Label));
            // 007 is read as the integer 7 and written back as 7. The labels #1 and #2 are the
            // text before ": ".
            Assert.Equal("#1: 5, #2: 7", model.GetValue(out var hasErrors));
            Assert.False(hasErrors);
            Assert.Equal(2, model.ItemsCount);
            // Parsing a new value replaces the items instead of adding to them.
            model.ParseValue("#1: 9", false);
            Assert.Equal(1, model.ItemsCount);
        }

        [Fact]
        public void LabelNumbersCarryOver()
        {
            var model = new StringListOfViewModel("a, b, c", ", ", false, null, null, null, null, null, "Box 09", null);

            // Labels start at the given text and count up with IncrementNumbers, so 09 carries to
            // 10 and keeps its width.
            Assert.Equal(new[] { "Box 09", "Box 10", "Box 11" }, model.Items.Select(x => x.Label));
        }

        [Fact]
        public void InvalidOutOfRangeAndTooFewFieldsAreErrors()
        {
            var model = Integers("5, x, 20", maxValue: 10);

            model.GetValue(out var hasErrors);
            Assert.True(hasErrors);
            Assert.Equal(new[] { "Invalid value" }, model.Items[1].GetErrors("Text").Cast<string>());
            Assert.Equal(new[] { "Too high, Max: 10" }, model.Items[2].GetErrors("Text").Cast<string>());
            // Each bad item holds its own message under Text, and ItemsCount here is 1, matching
            // the one item without an error.
            Assert.Equal(1, model.ItemsCount);
            // A decimal maximum beyond the int range is printed in full in the message.
            Assert.Equal(new[] { "Too high, Max: 10000000000.5" }, Integers("20000000000", maxValue: 10000000000.5m).Items[0].GetErrors("Text").Cast<string>());

            // Too few items also sets hasErrors.
            Integers("5", minItems: 2).GetValue(out hasErrors);
            Assert.True(hasErrors);
        }

        [Fact]
        public void DatesAreReadDayFirstAndTextMayNotHoldTheSeparator()
        {
            // Day-first format: 3/4/2024 is 3 April, and GetValue writes it back padded as
            // 03/04/2024.
            var dates = new StringListOfViewModel("3/4/2024, 25/12/2023", ", ", false, null, null, null, null, null, null, null, "dd/MM/yyyy", validateAsDate: true);

            Assert.Equal(new DateTime(2024, 4, 3), dates.Items[0].DateValue);
            Assert.Equal("03/04/2024, 25/12/2023", dates.GetValue(out var hasErrors));
            Assert.False(hasErrors);

            var texts = new StringListOfViewModel("a", ", ", false, null, null, null, null, null, null, null, validateAsString: true);
            // Validation runs as Text is set, and x,y gets an error even though the separator is
            // comma plus space.
            texts.Items[0].Text = "x,y";
            Assert.True(texts.Items[0].HasErrors);
        }

        [Fact]
        public void AddItemCommandAddsNextLabelUntilMaxItems()
        {
            var model = Integers("#1: 5, #2: 7", maxItems: 3);
            var raised = false;
            // raised catches CanExecuteChanged, which must fire by the time adding reaches the
            // maximum.
            model.AddItemCommand.CanExecuteChanged += (s, e) => raised = true;

            Assert.True(model.AddItemCommand.CanExecute(null));
            model.AddItemCommand.Execute(null);

            // The new label comes from incrementing #2. With three items and maxItems 3, the
            // command can no longer run.
            Assert.Equal("#3", model.Items[2].Label);
            Assert.True(raised);
            Assert.False(model.AddItemCommand.CanExecute(null));
        }
    }
}
