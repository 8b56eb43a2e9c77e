/*
 * Creates a style engine bound to the feature context's document and an image, plus a rule context
 * from that engine, and releases both on Dispose.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.styles;

namespace calnera.objectstore.featureprovider.styles;

internal class RuleContextProxy : IDisposable
{
    private IObjectStyleEngine? m_engine;
    private RuleContext? m_ruleContext;

    public RuleContextProxy(IFeatureContext featureContext, IImage5D image)
    {
        m_engine = ObjectStyleEngineFactory.Create();
        m_engine.SetSource(featureContext.Document, image, featureContext.Factory.UseAnalysis);
        m_ruleContext = m_engine.CreateContext();
    }

    public IObjectStyleEngine Engine => m_engine!;

    public RuleContext RuleContext => m_ruleContext!;

    public void Dispose()
    {
        // The rule context is released before the engine that created it. Clearing the fields
        // makes a repeated Dispose do nothing, but the properties then return null.
        if (m_ruleContext != null)
        {
            m_ruleContext.Dispose();
            m_ruleContext = null!;
        }

        if (m_engine != null)
        {
            m_engine.Dispose();
            m_engine = null!;
        }
    }
}
