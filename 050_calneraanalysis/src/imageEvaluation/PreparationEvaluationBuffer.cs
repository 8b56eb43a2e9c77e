/*
 * Holds preparation results keyed by plane, with a frame-wide result stored under the key -1.
 */
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.imageEvaluation
{
    //for computations which are u ncombineably with one plane to prepare the analysis with the entire frame
    public class PreparationEvaluationBuffer<PreparationEvaluation>
    {
        public void Clear()
        {
            m_buffer.Clear();
        }

        public void SetPreparation(PreparationEvaluation preparation)
        {
            // Shares the key space with the per-plane overload, so SetPreparation(-1, x) replaces
            // the frame-wide entry.
            m_buffer[-1] = preparation;
        }

        public void SetPreparation(int plane, PreparationEvaluation preparation)
        {
            m_buffer[plane] = preparation;
        }

        /// <summary>
        /// Returns the first value in enumeration order, which need not be the -1 entry when
        /// several are stored. Returns the default value when the buffer is empty.
        /// </summary>
        public PreparationEvaluation GetPreparation()
        {
            return m_buffer.Values.FirstOrDefault();
        }

        public PreparationEvaluation GetPreparation(int plane)
        {
            if (m_buffer.TryGetValue(plane, out var result))
            {
                return result;
            }
            else
            {
                return default(PreparationEvaluation);
            }
        }

        #region private

        private Dictionary<int, PreparationEvaluation> m_buffer = new Dictionary<int, PreparationEvaluation>();

        #endregion
    }
}
