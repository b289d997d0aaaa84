/*
 * Paged animal list: AnimalsDto holds Total, Page and PageSize with AnimalDto entries, whose Id
 * and AnimalNr may both be null.
 */
using System.Collections.Generic;

namespace BradaRio.Shared.Api.Models
{
    public class AnimalDto
    {
        public long? Id { get; set; }
        public int? AnimalNr { get; set; }
    }

    public class AnimalsDto
    {
        public int Total { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
        public IEnumerable<AnimalDto> Animals { get; set; }
    }
}
