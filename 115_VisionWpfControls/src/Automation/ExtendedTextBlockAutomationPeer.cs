/*
 * Lets automation clients read an ExtendedTextBlock's Text through the Value pattern. The value is
 * reported as read-only, and SetValue has no effect.
 */
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Vision.Wpf.Controls.Automation
{
	internal class ExtendedTextBlockAutomationPeer : TextBlockAutomationPeer, IValueProvider
	{
		public bool IsReadOnly => true;

		public string Value => (Owner as ExtendedTextBlock).Text;

		public ExtendedTextBlockAutomationPeer(ExtendedTextBlock owner)
			: base(owner)
		{
		}

		public void SetValue(string value)
		{
		}

		public override object GetPattern(PatternInterface patternInterface)
		{
			// Value requests are answered by this peer itself; every other pattern falls back to
			// the text block behaviour.
			if (patternInterface == PatternInterface.Value)
			{
				return this;
			}
			return base.GetPattern(patternInterface);
		}
	}
}
