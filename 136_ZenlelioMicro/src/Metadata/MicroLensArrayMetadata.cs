using System;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Specifies information about a micro lens array.
/// </summary>
public class MicroLensArrayMetadata : MetadataStore
{
    /// <summary>
    /// Element names used in the XML; changing one breaks loading files saved with the old name.
    /// </summary>
    static class Keys
    {
        public const string CameraPixelSize = nameof(CameraPixelSize);
        public const string CameraSensorSizeInPixel = nameof(CameraSensorSizeInPixel);
        public const string Dispersion = nameof(Dispersion);
        public const string MicroLenses = nameof(MicroLenses);
    }

    MlaDispersion? dispersion;
    CameraPixelSizeMetadata? cameraPixelSize;
    CameraSensorSizeInPixelMetadata? cameraSensorSizeInPixel;
    MicroLensMetadataCollection? microLensesCollection;

    /// <summary>
    /// Gets or sets the camera pixel size.
    /// </summary>
    public CameraPixelSizeMetadata CameraPixelSize
    {
        // Created on first read, so merely reading this property makes it non-null and causes it
        // to be saved.
        get => cameraPixelSize ?? (cameraPixelSize = new CameraPixelSizeMetadata());
        set => cameraPixelSize = value;
    }

    /// <summary>
    /// Gets or sets the MLA camera sensor size in pixels.
    /// </summary>
    public CameraSensorSizeInPixelMetadata CameraSensorSizeInPixel
    {
        get => cameraSensorSizeInPixel ?? (cameraSensorSizeInPixel = new CameraSensorSizeInPixelMetadata());
        set => cameraSensorSizeInPixel = value;
    }

    /// <summary>
    /// Gets or sets the pitch.
    /// </summary>
    /// <value>
    /// The pitch.
    /// </value>
    public double Pitch
    {
        // Unset numeric values here read as 0, not NaN, so zero cannot be told apart from missing.
        get => GetValue(nameof(Pitch), 0d);
        set => SetValue(nameof(Pitch), value);
    }

    /// <summary>
    /// Gets or sets the mean focal length.
    /// </summary>
    /// <value>
    /// The mean focal length.
    /// </value>
    public double MeanFocalLength
    {
        get => GetValue(nameof(MeanFocalLength), 0d);
        set => SetValue(nameof(MeanFocalLength), value);
    }

    /// <summary>
    /// Gets or sets the aperture magnification.
    /// </summary>
    /// <value>
    /// The aperture magnification.
    /// </value>
    public double ApertureMagnification
    {
        get => GetValue(nameof(ApertureMagnification), 0d);
        set => SetValue(nameof(ApertureMagnification), value);
    }

    /// <summary>
    /// Gets or sets the dark offset.
    /// </summary>
    /// <value>
    /// The dark offset.
    /// </value>
    public int DarkOffset
    {
        get => GetValue(nameof(DarkOffset), 0);
        set => SetValue(nameof(DarkOffset), value);
    }

    /// <summary>
    /// Gets or sets the rotation.
    /// </summary>
    /// <value>
    /// The rotation.
    /// </value>
    public double Rotation
    {
        get => GetValue(nameof(Rotation), 0d);
        set => SetValue(nameof(Rotation), value);
    }

    /// <summary>
    /// Gets the MLA dispersion.
    /// </summary>
    public MlaDispersion Dispersion => dispersion ?? (dispersion = new MlaDispersion());

    /// <summary>
    /// Gets the micro lenses.
    /// </summary>
    public MicroLensMetadataCollection MicroLenses => microLensesCollection ?? (microLensesCollection = new MicroLensMetadataCollection());

    /// <summary>
    /// Gets a value indicating whether this instance has micro lenses.
    /// </summary>
    public bool HasMicroLenses => microLensesCollection is { Count: > 0 };

    /// <summary>
    /// Gets a value indicating whether this instance has dispersion.
    /// </summary>
    public bool HasDispersion => dispersion is not null;

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>Deep copy of this instance.</returns>
    public new MicroLensArrayMetadata Clone()
    {
        var clone = new MicroLensArrayMetadata();
        AddClonedItems(clone);
        return clone;
    }

