using System;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api;

/// <summary>
/// Gives the access token that the authenticated clients send; the program that uses this library
/// implements it.
/// </summary>
public interface IAccessTokenProvider
{
    Task<(string accessToken, DateTime expiresAt)> GetAccessToken();
}
