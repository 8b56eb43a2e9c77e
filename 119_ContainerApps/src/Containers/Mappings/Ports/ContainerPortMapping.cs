namespace ContainerApps.Containers.Mappings.Ports;

/// <summary>
/// Container port mapping.
/// </summary>
public class ContainerPortMapping
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContainerPortMapping"/> class.
    /// </summary>
    /// <param name="hostPort">Host port.</param>
    /// <param name="containerPort">Container port.</param>
    public ContainerPortMapping(int hostPort, int containerPort)
    {
        // The order here is host port then container port, matching the parameter order; swapping
        // arguments at a call site cannot be detected.
        this.ContainerPort = containerPort;
        this.HostPort = hostPort;
    }

    /// <summary>
    /// Gets the container port.
    /// </summary>
    public int ContainerPort { get; }

    /// <summary>
    /// Gets the host port.
    /// </summary>
    public int HostPort { get; }
}
