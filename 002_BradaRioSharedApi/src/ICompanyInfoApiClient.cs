using BradaRio.Shared.Api.Models;
using Refit;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api
{
    /// <summary>
    ///    Company info
    /// </summary>
    public interface ICompanyInfoApiClient
    {
        /// <returns>CompanyInfoDto</returns>
        [Get("/bradario/private/companyinfo")]
        [Headers("Api-Version: 1")]
        Task<CompanyInfoDto> GetCompanyInfo();
    }
}