    /// <summary>
    /// Called by <see cref="MetadataStore.SaveToXmlCore"/> to save the data to the XML storage element.
    /// Derived class should pass on this call to their base class.
    /// </summary>
    /// <param name="storage">The XML storage element to which to save the data.</param>
    /// <exception cref="ArgumentNullException"><paramref name="storage"/> is <see langword="null"/>.</exception>
    protected override void SaveToXmlCore(IXStorage storage)
    {
        base.SaveToXmlCore(storage);
        // Each child is written only if it exists; dispersion counts once accessed, while an empty
        // lens collection is never written.
        if (HasDispersion)
        {
            storage.SaveElementData(Keys.Dispersion, Dispersion);
        }

        if (HasMicroLenses)
        {
            storage.SaveElementData(Keys.MicroLenses, MicroLenses);
        }

        // The fields are tested directly so saving does not create default objects and write empty
        // elements.
        if (cameraPixelSize is not null)
        {
            storage.SaveElementData(Keys.CameraPixelSize, cameraPixelSize);
        }

        if (cameraSensorSizeInPixel is not null)
        {
            storage.SaveElementData(Keys.CameraSensorSizeInPixel, cameraSensorSizeInPixel);
        }
    }

    /// <summary>
    /// Performs a deep copy.
    /// </summary>
    /// <param name="store">The destination store.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        // A destination of another type receives only the base items.
        if (store is not MicroLensArrayMetadata clone)
        {
            return;
        }

        if (HasDispersion)
        {
            // Each child gets its own copy, so editing the clone leaves this instance untouched.
            clone.dispersion = Dispersion.Clone();
        }

        if (HasMicroLenses)
        {
            // The null-forgiving operator is valid because HasMicroLenses only passes with a
            // non-null field.
            clone.microLensesCollection = microLensesCollection!.Clone();
        }

        if (cameraPixelSize is not null)
        {
            clone.cameraPixelSize = cameraPixelSize.Clone();
        }

