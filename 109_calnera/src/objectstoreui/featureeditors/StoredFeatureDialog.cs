/*
 * Read-only view of a stored database feature: identifier, name and one row per value with its
 * value type name and, when set, its unit.
 */
using System;
using calnera.objectstore;
using BrowserControls.Dialogs;

namespace calnera.objectstoreui.featureeditors
{
    class StoredFeatureDialog : AbstractViewFeatureDialog
    {
        public StoredFeatureDialog( DbFeature dbFeature )
        {

            AddTextPart( "Id:", dbFeature.Identifier );
            AddTextPart( "Name:", dbFeature.Name );

            AddPart( new SeparatorDialogPart() { Name = "Values" } );

            foreach( DbFeatureValueInfo info in dbFeature.Values )
            {
                var name = info.Name;
                // The value type is cast to int because DbFeatureValueTypes.ToString takes the
                // numeric code.
                var type = DbFeatureValueTypes.ToString( (int)info.FeatureValueType );
                var unit = info.Unit;

                if( string.IsNullOrWhiteSpace( unit ) )
                {
                    AddTextPart( name, type );
                }
                else
                {
                    AddTextPart( name, type + ", " + unit );
                }
            }

            this.CreatePartControls();

            // Same capped height as the persistent view, 25 per value up to 10 values, but on a
            // dialog 500 wide.
            SetSizeWithAutoscale( 500, 190 + 25 * Math.Min( dbFeature.Values.Count, 10 ) );
        }
    }

}
