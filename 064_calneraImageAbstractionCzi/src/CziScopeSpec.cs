/*
 * Converts between generic stack scope descriptions and CZI scope specs, which pair pixel bounds
 * with an extra-dimension index and a per-channel pixel type function, and reads and writes
 * time-axis metadata through CziTimeInfo. ConvertStackDescription validates the whole stack, then
 * maps each scope by its list position. ToScopeDescription goes the other way and computes the
 * scope name from the dimension index. Where timestamps are absent, CziTimeInfo falls back to the
 * document creation date, to t seconds, or to one second per frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace calnera.ImageAbstraction.Czi;

/// <summary>
/// PixelTypeForChannel maps a channel index to its pixel type; specs built from descriptions ignore
/// the index and return one type.
/// </summary>
public sealed record CziScopeSpec(
    PixelBounds Bounds,
    Image5dDimensions ScopeIndex,
    Func<int, PixelType> PixelTypeForChannel)
{
    /// <summary>
    /// Wraps a single pixel type in a function that returns it for every channel.
    /// </summary>
    public CziScopeSpec(PixelBounds Bounds, Image5dDimensions ScopeIndex, PixelType PixelType)
        : this(Bounds, ScopeIndex, _ => PixelType)
    {
    }

    public static CziScopeSpec[] ConvertStackDescription(StackDescription stackDescription)
    {
        ArgumentNullException.ThrowIfNull(stackDescription);

        // The whole stack is checked before any scope is converted, so a mixed stack throws with
        // no partial result; an empty stack passes and yields an empty array.
        Validate(stackDescription);

        // The method group binds to the indexed Select overload, so each scope's list position
        // arrives as scopeIndex.
        return stackDescription.Scopes.Select(FromScopeDescription).ToArray();
    }

    public ScopeDescription ToScopeDescription()
    {
        // Id stays null since CZI scopes take no IDs; the pixel type is that of channel Bounds.C.
        return new ScopeDescription
        {
            Id = null,
            Bounds = new Rectangle
            {
                X = Bounds.X,
                Y = Bounds.Y,
                Width = Bounds.SizeX,
                Height = Bounds.SizeY,
            },
            Channels = Bounds.SizeC,
            Planes = Bounds.SizeZ,
            Frames = Bounds.SizeT,
            PixelType = PixelTypeForChannel(Bounds.C),
            Name = CziImage5DName.ComputeName(ScopeIndex),
        };
    }

    public static CziScopeSpec FromScopeDescription(ScopeDescription scopeDescription, int scopeIndex)
    {
        if (scopeDescription.Id is not null)
        {
            throw new ArgumentException("You cannot set Scope IDs for CZI images.",
                nameof(scopeDescription));
        }

        Image5dDimensions dims;
        try
        {
            // An unnamed scope sets only Scene, so the third scope becomes Scene 2 with other
            // dimensions 0; a named one is parsed, and its FormatException is rethrown as
            // ArgumentException.
            dims = scopeDescription.Name is null
                ? new Image5dDimensions { Scene = scopeIndex }
                : CziImage5DName.ParseName(scopeDescription.Name);
        }
        catch (FormatException e)
        {
            throw new ArgumentException(
                $"Scope name {scopeDescription.Name} is not in a valid format for CZI images in {nameof(ScopeDescription)} at index {scopeIndex}.",
                nameof(scopeDescription), e);
        }

        // C, Z and T always start at 0; the description carries only their sizes.
        return new CziScopeSpec(
            new PixelBounds
            {
                X = scopeDescription.Bounds.X,
                Y = scopeDescription.Bounds.Y,
                SizeX = scopeDescription.Bounds.Width,
                SizeY = scopeDescription.Bounds.Height,
                C = 0,
                SizeC = scopeDescription.Channels,
                Z = 0,
                SizeZ = scopeDescription.Planes,
                T = 0,
                SizeT = scopeDescription.Frames,
            },
            dims,
            _ => scopeDescription.PixelType);
    }

    private static void Validate(StackDescription stackDescription)
    {
        // Named and unnamed scopes cannot mix: with 3 scopes, 0 or 3 names pass, 1 or 2 throw.
        var namedCount = stackDescription.Scopes.Count(s => s.Name is not null);
        if (namedCount > 0 && namedCount < stackDescription.Scopes.Count)
        {
            throw new ArgumentException(
                "Either all or no scope descriptions must have a Name for CZI.",
                nameof(stackDescription));
        }

        // Distinct pixel types are collected; more than one throws and lists them in the message.
        var pixelTypes = new HashSet<PixelType>(stackDescription.Scopes.Select(s => s.PixelType));
        if (pixelTypes.Count > 1)
        {
            var pixelTypeList = string.Join(", ", pixelTypes);
            throw new ArgumentException(
                "All scope descriptions must have the same PixelType for CZI [" + pixelTypeList + "] ",
                nameof(stackDescription));
        }
    }
}

internal readonly ref struct CziTimeInfo(ImageMetadataStore Metadata, int T, int SizeT)
{
    /// <summary>
    /// Last index of the time range, e.g. T = 2 and SizeT = 4 gives 5.
    /// </summary>
    private int MaxT => T + SizeT - 1;

    public DateTime GetStartTime()
    {
        var startTime = GetTimeDimensionMetadataOrNull()?.StartTime ??
                        Metadata.Information.Document.CreationDate;

        // Without T metadata the document creation date is used, and any value earlier than the
        // fixed floor is raised to that floor.
        return startTime < new DateTime(1900, 1, 1) ? new DateTime(1900, 1, 1) : startTime;
    }

    public void SetStartTime(DateTime dateTime)
    {
        var tMetadata = GetTimeDimensionMetadataOrNull();
        // Without T metadata the call does nothing.
        if (tMetadata is not null)
        {
            tMetadata.StartTime = dateTime;
            tMetadata.SetModified();
        }
    }

    public TimeSpan GetTime(int t)
    {
        var timestamp = GetTimeDimensionMetadataOrNull()?.GetTimestamp(t) ?? double.NaN;

        // NaN marks a missing timestamp; the index is then used as seconds, so t = 3 gives 3 s.
        return TimeSpan.FromSeconds(double.IsNaN(timestamp) ? t : timestamp);
    }

    public void SetTime(int t, TimeSpan timespan)
    {
        // t must lie within T..MaxT.
        ArgumentOutOfRangeException.ThrowIfLessThan(t, T, nameof(t));
        ArgumentOutOfRangeException.ThrowIfGreaterThan(t, MaxT, nameof(t));

        var timepointInfo = GetOrCreateTimeDimensionMetadata();

        // If changing the start time, just change the value in DimensionT object
        if (t == 0)
        {
            // Index 0 shifts the start time by the span instead of storing a timestamp.
            SetStartTime(timepointInfo.StartTime + timespan);
            return;
        }

        // The whole timestamp list is rebuilt and replaced, with only index t changed.
        timepointInfo.SetTimestampsAsBinaryList(new BinaryDataCollection(),
            BuildNewTimePointList(t, timespan, timepointInfo));
        timepointInfo.SetModified();
    }

    public TimeSpan GetEquidistantTime()
    {
        var timepointInfo = GetTimeDimensionMetadataOrNull();

        if (timepointInfo is null)
        {
            return TimeSpan.FromSeconds(1);
        }

        var startTime = timepointInfo.GetTimestamp(0);
        // Average step between first and last timestamp: SizeT = 5 with 0 and 8 gives 8 / 4 = 2 s;
        // the divisor is at least 1, so SizeT = 1 gives 0 s, and a NaN result falls back to one
        // second.
        var seconds = (timepointInfo.GetTimestamp(SizeT - 1) - startTime) / Math.Max(1, SizeT - 1);
        return double.IsNaN(seconds) ? TimeSpan.FromSeconds(1) : TimeSpan.FromSeconds(seconds);
    }

    public void SetEquidistantTime(TimeSpan duration)
    {
        var timepointInfo = GetOrCreateTimeDimensionMetadata();
        // Replaces positions with an evenly spaced list starting at the current first timestamp.
        timepointInfo.Positions = BuildPositions(timepointInfo.GetTimestamp(0), duration);
        timepointInfo.SetModified();
    }

    private PositionDefinition BuildPositions(double start, TimeSpan duration)
    {
        var timestamps = new double[SizeT];
        // A missing first timestamp starts at 0, so SizeT = 3 and 2 s give 0, 2, 4.
        if (double.IsNaN(start))
        {
            start = 0.0;
        }

        for (var i = 0; i < SizeT; i++)
        {
            timestamps[i] = start + i * duration.TotalSeconds;
        }

        var result = new PositionDefinition();
        result.List.SetValues(timestamps);
        return result;
    }

    private double[] BuildNewTimePointList(int t, TimeSpan timespan,
        DimensionsTMetadata timepointInfo)
    {
        // Covers indexes 0..MaxT; index t gets the first timestamp plus the span, e.g. first 10 s,
        // t = 2 and 5 s store 15, and all other indexes keep their stored values.
        var timepoints = new double[MaxT + 1];
        var start = timepointInfo.GetTimestamp(0);

        for (var j = 0; j < t; j++)
        {
            timepoints[j] = timepointInfo.GetTimestamp(j);
        }

        timepoints[t] = start + timespan.TotalSeconds;

        for (var j = t + 1; j <= MaxT; j++)
        {
            timepoints[j] = timepointInfo.GetTimestamp(j);
        }

        return timepoints;
    }

    // Since CZI may dynamically create metadata that is not present, we need to handle cases where it is null.
    // The standard accessors fail.
    private DimensionsMetadata? GetDimensionsMetadataOrNull()
    {
        return NullableMetadata.TryGetDimensions(
            NullableMetadata.TryGetImage(Metadata.Information));
    }

    private DimensionsTMetadata? GetTimeDimensionMetadataOrNull()
    {
        var dims = GetDimensionsMetadataOrNull();
        // Null when any link of the dimensions chain is missing or it has no T entry.
        if (dims?.HasT != true)
        {
            return null;
        }

        return dims.T;
    }

    private DimensionsTMetadata GetOrCreateTimeDimensionMetadata()
    {
        // Uses the standard accessor chain, not the null-tolerant helpers used for reading.
        return Metadata.Information.Image.Dimensions.T;
    }
}
