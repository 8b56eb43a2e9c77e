namespace ContainerApps.Model.API.REST;

/// <summary>
/// A Refit interface of a REST API a container exposes; its <see cref="RestClientAttribute"/> names
/// the API and version, and <c>RestClientFactory</c> creates it for a running container.
/// </summary>
public interface IRestClient
{
}
