namespace calnera.eveviewer.Properties
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    public class StringResources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal StringResources()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("calnera.eveviewer.Properties.StringResources", typeof(StringResources).Assembly);
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string RenderSettingsControl_BackgroundColor_Label =>
            ResourceManager.GetString("RenderSettingsControl_BackgroundColor_Label", resourceCulture);

        public static string RenderSettingsControl_BackgroundColor_UseGradient_Label =>
            ResourceManager.GetString("RenderSettingsControl_BackgroundColor_UseGradient_Label", resourceCulture);

        public static string RenderSettingsControl_CentroidSize_Label =>
            ResourceManager.GetString("RenderSettingsControl_CentroidSize_Label", resourceCulture);

        public static string RenderSettingsControl_CentroidSize_Tooltip =>
            ResourceManager.GetString("RenderSettingsControl_CentroidSize_Tooltip", resourceCulture);

        public static string RenderSettingsControl_OptionPerformance =>
            ResourceManager.GetString("RenderSettingsControl_OptionPerformance", resourceCulture);

        public static string RenderSettingsControl_OptionQuality =>
            ResourceManager.GetString("RenderSettingsControl_OptionQuality", resourceCulture);

        public static string RenderSettingsControl_Resolution_Label =>
            ResourceManager.GetString("RenderSettingsControl_Resolution_Label", resourceCulture);

        public static string RenderSettingsControl_SamplingRate_Label =>
            ResourceManager.GetString("RenderSettingsControl_SamplingRate_Label", resourceCulture);

        public static string RenderSettingsControl_ShineThrough_Label =>
            ResourceManager.GetString("RenderSettingsControl_ShineThrough_Label", resourceCulture);

        public static string RenderSettingsControl_ShineThrough_Tooltip =>
            ResourceManager.GetString("RenderSettingsControl_ShineThrough_Tooltip", resourceCulture);

        public static string RenderSettingsControl_ShowLegend_Label =>
            ResourceManager.GetString("RenderSettingsControl_ShowLegend_Label", resourceCulture);

        public static string RenderSettingsControl_ShowMeasurebox_Label =>
            ResourceManager.GetString("RenderSettingsControl_ShowMeasurebox_Label", resourceCulture);

        public static string RenderSettingsControl_ShowMeasurebox_OptionBox =>
            ResourceManager.GetString("RenderSettingsControl_ShowMeasurebox_OptionBox", resourceCulture);

        public static string RenderSettingsControl_ShowMeasurebox_OptionBoxAndGrid =>
            ResourceManager.GetString("RenderSettingsControl_ShowMeasurebox_OptionBoxAndGrid", resourceCulture);

        public static string RenderSettingsControl_ShowMeasurebox_OptionFull =>
            ResourceManager.GetString("RenderSettingsControl_ShowMeasurebox_OptionFull", resourceCulture);

        public static string RenderSettingsControl_ShowOrientationCross_Label =>
            ResourceManager.GetString("RenderSettingsControl_ShowOrientationCross_Label", resourceCulture);

        public static string RenderSettingsControl_ShowOrientationCross_OptionLowerLeft =>
            ResourceManager.GetString("RenderSettingsControl_ShowOrientationCross_OptionLowerLeft", resourceCulture);

        public static string RenderSettingsControl_ShowOrientationCross_OptionOnGridAxis =>
            ResourceManager.GetString("RenderSettingsControl_ShowOrientationCross_OptionOnGridAxis", resourceCulture);

        public static string RenderSettingsControl_Smoothing_Label =>
            ResourceManager.GetString("RenderSettingsControl_Smoothing_Label", resourceCulture);

        public static string RenderSettingsControl_Smoothing_Tooltip =>
            ResourceManager.GetString("RenderSettingsControl_Smoothing_Tooltip", resourceCulture);
    }
}
