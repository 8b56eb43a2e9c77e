using System.Collections.ObjectModel;

namespace Zenlelio.Micro
{
    /// <summary>
    /// One entry of a selection list: a value and its text. A text of the form "@Key|Text" names
    /// its localization key before the bar.
    /// </summary>
    public class MetadataListItem
    {
        public MetadataListItem(object value, string text, string textKey = null, object displayValue = null, string unitType = null)
        {
            Value = value;
            RawText = text;
            TextKey = textKey;
            DisplayValue = displayValue;
            UnitType = unitType;
        }

        public object Value { get; }

        /// <summary>The text as given, with its key part.</summary>
        public string RawText { get; }

        public string TextKey { get; }

        public object DisplayValue { get; }

        public string UnitType { get; }

        /// <summary>The shown text: the part after the bar of "@Key|Text", else the whole text.</summary>
        public string Text
        {
            get
            {
                if (RawText == null)
                {
                    return null;
                }

                int bar = RawText.IndexOf('|');
                return bar >= 0 ? RawText.Substring(bar + 1) : RawText;
            }
        }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>A list of <see cref="MetadataListItem"/>s.</summary>
    public class MetadataListItemCollection : ObservableCollection<MetadataListItem>
    {
        public MetadataListItemCollection()
        {
        }

        /// <summary>Builds the list from pairs of value and text.</summary>
        public MetadataListItemCollection(params object[] valuesAndTexts)
        {
            for (int i = 0; i + 1 < valuesAndTexts.Length; i += 2)
            {
                Add(new MetadataListItem(valuesAndTexts[i], valuesAndTexts[i + 1] as string));
            }
        }

        /// <summary>The first item of the value, or null.</summary>
        public MetadataListItem GetAtValue(object value)
        {
            foreach (MetadataListItem item in this)
            {
                if (Equals(item.Value, value))
                {
                    return item;
                }
            }

            return null;
        }
    }
}
