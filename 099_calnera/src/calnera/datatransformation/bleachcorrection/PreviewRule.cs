/*
 * Holds a preview result (source frame and plane, optional means, document and scope) and a
 * scheduling rule whose instances conflict only when they share one family object.
 */
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using System.Runtime.InteropServices;

namespace calnera.datatransformation.bleachcorrection
{
  public class PreviewOutput
  {
    public int SourceFrame;
    public int SourcePlane;
    public double? StartMean;
    public double? SourceMean;
    public calnera.browser.Document Document;
    public calnera.browser.ScopeBasePtr Scope;
  }

  public class PreviewRule : ISchedulingRule
  {
    private object m_family;

    public PreviewRule(object family)
    {
      this.m_family = family;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool isConflicting(ISchedulingRule rule)
    {
      PreviewRule previewRule = rule as PreviewRule;
      // Families are compared by reference, so only rules built with the same family object
      // conflict.
      if (previewRule != null && previewRule.m_family == this.m_family)
        return true;
      else
        return false;
    }
  }
}
