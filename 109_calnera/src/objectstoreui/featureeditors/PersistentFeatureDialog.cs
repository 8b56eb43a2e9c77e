/*
 * Read-only view of a persistent feature: its identifier and name, then one row per value giving
 * the value's data type and, when present, its unit.
 */
using System;
using calnera.objectstore.features;
using BrowserControls.Dialogs;

namespace calnera.objectstoreui.featureeditors
{
   class PersistentFeatureDialog : AbstractViewFeatureDialog
   {
      public PersistentFeatureDialog( PersistentFeatureDescriptor feature )
      {

         AddTextPart( "Id:", feature.Parameter.Identifier );
         AddTextPart( "Name:", feature.Parameter.Name );

         AddPart( new SeparatorDialogPart() { Name = "Values" } );
         for( int i = 0; i < feature.Parameter.Values.Length; i++ )
         {
            var info = feature.Parameter.Values[i];

            var name = feature.GetValueName( i );
            var type = info.DataType.ToString();
            var unit = info.Unit;

            // A blank unit shows the type alone; otherwise the row reads "type, unit".
            if( string.IsNullOrWhiteSpace( unit ) )
               AddTextPart( name, type );
            else
               AddTextPart( name, type + ", " + unit );
         }

         this.CreatePartControls();

         // Height grows by 25 per value but stops at 10 values, so 3 values give 265 and 15 values
         // give 440.
         SetSizeWithAutoscale( 640, 190 + 25 * Math.Min( feature.Parameter.Values.Length, 10 ) );
      }
   }

}
