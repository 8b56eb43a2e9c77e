/*
 * Implements the container operations on top of Docker.DotNet's container API and maps failures to
 * ContainerException or ContainerNotFoundException. When the caller's token is cancelled, an
 * OperationCanceledException is raised instead. BuildCreateParams turns the library's creation
 * parameters into a Docker create request: exposed ports, host port bindings, bind mounts,
 * environment, optional GPU request and auto-removal. Log retrieval reads the multiplexed log
 * stream once, with stderr captured in the first pass and stdout in a buffer. It substitutes a
 * placeholder message for an empty stream and returns a single stream holding stderr followed by
 * stdout.
 */
using ContainerApps.Containers;
using Docker.DotNet;
using Docker.DotNet.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ContainerApps.Containers.Mappings.Ports;
using static ContainerApps.Resources.ResourceStrings;
using DockerUtils = ContainerApps.Docker.Utils.DockerUtils;
using ContainerState = ContainerApps.Containers.ContainerState;

namespace ContainerApps.Docker.Containers
{
    /// <inheritdoc/>
    internal class DockerContainerManager : IContainerManager
    {
        private readonly IContainerOperations containersApi;

        /// <summary>
        /// Initializes an instance of <see cref="DockerContainerManager"/> class with specified <see cref="IContainerOperations"/>.
        /// </summary>
        /// <param name="containersApi">The containers operations reference managed by docker dotnet framework.</param>
        /// <exception cref="ArgumentNullException"><paramref name="containersApi"/> is <c>null</c>.</exception>
        public DockerContainerManager(IContainerOperations containersApi)
        {
            this.containersApi = containersApi ?? throw new ArgumentNullException(nameof(containersApi));
        }

        /// <inheritdoc/>
        public async Task<string> CreateContainerAsync(
            ContainerCreationParameters containerCreationParameters,
            CancellationToken cancellationToken)
        {
            // Built outside the try block, so an error raised while building the request, such as
            // a duplicate container port in Dictionary.Add, is not wrapped in ContainerException.
            CreateContainerParameters createParameters = BuildCreateParams(containerCreationParameters);
            try
            {
                var response = await containersApi.CreateContainerAsync(createParameters, cancellationToken).ConfigureAwait(false);
                // Returns the Docker-assigned container ID, which the other methods take as their
                // id argument.
                return response.ID;
            }
            catch (Exception ex)
            {
                // A cancelled token surfaces as OperationCanceledException. Any other error is
                // rewrapped with its message only, and the inner exception is not kept.
                cancellationToken.ThrowIfCancellationRequested();
                throw new ContainerException(ex.Message);
            }
        }

