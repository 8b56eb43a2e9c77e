/*
 * A record holding one mutable segment count, compared by value.
 */
using Nito.Comparers;
using Zenlelio.Micro.SharedPatterns.Collections;

namespace Zenlelio.Micro.Metadata;

public record PersistableSmlmDriftCorrectionSettings
{
  public int Segments { get; set; }
}
