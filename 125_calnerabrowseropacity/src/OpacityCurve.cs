/*
 * Represents an opacity curve as samples sorted by location, evaluated by linear interpolation and
 * held at the end values outside the sampled span. OpacityCurveChangedEventArgs pairs a curve with
 * a channel number. Equality compares the sorted samples in order plus the CtfMapping and
 * InvertCtf settings.
 */
using System;
using System.Collections.Generic;

namespace calnera.browser.opacity
{
    public class OpacityCurveChangedEventArgs : EventArgs
    {
        public OpacityCurveChangedEventArgs(int channel, OpacityCurve curve)
        {
            Channel = channel;
            Curve = curve;
        }

        public int Channel { get; }
        public OpacityCurve Curve { get; }
    }

    public class OpacityCurve
    {
        /// <summary>
        /// Shared constant curve with one sample at location 0 with value 0, so Evaluate returns 0
        /// for every x.
        /// </summary>
        private static OpacityCurve _Empty = new OpacityCurve(0.0);

        public static OpacityCurve Empty
        {
            get { return _Empty; }
        }

        public struct Sample : IComparable<Sample>, IEquatable<Sample>
        {
            public Sample(double location, double value)
            {
                Location = location;
                Value = value;
            }

            public double Location { get; set; }
            public double Value { get; set; }

            /// <summary>
            /// Orders by Location only, which is what Array.Sort in the constructor uses; Equals
            /// also requires equal values.
            /// </summary>
            public int CompareTo(Sample other)
            {
                return this.Location.CompareTo(other.Location);
            }

            public bool Equals(Sample other)
            {
                return this.Location == other.Location && this.Value == other.Value;
            }
        }

        Sample[] _samples;

        /// <summary>
        /// A single sample makes Evaluate return this value for every x.
        /// </summary>
        public OpacityCurve(double value)
        {
            _samples = new Sample[1] {new Sample(0, value)};
        }

        /// <summary>
        /// Copies before sorting, so the caller's array keeps its order and later edits to it don't
        /// reach the curve. Null gives one zero sample; a call with no arguments gives an empty
        /// array, and Evaluate then returns 1.0.
        /// </summary>
        public OpacityCurve(params Sample[] samples)
        {
            if (samples != null)
            {
                _samples = new Sample[samples.Length];
                Array.Copy(samples, _samples, samples.Length);
                Array.Sort(_samples);
            }
            else
            {
                _samples = new Sample[1] {new Sample(0, 0)};
            }
        }

        public int Count => _samples.Length;

        public double GetSampleValue(int index)
        {
            return _samples[index].Value;
        }

        public double GetSampleLocation(int index)
        {
            return _samples[index].Location;
        }

        public IEnumerable<Sample> Samples
        {
            get { return _samples; }
        }

        public double Evaluate(double x)
        {
            if (_samples.Length == 0)
                return 1.0;

            Sample s0, s1;
            if (_samples.Length == 1)
            {
                s0 = s1 = _samples[0];
            }
            else
            {
                int i1 = -1;
                // Finds the first sample strictly right of x: with samples (0,0), (1,1), (2,0.5)
                // and x 1.5, that is index 2, so s0 is (1,1).
                for (int it = 0; it < _samples.Length; it++)
                {
                    if (_samples[it].Location > x)
                    {
                        i1 = it;
                        break;
                    }
                }

                // x at or beyond the last location uses the last sample for both ends, so its
                // value is returned.
                if (i1 == -1)
                {
                    s0 = _samples[_samples.Length - 1];
                    s1 = _samples[_samples.Length - 1];
                }
                else
                {
                    s1 = _samples[i1];
                    s0 = _samples[Math.Max(0, i1 - 1)];
                }
            }

            double d = s1.Location - s0.Location;

            // Zero spacing covers a single sample, x before the first sample (i1 is 0, so s0
            // equals s1), x past the end, and duplicate locations.
            if (d == 0.0)
                return s0.Value;
            
            // Continuing the example: d is 1 and f is 0.5, so the result is 0.5 * 1 + 0.5 * 0.5 =
            // 0.75.
            double f = (x - s0.Location) / d;
            double f1 = (1.0-f) * s0.Value + f * s1.Value;

            return f1;
        }

        public CtfMapping CtfMapping { get; set; }

        public bool InvertCtf { get; set; }
        
        public override bool Equals(object obj)
        {
            OpacityCurve other = obj as OpacityCurve;
            
            if (other != null)
            {
                if (this._samples.Length != other._samples.Length)
                    return false;
                
                bool result = true;

                for (int i = 0; i < this._samples.Length; i++)
                {
                    result &= this._samples[i].Equals(other._samples[i]);
                }

                result &= this.CtfMapping == other.CtfMapping;
                result &= this.InvertCtf == other.InvertCtf;

                return result;
            }
            else
            {
                return false;
            }
        }
    }
}
