/*
 * Merges per-block 2D texture results. For each of eight features it adds the sums and squared
 * sums across blocks. GetEvaluation then derives each feature's mean and standard deviation over
 * the total voxel count. The first array received is kept and updated in place, including its mean
 * and SD fields.
 */
namespace calnera.processing.data
{
    public class Texture2DStatisticsAggregator : ImageEvaluationAggregatorBase<Texture2DStatistics>
    {
        /// <summary>
        /// Holds the accumulated per-channel results, which stay null until the first non-empty
        /// block arrives.
        /// </summary>
        Texture2DStatistics[]? m_imageEvaluation = null;

        public override void Aggregate(Texture2DStatistics[] imageEvaluation, long voxelCount)
        {
            // Skips null arrays and zero-voxel blocks before the voxel total is raised, so they
            // affect neither the sums nor the divisor.
            if (imageEvaluation is null || voxelCount == 0)
            {
                return;
            }

            // This total voxel count is the divisor for every mean and SD.
            base.Aggregate(imageEvaluation, voxelCount);

            if (m_imageEvaluation is null)
            {
                // Stores the caller's array itself, so later blocks and GetEvaluation change its
                // contents.
                m_imageEvaluation = imageEvaluation;
            }
            else
            {
                // Later arrays are matched to the first by index, so they must not be longer.
                for (int i = 0; i < imageEvaluation.Length; ++i)
                {
                    m_imageEvaluation[i].SpotSum += imageEvaluation[i].SpotSum;
                    m_imageEvaluation[i].SpotSquaredSum += imageEvaluation[i].SpotSquaredSum;

                    m_imageEvaluation[i].HoleSum += imageEvaluation[i].HoleSum;
                    m_imageEvaluation[i].HoleSquaredSum += imageEvaluation[i].HoleSquaredSum;

                    m_imageEvaluation[i].EdgeSum += imageEvaluation[i].EdgeSum;
                    m_imageEvaluation[i].EdgeSquaredSum += imageEvaluation[i].EdgeSquaredSum;

                    m_imageEvaluation[i].RidgeSum += imageEvaluation[i].RidgeSum;
                    m_imageEvaluation[i].RidgeSquaredSum += imageEvaluation[i].RidgeSquaredSum;

                    m_imageEvaluation[i].ValleySum += imageEvaluation[i].ValleySum;
                    m_imageEvaluation[i].ValleySquaredSum += imageEvaluation[i].ValleySquaredSum;

                    m_imageEvaluation[i].SaddleSum += imageEvaluation[i].SaddleSum;
                    m_imageEvaluation[i].SaddleSquaredSum += imageEvaluation[i].SaddleSquaredSum;

                    m_imageEvaluation[i].BrightSum += imageEvaluation[i].BrightSum;
                    m_imageEvaluation[i].BrightSquaredSum += imageEvaluation[i].BrightSquaredSum;

                    m_imageEvaluation[i].DarkSum += imageEvaluation[i].DarkSum;
                    m_imageEvaluation[i].DarkSquaredSum += imageEvaluation[i].DarkSquaredSum;
                }
            }
        }

        /// <summary>
        /// Returns null rather than a placeholder when nothing has been aggregated. Means and SDs
        /// are recomputed from the stored sums on each call, so repeated calls give the same
        /// values.
        /// </summary>
        public override Texture2DStatistics[]? GetEvaluation()
        {
            long voxelCount = GetVoxelCount();
            if (voxelCount <= 0 || m_imageEvaluation is null)
            {
                return null;
            }

            for (int i = 0; i < m_imageEvaluation.Length; ++i)
            {
                m_imageEvaluation[i].SpotMean = m_imageEvaluation[i].SpotSum / voxelCount;
                // For example, SpotSum 12 and SpotSquaredSum 50 over 4 voxels give a mean of 3 and
                // an SD of √((50 - 36) / 3) ≈ 2.16.
                m_imageEvaluation[i].SpotSD = GetSD(m_imageEvaluation[i].SpotSum, m_imageEvaluation[i].SpotSquaredSum, voxelCount);

                m_imageEvaluation[i].HoleMean = m_imageEvaluation[i].HoleSum / voxelCount;
                m_imageEvaluation[i].HoleSD = GetSD(m_imageEvaluation[i].HoleSum, m_imageEvaluation[i].HoleSquaredSum, voxelCount);

                m_imageEvaluation[i].EdgeMean = m_imageEvaluation[i].EdgeSum / voxelCount;
                m_imageEvaluation[i].EdgeSD = GetSD(m_imageEvaluation[i].EdgeSum, m_imageEvaluation[i].EdgeSquaredSum, voxelCount);

                m_imageEvaluation[i].RidgeMean = m_imageEvaluation[i].RidgeSum / voxelCount;
                m_imageEvaluation[i].RidgeSD = GetSD(m_imageEvaluation[i].RidgeSum, m_imageEvaluation[i].RidgeSquaredSum, voxelCount);

                m_imageEvaluation[i].ValleyMean = m_imageEvaluation[i].ValleySum / voxelCount;
                m_imageEvaluation[i].ValleySD = GetSD(m_imageEvaluation[i].ValleySum, m_imageEvaluation[i].ValleySquaredSum, voxelCount);

                m_imageEvaluation[i].SaddleMean = m_imageEvaluation[i].SaddleSum / voxelCount;
                m_imageEvaluation[i].SaddleSD = GetSD(m_imageEvaluation[i].SaddleSum, m_imageEvaluation[i].SaddleSquaredSum, voxelCount);

                m_imageEvaluation[i].BrightMean = m_imageEvaluation[i].BrightSum / voxelCount;
                m_imageEvaluation[i].BrightSD = GetSD(m_imageEvaluation[i].BrightSum, m_imageEvaluation[i].BrightSquaredSum, voxelCount);

                m_imageEvaluation[i].DarkMean = m_imageEvaluation[i].DarkSum / voxelCount;
                m_imageEvaluation[i].DarkSD = GetSD(m_imageEvaluation[i].DarkSum, m_imageEvaluation[i].DarkSquaredSum, voxelCount);
            }

            return m_imageEvaluation;
        }
    }
}
