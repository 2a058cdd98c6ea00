/*
 * Plain container for file metadata: names, content types, description, timestamps and a download
 * link, with no behavior of its own.
 */
using System;
using System.Collections.Generic;

namespace Spark.Models
{
    public class Files
    {
        public IEnumerable<string> FileNames { get; set; }
        public string Description { get; set; }
        public DateTime CreatedTimestamp { get; set; }
        public DateTime UpdatedTimestamp { get; set; }
        public string DownloadLink { get; set; }
        public IEnumerable<string> ContentTypes { get; set; }
        public IEnumerable<string> Names { get; set; }
    }
}
