/*
 * Text shape at a position, with its text and a layout flag.
 */
using global::System.Windows;

namespace Zenlelio.Micro.Graphics
{
	public interface ITextShape : IShape
	{
		Point Position { get; }

		string Text { get; }

		bool HasStackPanelBehaviour { get; }
	}
}
