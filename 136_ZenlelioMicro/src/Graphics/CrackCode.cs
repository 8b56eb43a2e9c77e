/*
 * Internal byte-sized crack directions E, N, W, S numbered 0 to 3.
 */
namespace Zenlelio.Micro.Graphics
{
	internal enum CrackCode : byte
	{
		E = 0,
		N = 1,
		W = 2,
		S = 3
	}
}
