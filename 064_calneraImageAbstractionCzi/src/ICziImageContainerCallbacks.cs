/*
 * Lets the host recognise known color gradients by name and receive unsupported-feature warnings.
 */
namespace calnera.ImageAbstraction.Czi;

public interface ICziImageContainerCallbacks
{
	bool IsKnownZenGradient(ColorGradient gradient, out string name);

	void HandleUnsupportedWarning(string message);
}
