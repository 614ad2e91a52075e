/*
 * Describes uploaded firmware records and builds, for each device model, the list of firmware
 * versions that may be offered. GetAllowedFWVersions reads the Firmware collection from the given
 * document store, filters it, groups it by model and returns one FWSupportedVersions per group.
 */
using Crestron.Component.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.Utilities.Models.Firmware
{
	public class Firmware
    {
        public Guid id { get; set; }

        public string Model { get; set; }

        public string FWVersion { get; set; }

        public string Status { get; set; }

        public DateTime UploadDate { get; set; }

        public string UploadedBy { get; set; }

        public string LastModifiedBy { get; set; }

        public string FirmwarFileName { get; set; }

        public string ReleaseNotesFileName { get; set; }

        public string ManifestPath { get; set; }

        public string ReleaseNotesPath { get; set; }

        public string UploadStatus { get; set; }

        public DateTime LastModifiedDate { get; set; }

	}

    public class FWSupportedVersions
    {
        public string Model { get; set; }

        public List<string> FWVersions { get; set; }

        public static List<FWSupportedVersions> GetAllowedFWVersions(IDocDB transactionalDB)
        {
            List<FWSupportedVersions> allowedFWVersionsList = new List<FWSupportedVersions>();
            FWSupportedVersions fWSupportedVersions = null;
            // Keeps entries whose Status is not Unsupported and whose UploadStatus is Completed;
            // both sides are lowercased first, so case does not matter.
            var firmwareEntryList = transactionalDB.Get<Firmware>("Firmware").Where(a => a.Status.ToLower() != Status.Unsupported.ToString().ToLower() && a.UploadStatus.ToLower() == UploadStatus.Completed.ToString().ToLower()).AsEnumerable();
            // Grouping by the lowercased model merges spellings that differ only in case, so Model
            // always comes out lowercase. For example, entries ABC 1.0 and abc 2.0 give one item:
            // model abc, versions [1.0, 2.0].
            var firmwareEntryGroupList = firmwareEntryList.GroupBy(a => a.Model.ToLower());

            foreach (var item in firmwareEntryGroupList)
            {
                fWSupportedVersions = new FWSupportedVersions();
                fWSupportedVersions.FWVersions = new List<string>();
                fWSupportedVersions.Model = item.Key;

                foreach (var firmwareEntry in item)
                {
                    fWSupportedVersions.FWVersions.Add(firmwareEntry.FWVersion);
                }

                allowedFWVersionsList.Add(fWSupportedVersions);
            }

            // An empty or fully filtered collection yields an empty list, not null.
            return allowedFWVersionsList;
        }
    }
}
