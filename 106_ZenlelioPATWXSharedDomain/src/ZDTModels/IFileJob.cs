/*
 * An application job that also carries the path of its file.
 */
namespace Zenlelio.PA.TWX.Shared.Domain.ZDTModels
{
    public interface IFileJob : IApplicationJob
    {
        string FilePath { get; set; }
    }
}
