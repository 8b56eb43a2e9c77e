/*
 * Converts deserialized column definitions into typed aggregation column objects through a lazy
 * iterator, so nothing runs until the result is enumerated. Each definition is dispatched on its
 * column type to a feature, count, metadata or calculation column. Entries that are null or lack a
 * field their type needs are dropped silently instead of raising an error. The output can
 * therefore be shorter than the input, and a null input yields an empty sequence.
 */
namespace calnera.objectstore.features.aggregation.json;

public static class ColumnDefinitionConverter
{
    public static IEnumerable<AggregationDataColumn> ToAggregationDataColumns(this IEnumerable<ColumnDefinition>? columnDefinitions)
    {
        if (columnDefinitions is null)
        {
            yield break;
        }

        // Inside the switch, continue skips this definition and moves to the next one, while break
        // only leaves the switch after a column has been yielded.
        foreach (var column in columnDefinitions)
        {
            if (column == null!)
            {
                continue;
            }

            switch (column.Type)
            {
                case ColumnType.ObjectFeature:
                    {
                        // A feature column needs a name, a feature identifier and a feature value,
                        // and missing any of them drops the column.
                        if (column.Name == null || column.FeatureId == null || column.FeatureValue == null)
                        {
                            continue;
                        }

                        // Aggregation has to be checked too, because its nullable value is
                        // unwrapped with .Value below, which throws on null.
                        if (column.Aggregation is null)
                        {
                            continue;
                        }

                        // Feature and count columns are both tied to an object tag, so a missing
                        // tag or tag name drops the column.
                        if (column.Tag?.Name is null)
                        {
                            continue;
                        }

                        // A missing unit falls back to unitless, while range and gradient are
                        // passed through and may be null.
                        yield return new AggregationFeatureColumn
                        {
                            Name = column.Name,
                            Feature = new()
                            {
                                Identifier = column.FeatureId,
                                Value = column.FeatureValue
                            },
                            Method = column.Aggregation.Value,
                            FeatureMeasureInfo = column.FeatureUnit ?? calnera.units.KnownMeasureInfos.Unitless,
                            TagName = column.Tag.Name,
                            GradientRange = column.Range,
                            Gradient = column.Gradient,
                        };

                        break;
                    }

                // A count column ignores any feature identifier, aggregation or unit in the
                // definition and always uses the count method.
                case ColumnType.ObjectCount:
                    {
                        if (column.Name == null)
                        {
                            continue;
                        }

                        if (column.Tag?.Name is null)
                        {
                            continue;
                        }

                        // To count objects, we use "id" / "Id" feature
                        yield return new AggregationCountColumn
                        {
                            Name = column.Name,
                            Feature = new()
                            {
                                Identifier = "id",
                                Value = "Id"
                            },
                            Method = AggregationValue.Count,
                            FeatureMeasureInfo = calnera.units.KnownMeasureInfos.Unitless,
                            TagName = column.Tag.Name,
                            GradientRange = column.Range,
                            Gradient = column.Gradient,
                        };

                        break;
                    }

                // Metadata columns carry only a name and a key, so tag, range and gradient are not
                // transferred.
                case ColumnType.Metadata:
                    {
                        if (column.Name == null || column.Key == null)
                        {
                            continue;
                        }

                        yield return new AggregationMetadataColumn
                        {
                            Name = column.Name,
                            MetadataKey = column.Key ?? ""
                        };

                        break;
                    }
                // Calculation columns need a name, a formula and both parent column names, and
                // otherwise nothing is yielded for this definition.
                case ColumnType.Calculation:
                    {
                        if (column.Name is not null)
                        {
                            if (column.Formula is not null && column.ColumnA is not null && column.ColumnB is not null)
                            {
                                yield return new AggregationCalculationColumn
                                {
                                    Name = column.Name,
                                    Formula = column.Formula.Value,
                                    ColumnA = column.ColumnA,
                                    ColumnB = column.ColumnB,
                                    GradientRange = column.Range,
                                    Gradient = column.Gradient,
                                };
                            }
                        }
                        break;
                    }
                // Column types outside the four handled cases produce no output.
                default:
                    break;
            }
        }
    }
}
