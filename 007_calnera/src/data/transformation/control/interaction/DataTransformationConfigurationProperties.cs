/*
 * Holds a transformation's range, its property array and a preview range, and passes the
 * properties to an attached configuration tool. setProperties raises OnRangeChanged only when the
 * range differs, then always hands the properties to the tool and raises OnPropertiesChanged, so
 * listeners see the range change first. The complex-update events fire only on explicit inform
 * calls.
 */
using System;
using calnera.objectstore;
using calnera.browser;
using projection;

namespace calnera.data.transformation.control.interaction
{
	public class DataTransformationConfigurationProperties
	{
		public DataTransformationRange Range { get; private set; }
		/// <summary>
		/// The range is usable only with a non-zero width and height and at least one plane, frame
		/// and channel.
		/// </summary>
		public bool RangeAvailable
		{
			get
			{
				if( Range == null ) { return false; }
				if( Range.Bounds.Width == 0 ) { return false; }
				if( Range.Bounds.Height == 0 ) { return false; }
				if( Range.Planes.Count == 0 ) { return false; }
				if( Range.Frames.Count == 0 ) { return false; }
				if( Range.Channels.Count == 0 ) { return false; }
				return true;
			}
		}
		public Property[] Properties { get; private set; }
		public bool PropertiesAvailable
		{
			get 
			{
				if( Properties == null ) { return false; }
				if( Properties.Length == 0 ) { return false; }
				return true;
			}
		}
		public DataTransformationPreviewRange PreviewRange { get; set; }

		private DataTransformationConfigurationTool m_tool;
		public DataTransformationConfigurationTool Tool 
		{
			get { return m_tool; }
			// The current Properties are pushed into the assigned tool at once, so the value must
			// be non-null.
			set { m_tool = value; m_tool.setProperties( Properties ); }
		}

		public event EventHandler OnComplexUpdateStarted;
		public event EventHandler OnComplexUpdateFinished;
		public event EventHandler OnRangeChanged;
		public event EventHandler OnPropertiesChanged;

		public void informComplexUpdateStart()
		{
			if( OnComplexUpdateStarted != null ) OnComplexUpdateStarted( this, EventArgs.Empty );
		}

		public void informComplexUpdateFinished()
		{
			if( OnComplexUpdateFinished != null ) OnComplexUpdateFinished( this, EventArgs.Empty );
		}

		public void informRangeChanged()
		{
			if( OnRangeChanged != null ) OnRangeChanged( this, EventArgs.Empty );
		}

		public void informPropertiesChanged()
		{
			if( OnPropertiesChanged != null ) OnPropertiesChanged( this, EventArgs.Empty );
		}

		public virtual void setProperties( DataTransformationRange range, Property[] properties )
		{
			// A null range on either side counts as a change, so passing null raises
			// OnRangeChanged on every call.
			if( range == null || this.Range == null || !range.equalsRange( this.Range ) )
			{
				this.Range = range;
				informRangeChanged();
			}
			this.Properties = properties;
			if( Tool != null ) Tool.setProperties( this.Properties );
			informPropertiesChanged();
		}

		public ValueType getValue<ValueType>( Property[] properties, int propertyIndex )
		{
			// This is a direct cast, so the stored value must be of the requested type.
			return (ValueType)properties[propertyIndex].Value;
		}

		public ValueType getValue<ValueType>( int propertyIndex )
		{
			return (ValueType)Properties[propertyIndex].Value;
		}

		public void setValue<ValueType>( int propertyIndex, ValueType value )
		{
			Properties[propertyIndex].Value = value;
		}
	}
}
