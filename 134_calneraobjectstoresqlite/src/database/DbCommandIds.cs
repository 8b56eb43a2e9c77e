/*
 * Defines the integer id for each database command as a chain of constants, where each value is
 * the previous one plus one, starting at 1 with DeleteGeometries. The chain gives a dense range
 * from 1 to Last with no gaps, so the ids can serve as direct indexes, and slot 0 is never
 * assigned. Last points at the final id rather than adding a value of its own, and it has to be
 * moved whenever a command is appended after UpdateTrackLayout.
 */
using System.Data.Common;
using System.Data.SQLite;

namespace calnera.objectstore.sqlite.database
{
  /// <summary>
  /// contains all available used database commands (if you add a new one, add it here)
  /// every database command has an exact index, there is always only one instance created...
  /// </summary>
  internal class DbCommandIds
  {
    /// <summary>
    /// Starting at 1 rather than 0 leaves index 0 free, so an array indexed by these ids needs Last
    /// + 1 elements, here 106, with element 0 unused.
    /// </summary>
    public const int DeleteGeometries = 1;
    /// <summary>
    /// Each id is derived from its predecessor, so inserting a constant between two others shifts
    /// every later value by one. For example, adding one after DeleteGeometries would make
    /// DeleteObjects 3 and Last 106. Only the names stay stable, so a value kept as a plain number
    /// elsewhere would no longer match after such an edit.
    /// </summary>
    public const int DeleteObjects = DeleteGeometries + 1;
    public const int HasSegmentMesh = DeleteObjects + 1;
    public const int InsertChildren = HasSegmentMesh + 1;
    public const int InsertGeometries = InsertChildren + 1;
    public const int InsertGeometry = InsertGeometries + 1;
    public const int InsertObject = InsertGeometry + 1;
    public const int InsertObjectWithId = InsertObject + 1;
    public const int InsertReplaceMesh = InsertObjectWithId + 1;
    public const int InsertReplaceTraceLayout = InsertReplaceMesh + 1;
    public const int InsertStyleRule = InsertReplaceTraceLayout + 1;
    public const int InsertStyleRuleWithId = InsertStyleRule + 1;
    public const int InsertStyleRuleWithOrder = InsertStyleRuleWithId + 1;
    public const int InsertTrackLayout = InsertStyleRuleWithOrder + 1;
    public const int Object_GetAll = InsertTrackLayout + 1;
    public const int Object_Name = Object_GetAll + 1;
    public const int ObjectId_ForScope = Object_Name + 1;
    public const int ObjectId_ForTag = ObjectId_ForScope + 1;
    /// <summary>
    /// The PF_ ids occupy the contiguous run 19 through 28.
    /// </summary>
    public const int PF_CheckTableExists = ObjectId_ForTag + 1;
    public const int PF_InsertIgnoreDefinition = PF_CheckTableExists + 1;
    public const int PF_InsertUpdateValue = PF_InsertIgnoreDefinition + 1;
    public const int PF_QueryDefinition = PF_InsertUpdateValue + 1;
    public const int PF_QueryDefinitions = PF_QueryDefinition + 1;
    public const int PF_QueryValue = PF_QueryDefinitions + 1;
    public const int PF_QueryValuesSZT = PF_QueryValue + 1;
    public const int PF_QueryValuesST = PF_QueryValuesSZT + 1;
    public const int PF_RemoveDefinition = PF_QueryValuesST + 1;
    public const int PF_UpdateIdentifier = PF_RemoveDefinition + 1;
    public const int QueryChildren = PF_UpdateIdentifier + 1;
    public const int QueryChildrenRaw = QueryChildren + 1;
    public const int QueryColor = QueryChildrenRaw + 1;
    public const int QueryGeometry = QueryColor + 1;
    public const int QueryGeometryForId = QueryGeometry + 1;
    public const int QueryGeometryForObject = QueryGeometryForId + 1;
    public const int QueryGeometryZ = QueryGeometryForObject + 1;
    public const int QueryGeometryXYZ = QueryGeometryZ + 1;
    public const int QueryGroupParents = QueryGeometryXYZ + 1;
    public const int QueryMesh = QueryGroupParents + 1;
    public const int QueryName = QueryMesh + 1;
    public const int QueryObject = QueryName + 1;
    public const int QueryObjectStyle = QueryObject + 1;
    public const int QueryObjectType = QueryObjectStyle + 1;
    public const int QueryParents = QueryObjectType + 1;
    public const int QueryRawObjectsForTag = QueryParents + 1;
    public const int QueryScopeId = QueryRawObjectsForTag + 1;
    public const int QueryScopeStyleRules = QueryScopeId + 1;
    public const int QueryStyleRuleById = QueryScopeStyleRules + 1;
    public const int QueryStyleRule = QueryStyleRuleById + 1;
    public const int QueryTagStyleRules = QueryStyleRule + 1;
    public const int QueryTraceLayout = QueryTagStyleRules + 1;
    public const int QueryTrackLayout = QueryTraceLayout + 1;
    public const int QueryTrackParents = QueryTrackLayout + 1;
    public const int RemoveChildren = QueryTrackParents + 1;
    public const int RemoveGeometries = RemoveChildren + 1;
    public const int RemoveMesh = RemoveGeometries + 1;
    public const int RemoveObjectStyle = RemoveMesh + 1;
    public const int RemoveObjectTag = RemoveObjectStyle + 1;
    public const int RemoveStyleRule = RemoveObjectTag + 1;
    public const int RemoveTraceLayout = RemoveStyleRule + 1;
    public const int ResetAll = RemoveTraceLayout + 1;
    public const int SetBounds = ResetAll + 1;
    public const int SetColor = SetBounds + 1;
    public const int SetName = SetColor + 1;
    public const int SetObjectStyle = SetName + 1;
    public const int SetScope = SetObjectStyle + 1;
    public const int SetTags = SetScope + 1;
    /// <summary>
    /// The SF_ ids occupy 67 through 85. SF_GetAllFeatureValues sits after SF_GetFeature, so the
    /// order is not strictly alphabetical, and a new id works anywhere in the chain as long as it
    /// chains from its neighbour and the next one chains from it.
    /// </summary>
    public const int SF_GetAllFeatures = SetTags + 1;
    public const int SF_GetFeature = SF_GetAllFeatures + 1;
    public const int SF_GetAllFeatureValues = SF_GetFeature + 1;
    public const int SF_GetFeatureValue = SF_GetAllFeatureValues + 1;
    public const int SF_InsertFeature = SF_GetFeatureValue + 1;
    public const int SF_InsertFeatureValue = SF_InsertFeature + 1;
    public const int SF_LoadDouble = SF_InsertFeatureValue + 1;
    public const int SF_LoadInt32 = SF_LoadDouble + 1;
    public const int SF_LoadInt64 = SF_LoadInt32 + 1;
    public const int SF_LoadString = SF_LoadInt64 + 1;
    public const int SF_RemoveFeature = SF_LoadString + 1;
    public const int SF_RemoveDouble = SF_RemoveFeature + 1;
    public const int SF_RemoveInt32 = SF_RemoveDouble + 1;
    public const int SF_RemoveInt64 = SF_RemoveInt32 + 1;
    public const int SF_RemoveString = SF_RemoveInt64 + 1;
    public const int SF_SetDouble = SF_RemoveString + 1;
    public const int SF_SetInt32 = SF_SetDouble + 1;
    public const int SF_SetInt64 = SF_SetInt32 + 1;
    public const int SF_SetString = SF_SetInt64 + 1;
    /// <summary>
    /// The Tag_ ids run from 86 through 99.
    /// </summary>
    public const int Tag_ForId = SF_SetString + 1;
    public const int Tag_ForName = Tag_ForId + 1;
    public const int Tag_ForNameScope = Tag_ForName + 1;
    public const int Tag_ForObjectId = Tag_ForNameScope + 1;
    public const int Tag_ForScope = Tag_ForObjectId + 1;
    public const int Tag_GetName = Tag_ForScope + 1;
    public const int Tag_GetAll = Tag_GetName + 1;
    public const int Tag_Insert = Tag_GetAll + 1;
    public const int Tag_InsertWithId = Tag_Insert + 1;
    public const int Tag_SetName = Tag_InsertWithId + 1;
    public const int Tag_Remove = Tag_SetName + 1;
    public const int Tag_UpdateData = Tag_Remove + 1;
    public const int Tag_WithObjects = Tag_UpdateData + 1;
    public const int Tag_WithObjectsForScope = Tag_WithObjects + 1;
    /// <summary>
    /// Continues from Tag_WithObjectsForScope at 99, so UpdateGeometry is 100 and the chain ends
    /// with UpdateTrackLayout at 105.
    /// </summary>
    public const int UpdateGeometry = Tag_WithObjectsForScope + 1;
    public const int UpdateGeometryBounds = UpdateGeometry + 1;
    public const int UpdateMeshTransform = UpdateGeometryBounds + 1;
    public const int UpdateParentBounds = UpdateMeshTransform + 1;
    public const int UpdateStyleRule = UpdateParentBounds + 1;
    public const int UpdateTrackLayout = UpdateStyleRule + 1;
    /// <summary>
    /// Equal to the highest id, 105, not one past it, so a loop over every command runs from 1
    /// through Last inclusive, and a table sized by it needs Last + 1 entries. When a command is
    /// appended after UpdateTrackLayout, this must be changed to name the new one, or the new id
    /// falls outside the range.
    /// </summary>
    public const int Last = UpdateTrackLayout;
  }
}
