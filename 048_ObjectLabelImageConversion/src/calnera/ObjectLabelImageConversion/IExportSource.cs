using System.Collections.Generic;

using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.geometry;

namespace calnera.ObjectLabelImageConversion;

/// <summary>
/// The IExportSource interface defines the requirements of a source to export images from
/// </summary>
public interface IExportSource
{
    #region Properties

    /// <summary>
    /// Gets the document of the ObjectStore
    /// </summary>
    Document? Document { get; }

    /// <summary>
    /// Gets the ObjectStoreFactory (The Place where the ObjectStore is stored)
    /// </summary>
    IObjectStoreFactory ObjectStoreFactory { get; }

    /// <summary>
    /// Gets the region of interest.
    /// </summary>
    /// <value>
    /// The region of interest.
    /// </value>
    ObjectBounds? RegionOfInterest { get; }

    /// <summary>
    /// Indicates if the source contains any images to export
    /// </summary>
    bool IsEmpty { get; }

    #endregion Properties

    /// <summary>
    /// Should be called in the beginning and is normally empty, but adapters,that keep an open connection to the object store can use this method to invoke the begin of the reading transaction.
    /// </summary>
    void InitLoadingObjects();

    /// <summary>
    /// Get the bounds of the objects that are located between the given limits.
    /// </summary>
    /// <param name="y1">lower bound of y coordinates</param>
    /// <param name="y2">upper bound of y coordinates</param>
    /// <param name="t1">lower bound of t coordinates</param>
    /// <param name="t2">upper bound of t coordinates</param>
    /// <returns>The bounds of the objects.</returns>
    ObjectBounds GetObjectBounds(int y1, int y2, int t1, int t2);

    /// <summary>
    /// Loads the labelled objects for specific t and z positions. Parameter tag will be electively filtered with any selected tag.
    /// </summary>
    /// <param name="t">specific time point</param>
    /// <param name="z">specific z position</param>
    /// <param name="bounds">a box for filtering objects that are located within the box</param>
    /// <param name="tagId">optionally tag id</param>
    /// <returns>A list of StorageObjects.</returns>
    IEnumerable<StorageObject> LoadObjects(int t, int z, Bounds2D bounds, long? tagId);

    /// <summary>
    /// Filtered method for pictures that does not matter what tag the loaded objects have
    /// </summary>
    /// <param name="t">specific time point</param>
    /// <param name="z">specific z position</param>
    /// <param name="loadBounds2D">a box for filtering objects that are located within the box</param>
    /// <returns>A list of StorageObjects.</returns>
    IEnumerable<StorageObject> LoadObjectsWithoutTag(int t, int z, Bounds2D loadBounds2D);

    /// <summary>
    /// Finishes the loading objects.
    /// </summary>
    void FinishLoadingObjects();
}
