// ContainerApps.Docker (054) builds on the URL configuration, checkers and resource strings of this library.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ContainerApps.Docker")]
