/*
 * Holds an event's source, source property and name, and builds two cached strings from them: a
 * full descriptor "source:property.name" and a local one "property.name", leaving out empty parts
 * and their separators. Each setter clears the caches that include its field so the next getter
 * rebuilds them, and the two static parsers turn such strings back into descriptors.
 */
using System;
using System.Linq;
using System.Text;
using com.quararex.common.utils;

namespace com.quararex.types.events
{
	public class EventDescriptor
	{
		protected String _source = "";
		protected String _eventName = "";
		protected String _sourceProperty = "";

		/// <summary>
		/// Null means the string is rebuilt on the next get.
		/// </summary>
		protected String _eventDescriptor = null;
		protected String _localEventDescriptor = null;
		
		public String getSource()
		{
			return _source;
		}
		
		public String getEventName()
		{
			return _eventName;
		}
		
		public String getSourceProperty()
		{
			return _sourceProperty;
		}
		
		public void setSource(String value)
		{
			_source = value;
			// The local descriptor does not contain the source, so its cache is kept.
			_eventDescriptor = null;
		}
		
		public void setEventName(String value)
		{
			_eventName = value;
			_eventDescriptor = null;
			_localEventDescriptor = null;
		}

		
		public bool isPropertyEvent()
		{
			return StringUtilities.isNonEmpty(_sourceProperty);
		}
		
		public void setSourceProperty(String value)
		{
			_sourceProperty = value;
			_eventDescriptor = null;
			_localEventDescriptor = null;
		}

		/// <summary>
		/// For example, source "pump1", property "temp" and name "Changed" give
		/// "pump1:temp.Changed"; with source and property empty the result is just "Changed".
		/// </summary>
		public String getEventDescriptor()
		{
			if(_eventDescriptor==null)
			{
				StringBuilder buffer = new StringBuilder();
				
				if(StringUtilities.isNonEmpty(_source))
				{
					buffer.Append(_source);
					buffer.Append(':');
				}
				
				if(StringUtilities.isNonEmpty(_sourceProperty))
				{
					buffer.Append(_sourceProperty);
					buffer.Append('.');
				}				
				
				buffer.Append(_eventName);
				_eventDescriptor = buffer.ToString();
			}
			return _eventDescriptor;
		}
		
		public String getLocalEventDescriptor()
		{
			if(_localEventDescriptor==null)
			{
				StringBuilder buffer = new StringBuilder();
				
				if(StringUtilities.isNonEmpty(_sourceProperty))
				{
					buffer.Append(_sourceProperty);
					buffer.Append('.');
				}				
				
				buffer.Append(_eventName);
				_localEventDescriptor = buffer.ToString();
			}
			return _localEventDescriptor;
		}
		
		
        public static EventDescriptor fromLocalDescriptor(String descriptor)
        {
        		EventDescriptor evDesc = new EventDescriptor();
        		
            if(StringUtilities.isNonEmpty(descriptor))
            {
                // The separator set is the two characters backslash and dot; beyond two parts only
                // the first two are used, and a string that fails the non-empty check leaves every
                // field at its empty default.
                var parts = descriptor.Split("\\.".ToCharArray());
                if (parts.Length == 1)
                {
                    evDesc.setEventName(parts[0]);
                }
                else //2
                {
                    evDesc.setSourceProperty(parts[0]);
                    evDesc.setEventName(parts[1]);
                }
            }
            
            return evDesc;
        }

        public static EventDescriptor fromExternalDescriptor(String descriptor)
        {
    			EventDescriptor evDesc = new EventDescriptor();
	    		
            if(StringUtilities.isNonEmpty(descriptor))
            {        			
               // The text must contain ':', since parts[1] is read unconditionally; the part after
               // it is split the same way as in fromLocalDescriptor.
               var parts = descriptor.Split(":".ToCharArray());
               evDesc.setSource(parts[0]);
	            	
	            var subparts = parts[1].Split("\\.".ToCharArray());
	            if (subparts.Length == 1)
	            {
	                evDesc.setEventName(subparts[0]);
	            }
	            else //2
	            {
	                evDesc.setSourceProperty(subparts[0]);
	                evDesc.setEventName(subparts[1]);
	            }
            }
            
            return evDesc;
        }		
	}
}
