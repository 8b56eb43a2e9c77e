using calnera.objectstore.features;
using calnera.objectstoreui.dialog;
using calnera.objecttrackeditor.controller;
using calnera.objecttrackeditor.trackeditormodel;

namespace calnera.objecttrackeditor.dialog
{
    /// <summary>
    /// The first column of the track editor's free-spot table: the spot's colour (the model
    /// fills it with the colour's text, see ObjectTrackEditorModel.GetContent).
    /// </summary>
    internal class ColorAndActionColumn : FeatureColumn
    {
        public ColorAndActionColumn(IFeatureDescriptor<IFeature> feature, ObjectTrackEditorModel model, ObjectConnectController connectController)
            : base(feature, 0)
        {
        }
    }
}
