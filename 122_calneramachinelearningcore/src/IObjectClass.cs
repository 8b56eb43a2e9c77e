/*
 * One object class, with a name, integer color and active flag.
 */
namespace calnera.machinelearning.core;

public interface IObjectClass
{
    string Name { get; set; }
    int Color { get; set; }
    bool IsActive { get; set; }
}
