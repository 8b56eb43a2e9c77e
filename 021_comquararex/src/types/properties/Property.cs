/*
 * Extends VTQ with a PropertyDefinition, which supplies the base type when constructed from it and
 * the aspects that isFolded reads.
 */
using System;
using com.quararex.metadata;
using com.quararex.types.constants;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;

namespace com.quararex.types.properties
{
    public class Property : VTQ
    {
        protected PropertyDefinition _propertyDefinition;

        public Property()
        {
        }

        /// <summary>
        /// The base type is read from the definition before the body runs, so the definition must
        /// not be null.
        /// </summary>
        public Property(PropertyDefinition propertyDefinition) : base(propertyDefinition.getBaseType())
        {
            _propertyDefinition = propertyDefinition;
        }

        public Property(BaseTypes baseType) : base(baseType)
        {
        }

        public Property(IPrimitiveType value, DateTime time, QualityStatus quality) :
            base(value, time, quality)
        {
        }

        /// <summary>
        /// Stamps the value with the current UTC time and GOOD quality.
        /// </summary>
        public Property(IPrimitiveType value) : base(value, DateTime.UtcNow, QualityStatus.GOOD)
        {
        }

        public PropertyDefinition getPropertyDefinition()
        {
            return _propertyDefinition;
        }

        public void setPropertyDefinition(PropertyDefinition propertyDefinition)
        {
            _propertyDefinition = propertyDefinition;
        }

        /// <summary>
        /// Needs a definition to be set. When its aspects lack ASPECT_ISFOLDED, the answer is true.
        /// </summary>
        public bool isFolded()
        {
            return getPropertyDefinition().getAspects().getBooleanAspect(Aspects.ASPECT_ISFOLDED, true);
        }

        /// <summary>
        /// Assigns the inherited value, time and quality fields directly rather than through any
        /// setter.
        /// </summary>
        public void initializeState(IPrimitiveType value, DateTime time, QualityStatus quality)
        {
            _value = value;
            _time = time;
            _quality = quality;
        }
    }
}
