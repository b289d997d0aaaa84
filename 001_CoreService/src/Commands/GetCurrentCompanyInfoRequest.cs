using BradaRio.Shared.Api;
using BradaRio.Shared.Api.Models;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace CoreService.Commands
{
    /// <summary>
    /// Get current company info request.
    /// </summary>
    public class GetCurrentCompanyInfoRequest : IRequest<CompanyInfoDto>
    {

    }

    /// <summary>
    /// Get current company info request handler.
    /// </summary>
    public class GetCurrentCompanyInfoRequestHandler : IRequestHandler<GetCurrentCompanyInfoRequest, CompanyInfoDto>
    {
        private readonly ICompanyInfoApiClient _companyInfoApiClient;

        /// <summary>
        /// Initializes a new instance of the GetCurrentCompanyInfoRequestHandler class.
        /// </summary>
        /// <param name="companyInfoApiClient"></param>
        public GetCurrentCompanyInfoRequestHandler(ICompanyInfoApiClient companyInfoApiClient)
        {
            // Only the API client is held; nothing is cached, so every request makes a fresh
            // remote call.
            _companyInfoApiClient = companyInfoApiClient;
        }

        /// <summary>
        /// Get current company info request handle.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<CompanyInfoDto> Handle(GetCurrentCompanyInfoRequest request, CancellationToken cancellationToken)
        {
            // The request carries no fields, so the client call alone decides which company is
            // current. Failures from the client propagate to the MediatR caller unchanged.
            return await _companyInfoApiClient.GetCompanyInfo().ConfigureAwait(false);
        }
    }
}
