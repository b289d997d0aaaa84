/*
 * Refit client that posts a data file for one network. It has a legacy DTO and a current DTO.
 */
using BradaRio.Shared.Api.Models;
using Refit;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api
{
    public interface IDataFileApiClient
    {

        /// <summary>
        /// Both methods share this route; here panId is a string sent as given, not hex-formatted.
        /// </summary>
        [Post("/device/datafile?")]
        [Headers("Api-Version: 1")]
        Task<CommandResultDto> SaveDataFileLegacy(
            [AliasAs("panid")][Query] string panId,
            DataFileLegacyDto dataDto);

        /// <summary>
        /// This overload sends DataFileDto and declares the gzip Content-Encoding header.
        /// </summary>
        [Post("/device/datafile?")]
        [Headers("Api-Version: 1", "Content-Encoding: gzip")]
        Task<CommandResultDto> SaveDataFile(
            [AliasAs("panid")][Query] string panId,
            DataFileDto dataDto);
    }
}
