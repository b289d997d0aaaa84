using BradaRio.Shared.Api;
using BradaRio.Shared.Api.Models;
using MediatR;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CoreService.Commands
{
    /// <summary>
    /// Get farm network installed modules request.
    /// </summary>
    public class GetFarmNetworkInstalledModulesRequest : IRequest<IEnumerable<FarmNetworkInstalledModuleDto>>
    {

    }

    /// <summary>
    /// Get farm network modules request.
    /// </summary>
    public class GetFarmNetworkModulesRequest : IRequest<IEnumerable<FarmNetworkModuleDto>>
    {

    }

    /// <summary>
    /// Get farm network module versions request.
    /// </summary>
    public class GetFarmNetworkModuleVersionsRequest : IRequest<IEnumerable<FarmNetworkModuleVersionDto>>
    {

    }

    /// <summary>
    /// Post batch update request.
    /// </summary>
    public class PostBatchUpdateRequest : IRequest<JArray>
    {
        /// <summary>
        /// Initializes a new instance of the PostBatchUpdateRequest class.
        /// </summary>
        public PostBatchUpdateRequest()
        {

        }

        /// <summary>
        /// Initializes a new instance of the PostBatchUpdateRequest class.
        /// </summary>
        /// <param name="payload"></param>
        public PostBatchUpdateRequest(JArray payload)
        {
            // The parameterless constructor leaves Payload null, so callers must set it before
            // sending.
            Payload = payload;
        }

        /// <summary>
        /// Gets or sets the request payload.
        /// </summary>
        public JArray Payload { get; set; }
    }

    /// <summary>
    /// Farm network requests handler.
    /// </summary>
    public class FarmNetworkRequestsHandler :
        IRequestHandler<PostBatchUpdateRequest, JArray>,
        IRequestHandler<GetFarmNetworkInstalledModulesRequest, IEnumerable<FarmNetworkInstalledModuleDto>>,
        IRequestHandler<GetFarmNetworkModulesRequest, IEnumerable<FarmNetworkModuleDto>>,
        IRequestHandler<GetFarmNetworkModuleVersionsRequest, IEnumerable<FarmNetworkModuleVersionDto>>
    {
        /// <summary>
        /// One client serves all four requests, so one handler instance answers every farm-network
        /// message type registered here.
        /// </summary>
        private readonly IFarmNetworkApiClient _farmNetworkApiClient;

        /// <summary>
        /// Initializes a new instance of the FarmNetworkRequestsHandler class.
        /// </summary>
        /// <param name="farmNetworkApiClient"></param>
        public FarmNetworkRequestsHandler(IFarmNetworkApiClient farmNetworkApiClient)
        {
            _farmNetworkApiClient = farmNetworkApiClient;
        }

        /// <summary>
        /// Handles post batch update request.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<JArray> Handle(PostBatchUpdateRequest request, CancellationToken cancellationToken)
        {
            // The payload is forwarded unchanged, and the API's array is returned as is. A request
            // made with the parameterless constructor, and never given a payload, passes null
            // through.
            return await _farmNetworkApiClient.PostBatchUpdate(request.Payload, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Handles get farm network installed modules request.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<FarmNetworkInstalledModuleDto>> Handle(GetFarmNetworkInstalledModulesRequest request, CancellationToken cancellationToken)
        {
            // The request has no fields, so every call returns the full installed list and the
            // token is the only input.
            return await _farmNetworkApiClient.GetFarmNetworkInstalledModules(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Handles get farm network modules request.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<FarmNetworkModuleDto>> Handle(GetFarmNetworkModulesRequest request, CancellationToken cancellationToken)
        {
            // The cancellation token is passed on, so an aborted caller can end the remote call
            // early.
            return await _farmNetworkApiClient.GetFarmNetworkModules(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Handles get farm network module versions request.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<FarmNetworkModuleVersionDto>> Handle(GetFarmNetworkModuleVersionsRequest request, CancellationToken cancellationToken)
        {
            // The result is returned without filtering or sorting, so order and empty-list
            // behaviour come from the API.
            return await _farmNetworkApiClient.GetFarmNetworkModuleVersions(cancellationToken).ConfigureAwait(false);
        }
    }
}
