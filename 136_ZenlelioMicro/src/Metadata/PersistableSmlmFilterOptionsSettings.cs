/*
 * Holds filter option settings that compare by content: a list of filter elements, X and Y bound
 * ranges, and a flag for using those bounds. Equality and hashing are hand-written so that the
 * list is compared as a sequence through a Nito comparer rather than by reference. GetClone gives
 * the copy its own list and its own range instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nito.Comparers;
using Zenlelio.Micro.SharedPatterns.Collections;
using Range = Zenlelio.Micro.SharedPatterns.Range<double>;

namespace Zenlelio.Micro.Metadata
{
  public record PersistableSmlmFilterOptionsSettings
  {
    /// <summary>
    /// Built in the constructor. The record copy made by GetClone carries the same comparer
    /// instance over.
    /// </summary>
    private readonly IFullEqualityComparer<IEnumerable<SmlmPersistableFilterElement>> comparer;

    /// <summary>
    /// Compares the filter lists element by element with the comparer, then both bound ranges and
    /// UseXyFilter. The comparer field itself takes no part in equality.
    /// </summary>
    public virtual bool Equals(PersistableSmlmFilterOptionsSettings other)
    {
      // ReSharper disable once ConditionIsAlwaysTrueOrFalse
      var result = other != null && this.comparer.Equals(this.FilterElements, other.FilterElements)
                                 && this.XyFilterXBounds == other.XyFilterXBounds
                                 && this.XyFilterYBounds == other.XyFilterYBounds
                                 && this.UseXyFilter == other.UseXyFilter;
      return result;
    }

    public override int GetHashCode()
    {
      var filterListHashCode = this.comparer.GetHashCode(this.FilterElements);

      var otherHashCode = (this.XyFilterXBounds.Min, this.XyFilterXBounds.Max, this.XyFilterYBounds.Min, this.XyFilterYBounds.Max).GetHashCode();

      // Multiplies the list hash by a hash of the four bound values. UseXyFilter is left out, and
      // equal instances still hash equally.
      return filterListHashCode * otherHashCode;
    }

    /// <summary>
    /// The private init lets the constructor and the with expression in GetClone assign it, while
    /// outside code can only change the list's contents.
    /// </summary>
    public IList<SmlmPersistableFilterElement> FilterElements { get; private init; }

    public Range XyFilterXBounds { get; set; }

    public Range XyFilterYBounds { get; set; }

    public bool UseXyFilter { get; set; }

    public PersistableSmlmFilterOptionsSettings()
    {
      this.comparer = EqualityComparerBuilder
        .For<SmlmPersistableFilterElement>()
        .Default()
        .EquateSequence(true);

      this.FilterElements = new List<SmlmPersistableFilterElement>();
    }

    public PersistableSmlmFilterOptionsSettings GetClone()
    {
      return this with
      {
        FilterElements = [..this.FilterElements],
        XyFilterXBounds = new Range(this.XyFilterXBounds.Min, this.XyFilterXBounds.Max),
        XyFilterYBounds = new Range(this.XyFilterYBounds.Min, this.XyFilterYBounds.Max),
        UseXyFilter = this.UseXyFilter
      };
    }
  }

}
