namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    using System.Threading.Tasks;

    /// <summary>
    /// Defines the contract for Post Copy Operator.
    /// Assemblies that wire up the Log Export Manager
    /// may use this interface to allow its consumers
    /// to execute custom logic after the operator
    /// has finished executing.
    /// </summary>
    public interface IPostCopyOperator
    {
        /// <summary>
        /// Runs after the copy has finished, receiving the file's source path and the path it was
        /// copied to.
        /// </summary>
        Task ExecuteAsync(string oldPath, string newPath);
    }
}
