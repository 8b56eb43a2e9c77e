/*
 * Pairs a segment type with its bytes, given either as a raw pointer and size or as a BinaryData
 * whose Length, cast to int, becomes the size; the other source stays null or zero.
 */
using System;

namespace Zenlelio.Micro {
  public struct BinarySegmentEntry {
    public int SegmentType;
    public int SegmentSize;
    public IntPtr SegmentPtr;
    public BinaryData SegmentBinaryData;

    public BinarySegmentEntry(int type, int size, IntPtr data) {
      SegmentType = type;
      SegmentSize = size;
      SegmentPtr = data;
      SegmentBinaryData = null;
    }

    public BinarySegmentEntry(int type, BinaryData segmentData) {
      SegmentType = type;
      SegmentSize = (int)segmentData.Length;
      SegmentBinaryData = segmentData;
      SegmentPtr = IntPtr.Zero;
    }
  }
}
