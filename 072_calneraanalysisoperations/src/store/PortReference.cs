/*
 * Holds an operation reference, a port index and whether that port is connected.
 */
namespace calnera.analysisoperations.store;

public class PortReference
{
    public string OperationRef { get; set; }
    public int PortIndex { get; set; }
    public bool Connected { get; set; }
}