        /// <inheritdoc/>
        public async Task StartContainerAsync(string id, CancellationToken cancellationToken)
        {
            bool startedSuccessfully = false;
            try
            {
                // The Docker call reports success as a bool rather than throwing in every case, so
                // the result is checked after the try block.
                startedSuccessfully = await containersApi.StartContainerAsync(id, new ContainerStartParameters(), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw new ContainerException(ex.Message);
            }

            // Checked outside the try so this ContainerException is not caught and rewrapped with
            // a different message.
            if (!startedSuccessfully)
            {
                throw new ContainerException(CouldNotStartContainer);
            }
        }

        /// <inheritdoc/>
        public async Task StopContainerAsync(
            string id)
        {
            try
            {
                // Stopping uses CancellationToken.None because the method takes no token, so a
                // caller cannot abort a stop in progress.
                await containersApi.StopContainerAsync(id, new ContainerStopParameters(), CancellationToken.None).ConfigureAwait(false);
            }
            catch (DockerContainerNotFoundException)
            {
                // Unlike the log and state methods, an unknown container here yields a plain
                // ContainerException rather than ContainerNotFoundException.
                throw new ContainerException(string.Format(ContainerDoesNotExist, id));
            }
            catch (Exception ex)
            {
                throw new ContainerException(ex.Message);
            }
        }

        /// <inheritdoc/>
        public async Task<Stream> GetContainerLogsAsync(
            string id,
            CancellationToken cancellationToken)
        {
            try
            {
                // Requests both stdout and stderr with timestamps on every line.
                MultiplexedStream response = await containersApi.GetContainerLogsAsync(id, true, new ContainerLogsParameters() { ShowStdout = true, ShowStderr = true, Timestamps = true }, cancellationToken);
                using (response)
                {
                    // Not disposed here because it is the returned stream; the caller owns and
                    // must dispose it.
                    var logDataStream = new MemoryStream();
                    // The multiplexed response can be read only once, so stdout is captured here
                    // during the same pass that writes stderr, then replayed later.
                    using var stdoutBuffer = new MemoryStream();

                    // First pass: CopyOutputToAsync gets no stdin, writes stdout into stdoutBuffer
                    // and stderr into dataStream. An empty stderr is replaced by the "no stderr
                    // logs" message.
                    using (var errorStream = await ProcessResponseFromActionAsync(
                        dataStream => response.CopyOutputToAsync(
                                              null,
                                              stdoutBuffer,
                                              dataStream,
                                              cancellationToken),
                        string.Format(ContainerDoesNotHaveStdErrLogs, id)))
                    {
                        // ProcessResponseFromActionAsync leaves its stream positioned at the end,
                        // so it is rewound before copying.
                        errorStream.Seek(0, SeekOrigin.Begin);
                        await errorStream.CopyToAsync(logDataStream);

                        // Second pass replays the buffered stdout through the same helper, so an
                        // empty stdout also gets its own placeholder message.
                        using (var stdoutStream = await ProcessResponseFromActionAsync(
                            dataStream =>
                            {
                                stdoutBuffer.Seek(0, SeekOrigin.Begin);
                                return stdoutBuffer.CopyToAsync(dataStream);
                            },
                            string.Format(ContainerDoesNotHaveStdOutLogs, id)))
                        {
                            stdoutStream.Seek(0, SeekOrigin.Begin);
                            await stdoutStream.CopyToAsync(logDataStream);

                            // Rewound so the caller reads from the start. The content order is
                            // always stderr (or its placeholder) followed by stdout (or its
                            // placeholder).
                            logDataStream.Seek(0, SeekOrigin.Begin);
                            return logDataStream;
                        }
                    }
                }
            }
            catch (DockerContainerNotFoundException)
            {
                throw new ContainerNotFoundException(string.Format(ContainerDoesNotExist, id));
            }
            catch (Exception ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw new ContainerException(ex.Message);
            }
        }

        /// <inheritdoc/>
        public async Task<ContainerState> GetContainerStateAsync(string id, CancellationToken cancellationToken)
        {
            try
            {
                var response = await containersApi.InspectContainerAsync(id, cancellationToken).ConfigureAwait(false);
                // The Docker status string is parsed case-insensitively against ContainerState
                // names, e.g. "running" matches a member named Running. A status with no matching
                // member makes Enum.Parse throw ArgumentException, which the general catch turns
                // into ContainerException.
                return (ContainerState)Enum.Parse(typeof(ContainerState), response.State.Status, true);
            }
            catch (DockerContainerNotFoundException)
            {
                throw new ContainerNotFoundException(string.Format(ContainerDoesNotExist, id));
            }
            catch (Exception ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw new ContainerException(ex.Message);
            }
        }

        /// <summary>
        /// Builds the Docker create request; internal and static so it can be exercised without a
        /// Docker connection.
        /// </summary>
        internal static CreateContainerParameters BuildCreateParams(ContainerCreationParameters parameters)
        {
            var imageFullName = DockerUtils.GetFullImageName(parameters.ImageName, parameters.ImageTag);
            IDictionary<string, EmptyStruct> portsSchema = new Dictionary<string, EmptyStruct>();
            foreach (ContainerPortMapping portMapping in parameters.PortMappings)
            {
                // Each container port is exposed as TCP under the key "<port>/tcp", e.g.
                // ContainerPort 5000 becomes "5000/tcp". Two mappings with the same container port
                // make Add throw.
                portsSchema.Add($"{portMapping.ContainerPort}/tcp", new EmptyStruct());
            }

            IDictionary<string, IList<PortBinding>> hostConfigPortBindings = new Dictionary<string, IList<PortBinding>>();

            // Host Config PortBindings
            // Mapping container ports to host ports.
            foreach (ContainerPortMapping portMapping in parameters.PortMappings)
            {
                // Binds each exposed key to exactly one host port with no host IP, e.g.
                // ContainerPort 5000 and HostPort 8080 give "5000/tcp" -> [HostPort "8080"].
                hostConfigPortBindings.Add(
                    $"{portMapping.ContainerPort}/tcp",
                    new List<PortBinding>
                    {
                        new PortBinding { HostPort = $"{portMapping.HostPort}" },
                    });
            }

            // Hostconfig HostBinds - Windows (default file directory system) to Unix mapping
            IList<string> binds = GetBinds(parameters.DirectoryMapping);

            // create enviroment variables
            var containerEnvironmentVariables = parameters.EnvironmentVariables.Select(e => e.Key + "=" + e.Value).ToArray();

            // Sent as an empty list when no GPU is requested.
            var deviceRequestsList = new List<DeviceRequest>();

            if (parameters.MountGpu)
            {
                // One device request with the "compute" capability and Count -1, which in the
                // Docker API asks for all available GPUs.
                deviceRequestsList.Add(new DeviceRequest
                {
                    Capabilities = new List<IList<string>>
                    {
                        new[] { "compute" },
                    },
                    Count = -1,
                });
            }

            // AutoRemove makes Docker delete the container once it exits, so later state or log
            // queries for an exited container can end up in the not-found paths.
            return new CreateContainerParameters
            {
                Name = parameters.ContainerName,
                Image = imageFullName,
                ExposedPorts = portsSchema,
                Env = containerEnvironmentVariables,
                HostConfig = new HostConfig
                {
                    PortBindings = hostConfigPortBindings,
                    Binds = binds, // mount volume
                    DeviceRequests = deviceRequestsList,
                    AutoRemove = true,
                    ShmSize = parameters.SharedMemorySizeBytes,
                },
                Cmd = parameters.Commands,
            };
        }

        /// <summary>
        /// Each mapping entry becomes a Docker bind string "key:value", e.g. key "C:\data" and
        /// value "/data" give "C:\data:/data".
        /// </summary>
        internal static IList<string> GetBinds(ContainerApps.Containers.Mappings.Directories.WindowsToUnixDirectoryMapping directoryMapping)
        {
            return directoryMapping.DirectoryMappings.Select(m => $"{m.Key}:{m.Value}").ToList();
        }

        /// <summary>
        /// Runs a copy action into a fresh MemoryStream and writes noLogMessage, encoded with
        /// Encoding.Default, when the action produced nothing or threw NullReferenceException.
        /// Other exceptions propagate to GetContainerLogsAsync's handlers. The returned stream is
        /// left positioned at its end.
        /// </summary>
        private async Task<Stream> ProcessResponseFromActionAsync(Func<Stream, Task> getLogAction, string noLogMessage)
        {
            var logData = new MemoryStream();
            try
            {
                await getLogAction(logData);
                // Zero bytes written is treated the same as a missing stream.
                if (logData.Length == 0)
                {
                    using var stdError = new MemoryStream(Encoding.Default.GetBytes(noLogMessage));
                    await stdError.CopyToAsync(logData);
                }
            }
            catch (NullReferenceException)
            {
                // these will be thrown if the stdout or stderr isn't defined in the container, but that's OK.
                using var stdError = new MemoryStream(Encoding.Default.GetBytes(noLogMessage));
                await stdError.CopyToAsync(logData);
            }

            return logData;
        }
    }
}
