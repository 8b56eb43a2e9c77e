/*
 * Links a source tile to a neighbour and stores the correction measured between them. A new
 * relation always starts with Empty, which AlignTile reads as "not computed". GetInverse finds the
 * opposite-direction relation by scanning the neighbour's relations, so AlignTile can reuse a
 * correction that was already measured.
 */
using calnera.alignment.core;
using System;

namespace calnera.alignment {
    public class TileRelation {

        private Tile m_source;

        public Tile Source {
            get { return m_source; }
            set { m_source = value; }
        }

        private Tile m_neighbor;

        public Tile Neighbor {
            get { return m_neighbor; }
            set { m_neighbor = value; }
        }

        private AlignmentCorrection m_correction;

        public AlignmentCorrection Correction {
            get { return m_correction; }
            set { m_correction = value; }
        }

        public TileRelation(Tile source, Tile neighbor) {
            m_source = source;
            m_neighbor = neighbor;
            m_correction = AlignmentCorrection.Empty;
        }

        /// <summary>
        /// Source and neighbour stay null here, so GetInverse returns null until both are assigned.
        /// </summary>
        public TileRelation() {
            m_correction = AlignmentCorrection.Empty;
        }

        /// <summary>
        /// Returns the first relation on the neighbour whose Neighbor is this source, compared by
        /// reference; that relation's own Source is not checked. The result is null if either tile
        /// or the neighbour's Relations is missing, or if nothing matches.
        /// </summary>
        public TileRelation GetInverse() {
            var soureTile = this.m_source;
            if(soureTile != null) {
                Tile targetTile = this.m_neighbor;
                if(targetTile != null) {
                    var inverseRelations = targetTile.Relations;
                    if(inverseRelations != null) {
                        foreach(var inverseRelation in inverseRelations) {
                            // Null entries in the neighbour's array are skipped rather than ending
                            // the search.
                            if(inverseRelation != null) {
                                if(inverseRelation.m_neighbor == m_source) {
                                    GC.KeepAlive(this);
                                    return inverseRelation;
                                }
                            }
                        }
                    }
                }
            }
            GC.KeepAlive(this);
            return null;
        }
    }
}
