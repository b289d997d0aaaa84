/*
 * Answers gRPC status queries about connectivity by running probes in order, from the most
 * demanding check to the least, and stopping at the first that passes. A forced token request
 * shows the user can reach the server, a bare API call shows the server answers at all, and an
 * ICMP ping shows general internet access. Each probe resolves its client from a fresh dependency
 * injection scope. The probe results are also kept in two instance fields, which each probe resets
 * before running.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using CoreService.Abstractions;
using CoreService.Grpc;
using CoreService.Models;
using BradaRio.Shared.Api;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CoreService.Grpc
{
    public class StatusModel
    {
        public string Item { get; set; }
        public string Status { get; set; }
    }

    public class StatusServiceImplementation : StatusService.StatusServiceBase
    {
        private readonly ILogger<StatusServiceImplementation> _logger;
        private readonly IFarmNetworkApiClient _updateApiClient;

        private readonly IServiceProvider _serviceProvider;
        private readonly IOptions<CoreServiceOptions> _options;

        public ICollection<StatusModel> ModuleStates { get; set; }

        private bool BradarioServerAccessOk;
        private bool BradarioServerAPIOk;

        public StatusServiceImplementation(ILogger<StatusServiceImplementation> logger, IFarmNetworkApiClient updateApiClient, IServiceProvider serviceProvider, IOptions<CoreServiceOptions> options)
        {
            _logger = logger;
            _updateApiClient = updateApiClient;
            _serviceProvider = serviceProvider;
            _options = options;
        }

        public override async Task<StatusResponse> CoreStatus(Empty request, ServerCallContext context)
        {
            StatusResponse response = new StatusResponse();

            try
            {
                // The flags start true and are only lowered by a later probe, so passing an
                // earlier probe implies the weaker checks without running them.
                response.InternetAccess = true;
                response.BradaRioServerAccess = true;

                response.BradaRioServerUserAccess = await GetServerFarmNetworkAccessStatusAsync().ConfigureAwait(continueOnCapturedContext:false);
                if (response.BradaRioServerUserAccess)
                {
                    return response;
                }


                // This is reached only when the user token check failed. For example, if the
                // server answers but the token check fails, the reply has user access false and
                // both other flags true.
                response.BradaRioServerAccess = await GetServerFarmNetworkAPIStatusAsync().ConfigureAwait(continueOnCapturedContext:false);
                if (response.BradaRioServerAccess)
                {
                    return response;
                }


                // Fallback to test if internet access is available
                response.InternetAccess = await InternetAccessPing(_options.Value.InternetAccessPingAddress).ConfigureAwait(continueOnCapturedContext:false);
                if (response.InternetAccess)
                {
                    return response;
                }

                return response;
            }
            catch
            {
                // Any exception that escapes the probes, such as a failure thrown by the ping,
                // clears all three flags.
                response.InternetAccess = false;
                response.BradaRioServerAccess = false;
                response.BradaRioServerUserAccess = false;
            }

            return response;
        }


        static async Task<bool> InternetAccessPing(string address)
        {

            Ping myPing = new Ping();

            try
            {
                byte[] buffer = new byte[32];
                PingOptions pingOptions = new PingOptions();

                // The ping waits at most 500 ms with a 32-byte payload and default options. A
                // timeout comes back as a reply with a non-success status rather than as an
                // exception.
                PingReply reply = await myPing.SendPingAsync(address, 500, buffer, pingOptions).ConfigureAwait(continueOnCapturedContext:false);

                return reply?.Status == IPStatus.Success;
            }
            finally
            {
                myPing?.Dispose();
            }
        }


        private async Task<bool> GetServerFarmNetworkAccessStatusAsync()
        {
            BradarioServerAccessOk = false;

            try
            {
                // The scope is disposed when the method returns, together with the scoped service
                // resolved from it.
                using var scope = _serviceProvider.CreateScope();
                var authenticationService = scope.ServiceProvider.GetRequiredService<IAuthenticationService>();

                // This forced request decides user access: it passes when it returns without
                // throwing and its string form is non-empty.
                var token = await authenticationService.GetAccessTokenForced(true).ConfigureAwait(continueOnCapturedContext:false);
                if (token.ToString().Length > 0)
                {
                    BradarioServerAccessOk = true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to request new token to determine if user is having server access");
            }

            return BradarioServerAccessOk;
        }

        private async Task<bool> GetServerFarmNetworkAPIStatusAsync()
        {
            BradarioServerAPIOk = false;

            try
            {
                using var scope = _serviceProvider.CreateScope();
                var authenticationApiClient = scope.ServiceProvider.GetRequiredService<IAuthenticationApiClient>();

                // Only reachability matters here, and the outcome depends on which exception, if
                // any, the request throws.
                await authenticationApiClient.RequestAccessToken(new BradaRio.Shared.Api.Models.TokenRequestDto()
                {
                    Username = "",
                    Password = ""
                }).ConfigureAwait(continueOnCapturedContext:false);

                BradarioServerAPIOk = true;
            }
            catch (System.Net.Http.HttpRequestException)
            {
                // A transport failure means the server could not be reached.
                BradarioServerAPIOk = false;
            }
            catch (Refit.ApiException)
            {
                // If API responded, but as erroneous, then assume the BradaRio server is okay
                BradarioServerAPIOk = true;
            }
            catch (Exception)
            {
                // Any other failure is treated as the server being unavailable.
                BradarioServerAPIOk = false;
            }

            return BradarioServerAPIOk;
        }
    }
}
