/*
 * Connected or Disconnected, implicitly numbered 0 and 1.
 */
namespace Zenlelio.Micro.Graphics
{
	public enum ConnectionType
	{
		Connected,
		Disconnected
	}
}
