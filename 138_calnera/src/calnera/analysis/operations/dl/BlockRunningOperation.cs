/*
 * BlockRunningOperation only carries a settable Reason string. IntensityMapper computes a linear
 * scale factor once in its constructor, then maps each value from the input range onto the output
 * range and clamps it.
 */
using System;
using calnera.analysis.core;
using calnera.ImageAbstraction;

namespace calnera.analysis.operations.dl
{
  public class BlockRunningOperation
  {
    #region Properties

    public string Reason { get; set; }

    #endregion
  }


  public class IntensityMapper
  {
    private float m_minInput,
                    m_maxInput,
                    m_minOutput,
                    m_maxOutput,
                    m_factor;

    public IntensityMapper(float minInput, float maxInput, float minOutput, float maxOutput)
    {
      m_minInput = minInput;
      m_maxInput = maxInput;
      m_minOutput = minOutput;
      m_maxOutput = maxOutput;
      // If minInput equals maxInput, this float division gives infinity or NaN instead of
      // throwing.
      m_factor = (m_maxOutput - m_minOutput) / (m_maxInput - m_minInput);
    }

    public float Map(float value)
    {
      // Example: input 0..10 and output 0..100 give factor 10, so 5 maps to 50, while 12 gives 120
      // and is clamped to 100.
      return Math.Max(m_minOutput, Math.Min(m_maxOutput, (value - m_minInput) * m_factor + m_minOutput));
    }

  }
}
