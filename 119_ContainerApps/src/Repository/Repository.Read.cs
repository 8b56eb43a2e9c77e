using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ContainerApps.Model;

namespace ContainerApps.Repository;

/// <summary>
/// The reading half of the repository: the stored container apps, each marked with whether its
/// container image is on this machine.
/// </summary>
public partial class Repository<T>
{
    public async Task<IEnumerable<T>> GetAllAsync()
    {
        var containerApps = new List<T>();
        foreach (T containerApp in persistenceService.GetAll())
        {
            containerApp.IsImageAvailable = await DoesImageExist(containerApp, CancellationToken.None);
            containerApps.Add(containerApp);
        }
        return containerApps;
    }

    public async Task<T> GetByIdAsync(Guid containerAppId)
    {
        T containerApp = persistenceService.GetById(containerAppId);
        if (containerApp != null)
        {
            containerApp.IsImageAvailable = await DoesImageExist(containerApp, CancellationToken.None);
        }
        return containerApp;
    }
}
