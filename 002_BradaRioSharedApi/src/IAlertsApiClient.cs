/*
 * Refit client for reading paged alerts and the list of alert export times.
 */
using Refit;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BradaRio.Shared.Api.Models;

namespace BradaRio.Shared.Api
{
    public interface IAlertsApiClient
    {
        /// <summary>
        /// page and pageSize are not in the route, so Refit sends them as query-string values.
        /// </summary>
        [Get("/bradario/private/alerts")]
        [Headers("Api-Version: 1")]
        Task<AlertsDto> GetAlerts(int page, int pageSize, CancellationToken cancellationToken = default);

        /// <summary>
        /// The export times come back as plain strings.
        /// </summary>
        [Get("/bradario/private/alertexport/times")]
        [Headers("Api-Version: 1")]
        Task<ICollection<string>> GetAlertExportTimes(CancellationToken cancellationToken = default);
    }
}
