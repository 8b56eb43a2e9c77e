/*
 * Stores named aspects as typed primitives on top of ValueCollection and reads them back as bool,
 * int, double, string or InfoTable values. A read falls back to the caller's default when the
 * aspect is absent or holds another primitive type. The static builders parse aspects from a JSON
 * object, a semicolon-separated string or a string array. Each value's type comes from the type
 * registered for the aspect name, or from the owner's base type for type-specific aspects.
 * ToString, toJSON and writeToGenerator write the collection back out, and matches tests this
 * collection against a filter collection in which a leading '!' means not equal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.quararex.relationships;
using com.quararex.common.utils;
using com.quararex.metadata;
using com.quararex.types.collections;
using com.quararex.types.constants;
using com.quararex.types.data.sorters;
using com.quararex.types.primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quararex.types.collections
{
	public class AspectCollection : ValueCollection, ICloneable
	{
	    /// <summary>
	    /// Prefix on a filter value in matches that turns an equality test into an inequality test;
	    /// it is stripped before comparing.
	    /// </summary>
	    public static readonly string NOT_OPERATOR = "!";

	    public IPrimitiveType getAspect(String aspectName)
		{
            return getPrimitive(aspectName);
		}

        public IPrimitiveType getDefaultValueAspect()
        {
            // The lookup is guarded so a missing default-value aspect returns null instead of the
            // indexer throwing for an absent key.
            if (ContainsKey(Aspects.ASPECT_DEFAULTVALUE))
            {
                return this[Aspects.ASPECT_DEFAULTVALUE];
            }
            return null;
        }
		
		public bool getBooleanAspect(String aspectName)
		{
			return getBooleanAspect(aspectName, false);
		}
		
		public bool getBooleanAspect(String aspectName, bool defaultValue)
        {
            IPrimitiveType aspectValue = getAspect(aspectName);
            if (aspectValue != null)
            {
                // Only a BooleanPrimitive is read; an aspect stored under this name as any other
                // primitive type gives defaultValue, and no conversion is attempted.
                if (aspectValue is BooleanPrimitive)
                {
                    return Convert.ToBoolean(aspectValue.getValue());
                }
                else
                {
                    return defaultValue;
                }
            }
            return defaultValue;
        }
		
		public int? getIntegerAspect(String aspectName)
		{
			return getIntegerAspect(aspectName, null);
		}
		
		public int? getIntegerAspect(String aspectName, int? defaultValue)
        {
            IPrimitiveType aspectValue = getAspect(aspectName);
            if (aspectValue != null)
            {
                if (aspectValue is NumberPrimitive)
                {
                    // The raw number goes through Convert.ChangeType to int, which rounds rather
                    // than truncates a floating value: 2.7 gives 3, and a midpoint such as 2.5
                    // rounds to the even 2.
                    return Convert.ToInt32(Convert.ChangeType(aspectValue.getValue(), typeof(int)));
                }
                else
                {
                    return defaultValue;
                }
            }
            return defaultValue;
        }

        public InfoTable getInfoTableAspect(String aspectName)
		{
			return getInfoTableAspect(aspectName, null);
		}
		
		public InfoTable getInfoTableAspect(String aspectName, InfoTable defaultValue)
		{
		    IPrimitiveType aspectValue = getAspect(aspectName);
			if (aspectValue != null)
            {
				if (aspectValue is InfoTablePrimitive)
                {
					return (InfoTable)aspectValue.getValue();
				}
                return defaultValue;
			}
			return defaultValue;
		}
		
		public double? getDoubleAspect(String aspectName)
		{
			return getDoubleAspect(aspectName, null);
		}
		
		public double? getDoubleAspect(String aspectName, double? defaultValue)
		{
		    IPrimitiveType aspectValue = getAspect(aspectName);
			if (aspectValue != null)
            {
				if (aspectValue is NumberPrimitive)
                {
					return Convert.ToDouble(aspectValue.getValue());
				}

                return defaultValue;
			}
            return defaultValue;
		}
		
		public bool hasAspect(String aspectName)
		{
			return ContainsKey(aspectName);
		}
		
		public String getStringAspect(String aspectName)
		{
			return getStringAspect(aspectName, null);
		}
		
		public String getStringAspect(String aspectName, String defaultValue)
		{
		    IPrimitiveType aspectValue = getAspect(aspectName);
			if (aspectValue != null)
            {
				if (aspectValue is StringPrimitive)
                {
					return (String)aspectValue.getValue();
				}
                return defaultValue;
			}
            return defaultValue;
        }

        /// <summary>
        /// Each setter goes through Add, which replaces an existing entry, so setting an aspect
        /// twice keeps only the last value; integers and doubles are both stored as NumberPrimitive
        /// and can be read back by either getter.
        /// </summary>
        public void setIntegerAspect(String aspectName, int value)
		{
			Add(aspectName, new NumberPrimitive(value));
		}
		
		public void setDoubleAspect(String aspectName, double value)
		{
			Add(aspectName, new NumberPrimitive(value));
		}
		
		public void setStringAspect(String aspectName, String value)
		{
			Add(aspectName, new StringPrimitive(value));
		}
		
		public void setBooleanAspect(String aspectName, bool value)
		{
			Add(aspectName, new BooleanPrimitive(value));
		}
		
		/// <summary>
		/// For each JSON property, a type-specific aspect is converted to the owning field's
		/// baseType, and any other aspect to the type registered for its name.
		/// </summary>
		public static AspectCollection fromJSON(JObject jsonAspects, BaseTypes baseType)
		{
            AspectCollection aspects = new AspectCollection();

            foreach (KeyValuePair<String, JToken> keyPair in jsonAspects)
            {
                if (Aspects.isTypeSpecific(keyPair.Key))
                {
                    aspects.Add(keyPair.Key, BaseTypes.ConvertToPrimitive(keyPair.Value, baseType));
                }
                else
                {
                    aspects.Add(keyPair.Key, BaseTypes.ConvertToPrimitive(keyPair.Value, Aspects.getAspectType(keyPair.Key)));
                }
            }
			return aspects;
		}

        public static AspectCollection fromString(string serializedAspects)
		{
			AspectCollection aspects = new AspectCollection();
			if(StringUtilities.isNonEmpty(serializedAspects))
			{
				// Splits on ';' into one segment per aspect, so a value cannot itself contain ';'.
				string[] aspectsString = serializedAspects.Split(";".ToCharArray());
				
				foreach(string stringAspect in aspectsString)
				{
					try
					{
						// The limit of 2 splits only at the first ':', so "x:a:b" gives name "x"
						// and value "a:b".
						string[] aspectTuple = stringAspect.Trim().Split(":".ToCharArray(), 2);

						if(aspectTuple.Length > 0)
						{
							String aspectName = aspectTuple[0].Trim();
							IPrimitiveType aspectValue = null;
							
							if(aspectTuple.Length == 1)
							{
								// A bare name with no ':' is shorthand for a true flag: "x;y:10"
								// gives x = true, and y is converted from "10" to the type
								// registered for y.
								aspectValue = new BooleanPrimitive(true);
							}
							else
							{
								aspectValue = BaseTypes.ConvertToPrimitive(aspectTuple[1].Trim(), Aspects.getAspectType(aspectName));
							}
							aspects.Add(aspectName, aspectValue);
						}
					}
					catch (Exception)
					{
						// A failure in any segment aborts the whole parse with that segment's text
						// in the message; the original exception is not attached.
						throw new Exception("Error parsing aspect : " + stringAspect);
					}
				}
			}

			return aspects;
		}
		
		public static AspectCollection fromArray(string[] sAspects, BaseTypes baseType)
		{
			AspectCollection aspects = new AspectCollection();
			foreach(string stringAspect in sAspects)
			{
				try
				{
					string[] aspectTuple = stringAspect.Trim().Split(":".ToCharArray(), 2);

					if(aspectTuple.Length > 0)
					{
						String aspectName = aspectTuple[0].Trim();
						IPrimitiveType aspectValue = null;
						
						if(aspectTuple.Length == 1)
						{
                            // Unlike fromString, a bare name here does not mean true: a
                            // type-specific aspect gets the default for baseType, and any other
                            // aspect gets an empty string.
                            if (Aspects.isTypeSpecific(aspectName))
                            {
                                aspectValue = BaseTypes.GetDefault(baseType);
                            }
                            else
                            {
                                aspectValue = new StringPrimitive("");
                            }
						}
						else if (Aspects.isTypeSpecific(aspectName))
						{
						    aspectValue = BaseTypes.ConvertToPrimitive(aspectTuple[1].Trim(), baseType);
						}
						else
						{
						    aspectValue = BaseTypes.ConvertToPrimitive(aspectTuple[1].Trim(), Aspects.getAspectType(aspectName));
						}
						aspects.Add(aspectName, aspectValue);
					}
				}
				catch (Exception)
				{
					throw new Exception("Error parsing aspect : " + stringAspect);
				}
			}
			return aspects;
		}
		
		/// <summary>
		/// Write a Value Collection type to an output stream
		/// </summary>
		/// <param name="generator">output stream to serialize to</param>
		/// <exception cref="IOException">Failure writing to the output stream</exception>
		public void writeToGenerator(JsonWriter generator)
		{
            // Emits an "aspects" property holding a nested object, so the writer must already be
            // inside an object; each value writes itself through its own writeToGenerator.
            generator.WritePropertyName("aspects");
            generator.WriteStartObject();
            foreach (String aspectName in Keys)
            {
                generator.WritePropertyName(aspectName);
                this.getPrimitive(aspectName).writeToGenerator(generator);
            }
            generator.WriteEndObject();
		}

        /// <summary>
        /// Method to convert this collection to a JSON Object
        /// </summary>
        /// <returns>JSON Representation</returns>
        public override JObject toJSON()
        {
            JObject jo = JSONUtilities.createJSON();
            foreach (string key in this.Keys)
            {
                // Unlike the base toJSON, a key is added even when its serialized value is null.
                jo.Add(key, (JToken)getJSONSerializedValue(key));
            }
            return jo;
        }

        /// <summary>
        /// Method to convert this collection to a string
        /// </summary>
        /// <returns>Serialized string</returns>
        public override String ToString()
		{
			StringBuilder builder = new StringBuilder();
				
			// The flag puts ';' between entries but not before the first one, so two aspects give
			// name1:value1;name2:value2 and an empty collection gives an empty string.
			bool firstAspect = true;

			foreach(String aspectName in Keys)
			{
				if(! firstAspect)
				{
					builder.Append(";");
				}
				else
				{
					firstAspect = false;
				}
				
				builder.Append(aspectName);
				builder.Append(":");
				
				String aspectValue;
				
				// Every aspect, boolean flags included, is written as name:value using the
				// primitive's string form, never as a bare name.
				aspectValue = this[aspectName].getStringValue() ;
								
				builder.Append(aspectValue);
			}
				
			return builder.ToString();
		}

        public object getValue(string aspectName, BaseTypes alternativeType)
        {
            // The registered type of aspectName picks which typed getter below reads the value.
            BaseTypes aspectType = Aspects.ALL_ASPECTS[aspectName];
            // If this is the default value aspect, use the other type, this is because we don't know.
            if (aspectType == null || aspectName.Equals(Aspects.ASPECT_DEFAULTVALUE))
            {
                aspectType = alternativeType;
            }

            // BOOLEAN gives false for a missing aspect and NUMBER or INTEGER give null; every
            // other type is read as a string, which is null when the aspect is missing or not a
            // StringPrimitive.
            switch (aspectType.code())
            {
                case (int)BaseTypesEnum.BOOLEAN:
                    return getBooleanAspect(aspectName);
                case (int)BaseTypesEnum.NUMBER:
                    return getDoubleAspect(aspectName);
                case (int)BaseTypesEnum.INTEGER:
                    return getIntegerAspect(aspectName);
                default:
                    return getStringAspect(aspectName);
            }
        }

	    /// <summary>
	    /// Declared with new, so this hides ValueCollection.Clone rather than overriding it: a call
	    /// through a ValueCollection reference runs the base version and returns a plain
	    /// ValueCollection. Here each value is copied through its own Clone into a new
	    /// AspectCollection.
	    /// </summary>
	    public new object Clone()
        {
            AspectCollection aspects = new AspectCollection();
            foreach (String key in Keys)
            {
                aspects.Add(key, ((IPrimitiveType)this[key]).Clone());
            }
            return aspects;
        }

	    public bool matches(AspectCollection aspectsToCompare)
	    {
            // A null or empty filter matches everything; otherwise every filter key must match,
            // and aspects of this collection that are absent from the filter are ignored.
            if (aspectsToCompare == null)
            {
                return true;
            }
	        if (aspectsToCompare.Count == 0)
	        {
	            return true;
	        }
	        //compare aspect values.
	        foreach (String aspectName in aspectsToCompare.Keys)
	        {
	            bool isMatch = false;

	            IPrimitiveType matchAspectValue = aspectsToCompare[aspectName];

	            if(matchAspectValue.getStringValue().StartsWith(NOT_OPERATOR))
	            {
	                // The '!' is stripped and the rest is rewrapped as a StringPrimitive, so a
	                // negated value is compared as that primitive whatever its original type, and
	                // its base type becomes the alternativeType passed to getValue.
	                matchAspectValue = new StringPrimitive(matchAspectValue.getStringValue().Substring(1));
	                try
	                {
	                    // A comparison that throws leaves isMatch false, so a negated test fails
	                    // rather than passes when the values cannot be compared; a filter of
	                    // "!abc" matches only when this aspect compares unequal to "abc".
	                    isMatch = matchAspectValue.CompareTo(getValue(aspectName, matchAspectValue.getBaseType())) != 0;
	                    
                    }
	                catch (Exception)
	                {
	                }
	            }
	            else
	            {
                    try
                    {
                        isMatch = matchAspectValue.CompareTo(getValue(aspectName, matchAspectValue.getBaseType())) == 0;
                    }
                    catch (Exception)
                    {
                    }
                }
	           
	            if (!isMatch)
	            {
	                return false;
                }               
	        }
	        return true;
	    }
		
        public static AspectCollection readFromStream(Stream dis)
        {
            AspectCollection col = new AspectCollection();
            return col;
        }

        public void writeToStream(Stream dos)
		{
		}
    }
}
