/*
 * Builds and indexes 5-D float tensors for ONNX Runtime in one of two axis orders: channels-last
 * (batch, Z, Y, X, C) when isTensorFlow is true, and channels-first (batch, C, Z, Y, X) otherwise.
 * The accessor and writer delegates capture the tensor and a batch index, so callers address
 * elements by logical coordinates whatever the layout. 2-D model outputs gain or lose a Z axis of
 * size 1, so the rest of the code can work with five dimensions.
 */
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using System;
using System.Linq;

namespace calnera.analysis.operations.dl
{
    public class TensorArrayHelper
    {
        public static Tensor<float> Create5DTensorArray(ModelShape inputShape, int batch, bool isTensorFlow)
        {
            if (isTensorFlow)
            {
                return new DenseTensor<float>([batch, inputShape.Z, inputShape.Y, inputShape.X, inputShape.C]);
            }
            else
            {
                return new DenseTensor<float>([batch, inputShape.C, inputShape.Z, inputShape.Y, inputShape.X]);
            }
            
        }

        public static int GetTensorChannelCount(Tensor<float> tensorArray, bool isTensorFlow)
        {
            // Any rank other than 5 throws.
            ArgumentOutOfRangeException.ThrowIfNotEqual(tensorArray.Dimensions.Length, 5);

            return isTensorFlow ? tensorArray.Dimensions[4] : tensorArray.Dimensions[1];
        }

        /// <summary>
        /// The delegate takes (channel, x, y, z) in that order at a fixed batch; for example,
        /// channels-first maps (2, 10, 5, 0) to tensorArray[batch, 2, 0, 5, 10].
        /// </summary>
        public static Func<int, int, int, int, float> GetTensorDataAccessor(Tensor<float> tensorArray, int batch, bool isTensorFlow)
        {
            ArgumentOutOfRangeException.ThrowIfNotEqual(tensorArray.Dimensions.Length, 5);

            if (isTensorFlow)
                return new Func<int, int, int, int, float>((ci, xi, yi, zi) => tensorArray[batch, zi, yi, xi, ci]);
            else
                return new Func<int, int, int, int, float>((ci, xi, yi, zi) => tensorArray[batch, ci, zi, yi, xi]);
        }

        /// <summary>
        /// Channel, Z plane and batch are fixed, so each writer fills a single 2-D slice addressed
        /// by (x, y).
        /// </summary>
        public static Action<int, int, float> GetTensorDataWriter(Tensor<float> tensorArray, int channel, int plane, int batch, bool isTensorFlow)
        {
            ArgumentOutOfRangeException.ThrowIfNotEqual(tensorArray.Dimensions.Length, 5);

            if (isTensorFlow)
                return new Action<int, int, float>((xi, yi, value) => { tensorArray[batch, plane, yi, xi, channel] = value; });
            else
                return new Action<int, int, float>((xi, yi, value) => { tensorArray[batch, channel, plane, yi, xi] = value; });
        }

        public static Tensor<float>[] Reshape4DTensorTo5DIfNeeded(IDisposableReadOnlyCollection<DisposableNamedOnnxValue> arrays, bool isTensorFlow, bool isModel3D)
        {
            // 3-D model outputs are returned as they are, with no rank check.
            if (isModel3D)
                return arrays.Select(el => el.AsTensor<float>())
                    .ToArray();

            // Every output must be 4-D; a single wrong rank throws before any reshape.
            if (arrays.Any(e => e.AsTensor<float>().Dimensions.Length != 4))
                throw new ArgumentOutOfRangeException("Input tensor arrays must be 4D.");

            return isTensorFlow 
                ? arrays.Select(el => 
                    {
                        var tArray = el.AsTensor<float>();
                        // A channels-last (N, Y, X, C) tensor gains Z at index 1; for example,
                        // [1,256,256,3] becomes [1,1,256,256,3].
                        return tArray.Reshape([tArray.Dimensions[0], 1, tArray.Dimensions[1], tArray.Dimensions[2], tArray.Dimensions[3]]);
                    }).ToArray()
                : arrays.Select(el => 
                    {
                        var tArray = el.AsTensor<float>();
                        // A channels-first (N, C, Y, X) tensor gains Z at index 2.
                        return tArray.Reshape([tArray.Dimensions[0], tArray.Dimensions[1], 1, tArray.Dimensions[2], tArray.Dimensions[3]]);
                    }).ToArray();
        }

        public static Tensor<float> Reshape5DTensorTo4DIfNeeded(Tensor<float> tensorArray, bool isTensorFlow, bool isModel3D)
        {
            if (isModel3D)
                return tensorArray;

            ArgumentOutOfRangeException.ThrowIfNotEqual(tensorArray.Dimensions.Length, 5);

            // Drops Z, which is index 1 for channels-last and index 2 for channels-first; that
            // axis must have size 1 so the element count still matches.
            return isTensorFlow
                ? tensorArray.Reshape([tensorArray.Dimensions[0], tensorArray.Dimensions[2], tensorArray.Dimensions[3], tensorArray.Dimensions[4]])
                : tensorArray.Reshape([tensorArray.Dimensions[0], tensorArray.Dimensions[1], tensorArray.Dimensions[3], tensorArray.Dimensions[4]]);
        }
    }
}
