/*
 * A named configuration's training state and its object classes.
 */
namespace calnera.machinelearning.core;

public interface IConfiguration
{
    string Name { get; }
    bool IsTrained { get; }
    IObjectClass[] Classes { get; }
}
