/*
 * Holds positions as a binary attachment of doubles and records the attachment's name for XML.
 * Only the name is persisted; the data is attached separately by name. SetValues builds a new
 * buffer with a small header ahead of the values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    public class PositionBinaryList : IXPersistable
    {
        private string attachmentName;
        private BinaryData? data;

        /// <summary>
        /// Setting data also records its Name as the attachment name; setting null clears both.
        /// </summary>
        public BinaryData? Data
        {
            get => data;
            set
            {
                if (value != null)
                {
                    data = value;
                    attachmentName = value.Name;
                }
                else
                {
                    data = null;
                    attachmentName = string.Empty;
                }
            }
        }

        /// <summary>
        /// Position index 0 maps to ReadDouble slot 1, because SetValues writes an 8-byte header,
        /// the width of one double, ahead of the values.
        /// </summary>
        public double GetValue(int index)
        {
            return Data.ReadDouble(index + 1);
        }

        public void SetValues(IList<double> list)
        {
            var doubles = list.ToArray();
            int n = doubles.Length * sizeof(double);

            // The layout is a 4-byte total length, a 4-byte value count, then the raw doubles. For
            // 3 values, n is 24, the buffer is 32 bytes, and the header holds 32 and 3.
            var timestamps = new byte[8 + n];
            Buffer.BlockCopy(BitConverter.GetBytes(timestamps.Length), 0, timestamps, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(doubles.Length), 0, timestamps, 4, 4);
            Buffer.BlockCopy(doubles, 0, timestamps, 8, n);

            // The previous data is disposed before it is replaced.
            if (Data != null)
            {
                Data.SafeDispose();
            }
            // Name is set in the initializer before the property setter runs, so the recorded
            // attachment name becomes TimeStamps.
            Data = new BinaryData(MemoryKind.Plain, timestamps.Length)
            {
                Name = "TimeStamps",
                DataFormat = "CZTIMS"
            };
            Data.Write(0, timestamps, 0, timestamps.Length);
        }

        /// <summary>
        /// Copies the name and, when present, a clone of the data.
        /// </summary>
        public PositionBinaryList Clone()
        {
            var bl = new PositionBinaryList();

            bl.attachmentName = attachmentName;
            if (data != null)
            {
                bl.data = data.Clone();
            }

            return bl;
        }

        /// <summary>
        /// Only the name is read; Data stays as it was until it is attached again.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            attachmentName = st.GetElementValue("AttachmentName", string.Empty);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("AttachmentName", attachmentName);
        }
    }
}
