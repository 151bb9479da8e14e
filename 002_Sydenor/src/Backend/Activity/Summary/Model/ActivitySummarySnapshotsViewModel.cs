/*
 * Holds the uploaded snapshot images for an activity summary and the names of the images currently
 * selected, and fills in a default selection on construction. An image counts as a given kind when
 * its name contains that kind's snapshot string. The selection is stored by name in a set, so
 * duplicate names collapse to one entry.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Snapshots.Model;

namespace Sydenor.Backend.Activity.Summary.Model
{
	/// <summary>
	/// View model for the Snapshot selection widget
	/// </summary>
    public class ActivitySummarySnapshotsViewModel
    {
        public ActivitySummarySnapshotsViewModel(List<RemoteStorageMediaInfo> snapshots)
        {
            UploadedImages = snapshots;
            SelectedMedia = new HashSet<string>();
            SelectDefaults();
        }
        
        public List<RemoteStorageMediaInfo> UploadedImages { get; }
        public HashSet<string> SelectedMedia { get; private set; }
        public bool HasSelected => SelectedMedia.Count > 0;
        private const int DefaultAutoSnapshotsSelectionCount = 3;

        public void SelectOnly(IEnumerable<string> images)
        {
            // Replaces the whole selection rather than adding to it.
            SelectedMedia = new HashSet<string>(images);
        }

        public List<RemoteStorageMediaInfo> GetByName(params string[] names)
        {
            return UploadedImages.Where(x => names.Contains(x.Name)).ToList();
        }

        public List<RemoteStorageMediaInfo> TryGetByType(params SnapshotImageType[] type)
        {
            // Filters UploadedImages in upload order, so an image whose name matches several
            // requested kinds is returned once.
            return UploadedImages.Where(x => type.Any(t => x.Name.Contains(t.ToSnapshotString()))).ToList();
        }

        /// <summary>
        /// Adds the defaults into the SelectedMedia var
        /// </summary>
        private void SelectDefaults()
        {
            var hasPro = TryGetByType(SnapshotImageType.Snapshot).Count > 0;
            // With no manual Snapshot image, every accomplishment, level-up and record image is
            // selected, plus the first three auto snapshots. With at least one manual Snapshot,
            // the manual snapshots and those kinds are selected up to the shared maximum, and auto
            // snapshots are left out.
            if (!hasPro)
            {
                var imagesToSelect = TryGetByType(
                    SnapshotImageType.RouteSegmentAccomplishment,
                    SnapshotImageType.LevelUp,
                    SnapshotImageType.PersonalRecord);
                var images = TryGetByType(SnapshotImageType.AutoSnapshot);
                var selections = imagesToSelect
                    .Concat(images.Take(DefaultAutoSnapshotsSelectionCount));
                SelectOnly(selections.Select(x => x.Name));
            }
            else
            {
                var imagesToSelect = TryGetByType(
                    SnapshotImageType.Snapshot,
                    SnapshotImageType.RouteSegmentAccomplishment,
                    SnapshotImageType.LevelUp,
                    SnapshotImageType.PersonalRecord);
                SelectOnly(imagesToSelect
                    .Select(x => x.Name)
                    .Take(ActivityConstants.MaxSnapshotsSelectionCount));
            }
        }
    }
}
