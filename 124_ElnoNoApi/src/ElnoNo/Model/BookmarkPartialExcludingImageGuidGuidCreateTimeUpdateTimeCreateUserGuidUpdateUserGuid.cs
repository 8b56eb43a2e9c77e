using System;
using System.Runtime.Serialization;

namespace ElnoNo.Model
{
    /// <summary>
    /// BookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid
    /// </summary>
    [DataContract(Name = "BookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid")]
    public partial class BookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid
    {
    }
}
