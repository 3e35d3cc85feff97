/*
 * Data contract for one on-demand scan request. It lists the folders and files to scan and those
 * to exclude, and switches optional scan kinds such as cookies, running processes, archives and
 * removable drives on or off. Each request is tagged with a scanner id and a user SID.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JalleLix
{
    [DataContract]
    public class OnDemandScanInfo
    {
        [DataMember]
        public Guid ScannerId { get; set; }
        [DataMember]
        public List<string> ScanFolders { get; set; }

        [DataMember]
        public List<string> ScanFiles { get; set; }

        [DataMember]
        public bool ShallowScan { get; set; }
        [DataMember]
        public List<string> ExcludedFolders { get; set; }
        [DataMember]
        public List<string> ExcludedFiles { get; set; }
        [DataMember]
        public bool IncludeCookieScan { get; set; }
        [DataMember]
        public bool ScanRunningProcesses { get; set; }
        [DataMember]
        public bool QueueAnyRemovableDrives { get; set; }
        [DataMember]
        public bool AvoidAllExclusions { get; set; }
        [DataMember]
        public bool ScanArchives { get; set; }
        /// <summary>
        /// Always reads false; the private setter discards any value, so a serialized true is
        /// ignored on deserialization.
        /// </summary>
        [DataMember]
        public bool ScanMappedDrives { get => false; private set { } }
        [DataMember]
        public string UserSID { get; set; }
        [DataMember]
        public bool KnownQuantity { get; set; }
        [DataMember]
        public bool Remediation { get; set; }
        [DataMember]
        public bool RemovableDriveInsertScan { get; set; }
    }
}
