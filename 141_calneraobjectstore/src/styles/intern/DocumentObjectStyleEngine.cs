/*
 * Style engine that ties its cached object styles to a browser document by listening to the
 * document's pixel size, region, object and style rule events. Each handler first filters out
 * events for another image or for the other analysis store. It then either reloads the rules,
 * clears the cache with a reset notification, or removes the cache entries for single objects.
 */
using System.Linq;
using calnera.browser;
using calnera.objectstore.styles;
using calnera.ImageAbstraction;

namespace calnera.objectstore.styles.intern
{
	internal class DocumentObjectStyleEngine : ObjectStyleEngine
	{
		private Document m_document;

		protected override void SetDocumentOverride(IDocument document)
		{
			// Setting the same document again does nothing, so handlers are not added twice; a
			// non-browser document leaves the engine with no subscriptions.
			if (m_document != document)
			{
				if (m_document != null)
				{
					m_document.PixelSizeChanged -= OnPixelSizeChanged;
					m_document.RegionModified -= OnRegionModified;
					m_document.ObjectChanged -= OnObjectsChanged;
					m_document.ObjectStyleRuleChanged -= OnDocumentRulesChanged;
				}

				m_document = document as Document;
				if (m_document != null)
				{
					m_document.PixelSizeChanged += OnPixelSizeChanged;
					m_document.RegionModified += OnRegionModified;
					m_document.ObjectChanged += OnObjectsChanged;
					m_document.ObjectStyleRuleChanged += OnDocumentRulesChanged;
				}
			}
		}

		private void OnPixelSizeChanged(object sender, ScopeEventArgs e)
		{
			// Pixel size and region changes matter only for this engine's image, and only when
			// some rule depends on scale or content respectively.
			if (e.Image.Id != ImageId)
				return;

			if (GetCurrentRules().Any(rule => rule.RefreshFlags.HasFlag(RuleRefreshFlags.Scale)))
			{
				ClearCache();
				OnStylesChanged(ObjectStyleEventArgs.Reset);
			}
		}

		private void OnRegionModified(object sender, RegionModifiedEventArgs e)
		{
			if (e.Image.Id != ImageId)
				return;

			if (GetCurrentRules().Any(rule => rule.RefreshFlags.HasFlag(RuleRefreshFlags.Content)))
			{
				ClearCache();
				OnStylesChanged(ObjectStyleEventArgs.Reset);
			}
		}

		private void OnObjectsChanged(object sender, ObjectEventArgs e)
		{
			if (e.UseAnalysis != UseAnalysis)
				return;

			if( e.Change == ObjectChangeType.ObjectColorCoding )
			{
				// A change of the colour-coding rule reloads the rules; other colour-coding
				// changes only clear the cache, without a reset notification.
				if( e.Modification.HasFlag(ObjectModification.ObjectColorCodingRule) )
				{
					ReloadStyleRules();
				}
				else
				{
					ClearCache();
				}
				return;
			}

			// HasFlag with the combined value is true only for rules carrying both Scale and
			// Content. Otherwise, non-merged changes drop just the listed objects, and merges
			// change nothing.
			if (GetCurrentRules().Any(rule => rule.RefreshFlags.HasFlag(RuleRefreshFlags.Scale | RuleRefreshFlags.Content)))
			{
				ClearCache();
				OnStylesChanged(ObjectStyleEventArgs.Reset);
			}
			else if (e.Change != ObjectChangeType.Merged)
			{
				RemoveCache(e.ObjectIds);
			}
		}

		private void OnDocumentRulesChanged(object sender, ObjectStyleRuleArgs e)
		{
			if ((e.UseAnalysis == UseAnalysis))
				ReloadStyleRules();
		}
	}
}
