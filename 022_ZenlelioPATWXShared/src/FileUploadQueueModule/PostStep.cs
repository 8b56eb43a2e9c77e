/*
 * Steps a job can request after upload; EnumMember supplies their text names to serializers that
 * honor it.
 */
using System.Runtime.Serialization;

namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    public enum PostStep
    {
        [EnumMember(Value = "DELETE")]
        DELETE = 0,
        [EnumMember(Value = "UPDATE_LOG")]
        UPDATE_LOG = 1,
    }
}
