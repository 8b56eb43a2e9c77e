/*
 * Unknown is declared first, so it is the default value, zero.
 */
namespace Zenlelio.PA.Shared.Resources
{
  public enum LegalPermissionKind
  {
    Unknown,
    ServiceConnection,
    NeuralNetwork,
  }
}
