/*
 * Computes a correction for every relation of a tile, either by measuring it or by reusing the
 * inverted correction already stored on the opposite relation. AlignTile drives this loop and
 * calls the abstract CalculateAlignmentCorrectionForRelation once for each relation it cannot
 * reuse. An all-zero correction counts as "not yet computed", so the order in which tiles are
 * aligned decides which side of a pair is measured and which side is copied.
 */
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using calnera.alignment.core;

namespace calnera.alignment {
    /// <summary>
    /// Base for objects tied to an AlignmentProblem; only code in this assembly can set the
    /// problem.
    /// </summary>
    public abstract class AlignmentProblemItem {

        private AlignmentProblem m_problem;

        public AlignmentProblem AlignmentProblem {
            get { return m_problem; }
            internal set {
                // The hook fires only on a real change, so assigning the same problem twice does
                // not notify again.
                if (m_problem != value) {
                    m_problem = value;
                    this.OnAlignmentProblemChanged();
                }
            }
        }

        protected virtual void OnAlignmentProblemChanged() { }
    }

    public abstract partial class AlignmentAlgorithm : AlignmentProblemItem {
        public abstract AlignmentCorrection CalculateAlignmentCorrectionForRelation(TileRelation tileRelation);

        private bool m_stopRequested;

        private bool m_checkForInverseAlignment;

        private AlgorithmDescriptor descriptor;

        protected AlignmentAlgorithm(AlgorithmDescriptor descriptor) {
            this.descriptor = descriptor;
            // Inverse reuse is on by default, matching the DefaultValue attribute below.
            this.m_checkForInverseAlignment = true;
        }

        public AlgorithmDescriptor Descriptor {
            get { return descriptor; }
        }

        [DefaultValue(true)]
        public bool CheckForInverseAlignment {
            get { return m_checkForInverseAlignment; }
            protected set {
                m_checkForInverseAlignment = value;
            }
        }

        public bool IsMultiThreaded {
            get { return m_stopRequested; }
            set { m_stopRequested = value; }
        }

        /// <summary>
        /// A null tile or a null Relations array returns without touching anything; otherwise the
        /// Correction of each relation is overwritten.
        /// </summary>
        public virtual void AlignTile(Tile tileToBeAligned) {
            if(tileToBeAligned == null) {
                GC.KeepAlive(this);
                return;
            }

            if(tileToBeAligned.Relations == null) {
                GC.KeepAlive(this);
                return;
            }

            foreach(var relation in tileToBeAligned.Relations) {
                if(this.CheckForInverseAlignment) {
                    TileRelation inverseOfRelation = relation.GetInverse();
                    if(inverseOfRelation != null) {
                        // An Empty correction on the inverse means it was never filled in, so that
                        // relation is measured instead.
                        if(! (inverseOfRelation.Correction.IsEmpty) ) {
                            // If B's relation to A already holds (4,-2,0.9), then A's relation to
                            // B gets (-4,2,0.9) without reading any pixels.
                            relation.Correction = inverseOfRelation.Correction.Invert();
                            continue;
                        }
                    }
                }

                AlignmentCorrection correction = this.CalculateAlignmentCorrectionForRelation(relation);
                relation.Correction = correction;
            }
            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Produces random corrections that use no image data.
    /// </summary>
    public class DummyAlignmentAlgorithm : AlignmentAlgorithm {

        public DummyAlignmentAlgorithm(AlgorithmDescriptor descriptor) : base(descriptor) {

        }

        /// <summary>
        /// A single static generator is shared by every instance.
        /// </summary>
        private static readonly Random random = new Random();

        public override AlignmentCorrection CalculateAlignmentCorrectionForRelation(TileRelation tileRelation) {
            AlignmentCorrection result = new AlignmentCorrection();
            // Each delta falls in [0, 30).
            result.DeltaX = (float)(random.NextDouble() * 30);
            result.DeltaY = (float)(random.NextDouble() * 30);
            // The weight falls in [0.5, 1.0), so a result is never Empty and is always reused for
            // the inverse.
            result.Weight = (float)((random.NextDouble() * .5) + .5);
            GC.KeepAlive(this);
            return result;
        }
    }

}
