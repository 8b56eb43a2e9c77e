/*
 * Asset kinds, numbered implicitly from 0 in declaration order. Each Description is the text that
 * AssetTypeConverter writes to JSON and that AssetTypeHelper accepts back, alongside the member
 * name. Several labels differ only in casing or spacing, which is why those lookups are
 * case-sensitive.
 */
using System.ComponentModel;
using Zenlelio.PA.TWX.Shared.Domain.ZDTModels;
using System.ComponentModel.Design;

namespace Zenlelio.PA.TWX.Shared.Domain.Thing
{
    public enum AssetType
    {
        /// <summary>
        /// Setting creates a default XrmSetting only when its Type is this member.
        /// </summary>
        [Description("XRM")] XRM,
        [Description("AxioScan")] AxioScan,
        [Description("Cell Discoverer")] CellDiscoverer,
        /// <summary>
        /// AssetTypeHelper turns any casing of "LSM" into LSM800, so reading JSON never yields this
        /// member, even though writing it produces "LSM".
        /// </summary>
        [Description("LSM")] LSM,
        [Description("LSM800")] LSM800,
        [Description("LSM900")] LSM900,
        [Description("LSM980")] LSM980,
        /// <summary>
        /// Differs from SmartZoom5 only in casing and in the space in its label: "Smartzoom 5" and
        /// "Smartzoom5" resolve here, and "SmartZoom5" resolves to the later member.
        /// </summary>
        [Description("Smartzoom 5")] Smartzoom5,
        [Description("EVO")] EVO,
        [Description("Crossbeam")] Crossbeam,
        [Description("GeminiSEM")] GeminiSEM,
        [Description("MERLIN")] MERLIN,
        [Description("Sigma")] Sigma,
        [Description("Axio Observer")] AxioObserver,
        [Description("Axio Imager")] AxioImager,
        [Description("Axio Examiner")] AxioExaminer,
        [Description("Lattice Lightsheet")] LatticeLightsheet,
        [Description("Visioner")] Visioner,
        [Description("Software Only")] SoftwareOnly,
        [Description("Provisioning")] Provisioning,
        [Description("UNKNOWN")] UNKNOWN,
        // Asset types of the agent's things (ThingFactory, settings); appended so the values above keep their numbers.
        [Description("Windows")] Windows,
        [Description("ZenlelioPS_Generic")] ZenlelioPS_Generic,
        [Description("Undefined")] Undefined,
        [Description("LM")] LM,
        [Description("LMM")] LMM,
        [Description("LM_OBS")] LM_OBS,
        [Description("LM_HXC")] LM_HXC,
        [Description("LM_ALB")] LM_ALB,
        [Description("LM_LVC")] LM_LVC,
        [Description("LM_XPLORE")] LM_XPLORE,
        [Description("LM_OLS")] LM_OLS,
        [Description("LM_SmartBrain")] LM_SmartBrain,
        [Description("LM_SmartTube")] LM_SmartTube,
        [Description("LM_SmartZoom")] LM_SmartZoom,
        [Description("SmartZoom5")] SmartZoom5,
        [Description("XRMCCC")] XRMCCC,
        [Description("ZO")] ZO,
        [Description("EM")] EM,
        [Description("EMM")] EMM,
        [Description("ETeds")] ETeds,
        [Description("MINCS")] MINCS,
        [Description("MetroTom")] MetroTom,
        [Description("MetroText")] MetroText,
        [Description("ZDT")] ZDT,
        [Description("DB")] DB
    }
}
