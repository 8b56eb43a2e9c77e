/*
 * Declares a disposable login flow that runs against a given authentication instance and returns
 * its tokens.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Authentication.RalnoNia.Interfaces;

public interface IAuthenticationFlow : IDisposable
{
  Task<TokenResponse> LoginAsync(IRalnoNiaAuthentication authentication, CancellationToken cancellationToken = default);
}
