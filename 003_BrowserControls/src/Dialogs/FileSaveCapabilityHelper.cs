/*
 * Maps a file's extension to the save capabilities its format supports. IsCapabilitySupported
 * builds that list and checks membership, so any extension not listed supports nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrowserControls.Dialogs;

public static class FileSaveCapabilityHelper
{
    public static List<FileSaveCapabilities> GetAllFileSaveCapabilities(FileInfo fileInfo)
    {
        var extension = fileInfo.Extension;
        // Extension includes the leading dot, and the switch compares case-sensitively, so
        // "scan.SIS" falls to the default and gets an empty list.
        switch (extension) 
        {
            case ".sis":
                return [FileSaveCapabilities.BleachCorrection, FileSaveCapabilities.BackgroundCorrection, FileSaveCapabilities.TransformationGallery, FileSaveCapabilities.VolumeFusion];
            case ".czi":
                return [FileSaveCapabilities.TransformationGallery];
            default:
                return new List<FileSaveCapabilities>();
        }
    }

    public static bool IsCapabilitySupported(FileInfo fileInfo, FileSaveCapabilities capability)
    {
        return GetAllFileSaveCapabilities(fileInfo).Contains(capability);
    }
}
