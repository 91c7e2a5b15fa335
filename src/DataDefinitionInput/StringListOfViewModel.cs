/*
 * Keeps a list of text entries that is read from one delimited string and written back to one,
 * with a label for each entry and checks on each value. The constructor stores the settings and
 * then calls ParseValue, which uses Split to cut the input into Item rows, names them with
 * GetNextLabel, adds blank rows up to MinItemsVisible and picks a row to focus before assigning
 * Items. Each Item checks its own text whenever Text is set, using the owner's flags and limits,
 * then calls the owner back so ItemsCount is recounted. GetValue goes through the rows up to the
 * last filled one, checks each again and joins the results with Separator, adding a label prefix
 * when IncludeLabel is set. Dispose sets Items to null, which removes the collection handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Dornebex.Noah.Lib.Tools;

namespace Dornebex.Noah.Lib.DataDefinitionInput
{
    /// <summary>
    /// The validation flags are tested in a fixed order (integer, decimal, date, string) both in
    /// Item.Validate and in OnAfterValidateItem, so when several are set only the first one takes
    /// effect.
    /// </summary>
    public class StringListOfViewModel : BaseModel, IDisposable
    {

        /// <summary>
        /// Whichever collection is stored here has Items_CollectionChanged attached, so adding or
        /// removing rows raises AllowAddItems again and recounts ItemsCount.
        /// </summary>
        private ObservableCollection<Item> items;
        private string separator;
        private bool allowEmptyItems;
        private bool validateAsDecimal;
        private bool validateAsInteger;
        private bool validateAsDate;
        private bool validateAsString;
        /// <summary>
        /// The constructor turns a null limit into int.MinValue or int.MaxValue, so an unset limit
        /// never blocks adding rows or fails the count check in GetValue.
        /// </summary>
        private int minItems;
        private int maxItems;
        private int minItemsVisible;
        private decimal minValue;
        private decimal maxValue;
        /// <summary>
        /// Holds either several fixed labels that GetNextLabel cycles through, or a single seed
        /// label that it increments for each later row.
        /// </summary>
        private string[] labelTemplate;
        /// <summary>
        /// When set, GetValue writes each row's label followed by this text before the value, and
        /// Split uses the trimmed text to separate a label from its value.
        /// </summary>
        private string includeLabel;
        /// <summary>
        /// Item.Validate uses this as a DateTime format string, both for parsing and for output,
        /// when ValidateAsDate is set, so it must be non-null in that mode.
        /// </summary>
        private string regularExpresion;
        /// <summary>
        /// Set only by OnAfterValidateItem; it counts the rows whose text parsed in the active
        /// mode, not the raw number of rows.
        /// </summary>
        private int itemsCount;

        public ObservableCollection<Item> Items
        {
            get => items;
            set
            {
                // The old collection is unhooked before it is replaced, so rows added to it later
                // no longer affect AllowAddItems or ItemsCount.
                if (items != value)
                {
                    RaisePropertyChanging(nameof(Items));
                    if (items != null)
                    {
                        items.CollectionChanged -= Items_CollectionChanged;
                    }
                    items = value;
                    if (items != null)
                    {
                        items.CollectionChanged += Items_CollectionChanged;
                        // The handler is called by hand so AllowAddItems is re-raised and ItemsCount
                        // recounted for the new collection. The handler ignores the null event args.
                        Items_CollectionChanged(items, null);
                    }
                    RaisePropertyChanged(nameof(Items));
                }
            }
        }
        public string Separator
        {
            get => separator;
            set
            {
                if (separator != value)
                {
                    RaisePropertyChanging(nameof(Separator));
                    separator = value;
                    RaisePropertyChanged(nameof(Separator));
                }
            }
        }
        public bool AllowEmptyItems
        {
            get => allowEmptyItems;
            set
            {
                if (allowEmptyItems != value)
                {
                    RaisePropertyChanging(nameof(AllowEmptyItems));
                    allowEmptyItems = value;
                    RaisePropertyChanged(nameof(AllowEmptyItems));
                }
            }
        }
        public bool ValidateAsDecimal
        {
            get => validateAsDecimal;
            set
            {
                if (validateAsDecimal != value)
                {
                    RaisePropertyChanging(nameof(ValidateAsDecimal));
                    validateAsDecimal = value;
                    RaisePropertyChanged(nameof(ValidateAsDecimal));
                }
            }
        }
        public bool ValidateAsInteger
        {
            get => validateAsInteger;
            set
            {
                if (validateAsInteger != value)
                {
                    RaisePropertyChanging(nameof(ValidateAsInteger));
                    validateAsInteger = value;
                    RaisePropertyChanged(nameof(ValidateAsInteger));
                }
            }
        }
        public bool ValidateAsDate
        {
            get => validateAsDate;
            set
            {
                if (validateAsDate != value)
                {
                    RaisePropertyChanging(nameof(ValidateAsDate));
                    validateAsDate = value;
                    RaisePropertyChanged(nameof(ValidateAsDate));
                }
            }
        }
        public bool ValidateAsString
        {
            get => validateAsString;
            set
            {
                if (validateAsString != value)
                {
                    RaisePropertyChanging(nameof(ValidateAsString));
                    validateAsString = value;
                    RaisePropertyChanged(nameof(ValidateAsString));
                }
            }
        }
        public int MinItems
        {
            get => minItems;
            set
            {
                if (minItems != value)
                {
                    RaisePropertyChanging(nameof(MinItems));
                    minItems = value;
                    RaisePropertyChanged(nameof(MinItems));
                }
            }
        }
        public int MaxItems
        {
            get => maxItems;
            set
            {
                if (maxItems != value)
                {
                    RaisePropertyChanging(nameof(MaxItems));
                    maxItems = value;
                    RaisePropertyChanged(nameof(MaxItems));
                    // AllowAddItems is calculated from MaxItems, so a change here must notify
                    // listeners of it as well.
                    RaisePropertyChanged(nameof(AllowAddItems));
                }
            }
        }

        public int MinItemsVisible
        {
            get => minItemsVisible;
            set
            {
                if (minItemsVisible != value)
                {
                    RaisePropertyChanging(nameof(MinItemsVisible));
                    minItemsVisible = value;
                    RaisePropertyChanged(nameof(MinItemsVisible));
                }
            }
        }

        public decimal MinValue
        {
            get => minValue;
            set
            {
                if (minValue != value)
                {
                    RaisePropertyChanging(nameof(MinValue));
                    minValue = value;
                    RaisePropertyChanged(nameof(MinValue));
                }
            }
        }
        public decimal MaxValue
        {
            get => maxValue;
            set
            {
                if (maxValue != value)
                {
                    RaisePropertyChanging(nameof(MaxValue));
                    maxValue = value;
                    RaisePropertyChanged(nameof(MaxValue));
                }
            }
        }

        public string[] LabelTemplate
        {
            get => labelTemplate;
            set
            {
                if (labelTemplate != value)
                {
                    RaisePropertyChanging(nameof(LabelTemplate));
                    labelTemplate = value;
                    RaisePropertyChanged(nameof(LabelTemplate));
                }
            }
        }
        public string IncludeLabel
        {
            get => includeLabel;
            set
            {
                if (includeLabel != value)
                {
                    RaisePropertyChanging(nameof(IncludeLabel));
                    includeLabel = value;
                    RaisePropertyChanged(nameof(IncludeLabel));
                }
            }
        }
        public string RegularExpresion
        {
            get => regularExpresion;
            set
            {
                if (regularExpresion != value)
                {
                    RaisePropertyChanging(nameof(RegularExpresion));
                    regularExpresion = value;
                    RaisePropertyChanged(nameof(RegularExpresion));
                }
            }
        }

        /// <summary>
        /// Example: with MaxItems 3 and three rows this is false, and AddItemCommand cannot run. A
        /// null MaxItems means int.MaxValue, so rows can always be added.
        /// </summary>
        public bool AllowAddItems => Items != null && Items.Count < MaxItems;

        public int ItemsCount
        {
            get => itemsCount;
            private set
            {
                if (itemsCount != value)
                {
                    RaisePropertyChanging(nameof(ItemsCount));
                    itemsCount = value;
                    RaisePropertyChanged(nameof(ItemsCount));
                }
            }
        }

        /// <summary>
        /// Stays null when the constructor is called with createCommands false.
        /// </summary>
        public SimpleCommand AddItemCommand { get; private set; }

        /// <summary>
        /// This shorter overload passes false for every numeric and date flag and true for
        /// validateAsString, so rows are checked as plain strings.
        /// </summary>
        public StringListOfViewModel(string value, string separator, bool allowEmptyItems, int? minItems, int? maxItems, int? minItemsVisible, decimal? minValue, decimal? maxValue, string labelTemplate, string includeLabel, string regularExpresion)
            : this(value, separator, allowEmptyItems, minItems, maxItems, minItemsVisible, minValue, maxValue, labelTemplate, includeLabel, regularExpresion, false, false, false, false, true) { }

        /// <summary>
        /// Settings are stored before ParseValue runs because Split reads the separator and
        /// IncludeLabel, GetNextLabel reads LabelTemplate, and each new Item validates against the
        /// flags as soon as its Text is set.
        /// </summary>
        public StringListOfViewModel(string value, string separator, bool allowEmptyItems, int? minItems, int? maxItems, int? minItemsVisible, decimal? minValue, decimal? maxValue, string labelTemplate, string includeLabel, string regularExpresion = null, bool validateAsInteger = false, bool validateAsDecimal = false, bool validateAsDate = false, bool validateAsString = false, bool createCommands = true)
        {
            // A null or empty separator becomes ", ". Split then cuts on the trimmed form, ",".
            Separator = String.IsNullOrEmpty(separator) ? ", " : separator;
            AllowEmptyItems = allowEmptyItems;
            MinItems = minItems ?? int.MinValue;
            MaxItems = maxItems ?? int.MaxValue;
            MinItemsVisible = minItemsVisible ?? 1;
            // Null value limits become the widest decimals, so the range checks in Item.Validate
            // never fail.
            MinValue = minValue ?? decimal.MinValue;
            MaxValue = maxValue ?? decimal.MaxValue;
            ValidateAsInteger = validateAsInteger;
            ValidateAsDecimal = validateAsDecimal;
            ValidateAsDate = validateAsDate;
            ValidateAsString = validateAsString;
            // Clamping to 1 means ParseValue always builds at least one row, and its fallback
            // focus on newItems[0] depends on that.
            if (MinItemsVisible < 1)
            {
                MinItemsVisible = 1;
            }
            // A null template becomes "#1". Because it contains no comma it is a single seed,
            // which GetNextLabel passes through IncrementCodeString.IncrementNumbers for each
            // later row.
            LabelTemplate = LoadLabelTemplate(labelTemplate ?? "#1");
            IncludeLabel = includeLabel;
            RegularExpresion = regularExpresion;
            ParseValue(value, true);

            if (createCommands)
            {
                // The command can run only while AllowAddItems is true. It labels the new blank
                // row from the current last label, adds it (which fires CollectionChanged and
                // re-raises AllowAddItems), then focuses it.
                AddItemCommand = new SimpleCommand((o) => AllowAddItems, (o) =>
                {
                    var item = new Item(this) { Text = string.Empty };
                    item.Label = GetNextLabel(items, Items.Count);
                    Items.Add(item);
                    item.IsFocused = true;
                });
                AddItemCommand.AddPropertyDependency(nameof(AllowAddItems), this);
            }
        }

        /// <summary>
        /// Rows are built in a separate collection and assigned to Items once at the end, so
        /// listeners see a single replacement rather than one change per row.
        /// </summary>
        public void ParseValue(string value, bool setFocus)
        {
            var newItems = new ObservableCollection<Item>();
            foreach (var item in Split(value))
            {
                // Any label Split read from the text is replaced here with the label that the
                // template generates for this position.
                item.Label = GetNextLabel(newItems, newItems.Count);
                newItems.Add(item);
            }
            // Example: value "a, b" with MinItemsVisible 4 gives two parsed rows and two blank
            // rows.
            for (int i = newItems.Count; i < MinItemsVisible; i++)
            {
                var item = new Item(this) { Text = string.Empty };
                item.Label = GetNextLabel(newItems, newItems.Count);
                newItems.Add(item);
            }
            // Scans backward for the last row with text. The row after it is focused, or that row
            // itself if it is the last one. Example: rows "a", "b", "", "" focus index 2. If every
            // row is empty, the first row gets focus.
            if (setFocus)
            {
                bool needToFocus = true;
                for (int i = newItems.Count - 1; i >= 0; --i)
                {
                    if (!String.IsNullOrEmpty(newItems[i].Text))
                    {
                        if (i == (newItems.Count - 1))
                        {
                            newItems[i].IsFocused = true;
                            needToFocus = false;
                        }
                        else
                        {
                            newItems[i + 1].IsFocused = true;
                            needToFocus = false;
                        }
                        break;
                    }
                }
                if (needToFocus)
                {
                    newItems[0].IsFocused = true;
                }
            }
            Items = newItems;
        }

        /// <summary>
        /// Example: "A, B,,C" becomes ["A","B","C"], with each piece trimmed and empty pieces
        /// dropped. "A," contains a comma but still gives one entry, so it is then treated as a
        /// seed label, the same as a template without a comma.
        /// </summary>
        private string[] LoadLabelTemplate(string labelTemplate)
        {
            if (labelTemplate.IndexOf(",") > -1)
            {
                return labelTemplate
                    .Split(',')
                    .Select(x => x.Trim())
                    .Where(x => !String.IsNullOrEmpty(x))
                    .Select(x => x)
                    .ToArray()
                    ;
            }
            else
            {
                return new string[] { labelTemplate }
                ;
            }
        }

        private void OnAfterValidateItem(Item source)
        {
            if (Items != null)
            {
                // Counts the items that parsed in the active mode, taken in Validate's order. If no
                // mode flag is set, ItemsCount keeps its previous value.
                if (ValidateAsInteger)
                {
                    var itemsCounting = Items.Where(x => x.IntValue != null);
                    ItemsCount = itemsCounting.Count();
                }
                else if (ValidateAsDecimal)
                {
                    var itemsCounting = Items.Where(x => x.DecimalValue != null);
                    ItemsCount = itemsCounting.Count();
                }
                else if (ValidateAsDate)
                {
                    var itemsCounting = Items.Where(x => x.DateValue != null);
                    ItemsCount = itemsCounting.Count();
                }
                else if (ValidateAsString)
                {
                    var itemsCounting = Items.Where(x => !string.IsNullOrEmpty(x.Text?.Trim()));
                    ItemsCount = itemsCounting.Count();
                }
            }
            else
            {
                // Items is null while the constructor builds rows, because Split's items validate
                // before Items is assigned, so the count is 0 at that point.
                ItemsCount = 0;
            }
        }

        /// <summary>
        /// With several templates the label is chosen by position modulo the count. Example: three
        /// labels and labelIndex 4 give 4 % 3 = 1, the second label. With a single template,
        /// labelIndex is ignored and the last row's label is incremented, or the template itself is
        /// used for an empty list.
        /// </summary>
        private string GetNextLabel(IList<Item> items, int labelIndex)
        {
            if (LabelTemplate.Length > 1)
            {
                labelIndex %= LabelTemplate.Length;
                return LabelTemplate[labelIndex];
            }
            else
            {
                if (items != null && items.Count > 0)
                {
                    var currentValue = items[items.Count - 1].Label;
                    return IncrementCodeString.IncrementNumbers(currentValue);
                }
                return LabelTemplate[0];
            }
        }

        /// <summary>
        /// Runs for every add, remove or replace on the current collection, and is also called by
        /// hand from the Items setter with null arguments.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(AllowAddItems));
            OnAfterValidateItem(null);
        }

        /// <summary>
        /// Trailing blank rows are dropped by first finding the last filled index. Example: rows
        /// "a", "", "b", "" give "a, b" when AllowEmptyItems is false, and "a, , b" when it is
        /// true. Every row's Text must be non-null, since Trim is called on it directly.
        /// </summary>
        public string GetValue(out bool hasErrors)
        {
            hasErrors = false;
            int itemsCount = 0;
            // The capacity estimate is the total text length plus one separator per row, which is
            // at least the length of the joined result without labels.
            StringBuilder sb = new StringBuilder(Items.Sum(x => x.Text.Length + Separator.Length));
            bool mustAddSeparator = false;

            var maxFilledIndex = -1;
            for (int i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                string value = item.Text.Trim();
                if (!string.IsNullOrEmpty(value))
                {
                    maxFilledIndex = i;
                }
            }

            for (int i = 0; i <= maxFilledIndex; i++)
            {
                var item = Items[i];
                // HasErrors is read before Validate runs again below, so it reflects the check
                // made when Text was last set.
                if (item.HasErrors)
                {
                    hasErrors = true;
                }
                // Validate returns normalised text rather than the raw input. Example: in integer
                // mode " 007 " parses to 7 and is written as "7".
                string value = item.Validate().Trim();
                if (!AllowEmptyItems && String.IsNullOrEmpty(value))
                {
                    continue;
                }
                if (mustAddSeparator)
                {
                    sb.Append(Separator);
                }
                if (!String.IsNullOrEmpty(IncludeLabel))
                {
                    sb.Append(item.Label);
                    sb.Append(IncludeLabel);
                }
                sb.Append(value);

                if (!String.IsNullOrEmpty(value))
                {
                    itemsCount++;
                }

                mustAddSeparator = true;
            }
            // The minimum applies only once at least one value is filled, so an empty list is not
            // marked as an error here. Example: MinItems 2 with one filled row sets hasErrors.
            if (itemsCount > 0 && itemsCount < MinItems)
            {
                hasErrors = true;
            }

            // When nothing was written, the result is null rather than an empty string.
            if (sb.Length == 0)
            {
                return null;
            }
            else
            {
                return sb.ToString();
            }
        }

        /// <summary>
        /// Yields rows lazily, one for each separator-delimited piece. Because the loop runs while
        /// currentIndex is at most value.Length, "a,b," yields "a", "b" and a final empty row,
        /// while "a,b" yields only two rows.
        /// </summary>
        private IEnumerable<Item> Split(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                yield break;
            }
            // The separator is trimmed so spacing around it does not matter. If it is only
            // whitespace, such as " ", it is used unchanged so the split word is never empty.
            string splitWord = separator.Trim();
            if (splitWord.Length == 0)
            {
                splitWord = separator;
            }
            // A null IncludeLabel turns off label splitting. A whitespace-only IncludeLabel
            // becomes a single space, so the label ends at the first space.
            string splitLabel = IncludeLabel?.Trim();
            if (splitLabel == string.Empty)
            {
                splitLabel = " ";
            }
            int currentIndex = 0;
            while (currentIndex <= value.Length)
            {
                int splitPoint = value.IndexOf(splitWord, currentIndex);
                if (splitPoint == -1)
                {
                    splitPoint = value.Length;
                }
                string text = value.Substring(currentIndex, splitPoint - currentIndex)?.Trim() ?? string.Empty;
                string label = null;
                if (splitLabel != null)
                {
                    int labelSplitPoint = text.IndexOf(splitLabel);
                    // A marker at position 0 is not treated as a label. Example: with IncludeLabel
                    // ": ", the piece "#1: x" gives label "#1" and text "x".
                    if (labelSplitPoint > 0)
                    {
                        label = text.Substring(0, labelSplitPoint);
                        text = text.Substring(labelSplitPoint + splitLabel.Length).Trim();
                    }
                }
                var item = new Item(this)
                {
                    Text = text,
                    Label = label,
                };
                yield return item;
                // Moves past the split word. After the last piece this goes beyond value.Length
                // and ends the loop.
                currentIndex = splitPoint + splitWord.Length;
                label = null;
            }
        }

        /// <summary>
        /// Setting Items to null unhooks the collection handler and raises the Items change.
        /// ItemsCount keeps its last value, because the handler is not called for a null
        /// collection.
        /// </summary>
        public void Dispose()
        {
            Items = null;
        }

        /// <summary>
        /// One row of the list. It keeps its raw text, the typed result of the last check, and a
        /// reference to its owner for the settings and the count refresh.
        /// </summary>
        public class Item : BaseModel
        {

            private string text;
            private decimal? decimalValue;
            private long? intValue;
            private DateTime? dateValue;
            private string label;
            private bool isFocused;

            /// <summary>
            /// When owner is null, Validate skips every parse and range check and makes no
            /// callback.
            /// </summary>
            private readonly StringListOfViewModel owner;

            public string Text
            {
                get => text;
                set
                {
                    if (text != value)
                    {
                        RaisePropertyChanging(nameof(Text));
                        text = value;
                        // Validation runs before PropertyChanged, so listeners that react to Text
                        // already see the new typed values and errors. Its normalised return value
                        // is not written back to Text here.
                        Validate();
                        RaisePropertyChanged(nameof(Text));
                    }
                }
            }
            public decimal? DecimalValue
            {
                get => decimalValue;
                set
                {
                    if (decimalValue != value)
                    {
                        RaisePropertyChanging(nameof(DecimalValue));
                        decimalValue = value;
                        RaisePropertyChanged(nameof(DecimalValue));
                    }
                }
            }
            public long? IntValue
            {
                get => intValue;
                set
                {
                    if (intValue != value)
                    {
                        RaisePropertyChanging(nameof(IntValue));
                        intValue = value;
                        RaisePropertyChanged(nameof(IntValue));
                    }
                }
            }
            public DateTime? DateValue
            {
                get => dateValue;
                set
                {
                    if (dateValue != value)
                    {
                        RaisePropertyChanging(nameof(DateValue));
                        dateValue = value;
                        RaisePropertyChanged(nameof(DateValue));
                    }
                }
            }
            public string Label
            {
                get => label;
                set
                {
                    if (label != value)
                    {
                        RaisePropertyChanging(nameof(Label));
                        label = value;
                        RaisePropertyChanged(nameof(Label));
                    }
                }
            }
            public bool IsFocused
            {
                get => isFocused;
                set
                {
                    if (isFocused != value)
                    {
                        RaisePropertyChanging(nameof(IsFocused));
                        isFocused = value;
                        RaisePropertyChanged(nameof(IsFocused));
                    }
                }
            }

            public Item(StringListOfViewModel owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Clears the previous Text error, parses the trimmed text in the first active mode,
            /// range-checks decimals and integers against the owner's limits, and stores the typed
            /// results. Empty or whitespace text produces no error and null typed values. The
            /// return value is the normalised text, or Text itself when nothing parsed.
            /// </summary>
            public string Validate()
            {
                RemoveError(nameof(Text));
                long? intVal = null;
                decimal? decimalVal = null;
                DateTime? dateVal = null;
                string ret = Text;
                string textToVal = Text?.Trim() ?? string.Empty;

                if (owner != null && !String.IsNullOrEmpty(textToVal))
                {
                    if (owner.ValidateAsInteger)
                    {
                        long in64;
                        // Integer style allows surrounding whitespace and a leading sign. Example:
                        // " +42 " becomes 42 and returns "42".
                        if (long.TryParse(textToVal, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out in64))
                        {
                            intVal = in64;
                            ret = in64.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            AddError(nameof(Text), "Invalid value");
                        }
                    }
                    else if (owner.ValidateAsDecimal)
                    {
                        decimal dec;
                        // Float style accepts a decimal point and an exponent but not thousands
                        // separators. Example: "1e3" parses to 1000.
                        if (decimal.TryParse(textToVal, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dec))
                        {
                            decimalVal = dec;
                            ret = dec.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            AddError(nameof(Text), "Invalid value");
                        }
                    }
                    else if (owner.ValidateAsDate)
                    {
                        // Day-first fallback formats are preferred when 'D' comes before 'M' in
                        // the format string, which includes the case where there is no 'D' at all.
                        // When an input fits several formats, the order of the array decides how
                        // it is read.
                        bool dmy = owner.RegularExpresion.ToUpper().IndexOf('D') < owner.RegularExpresion.ToUpper().IndexOf('M');
                        string[] parserformat = null;
                        if (dmy)
                        {
                            parserformat = new[] { owner.RegularExpresion, "d/M/yyyy", "d-M-yyyy", "M/d/yyyy", "M-d-yyyy", "d/M", "d-M", "M/d", "M-d", "yyyy/M/d", "yyyy-M-d" };
                        }
                        else
                        {
                            parserformat = new[] { owner.RegularExpresion, "M/d/yyyy", "M-d-yyyy", "d/M/yyyy", "d-M-yyyy", "M/d", "M-d", "d/M", "d-M", "yyyy/M/d", "yyyy-M-d" };
                        }
                        if (DateTime.TryParseExact(textToVal, parserformat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var res))
                        {
                            dateVal = res;
                            // A parsed date is written back in the owner's format, so GetValue
                            // always outputs one layout whichever fallback format matched.
                            ret = res.ToString(owner.RegularExpresion, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            AddError(nameof(Text), "Invalid value");
                        }
                    }
                    else if (owner.ValidateAsString)
                    {
                        // Text containing any non-space character of the separator or label marker
                        // is rejected, since Split would cut such a value apart when the joined
                        // string is parsed again. Example: with separator ", " any comma is
                        // refused.
                        if (textToVal.IndexOfAny(EnumerateValidateAsStringInvalidChars().ToArray()) == -1)
                        {
                            // The trimmed text is written to the field directly, so the Text
                            // setter does not run again and no change is raised for it.
                            text = textToVal?.Trim();
                            ret = textToVal?.Trim();
                        }
                        else
                        {
                            AddError(nameof(Text), "Invalid value");
                        }
                    }

                    {
                        // Out-of-range values get an error and a null typed value, so
                        // OnAfterValidateItem does not count them. Dates and strings are not
                        // range-checked.
                        if (decimalVal.HasValue)
                        {
                            if (decimalVal < owner.MinValue)
                            {
                                decimalVal = null;
                                AddError(nameof(Text), $"Too low, Min: {owner.MinValue:G}");
                            }
                            else if (decimalVal > owner.MaxValue)
                            {
                                decimalVal = null;
                                AddError(nameof(Text), $"Too high, Max: {owner.MaxValue:G}");
                            }
                        }

                        if (intVal.HasValue)
                        {
                            // The integer is compared through decimal, so the same MinValue and
                            // MaxValue limits apply in both modes.
                            if ((decimal?)intVal < owner.MinValue)
                            {
                                intVal = null;
                                AddError(nameof(Text), $"Too low, Min: {owner.MinValue:G}");
                            }
                            else if ((decimal?)intVal > owner.MaxValue)
                            {
                                intVal = null;
                                AddError(nameof(Text), $"Too high, Max: {owner.MaxValue:G}");
                            }
                        }
                    }
                }
                // Typed values are stored only after the range checks. The owner is then called so
                // ItemsCount reflects this row's new state.
                DecimalValue = decimalVal;
                IntValue = intVal;
                DateValue = dateVal;
                owner?.OnAfterValidateItem(this);
                return ret;
            }

            /// <summary>
            /// Yields the characters of the trimmed separator, then those of the trimmed label
            /// marker when one is set. A whitespace-only separator contributes no characters.
            /// </summary>
            private IEnumerable<char> EnumerateValidateAsStringInvalidChars()
            {
                foreach (var ch in owner.Separator.Trim())
                {
                    yield return ch;
                }
                if (!String.IsNullOrEmpty(owner.IncludeLabel))
                {
                    foreach (var ch in owner.IncludeLabel.Trim())
                    {
                        yield return ch;
                    }
                }
            }
        }
    }

}
