/*
 * Metadata record for a stored log file: identifiers, name, size as text, blob location,
 * timestamps, document type and a deleted flag. Created is non-nullable, so an unset value reads
 * as DateTime.MinValue, while LastModified can be null.
 */
using Crestron.Utilities;
using System;

namespace Crestron.Component.Models
{
    public class LogFileModel
    {
        public Guid? id { get; set; }
        public string cid { get; set; }
        public string FileName { get; set; }

        public string FileSize { get; set; }

        public string BlobURL { get; set; }

        public string BlobContainerName { get; set; }

        public DateTime Created { get; set; }

        public DateTime? LastModified { get; set; }

        public string DocumentType { get; set; }

        public bool? IsDeleted { get; set; }
    }
}
