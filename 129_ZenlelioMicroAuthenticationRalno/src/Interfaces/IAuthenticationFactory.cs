/*
 * Declares a factory that builds an authentication client from one options object.
 */
namespace Zenlelio.Micro.Authentication.RalnoNia.Interfaces;

public interface IAuthenticationFactory
{
  IRalnoNiaAuthentication CreateAuthentication(RalnoNiaAuthenticationOptions options);
}
