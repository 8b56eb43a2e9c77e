using System.Collections.Generic;

namespace Zenlelio.Micro
{
    /// <summary>Describes the parameters of an object: a group of named values under a title, for reports.</summary>
    public class ParameterDescription
    {
        public ParameterDescription(string groupId, string title, ParameterDescriptionItems items)
        {
            GroupId = groupId;
            Title = title;
            Items = items;
        }

        public string GroupId { get; }

        public string Title { get; }

        public ParameterDescriptionItems Items { get; }
    }

    /// <summary>The named values of a <see cref="ParameterDescription"/>.</summary>
    public class ParameterDescriptionItems : List<ParameterDescriptionItem>
    {
        public ParameterDescriptionItems(string title)
        {
            Title = title;
        }

        public string Title { get; }
    }

    /// <summary>One named value.</summary>
    public class ParameterDescriptionItem
    {
        public ParameterDescriptionItem(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}
