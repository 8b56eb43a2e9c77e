using System.Reflection;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Registers the file types image documents open and save: each codec of this library adds its
    /// own types through its static AddFileTypeInfos. The codecs are found by type name, so a codec
    /// that is not part of the build adds nothing.
    /// </summary>
    public class RegisterFileTypeImageDocument : IRegisterFileTypeInfos
    {
        private static readonly string[] CodecTypeNames =
        {
            "Zenlelio.Micro.Imaging.Codecs.ZisRawImageCodec",
            "Zenlelio.Micro.Imaging.Codecs.StandardFileCodec",
            "Zenlelio.Micro.Imaging.Codecs.OmeTiffImageCodec",
            "Zenlelio.Micro.Imaging.Codecs.LsmImageCodec",
            "Zenlelio.Micro.Imaging.Codecs.KappaRawFileCodec",
            "Zenlelio.Micro.Imaging.Codecs.Topo.SurfImageCodec",
            "Zenlelio.Micro.Imaging.Codecs.Topo.X3pImageCodec",
            "Zenlelio.Micro.Imaging.Codecs.Topo.SdfImageCodec",
        };

        public void RegisterFileTypeInfos(IFileTypeInfoPoolService fileTypeInfoPoolService)
        {
            var assembly = typeof(RegisterFileTypeImageDocument).Assembly;
            foreach (var typeName in CodecTypeNames)
            {
                var addFileTypeInfos = assembly.GetType(typeName)?.GetMethod(
                    "AddFileTypeInfos",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static,
                    null,
                    new[] { typeof(IFileTypeInfoPoolService) },
                    null);
                addFileTypeInfos?.Invoke(null, new object[] { fileTypeInfoPoolService });
            }
        }
    }
}
