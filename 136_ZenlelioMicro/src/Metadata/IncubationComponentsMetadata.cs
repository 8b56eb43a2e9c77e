/*
 * Keeps metadata for eighteen sensors (fifteen incubation channels and three cryo sensors), each
 * as its own IncubationSensorMetadata next to whatever the MetadataStore base holds. Each sensor
 * field starts null and is created on the first read of its property, so null means the sensor was
 * never read, loaded or cloned into this instance. Loading goes one element at a time through
 * LoadSingleElement. The base gets the first chance to claim an element; otherwise the element
 * name is mapped to one sensor. SaveToXmlCore writes the sensors back under the same element
 * names, and ClearCore and AddClonedItems each visit every sensor field.
 */
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// This class contains some general metadata.
    /// </summary>
    public class IncubationComponentsMetadata : MetadataStore
    {
        #region SensorDataRegion

        // Incubation
        private IncubationSensorMetadata mtbIncubationCoolingTemperatureChannel;
        /// <summary>
        /// A sensor field stays null until one of three things fills it: its property getter,
        /// LoadSingleElement reading through that getter, or AddClonedItems writing a clone into a
        /// target store. ClearCore sets every one back to null. A new sensor therefore needs a
        /// field, a property, a clear line, a clone block, a load case and a save line.
        /// </summary>
        private IncubationSensorMetadata mtbIncubationTemperatureChannel0;
        private IncubationSensorMetadata mtbIncubationTemperatureChannel1;
        private IncubationSensorMetadata mtbIncubationTemperatureChannel2;
        private IncubationSensorMetadata mtbIncubationTemperatureChannel3;
        private IncubationSensorMetadata mtbIncubationTemperatureChannel4;
        private IncubationSensorMetadata mtbIncubationTemperatureChannel5;
        private IncubationSensorMetadata mtbIncubationCalibrationSensor;
        private IncubationSensorMetadata mtbIncubationHumidityChannel;
        private IncubationSensorMetadata mtbIncubationAirHeaterChannel;
        private IncubationSensorMetadata mtbIncubationCO2Channel;
        private IncubationSensorMetadata mtbIncubationO2Channel;
        private IncubationSensorMetadata mtbIncubationTemperatureSwitch;
        private IncubationSensorMetadata mtbIncubationTemperatureSwitchChannel1;
        private IncubationSensorMetadata mtbIncubationTemperatureSwitchChannel2;

        //Cryo
        private IncubationSensorMetadata mtbCryoBridgeTemperatureSensor;
        private IncubationSensorMetadata mtbCryoChamberTemperatureSensor;
        private IncubationSensorMetadata mtbCryoDewarTemperatureSensor;

        /// <summary>
        /// Creates the sensor on first read and then returns that same instance every time. Values
        /// a caller sets on the returned object stay in this store. This sensor is loaded and saved
        /// under the element name "MTBOverallThermostat", not under a name that matches the
        /// property.
        /// </summary>
        public IncubationSensorMetadata MTBIncubationCoolingTemperatureChannel
        {
            get
            {
                if (mtbIncubationCoolingTemperatureChannel == null)
                {
                    mtbIncubationCoolingTemperatureChannel = new IncubationSensorMetadata();
                }
                return mtbIncubationCoolingTemperatureChannel;
            }
        }
        /// <summary>
        /// Loaded and saved under the element name "MTBOverallTemperature", while channels 1 to 5
        /// use names that match their properties. LoadSingleElement and SaveToXmlCore must change
        /// together if this key changes, or saved data stops reaching this sensor.
        /// </summary>
        public IncubationSensorMetadata MTBIncubationTemperatureChannel0
        {
            get
            {
                if (mtbIncubationTemperatureChannel0 == null)
                {
                    mtbIncubationTemperatureChannel0 = new IncubationSensorMetadata();
                }
                return mtbIncubationTemperatureChannel0;
            }
        }
        public IncubationSensorMetadata MTBIncubationTemperatureChannel1
        {
            get
            {
                if (mtbIncubationTemperatureChannel1 == null)
                {
                    mtbIncubationTemperatureChannel1 = new IncubationSensorMetadata();
                }
                return mtbIncubationTemperatureChannel1;
            }
        }
        public IncubationSensorMetadata MTBIncubationTemperatureChannel2
        {
            get
            {
                if (mtbIncubationTemperatureChannel2 == null)
                {
                    mtbIncubationTemperatureChannel2 = new IncubationSensorMetadata();
                }
                return mtbIncubationTemperatureChannel2;
            }
        }
        public IncubationSensorMetadata MTBIncubationTemperatureChannel3
        {
            get
            {
                if (mtbIncubationTemperatureChannel3 == null)
                {
                    mtbIncubationTemperatureChannel3 = new IncubationSensorMetadata();
                }
                return mtbIncubationTemperatureChannel3;
            }
        }
        public IncubationSensorMetadata MTBIncubationTemperatureChannel4
        {
            get
            {
                if (mtbIncubationTemperatureChannel4 == null)
                {
                    mtbIncubationTemperatureChannel4 = new IncubationSensorMetadata();
                }
                return mtbIncubationTemperatureChannel4;
            }
        }
        public IncubationSensorMetadata MTBIncubationTemperatureChannel5
        {
            get
            {
                if (mtbIncubationTemperatureChannel5 == null)
                {
                    mtbIncubationTemperatureChannel5 = new IncubationSensorMetadata();
                }
                return mtbIncubationTemperatureChannel5;
            }
        }
        public IncubationSensorMetadata MTBIncubationCalibrationSensor
        {
            get
            {
                if (mtbIncubationCalibrationSensor == null)
                {
                    mtbIncubationCalibrationSensor = new IncubationSensorMetadata();
                }
                return mtbIncubationCalibrationSensor;
            }
        }
        public IncubationSensorMetadata MTBIncubationHumidityChannel
        {
            get
            {
                if (mtbIncubationHumidityChannel == null)
                {
                    mtbIncubationHumidityChannel = new IncubationSensorMetadata();
                }
                return mtbIncubationHumidityChannel;
            }
        }
        public IncubationSensorMetadata MTBIncubationAirHeaterChannel
        {
            get
            {
                if (mtbIncubationAirHeaterChannel == null)
                {
                    mtbIncubationAirHeaterChannel = new IncubationSensorMetadata();
                }
                return mtbIncubationAirHeaterChannel;
            }
        }
        public IncubationSensorMetadata MTBIncubationCO2Channel
        {
            get
            {
                if (mtbIncubationCO2Channel == null)
                {
                    mtbIncubationCO2Channel = new IncubationSensorMetadata();
                }
                return mtbIncubationCO2Channel;
            }
        }
        public IncubationSensorMetadata MTBIncubationO2Channel
        {
            get
            {
                if (mtbIncubationO2Channel == null)
                {
                    mtbIncubationO2Channel = new IncubationSensorMetadata();
                }
                return mtbIncubationO2Channel;
            }
        }
        public IncubationSensorMetadata MTBIncubationTemperatureSwitch
        {
            get
            {
                if (mtbIncubationTemperatureSwitch == null)
                {
                    mtbIncubationTemperatureSwitch = new IncubationSensorMetadata();
                }
                return mtbIncubationTemperatureSwitch;
            }
        }
        public IncubationSensorMetadata MTBIncubationTemperatureSwitchChannel1
        {
            get
            {
                if (mtbIncubationTemperatureSwitchChannel1 == null)
                {
                    mtbIncubationTemperatureSwitchChannel1 = new IncubationSensorMetadata();
                }
                return mtbIncubationTemperatureSwitchChannel1;
            }
        }
        public IncubationSensorMetadata MTBIncubationTemperatureSwitchChannel2
        {
            get
            {
                if (mtbIncubationTemperatureSwitchChannel2 == null)
                {
                    mtbIncubationTemperatureSwitchChannel2 = new IncubationSensorMetadata();
                }
                return mtbIncubationTemperatureSwitchChannel2;
            }
        }

        /// <summary>
        /// The three cryo sensors use the element names "MTBTemperatureSensor1",
        /// "MTBTemperatureSensor2" and "MTBTemperatureSensor3" for bridge, chamber and dewar, in
        /// that order.
        /// </summary>
        public IncubationSensorMetadata MTBCryoBridgeTemperatureSensor
        {
            get
            {
                if (mtbCryoBridgeTemperatureSensor == null)
                {
                    mtbCryoBridgeTemperatureSensor = new IncubationSensorMetadata();
                }
                return mtbCryoBridgeTemperatureSensor;
            }
        }


        public IncubationSensorMetadata MTBCryoChamberTemperatureSensor
        {
            get
            {
                if (mtbCryoChamberTemperatureSensor == null)
                {
                    mtbCryoChamberTemperatureSensor = new IncubationSensorMetadata();
                }
                return mtbCryoChamberTemperatureSensor;
            }
        }


        public IncubationSensorMetadata MTBCryoDewarTemperatureSensor
        {
            get
            {
                if (mtbCryoDewarTemperatureSensor == null)
                {
                    mtbCryoDewarTemperatureSensor = new IncubationSensorMetadata();
                }
                return mtbCryoDewarTemperatureSensor;
            }
        }
        #endregion

        /// <summary>
        /// Builds the copy by running AddClonedItems on a fresh store. Base data and every sensor
        /// that exists here are cloned into it. A sensor still null here stays null in the copy
        /// until its property is first read.
        /// </summary>
        public IncubationComponentsMetadata Clone()
        {
            IncubationComponentsMetadata store = new IncubationComponentsMetadata();
            AddClonedItems(store);
            return store;
        }

        /// <summary>
        /// Public entry to the protected LoadSingleElement for one storage element. Returns true
        /// when the base or one of the sensor cases handled the element name, and false for any
        /// other name.
        /// </summary>
        public bool LoadSensorDataFromStorage(IXStorage st1)
        {
            return LoadSingleElement(st1);
        }

        protected override void  ClearCore()
        {
            // Base state is cleared first. The sensor fields are then dropped rather than emptied,
            // so the next property read creates a fresh sensor. Any sensor object a caller still
            // holds is no longer the one this store saves or clones.
            base.ClearCore();
            mtbIncubationCoolingTemperatureChannel = null;
            mtbIncubationTemperatureChannel0 = null;
            mtbIncubationTemperatureChannel1 = null;
            mtbIncubationTemperatureChannel2 = null;
            mtbIncubationTemperatureChannel3 = null;
            mtbIncubationTemperatureChannel4 = null;
            mtbIncubationTemperatureChannel5 = null;
            mtbIncubationCalibrationSensor = null;
            mtbIncubationHumidityChannel = null;
            mtbIncubationAirHeaterChannel = null;
            mtbIncubationCO2Channel = null;
            mtbIncubationO2Channel = null;
            mtbIncubationTemperatureSwitch = null;
            mtbIncubationTemperatureSwitchChannel1 = null;
            mtbIncubationTemperatureSwitchChannel2 = null;
            mtbCryoBridgeTemperatureSensor = null;
            mtbCryoChamberTemperatureSensor = null;
            mtbCryoDewarTemperatureSensor = null;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            // The base copies its own items first. This override then adds the sensors, which the
            // base cannot reach because the fields are private to this class.
            base.AddClonedItems(store);
            // If the target is not an IncubationComponentsMetadata, the cast yields null and only
            // the base items are copied.
            IncubationComponentsMetadata componentStore = store as IncubationComponentsMetadata;
            if (componentStore != null)
            {
                // Each existing sensor is cloned through IncubationSensorMetadata.Clone, so the
                // target holds separate sensor instances rather than shared ones. A null field
                // here leaves the target's field as it was.
                if (mtbIncubationCoolingTemperatureChannel != null)
                {
                    componentStore.mtbIncubationCoolingTemperatureChannel = mtbIncubationCoolingTemperatureChannel.Clone();
                }
                if (mtbIncubationTemperatureChannel0 != null)
                {
                    componentStore.mtbIncubationTemperatureChannel0 = mtbIncubationTemperatureChannel0.Clone();
                }
                if (mtbIncubationTemperatureChannel1 != null)
                {
                    componentStore.mtbIncubationTemperatureChannel1 = mtbIncubationTemperatureChannel1.Clone();
                }
                if (mtbIncubationTemperatureChannel2 != null)
                {
                    componentStore.mtbIncubationTemperatureChannel2 = mtbIncubationTemperatureChannel2.Clone();
                }
                if (mtbIncubationTemperatureChannel3 != null)
                {
                    componentStore.mtbIncubationTemperatureChannel3 = mtbIncubationTemperatureChannel3.Clone();
                }
                if (mtbIncubationTemperatureChannel4 != null)
                {
                    componentStore.mtbIncubationTemperatureChannel4 = mtbIncubationTemperatureChannel4.Clone();
                }
                if (mtbIncubationTemperatureChannel5 != null)
                {
                    componentStore.mtbIncubationTemperatureChannel5 = mtbIncubationTemperatureChannel5.Clone();
                }
                if (mtbIncubationCalibrationSensor != null)
                {
                    componentStore.mtbIncubationCalibrationSensor = mtbIncubationCalibrationSensor.Clone();
                }
                if (mtbIncubationHumidityChannel != null)
                {
                    componentStore.mtbIncubationHumidityChannel = mtbIncubationHumidityChannel.Clone();
                }
                if (mtbIncubationAirHeaterChannel != null)
                {
                    componentStore.mtbIncubationAirHeaterChannel = mtbIncubationAirHeaterChannel.Clone();
                }
                if (mtbIncubationCO2Channel != null)
                {
                    componentStore.mtbIncubationCO2Channel = mtbIncubationCO2Channel.Clone();
                }
                if (mtbIncubationO2Channel != null)
                {
                    componentStore.mtbIncubationO2Channel = mtbIncubationO2Channel.Clone();
                }
                if (mtbIncubationTemperatureSwitch != null)
                {
                    componentStore.mtbIncubationTemperatureSwitch = mtbIncubationTemperatureSwitch.Clone();
                }
                if (mtbIncubationTemperatureSwitchChannel1 != null)
                {
                    componentStore.mtbIncubationTemperatureSwitchChannel1 = mtbIncubationTemperatureSwitchChannel1.Clone();
                }
                if (mtbIncubationTemperatureSwitchChannel2 != null)
                {
                    componentStore.mtbIncubationTemperatureSwitchChannel2 = mtbIncubationTemperatureSwitchChannel2.Clone();
                }

                // The cryo sensors follow the same rule: clone when present, skip when null.
                if (mtbCryoBridgeTemperatureSensor != null)
                {
                    componentStore.mtbCryoBridgeTemperatureSensor = mtbCryoBridgeTemperatureSensor.Clone();
                }
                if (mtbCryoChamberTemperatureSensor != null)
                {
                    componentStore.mtbCryoChamberTemperatureSensor = mtbCryoChamberTemperatureSensor.Clone();
                }
                if (mtbCryoDewarTemperatureSensor != null)
                {
                    componentStore.mtbCryoDewarTemperatureSensor = mtbCryoDewarTemperatureSensor.Clone();
                }
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            // When the base recognises the element, the method returns true at once and the sensor
            // names are not checked. A sensor key that the base also handles would therefore never
            // reach its sensor.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            // Starts true so that every matched case reports success; only the default branch
            // turns it false.
            bool result = true;
            // A string switch compares the exact element name with case-sensitive, ordinal
            // equality. For example, "mtbOverallThermostat" would fall to the default branch and
            // return false.
            switch (st1.Name)
            {
                //Incubation
                case "MTBOverallThermostat":
                    // Reading the property creates the sensor if needed, so a loaded element
                    // always leaves its sensor non-null before LoadElementData fills it.
                    st1.LoadElementData(MTBIncubationCoolingTemperatureChannel);
                    break;
                case "MTBOverallTemperature":
                    st1.LoadElementData(MTBIncubationTemperatureChannel0);
                    break;
                case "MTBIncubationTemperatureChannel1":
                    st1.LoadElementData(MTBIncubationTemperatureChannel1);
                    break;
                case "MTBIncubationTemperatureChannel2":
                    st1.LoadElementData(MTBIncubationTemperatureChannel2);
                    break;
                case "MTBIncubationTemperatureChannel3":
                    st1.LoadElementData(MTBIncubationTemperatureChannel3);
                    break;
                case "MTBIncubationTemperatureChannel4":
                    st1.LoadElementData(MTBIncubationTemperatureChannel4);
                    break;
                case "MTBIncubationTemperatureChannel5":
                    st1.LoadElementData(MTBIncubationTemperatureChannel5);
                    break;
                case "MTBIncubationCalibrationSensor":
                    st1.LoadElementData(MTBIncubationCalibrationSensor);
                    break;
                case "MTBIncubationHumidityChannel":
                    st1.LoadElementData(MTBIncubationHumidityChannel);
                    break;
                case "MTBIncubationAirHeaterChannel":
                    st1.LoadElementData(MTBIncubationAirHeaterChannel);
                    break;
                case "MTBIncubationCO2Channel":
                    st1.LoadElementData(MTBIncubationCO2Channel);
                    break;
                case "MTBIncubationO2Channel":
                    st1.LoadElementData(MTBIncubationO2Channel);
                    break;
                case "MTBIncubationTemperatureSwitch":
                    st1.LoadElementData(MTBIncubationTemperatureSwitch);
                    break;
                case "MTBIncubationTemperatureSwitchChannel1":
                    st1.LoadElementData(MTBIncubationTemperatureSwitchChannel1);
                    break;
                case "MTBIncubationTemperatureSwitchChannel2":
                    st1.LoadElementData(MTBIncubationTemperatureSwitchChannel2);
                    break;

                //Cryo
                case "MTBTemperatureSensor1":
                    // Example: an element named "MTBTemperatureSensor2" is routed to
                    // MTBCryoChamberTemperatureSensor. The digit gives the position in the bridge,
                    // chamber, dewar order.
                    st1.LoadElementData(MTBCryoBridgeTemperatureSensor);
                    break;
                case "MTBTemperatureSensor2":
                    st1.LoadElementData(MTBCryoChamberTemperatureSensor);
                    break;
                case "MTBTemperatureSensor3":
                    st1.LoadElementData(MTBCryoDewarTemperatureSensor);
                    break;
                // An unknown name touches no sensor and returns false, so the caller can tell the
                // element was not used here.
                default:
                    result = false;
                    break;
            }

            // True only for the matched sensor cases; the base-handled path has already returned
            // above.
            return result;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // Base data is written first. Each sensor then goes under the same element name that
            // LoadSingleElement maps back, so a save followed by a load returns each saved sensor
            // to the field it came from.
            base.SaveToXmlCore(st);
            //Incubation
            st.SaveElementDataOrRemoveElement("MTBOverallThermostat", mtbIncubationCoolingTemperatureChannel);
            // These incubation lines pass the backing field rather than the property. A sensor
            // that was never created hands null to SaveElementDataOrRemoveElement instead of being
            // created just to be written.
            st.SaveElementDataOrRemoveElement("MTBOverallTemperature", mtbIncubationTemperatureChannel0);
            st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureChannel1", mtbIncubationTemperatureChannel1);
            st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureChannel2", mtbIncubationTemperatureChannel2);
            st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureChannel3", mtbIncubationTemperatureChannel3);
            st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureChannel4", mtbIncubationTemperatureChannel4);
            st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureChannel5", mtbIncubationTemperatureChannel5);
            st.SaveElementDataOrRemoveElement("MTBIncubationCalibrationSensor", mtbIncubationCalibrationSensor);
            st.SaveElementDataOrRemoveElement("MTBIncubationHumidityChannel", mtbIncubationHumidityChannel);
            st.SaveElementDataOrRemoveElement("MTBIncubationAirHeaterChannel", mtbIncubationAirHeaterChannel);
            st.SaveElementDataOrRemoveElement("MTBIncubationCO2Channel", mtbIncubationCO2Channel);
            st.SaveElementDataOrRemoveElement("MTBIncubationO2Channel", mtbIncubationO2Channel);
            st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureSwitch", mtbIncubationTemperatureSwitch);
            st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureSwitchChannel1", mtbIncubationTemperatureSwitchChannel1);
            st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureSwitchChannel2", mtbIncubationTemperatureSwitchChannel2);

            //Cryo
            st.SaveElementDataOrRemoveElement("MTBTemperatureSensor1", MTBCryoBridgeTemperatureSensor);
            st.SaveElementDataOrRemoveElement("MTBTemperatureSensor2", MTBCryoChamberTemperatureSensor);
            st.SaveElementDataOrRemoveElement("MTBTemperatureSensor3", MTBCryoDewarTemperatureSensor);
        }
    }
}
