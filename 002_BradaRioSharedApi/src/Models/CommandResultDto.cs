/*
 * Start and optional finish times with created, updated and deleted counts plus messages;
 * CommandResultDto adds nothing to CommandResult.
 */
using System;
using System.Collections.Generic;

namespace BradaRio.Shared.Api.Models
{
    public class CommandResultDto : CommandResult
    {
    }

    public class CommandResult
    {
        public DateTime Started { get; set; }
        public DateTime? Finished { get; set; }
        public int Created { get; set; }
        public int Updated { get; set; }
        public int Deleted { get; set; }
        public IEnumerable<string> Messages { get; set; }
        public CommandResult()
        {
            // Messages starts as an empty list, so it is non-null until a caller replaces it.
            Messages = new List<string>();
        }
    }
}
