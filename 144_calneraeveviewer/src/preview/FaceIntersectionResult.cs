/*
 * Immutable record that pairs a Face with a hit flag and a float distance.
 */
using calnera.ObjectModel.Objects;
using EveCore3.Desktop;
using EveCore3.Render;
using EveCore3.Scene;
using ObjectEditing = calnera.ObjectModel.Objects.EvPropertyEditing;

namespace calnera.eveviewer.preview
{
	public record FaceIntersectionResult(Face Face, bool IsHit, float DistanceToCam);
}
