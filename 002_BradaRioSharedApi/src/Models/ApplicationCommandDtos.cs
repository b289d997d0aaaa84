/*
 * Pairs an application command with its reported outcome; the result's CommandId links it back to
 * the command it answers.
 */
using System;

namespace BradaRio.Shared.Api.Models
{
    public class ApplicationCommandDto
    {
        public long CommandId { get; set; }
        public string Command { get; set; }
        public string Params { get; set; }
        public DateTime DateCreated { get; set; }
    }

    public class ApplicationCommandResultDto
    {
        public long CommandId { get; set; }
        public string Result { get; set; }
        public DateTime DateModified { get; set; }
    }
}
