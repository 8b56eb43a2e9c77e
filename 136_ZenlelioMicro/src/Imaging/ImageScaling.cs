/*
 * Describes how image pixels relate to real size: a pixel size plus an ordered list of named
 * components, each with a magnification factor, whose product is the total magnification. The
 * component list is copied in and out under a lock, and the product is cached until the list is
 * replaced or reloaded. State turns the whole object into XML text through SaveToXml and back
 * through LoadFromXml, and the string constructor goes through that setter.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging
{
    public class ImageScaling : IXPersistable
    {
        /// <summary>
        /// The zero size marks the pixel size as unset; it is the starting value and the fallback
        /// when a stored size cannot be read.
        /// </summary>
        public static readonly Size IllegalPixelSize = new Size(0d, 0d);
        private readonly static ILogger log = new Zenlelio.Micro.Diagnostics.Logger(typeof(ImageScaling));

        private double totalMagnification;
        /// <summary>
        /// False after the list changes, so the next TotalMagnification read recomputes the
        /// product.
        /// </summary>
        private bool validTotalMagnification;

        private Size imagePixelSize = IllegalPixelSize;
        private List<ScalingComponent> imageScalingLightPath = new List<ScalingComponent>();

        /// <summary>
        /// Guards the component list.
        /// </summary>
        private object threadLock = new object();
        // Constructor
        public ImageScaling()
        {
        }

        /// <summary>
        /// Blank or whitespace text leaves the defaults in place.
        /// </summary>
        public ImageScaling(string state)
        {
            this.State = state;
        }

        /// <summary>
        /// Read and written without the lock; changing it does not affect the cached magnification.
        /// </summary>
        public Size ImagePixelSize
        {
            get => imagePixelSize;

            set => imagePixelSize = value;
        }

        /// <summary>
        /// The getter returns new component objects, so editing the returned list or its items does
        /// not change this instance; the setter copies the same way.
        /// </summary>
        public List<ScalingComponent> ImageScalingLightPath
        {
            get
            {
                lock (threadLock)
                {
                    List<ScalingComponent> res = new List<ScalingComponent>();
                    foreach (ScalingComponent scaleEntry in imageScalingLightPath)
                    {
                        res.Add(new ScalingComponent(scaleEntry.Name, scaleEntry.Magnification));
                    }

                    return res;
                }
            }

            set
            {
                lock (threadLock)
                {
                    imageScalingLightPath.Clear();

                    foreach (ScalingComponent scaleEntry in value)
                    {
                        imageScalingLightPath.Add(new ScalingComponent(scaleEntry.Name, scaleEntry.Magnification));
                        // Non-positive factors are still stored; the warning is written only when
                        // debug logging is enabled.
                        if (log.IsDebugEnabled() && scaleEntry.Magnification <= 0)
                        {
                            log.WarnFormat("ImageScalingLightPath - component {0} has illegal magnification factor {1:F2}", scaleEntry.Name, scaleEntry.Magnification);
                        }
                    }

                    // Forces the next TotalMagnification read to recompute.
                    validTotalMagnification = false;
                }
            }
        }

        public string State
        {
            get
            {
                IXStorage storage = new XStorage("ImageScaling");
                this.SaveToXml(storage);
                // XML text of a root element named "ImageScaling" holding the saved values.
                return storage.ToString()!;
            }

            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    IXStorage storage = XStorage.Parse(value);
                    this.LoadFromXml(storage);
                }
            }
        }

        public double TotalMagnification
        {
            get
            {
                // Product of all factors starting from 1, so an empty list gives 1; e.g. factors
                // 10 and 0.5 give 5.
                if (!validTotalMagnification)
                {
                    totalMagnification = 1;
                    lock (threadLock)
                    {
                        foreach (ScalingComponent scaleEntry in imageScalingLightPath)
                        {
                            totalMagnification *= scaleEntry.Magnification;
                        }
                    }

                    validTotalMagnification = true;
                }

                return totalMagnification;
            }
        }

        /// <summary>Loads the instance from an <see cref="IXStorage"/>.</summary>
        /// <param name="st">The storage to load from.</param>
#pragma warning disable CA1062 // Validate arguments of public methods
        public void LoadFromXml(IXStorage st)
        {
            lock (threadLock)
            {
                // A missing or unreadable size falls back to the zero size.
                string storedSize = st.GetElementValue("ImagePixelSize", string.Empty);
                imagePixelSize = PropertyConverter.GetSizeFromString(storedSize, IllegalPixelSize);

                // Replaces the list rather than appending to it.
                imageScalingLightPath.Clear();
                IXStorage[] scalingComponents = st.GetElements("ScalingComponent");
                foreach (IXStorage scalingComponent in scalingComponents)
                {
                    string? name = scalingComponent.GetAttributeValue("Name", string.Empty);
                    // Components with a blank name or blank magnification are skipped, and a
                    // magnification that does not parse becomes 0.
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        string? magnification = scalingComponent.GetAttributeValue("Magnification", string.Empty);
                        if (!string.IsNullOrWhiteSpace(magnification))
                        {
                            double doubleMagnification = PropertyConverter.GetDoubleFromInvariantString(magnification, 0);
                            ScalingComponent uis = new ScalingComponent(name, doubleMagnification);

                            imageScalingLightPath.Add(uis);
                        }
                    }
                }

                validTotalMagnification = false;
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Values are right-padded with spaces to at least 43 and 20 characters; components are
            // written only when present, in list order.
            st.AddElementValue("ImagePixelSize", PropertyConverter.GetInvariantStringFromSize(ImagePixelSize).PadRight(43, ' '));
            if (imageScalingLightPath.Count > 0)
            {
                foreach (ScalingComponent scaleEntry in imageScalingLightPath)
                {
                    XStorage storage = new XStorage("ScalingComponent");
                    storage.SetAttributeValue("Name", scaleEntry.Name);
                    storage.SetAttributeValue("Magnification", PropertyConverter.GetInvariantStringFromDouble(scaleEntry.Magnification).PadRight(20, ' '));
                    st.AddElement(storage);
                }
            }
        }
#pragma warning restore CA1062 // Validate arguments of public methods
    }
}
