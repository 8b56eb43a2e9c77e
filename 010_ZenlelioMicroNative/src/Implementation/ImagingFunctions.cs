/*
 * Passes the request to fill a rectangle of a bitonal image buffer with one value straight to the
 * native interop singleton, without managed-side checks.
 */
namespace Zenlelio.Micro.Native.Implementation
{
  using System;

  using Zenlelio.Micro.Native.Interfaces;
  using Zenlelio.Micro.Native.Implementation.Interop;

  class ImagingFunctions : IImagingFunctions
  {
    public void FillBitonal(IntPtr data, int stride, int width, int height, int rectX, int rectY, int rectWidth, int rectHeight, bool value)
    {
      NativeInterop.Instance.FillBitonal(data, stride, width, height, rectX, rectY, rectWidth, rectHeight, value);
    }
  }
}
