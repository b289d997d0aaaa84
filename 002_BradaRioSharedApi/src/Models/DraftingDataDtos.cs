/*
 * Shapes for drafting setup and history. DraftingTimeDto and DraftingAreaDto are bare Id and Name
 * pairs. DraftingDataDto nests the full configuration: named times, each giving a start and
 * duration per weekday, and areas, each holding schedules whose time entries carry per-day enabled
 * flags. DraftingHistoryDto records one drafting event as time, schedule and area IDs plus the
 * drafted animal IDs, and DraftingHistoriesDto wraps an array of them.
 */
using System;
using System.Collections.Generic;

namespace BradaRio.Shared.Api.Models
{
    public class DraftingTimeDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class DraftingAreaDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class DraftingDataDto
    {
        public ICollection<DraftingDataTimeDto> Times { get; set; }
        public ICollection<DraftingDataAreaDto> Areas { get; set; }

        public class DraftingDataTimeDto
        {
            public long Id { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Despite the plural name this is one object with a property per weekday, not a
            /// collection; any day may be null.
            /// </summary>
            public DraftingDataTimeTimeDto Times { get; set; }
        }

        public class DraftingDataTimeTimeDto
        {
            public DraftingDataTimeTimePeriodDto Monday { get; set; }
            public DraftingDataTimeTimePeriodDto Tuesday { get; set; }
            public DraftingDataTimeTimePeriodDto Wednesday { get; set; }
            public DraftingDataTimeTimePeriodDto Thursday { get; set; }
            public DraftingDataTimeTimePeriodDto Friday { get; set; }
            public DraftingDataTimeTimePeriodDto Saturday { get; set; }
            public DraftingDataTimeTimePeriodDto Sunday { get; set; }
        }

        public class DraftingDataTimeTimePeriodDto
        {
            /// <summary>
            /// Start and Duration are both strings, so parsing them into times and minutes is left
            /// to the reader.
            /// </summary>
            public string Start { get; set; }

            /// <summary>
            /// Duration in minutes
            /// </summary>
            public string Duration { get; set; }
        }

        public class DraftingDataAreaDto
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public List<DraftingDataAreaScheduleDto> Schedules { get; set; }
        }

        public class DraftingDataAreaScheduleDto
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public ICollection<DraftingDataAreaScheduleTimesDto> Times { get; set; }
        }

        public class DraftingDataAreaScheduleTimesDto
        {
            public long Id { get; set; }
            public DraftingDataAreaScheduleTimesDaysEnabledDto DaysEnabled { get; set; }
        }

        /// <summary>
        /// Each flag is a nullable bool, so a day can be true, false or unset, and readers must
        /// decide how unset counts.
        /// </summary>
        public class DraftingDataAreaScheduleTimesDaysEnabledDto
        {
            public bool? Monday { get; set; }
            public bool? Tuesday { get; set; }
            public bool? Wednesday { get; set; }
            public bool? Thursday { get; set; }
            public bool? Friday { get; set; }
            public bool? Saturday { get; set; }
            public bool? Sunday { get; set; }
        }
    }

    public class DraftingHistoriesDto
    {
        public DraftingHistoryDto[] Histories { get; set; }
    }

    public class DraftingHistoryDto
    {
        /// <summary>
        /// DraftedAt may be null, while the three IDs are non-nullable longs that default to zero
        /// when absent.
        /// </summary>
        public DateTime? DraftedAt { get; set; }
        public long TimeId { get; set; }
        public long ScheduleId { get; set; }
        public long AreaId { get; set; }
        public long[] AnimalIds { get; set; }
    }
}
