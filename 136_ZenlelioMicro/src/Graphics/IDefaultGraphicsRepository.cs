/*
 * Persistable store of default graphic elements: set one as default, fetch, or reset one or all.
 */
namespace Zenlelio.Micro.Graphics
{
	public interface IDefaultGraphicsRepository : IXPersistable
	{
		void SetAsDefault(global::Zenlelio.Micro.Graphics.GraphicElement ge);

		global::Zenlelio.Micro.Graphics.GraphicElement GetGraphicElement(global::Zenlelio.Micro.Graphics.GraphicElement ge);

		void Reset(global::Zenlelio.Micro.Graphics.GraphicElement ge);

		void ResetAll();
	}
}
