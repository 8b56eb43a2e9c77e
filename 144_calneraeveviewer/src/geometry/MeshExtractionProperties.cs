/*
 * Mutable value type grouping the inputs for one mesh extraction; a copy keeps references to the
 * same reader and model.
 */
using System.Drawing;
using calnera.eve.model;
using calnera.eveviewer.core;

namespace calnera.eveviewer.geometry
{
	internal struct MeshExtractionProperties
	{
		public SisDataReader DataSource;
		public EveModel Model;
		public MeshQuality QualitySettings;
		public int Channel;
		public int Frame;
		public float Threshold;
		public Color Color;
	}
}
