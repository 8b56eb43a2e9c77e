/*
 * A plain record of one drill-down step: a tag list with its all-or-any flag, parent ids and an
 * optional object type. It is the element type of ObjectDataModel's History stack and has no
 * behaviour of its own.
 */
using System;
using calnera.gridview;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using FeatureFilter = System.Func<calnera.objectstore.ObjectTag, bool>;

namespace calnera.objectstoreui.data
{
  class DrillDownEntry
  {
    public bool AllTags;
    public string[] Tags;
    public long[] ParentIds;
    public int? ObjectType;
  }
}
