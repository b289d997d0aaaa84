/*
 * Data shapes for a paged alert list. AlertsDto carries Total, Page, PageSize and an
 * ExpirationPeriod alongside a sequence of AlertDto entries. Each entry is keyed by AnimalId and
 * holds optional latest heat and health alert values.
 */
using System;
using System.Collections.Generic;

namespace BradaRio.Shared.Api.Models
{
    public class AlertDto
    {
        public long AnimalId { get; set; }
        public DateTime? LatestAlertDateTime { get; set; }
        public DateTime? LatestHeatAlertDateTime { get; set; }
        public int? LatestHeatAlertDuration { get; set; }
        public float? LatestHeatAlertValue { get; set; }
        public float? LatestHeatAlertMaxValue { get; set; }
        public string HeatLevel { get; set; }
        public DateTime? LatestHealthAlertDateTime { get; set; }
        public int? LatestHealthAlertDuration { get; set; }
        public string HealthLevel { get; set; }
        /// <summary>
        /// Unlike the nullable alert fields, this flag is a plain bool, so it reads false when
        /// unset.
        /// </summary>
        public bool TemperatureWarning { get; set; }        
    }

    public class AlertsDto
    {
        public int Total { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
        public int ExpirationPeriod { get; set; }
        public IEnumerable<AlertDto> Alerts { get; set; }
    }
}
