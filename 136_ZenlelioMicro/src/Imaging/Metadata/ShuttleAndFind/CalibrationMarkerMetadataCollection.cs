/*
 * Ordered list of calibration markers persisted as Marker child elements, with lookup by Id and a
 * text summary. Open finds a marker by Id or creates and appends one, while Find only looks.
 * Loading replaces the contents and saving rewrites the element from scratch.
 */
using System.Collections.ObjectModel;
using System.Text;
using Zenlelio.Micro.Imaging.Resources;

namespace Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind;

public class CalibrationMarkerMetadataCollection : Collection<CalibrationMarkerMetadata>, IXPersistable
{
    private const string ElementNameMarker = "Marker";

    public CalibrationMarkerMetadataCollection Clone()
    {
        var clonedCollection = new CalibrationMarkerMetadataCollection();
        foreach (var calibrationMarker in this)
        {
            clonedCollection.Add(calibrationMarker.Clone());
        }
        return clonedCollection;
    }

    /// <summary>
    /// Returns the first marker with an exactly equal Id, or null when none matches; nothing is
    /// added.
    /// </summary>
    public CalibrationMarkerMetadata? Find(string id)
    {
        foreach (var marker in this)
        {
            if (marker.Id == id)
            {
                return marker;
            }
        }
        return null;
    }

    public void LoadFromXml(IXStorage st)
    {
        Clear();
        // Only child elements named Marker are read; other children are ignored.
        foreach (var elemStorage in st.GetElements(ElementNameMarker))
        {
            var item = new CalibrationMarkerMetadata();
            item.LoadFromXml(elemStorage);
            Add(item);
        }
    }

    /// <summary>
    /// Unlike Find, a missing Id adds a new marker with that Id and zero positions, so repeated
    /// calls with the same Id return the same object.
    /// </summary>
    public CalibrationMarkerMetadata Open(string id)
    {
        CalibrationMarkerMetadata? calibrationMarker;
        foreach (var marker in this)
        {
            if (marker.Id == id)
            {
                calibrationMarker = marker;
                return calibrationMarker;
            }
        }
        calibrationMarker = new CalibrationMarkerMetadata();
        calibrationMarker.Id = id;
        Add(calibrationMarker);
        return calibrationMarker;
    }

    public void SaveToXml(IXStorage st)
    {
        // Clears existing children first, so markers removed from the list do not linger in the
        // saved element.
        st.RemoveNodes();
        foreach (var item in this)
        {
            st.SaveAddElementData(ElementNameMarker, item);
        }
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        foreach (var item in this)
        {
            // A newline goes only between entries, so there is no trailing newline and an empty
            // collection yields an empty string.
            if (sb.Length > 0)
            {
                sb.Append('\n');
            }
            sb.Append(ResourceStrings.CalibrationMarkerMetadataCollection_Marker);
            // IndexOf is 0-based, so the first marker is numbered 1; the resource text is followed
            // by, for example, " 1: 12.50 µm, 3.00 µm".
            sb.Append($" {IndexOf(item) + 1}: {item.StageXPosition:N2} µm, {item.StageYPosition:N2} µm");
        }
        return sb.ToString();
    }
}
