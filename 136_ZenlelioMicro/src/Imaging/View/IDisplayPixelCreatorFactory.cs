/*
 * Service that creates IDisplayPixelCreator instances of a chosen flavor, using Default when none
 * is given.
 */
namespace Zenlelio.Micro.Imaging.View;

using Zenlelio.Micro.Interfaces;
using static PerformanceMeasurementConstants;

public interface IDisplayPixelCreatorFactory : IService
{
    IDisplayPixelCreator CreateInstance(DisplayPixelCreatorFlavor flavor = DisplayPixelCreatorFlavor.Default);
}