        if (cameraSensorSizeInPixel is not null)
        {
            clone.cameraSensorSizeInPixel = cameraSensorSizeInPixel.Clone();
        }
    }

    /// <summary>
    /// Overridden by access to the the XML storage. When overridden, a derived class should call at least one
    /// of the 'storage' methods to deserialize the data. If the overridden returns <see langword="false"/>
    /// the 'LoadFrom' methods will throw an <see cref="InvalidOperationException"/>.
    /// </summary>
    /// <param name="storage">The XML storage element.</param>
    /// <returns><see langword="false"/> to indicate that the 'storage' object was not recognized.</returns>
    protected override bool LoadSingleElement(IXStorage storage)
    {
        // Elements the base recognises are handled there first; only the rest reach the switch.
        if (base.LoadSingleElement(storage))
        {
            return true;
        }

        var isRecognized = true;
        switch (storage.Name)
        {
            case Keys.Dispersion:
                // The property getters create the target objects, so loading an element brings its
                // child into existence.
                storage.LoadElementData(Dispersion);
                break;

            case Keys.MicroLenses:
                storage.LoadElementData(MicroLenses);
                break;

            case Keys.CameraPixelSize:
                storage.LoadElementData(CameraPixelSize);
                break;

            case Keys.CameraSensorSizeInPixel:
                storage.LoadElementData(CameraSensorSizeInPixel);
                break;

            default:
                // Returning false for an unknown element makes the load methods throw
                // InvalidOperationException, per the summary.
                isRecognized = false;
                break;
        }

        return isRecognized;
    }

    /// <summary>
    /// Clears the store.
    /// </summary>
    protected override void ClearCore()
    {
        base.ClearCore();
        // Children go back to null, not emptied, so they are neither saved nor counted by the Has
        // checks until touched again.
        cameraPixelSize = null;
        cameraSensorSizeInPixel = null;
        dispersion = null;
        microLensesCollection = null;
    }

    /// <summary>
    /// Holds information about the dispersion within the micro lens array (modelled as linear relationship)
    /// </summary>
    public class MlaDispersion : MetadataStore
    {
        /// <summary>
        /// Gets or sets the B1.
        /// </summary>
        /// <value>
        /// The B1.
        /// </value>
        public double B1
        {
            get => GetValue(nameof(B1), 0d);
            set => SetValue(nameof(B1), value);
        }

        /// <summary>
        /// Gets or sets the B2.
        /// </summary>
        /// <value>
        /// The B2.
        /// </value>
        public double B2
        {
            get => GetValue(nameof(B2), 0d);
            set => SetValue(nameof(B2), value);
        }

        /// <summary>
        /// Gets or sets the B3.
        /// </summary>
        /// <value>
        /// The B3.
        /// </value>
        public double B3
        {
            get => GetValue(nameof(B3), 0d);
            set => SetValue(nameof(B3), value);
        }

        /// <summary>
        /// Gets or sets the C1.
        /// </summary>
        /// <value>
        /// The C1.
        /// </value>
        public double C1
        {
            get => GetValue(nameof(C1), 0d);
            set => SetValue(nameof(C1), value);
        }

        /// <summary>
        /// Gets or sets the C2.
        /// </summary>
        /// <value>
        /// The C2.
        /// </value>
        public double C2
        {
            get => GetValue(nameof(C2), 0d);
            set => SetValue(nameof(C2), value);
        }

        /// <summary>
        /// Gets or sets the C3.
        /// </summary>
        /// <value>
        /// The C3.
        /// </value>
        public double C3
        {
            get => GetValue(nameof(C3), 0d);
            set => SetValue(nameof(C3), value);
        }

        /// <summary>
        /// Gets or sets the reference wavelength in [nm] of the dispersion model.
        /// </summary>
        public double ReferenceWavelength
        {
            // Unset reads as 0, so a dispersion model without a reference wavelength yields 0 nm.
            get => GetValue(nameof(ReferenceWavelength), 0d);
            set => SetValue(nameof(ReferenceWavelength), value);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>Deep copy of this instance.</returns>
        public new MlaDispersion Clone()
        {
            var clone = new MlaDispersion();
            AddClonedItems(clone);
            return clone;
        }

        /// <summary>
        /// Performs a deep copy.
        /// </summary>
        /// <param name="store">The destination store.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            // The explicit copies below repeat what the base store already copies; they keep the
            // clone consistent either way.
            base.AddClonedItems(store);
            if (store is not MlaDispersion clone)
            {
                return;
            }

            // Reading each getter then setting it also writes defaults, so the clone stores all
            // seven values even where the source had none.
            clone.B1 = B1;
            clone.B2 = B2;
            clone.B3 = B3;
            clone.C1 = C1;
            clone.C2 = C2;
            clone.C3 = C3;
            clone.ReferenceWavelength = ReferenceWavelength;
        }
    }

    /// <summary>
    /// Holds information about a micro lens within the micro lens array.
    /// </summary>
    public class MicroLensMetadata : MetadataStore
    {
        /// <summary>
        /// Gets or sets the offset x.
        /// </summary>
        /// <value>
        /// The offset x.
        /// </value>
        public double OffsetX
        {
            get => GetValue(nameof(OffsetX), 0d);
            set => SetValue(nameof(OffsetX), value);
        }

        /// <summary>
        /// Gets or sets the offset y.
        /// </summary>
        /// <value>
        /// The offset y.
        /// </value>
        public double OffsetY
        {
            get => GetValue(nameof(OffsetY), 0d);
            set => SetValue(nameof(OffsetY), value);
        }

        /// <summary>
        /// Gets or sets the defocus.
        /// </summary>
        /// <value>
        /// The defocus.
        /// </value>
        public double Defocus
        {
            get => GetValue(nameof(Defocus), 0d);
            set => SetValue(nameof(Defocus), value);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>Deep copy of this instance.</returns>
        public new MicroLensMetadata Clone()
        {
            // No override of AddClonedItems: the base copy alone carries the offsets and defocus.
            var clone = new MicroLensMetadata();
            AddClonedItems(clone);
            return clone;
        }
    }
}
