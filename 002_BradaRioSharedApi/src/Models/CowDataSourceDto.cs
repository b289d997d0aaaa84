/*
 * Three-level tree: a data source lists versions, each version lists types, and each type holds a
 * client filename mask and a server filename format. The type properties are virtual, so
 * subclasses may override them.
 */
using System.Collections.Generic;

namespace BradaRio.Shared.Api.Models
{
    public class CowDataSourceDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public List<CowDataSourceVersionDto> Versions { get; set; }
    }

    public class CowDataSourceVersionDto
    {
        public string VersionNumber { get; set; }
        public List<CowDataSourceTypeDto> Types { get; set; }
    }

    public class CowDataSourceTypeDto
    {
        public virtual string Name { get; set; }
        public virtual string DefaultFilenameMaskClient { get; set; }
        public virtual string FilenameFormatServer { get; set; }
    }
}
