/*
 * Declares a registry of data transformation descriptors, looked up by id or by category. It also
 * declares providers that are handed the registry so they can add their own descriptors, plus two
 * enums naming what a transformation's properties depend on and what they influence.
 */
using System;
using System.Collections.Generic;

using BrowserControls;

using calnera.data.transformation.geometry;
using calnera.ImageAbstraction;

namespace calnera.data.transformation
{
    public interface DataTransformationRegistry
    {
        DataTransformationDescriptor getTransformation(string id);

        ICollection<DataTransformationDescriptor> getAllTransformations();

        ICollection<string> getTransformationCategories();

        ICollection<DataTransformationDescriptor> getTransformationsForCategory(string category);

        /// <summary>
        /// Reports success as a bool, so callers can see when a descriptor was not taken.
        /// </summary>
        bool registerDataTransformation(DataTransformationDescriptor dataTransformationDescriptor);
    }

    public interface IDataTransformationProvider
    {
        /// <summary>
        /// A provider receives the registry itself and adds its descriptors through it.
        /// </summary>
        void registerDataTransformation(DataTransformationRegistry registry);
    }

    public enum PropertyDependency
    {
        Document,
        Scope,
        Range,
        Channels,
        Annotations,
        // The names older descriptors use; PropertyDependencySet counts each as the dependency
        // above that it means.
        Image,
        DataSetResolution,
        RANGE,
        ZRANGE,
        ZRANGEPOS,
        ZRANGENEG,
        DataSetBounds,
        DataSetPlaneNumber,
        Track
    }

    /// <summary>
    /// Says whether a change affects a transformation's properties or its range.
    /// </summary>
    public enum PropertyInfluence
    {
        Properties,
        Range
    }
}
