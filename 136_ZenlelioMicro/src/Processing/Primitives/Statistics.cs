/*
 * Computes descriptive statistics (mean, sample variance and standard deviation, skewness, excess
 * kurtosis, minimum and maximum) from four raw power sums and a sample count. The sums come either
 * from a histogram, where each bin index is a value, or from walking an image buffer directly.
 * Merge combines two instances by adding their sums and counts before recomputing.
 * CalculateStatistics turns the sums into the reported figures and sets the valid flag, and every
 * public figure reads NaN until that flag is set.
 */
using System;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Processing.Primitives
{
	public class Statistics
	{
		/// <summary>
		/// Running sums of the values and of their squares, cubes and fourth powers; together with
		/// size they are all Merge needs to combine two instances.
		/// </summary>
		private double sum1;
		private double sum2;
		private double sum3;
		private double sum4;
		private double mean;
		private double stdev;
		private double min;
		private double max;
		private double var;
		private double kur;
		private double skew;
		private ulong size;

		/// <summary>
		/// Set only by CalculateStatistics, and only when at least one sample was counted.
		/// </summary>
		private bool isValid;

		/// <summary>
		/// Minimum and maximum start at opposite extremes so the first real value replaces both.
		/// </summary>
		public Statistics()
		{
			min = double.MaxValue;
			max = double.MinValue;
			size = 0;
			isValid = false;
			sum1 = sum2 = sum3 = sum4 = 0;
		}

		public double Maximum => isValid ? max : double.NaN;

		public double Minimum => isValid ? min : double.NaN;

		public double Mean => isValid ? mean : double.NaN;

		public double Sum => isValid ? sum1 : double.NaN;

		public double StandardDeviation => isValid ? stdev : double.NaN;

		public double Variance => isValid ? var : double.NaN;

		public double Kurtosis => isValid ? kur : double.NaN;

		public double Skewness => isValid ? skew : double.NaN;

		/// <summary>
		/// The sample count as a double, so that it can also report NaN.
		/// </summary>
		public double Count => isValid ? size : double.NaN;

		/// <summary>
		/// Returns one Statistics per channel or component. The 8-bit types go through a 256-bin
		/// histogram per channel; the others are accumulated straight from the buffer, where size
		/// is treated as a byte length, divided by the element width and then by the elements per
		/// pixel to give a pixel count.
		/// </summary>
		public static unsafe Statistics[] CalculateFromImageData(IntPtr buffer, int size, PixelType pixelType, StatisticsEvaluationMode evaluationMode)
		{
			int componentCount = PixelHelper.GetComponentCount(pixelType);
			// In Absolute mode a non-integer type with 2 or 6 components is halved, because those
			// types report one magnitude per real and imaginary pair: 6 becomes 3 results for
			// Bgr192ComplexFloat.
			if (evaluationMode == StatisticsEvaluationMode.Absolute && !PixelHelper.GetIsInteger(pixelType))
			{
				if (componentCount == 2 || componentCount == 6)
				{
					componentCount /= 2;
				}
			}

			Statistics[] results = new Statistics[componentCount];
			for (int i = 0; i < componentCount; i++)
			{
				results[i] = new Statistics();
			}

			switch (pixelType)
			{
				case PixelType.Gray8:
					{
						// Bin i counts the pixels of value i, which is how CalculateFromHistogram
						// reads it.
						ulong[] histogram = new ulong[256];
						Histogrammer.HistogramGray8(buffer, histogram, size);
						results[0].CalculateFromHistogram(histogram);
						return results;
					}

				case PixelType.Bgr24:
					{
						ulong[][] histograms = new ulong[3][]
						{
					new ulong[256],
					new ulong[256],
					new ulong[256]
						};
						Histogrammer.HistogramBgr24(buffer, histograms, size);
						for (int channel = 0; channel < 3; channel++)
						{
							results[channel].CalculateFromHistogram(histograms[channel]);
						}

						return results;
					}

				case PixelType.Bgra32:
					{
						ulong[][] histograms = new ulong[4][]
						{
					new ulong[256],
					new ulong[256],
					new ulong[256],
					new ulong[256]
						};
						Histogrammer.HistogramBgra32(buffer, histograms, size);
						for (int channel = 0; channel < 4; channel++)
						{
							results[channel].CalculateFromHistogram(histograms[channel]);
						}

						return results;
					}

			}

			// Direct accumulation for the wider and float types; slot i of each array belongs to
			// channel or component i.
			double[] sums = new double[componentCount];
			double[] sumsOfSquares = new double[componentCount];
			double[] sumsOfCubes = new double[componentCount];
			double[] sumsOfFourthPowers = new double[componentCount];
			double[] minima = new double[componentCount];
			double[] maxima = new double[componentCount];
			for (int i = 0; i < componentCount; i++)
			{
				sums[i] = (sumsOfSquares[i] = 0.0);
				sumsOfCubes[i] = (sumsOfFourthPowers[i] = 0.0);
				minima[i] = double.MaxValue;
				maxima[i] = double.MinValue;
			}

			// One counter per channel or component, so a NaN lowers only the sample count of the
			// channel it occurs in.
			int[] nanCount = new int[componentCount];
			switch (pixelType)
			{
				case PixelType.Gray16:
					{
						// Two bytes per ushort, so a 1024-byte buffer gives 512 pixels.
						size /= 2;
						ushort* pixels = (ushort*)(void*)buffer;
						int index = 0;
						// No NaN check here, since integer samples cannot be NaN.
						while (index < size)
						{
							float value = pixels[index++];
							float square = value * value;
							if (value < minima[0])
							{
								minima[0] = value;
							}

							if (value > maxima[0])
							{
								maxima[0] = value;
							}

							sums[0] += value;
							sumsOfSquares[0] += square;
							sumsOfCubes[0] += square * value;
							sumsOfFourthPowers[0] += square * square;
						}

						break;
					}

				case PixelType.Bgr48:
					{
						// The halved size counts ushort elements; each pass reads three, one per
						// channel, and the division by 3 after the loop turns elements into
						// pixels: 600 bytes give 300 elements and 100 pixels.
						size /= 2;
						ushort* pixels = (ushort*)(void*)buffer;
						int index = 0;
						while (index < size)
						{
							for (int channel = 0; channel < 3; channel++)
							{
								float value = pixels[index++];
								float square = value * value;
								if (value < minima[channel])
								{
									minima[channel] = value;
								}

								if (value > maxima[channel])
								{
									maxima[channel] = value;
								}

								sums[channel] += value;
								sumsOfSquares[channel] += square;
								sumsOfCubes[channel] += square * value;
								sumsOfFourthPowers[channel] += square * square;
							}
						}

						size /= 3;
						break;
					}

				case PixelType.Gray32Float:
					{
						if (evaluationMode == StatisticsEvaluationMode.Absolute)
						{
							size /= 4;
							float* pixels = (float*)(void*)buffer;
							int index = 0;
							while (index < size)
							{
								// Absolute mode uses the magnitude; Math.Abs keeps NaN as NaN, so
								// the check below still catches it.
								float value = Math.Abs(pixels[index++]);
								float square = value * value;
								// A NaN is counted and skipped, so it touches neither the extremes
								// nor the sums.
								if (float.IsNaN(value))
								{
									nanCount[0]++;
									continue;
								}

								if (value < minima[0])
								{
									minima[0] = value;
								}

								if (value > maxima[0])
								{
									maxima[0] = value;
								}

								sums[0] += value;
								sumsOfSquares[0] += square;
								sumsOfCubes[0] += square * value;
								sumsOfFourthPowers[0] += square * square;
							}
						}
						else
						{
							size /= 4;
							float* pixels = (float*)(void*)buffer;
							int index = 0;
							while (index < size)
							{
								float value = pixels[index++];
								float square = value * value;
								if (float.IsNaN(value))
								{
									nanCount[0]++;
									continue;
								}

								if (value < minima[0])
								{
									minima[0] = value;
								}

								if (value > maxima[0])
								{
									maxima[0] = value;
								}

								sums[0] += value;
								sumsOfSquares[0] += square;
								sumsOfCubes[0] += square * value;
								sumsOfFourthPowers[0] += square * square;
							}
						}

						break;
					}

				case PixelType.Bgr96Float:
					{
						if (evaluationMode == StatisticsEvaluationMode.Absolute)
						{
							size /= 4;
							float* pixels = (float*)(void*)buffer;
							int index = 0;
							while (index < size)
							{
								for (int channel = 0; channel < 3; channel++)
								{
									float value = Math.Abs(pixels[index++]);
									float square = value * value;
									if (float.IsNaN(value))
									{
										nanCount[channel]++;
										continue;
									}

									if (value < minima[channel])
									{
										minima[channel] = value;
									}

									if (value > maxima[channel])
									{
										maxima[channel] = value;
									}

									sums[channel] += value;
									sumsOfSquares[channel] += square;
									sumsOfCubes[channel] += square * value;
									sumsOfFourthPowers[channel] += square * square;
								}
							}
						}
						else
						{
							size /= 4;
							float* pixels = (float*)(void*)buffer;
							int index = 0;
							while (index < size)
							{
								for (int channel = 0; channel < 3; channel++)
								{
									float value = pixels[index++];
									float square = value * value;
									if (float.IsNaN(value))
									{
										nanCount[channel]++;
										continue;
									}

									if (value < minima[channel])
									{
										minima[channel] = value;
									}

									if (value > maxima[channel])
									{
										maxima[channel] = value;
									}

									sums[channel] += value;
									sumsOfSquares[channel] += square;
									sumsOfCubes[channel] += square * value;
									sumsOfFourthPowers[channel] += square * square;
								}
							}
						}

						// Three floats per pixel: 1200 bytes give 300 floats and 100 pixels.
						size /= 3;
						break;
					}

				case PixelType.Gray64ComplexFloat:
					// Absolute mode folds each real and imaginary pair into one magnitude in slot
					// 0; otherwise the two parts are tracked as separate components.
					if (evaluationMode == StatisticsEvaluationMode.Absolute)
					{
						size /= 4;
						float* pixels = (float*)(void*)buffer;
						int index = 0;
						while (index < size)
						{
							float real = pixels[index++];
							float imaginary = pixels[index++];
							// Magnitude of the pair: real 3 and imaginary 4 give 5.
							float value = (float)Math.Sqrt(real * real + imaginary * imaginary);
							float square = value * value;
							if (float.IsNaN(value))
							{
								nanCount[0]++;
								continue;
							}

							if (value < minima[0])
							{
								minima[0] = value;
							}

							if (value > maxima[0])
							{
								maxima[0] = value;
							}

							sums[0] += value;
							sumsOfSquares[0] += square;
							sumsOfCubes[0] += square * value;
							sumsOfFourthPowers[0] += square * square;
						}
					}
					else
					{
						size /= 4;
						float* pixels = (float*)(void*)buffer;
						int index = 0;
						while (index < size)
						{
							for (int component = 0; component < 2; component++)
							{
								float value = pixels[index++];
								float square = value * value;
								if (float.IsNaN(value))
								{
									nanCount[component]++;
									continue;
								}

								if (value < minima[component])
								{
									minima[component] = value;
								}

								if (value > maxima[component])
								{
									maxima[component] = value;
								}

								sums[component] += value;
								sumsOfSquares[component] += square;
								sumsOfCubes[component] += square * value;
								sumsOfFourthPowers[component] += square * square;
							}
						}
					}

					// Two floats per pixel in both modes, so the float count is halved into a
					// pixel count.
					size /= 2;
					break;
				case PixelType.Bgr192ComplexFloat:
					// Absolute mode yields three magnitudes, one per channel; otherwise all six
					// real and imaginary parts are separate components.
					if (evaluationMode == StatisticsEvaluationMode.Absolute)
					{
						size /= 4;
						float* pixels = (float*)(void*)buffer;
						int index = 0;
						while (index < size)
						{
							for (int channel = 0; channel < 3; channel++)
							{
								float real = pixels[index++];
								float imaginary = pixels[index++];
								float value = (float)Math.Sqrt(real * real + imaginary * imaginary);
								float square = value * value;
								if (float.IsNaN(value))
								{
									nanCount[channel]++;
									continue;
								}

								if (value < minima[channel])
								{
									minima[channel] = value;
								}

								if (value > maxima[channel])
								{
									maxima[channel] = value;
								}

								sums[channel] += value;
								sumsOfSquares[channel] += square;
								sumsOfCubes[channel] += square * value;
								sumsOfFourthPowers[channel] += square * square;
							}
						}
					}
					else
					{
						size /= 4;
						float* pixels = (float*)(void*)buffer;
						int index = 0;
						while (index < size)
						{
							for (int component = 0; component < 6; component++)
							{
								float value = pixels[index++];
								float square = value * value;
								if (float.IsNaN(value))
								{
									nanCount[component]++;
									continue;
								}

								if (value < minima[component])
								{
									minima[component] = value;
								}

								if (value > maxima[component])
								{
									maxima[component] = value;
								}

								sums[component] += value;
								sumsOfSquares[component] += square;
								sumsOfCubes[component] += square * value;
								sumsOfFourthPowers[component] += square * square;
							}
						}
					}

					// Six floats per pixel in both modes.
					size /= 6;
					break;
			}

			// Hands the sums and extremes to each result and lets CalculateStatistics derive the
			// figures.
			for (int i = 0; i < componentCount; i++)
			{
				results[i].sum1 = sums[i];
				results[i].sum2 = sumsOfSquares[i];
				results[i].sum3 = sumsOfCubes[i];
				results[i].sum4 = sumsOfFourthPowers[i];
				results[i].min = minima[i];
				results[i].max = maxima[i];
				// The pixel count minus the NaNs counted in this channel; see nanCount.
				results[i].size = (ulong)(size - nanCount[i]);
				results[i].CalculateStatistics();
			}

			return results;
		}

		/// <summary>
		/// Only a valid other is folded in, so merging an empty instance changes nothing. Adding
		/// raw sums and counts and then recomputing gives the same figures as one pass over both
		/// sample sets.
		/// </summary>
		public void Merge(Statistics other)
		{
			if (other.isValid)
			{
				sum1 += other.sum1;
				sum2 += other.sum2;
				sum3 += other.sum3;
				sum4 += other.sum4;
				size += other.size;
				min = Math.Min(min, other.min);
				max = Math.Max(max, other.max);
				CalculateStatistics();
			}
		}

		public override string ToString()
		{
			return string.Format("Min:{0:g} Max:{1:g} Mean:{2:g6}", Minimum, Maximum, Mean);
		}

		protected void CalculateStatistics()
		{
			// All derived figures are reset first, so with a zero count everything stays NaN and
			// the instance stays invalid.
			isValid = false;
			var = (stdev = (skew = (kur = (mean = double.NaN))));
			if (size != 0)
			{
				double firstMoment = sum1 / (double)size;
				double secondMoment = sum2 / (double)size;
				double thirdMoment = sum3 / (double)size;
				double fourthMoment = sum4 / (double)size;
				double squaredMean = firstMoment * firstMoment;
				// Population variance E[x²] − E[x]²: values 1, 2, 3 give 14/3 − 4 = 2/3.
				double centralSecondMoment = secondMoment - squaredMean;
				mean = firstMoment;
				// The factor n/(n−1) turns it into the sample variance: 2/3 · 3/2 = 1, so stdev is
				// 1. With one sample, variance and stdev stay NaN although the instance becomes
				// valid.
				if (size > 1)
				{
					double correction = (double)size / (double)(size - 1);
					var = centralSecondMoment * correction;
					stdev = Math.Sqrt(var);
				}

				// Skewness and kurtosis use the population moment, not the corrected variance;
				// zero spread, as when all values are equal, leaves both at 0.
				double skewDenominator = Math.Sqrt(centralSecondMoment) * centralSecondMoment;
				skew = 0.0;
				if (skewDenominator != 0.0)
				{
					// Third central moment expanded from raw moments, E[x³] − 3·E[x]·E[x²] +
					// 2·E[x]³: for 1, 2, 3 it is 12 − 28 + 16 = 0, so skew is 0.
					skew = (thirdMoment - 3.0 * firstMoment * secondMoment + 2.0 * firstMoment * squaredMean) / skewDenominator;
				}

				double kurtosisDenominator = centralSecondMoment * centralSecondMoment;
				kur = 0.0;
				if (kurtosisDenominator != 0.0)
				{
					// Fourth central moment from raw moments, divided by the squared population
					// variance, minus 3 for excess kurtosis: for 1, 2, 3 the moment is 2/3, the
					// ratio 1.5, so kur is −1.5.
					kur = (fourthMoment - 4.0 * firstMoment * thirdMoment + 6.0 * secondMoment * squaredMean - 3.0 * squaredMean * squaredMean) / kurtosisDenominator - 3.0;
				}

				isValid = true;
			}
		}

		/// <summary>
		/// Treats each bin index as a value and its count as the number of samples. The sums are
		/// added to, not reset, so it needs a fresh instance. Min is the first non-empty bin and
		/// max the last: counts [0, 2, 0, 1] give size 3, min 1, max 3, sum1 5 and sum2 11. An
		/// all-zero histogram leaves size 0 and the result invalid.
		/// </summary>
		protected void CalculateFromHistogram(ulong[] histogramArray)
		{
			bool foundMinimum = false;
			for (int i = 0; i < histogramArray.Length; i++)
			{
				ulong count = histogramArray[i];
				size += count;
				if (!foundMinimum && count > 0)
				{
					foundMinimum = true;
					min = i;
				}

				if (count > 0)
				{
					max = i;
				}

				sum1 += (double)count * (double)i;
				sum2 += (double)count * (double)i * (double)i;
				sum3 += (double)count * Math.Pow(i, 3.0);
				sum4 += (double)count * Math.Pow(i, 4.0);
			}

			CalculateStatistics();
		}
	}
}
