/*
 * Holds one sensor's data. The name is kept in a plain field, while the enabled flag, the target
 * value and the current value go through the MetadataStore GetValue/SetValue storage. NaN marks an
 * unset target or value, and the two display properties return an empty string in that case.
 */
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// This class manages values for incubation sensors
    /// </summary>
    public class IncubationSensorMetadata : MetadataStore
    {
        /// <summary>
        /// Kept outside the base value storage, so AddClonedItems, LoadFromXmlCore and
        /// SaveToXmlCore each handle it separately.
        /// </summary>
        private string name;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name=value;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return GetValue(nameof(IsEnabled), false);
            }
            set
            {
                SetValue(nameof(IsEnabled), value);
            }
        }

        public double TargetValue
        {
            get
            {
                // An unset target reads as NaN, which TargetValueWithSensorName tests for.
                return GetValue(nameof(TargetValue), double.NaN);
            }
            
            set
            {
                SetValue(nameof(TargetValue), value);
            }
        }

        public double Value
        {
            get
            {
                return GetValue(nameof(Value), double.NaN);
            }

            set
            {
                SetValue(nameof(Value), value);
            }
        }


        public object TargetValueWithSensorName
        {
            get
            {
                var targetValue = TargetValue;
                if (!double.IsNaN(targetValue))
                {
                    // Returns a two-element array: the name followed by ": {1}", then the number.
                    // For example, name "CO2" with target 5.0 gives { "CO2: {1}", 5.0 }.
                    return new object[] { Name + ": {1}", targetValue };
                }
                return string.Empty;
            }
        }

        public object ValueWithSensorName
        {
            get
            {
                var sensorValue = Value;
                if (!double.IsNaN(sensorValue))
                {
                    return new object[] { Name + ": {1}", sensorValue };
                }
                return string.Empty;
            }
        }

        public IncubationSensorMetadata Clone()
        {
            IncubationSensorMetadata store = new IncubationSensorMetadata();
            AddClonedItems(store);
            return store;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            IncubationSensorMetadata storeIncubationSensor = store as IncubationSensorMetadata;
            if (storeIncubationSensor != null)
            {
                // The private field is out of the base's reach, so the name is copied here.
                storeIncubationSensor.name = name;
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);            

            name = st.GetAttributeValue("Name", string.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
          
            // A null or empty name writes no Name attribute, so an unnamed sensor round-trips
            // without one.
            if (!string.IsNullOrEmpty(name))
            {
                st.SetAttributeValue("Name", name);
            }
        }
    }
}
