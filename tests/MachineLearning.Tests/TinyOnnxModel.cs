using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MachineLearning.Tests
{
    /// <summary>
    /// Writes a small ONNX model (protobuf ModelProto, opset 13) of float tensors for the tests;
    /// the model files the program loads are not in the tree.
    /// </summary>
    internal sealed class TinyOnnxModel
    {
        private readonly List<byte[]> m_nodes = new List<byte[]>();
        private readonly List<byte[]> m_inputs = new List<byte[]>();
        private readonly List<byte[]> m_outputs = new List<byte[]>();
        private readonly List<byte[]> m_initializers = new List<byte[]>();

        /// <summary>Dimensions: a number is fixed, null is a named free dimension.</summary>
        public TinyOnnxModel Input(string name, params int?[] dims) { m_inputs.Add(ValueInfo(name, dims)); return this; }

        public TinyOnnxModel Output(string name, params int?[] dims) { m_outputs.Add(ValueInfo(name, dims)); return this; }

        public TinyOnnxModel Constant(string name, int[] dims, float[] values)
        {
            var t = new Proto();
            foreach (int d in dims) t.Varint(1, d);
            t.Varint(2, 1);
            var data = new MemoryStream();
            foreach (float v in values) data.Write(System.BitConverter.GetBytes(v), 0, 4);
            t.Bytes(4, data.ToArray());
            t.String(8, name);
            m_initializers.Add(t.ToArray());
            return this;
        }

        /// <summary>A node; attributes are ints (long) or int lists (long[]).</summary>
        public TinyOnnxModel Node(string opType, string[] inputs, string output, params (string name, object value)[] attributes)
        {
            var n = new Proto();
            foreach (string i in inputs) n.String(1, i);
            n.String(2, output);
            n.String(3, output + "_node");
            n.String(4, opType);
            foreach (var (name, value) in attributes)
            {
                var a = new Proto();
                a.String(1, name);
                if (value is long[] list)
                {
                    foreach (long v in list) a.Varint(8, v);
                    a.Varint(20, 7);
                }
                else
                {
                    a.Varint(3, (long)value);
                    a.Varint(20, 2);
                }
                n.Message(5, a);
            }
            m_nodes.Add(n.ToArray());
            return this;
        }

        public void Save(string path)
        {
            var graph = new Proto();
            foreach (byte[] n in m_nodes) graph.Bytes(1, n);
            graph.String(2, "tiny");
            foreach (byte[] i in m_initializers) graph.Bytes(5, i);
            foreach (byte[] i in m_inputs) graph.Bytes(11, i);
            foreach (byte[] o in m_outputs) graph.Bytes(12, o);
            var opset = new Proto();
            opset.String(1, "");
            opset.Varint(2, 13);
            var model = new Proto();
            model.Varint(1, 7);
            model.Message(7, graph);
            model.Message(8, opset);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, model.ToArray());
        }

        private static byte[] ValueInfo(string name, int?[] dims)
        {
            var shape = new Proto();
            for (int i = 0; i < dims.Length; i++)
            {
                var d = new Proto();
                if (dims[i].HasValue) d.Varint(1, dims[i].Value); else d.String(2, name + "_d" + i);
                shape.Message(1, d);
            }
            var tensor = new Proto();
            tensor.Varint(1, 1);
            tensor.Message(2, shape);
            var type = new Proto();
            type.Message(1, tensor);
            var info = new Proto();
            info.String(1, name);
            info.Message(2, type);
            return info.ToArray();
        }

        private sealed class Proto
        {
            private readonly MemoryStream m_stream = new MemoryStream();

            public void Varint(int field, long value) { Raw((ulong)(field << 3)); Raw((ulong)value); }
            public void String(int field, string value) => Bytes(field, Encoding.UTF8.GetBytes(value));
            public void Message(int field, Proto message) => Bytes(field, message.ToArray());

            public void Bytes(int field, byte[] value)
            {
                Raw((ulong)((field << 3) | 2));
                Raw((ulong)value.Length);
                m_stream.Write(value, 0, value.Length);
            }

            public byte[] ToArray() => m_stream.ToArray();

            private void Raw(ulong v)
            {
                while (v >= 0x80) { m_stream.WriteByte((byte)(v | 0x80)); v >>= 7; }
                m_stream.WriteByte((byte)v);
            }
        }
    }
}
