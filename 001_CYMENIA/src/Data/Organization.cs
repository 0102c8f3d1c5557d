/*
 * Models an organization as a syncable entity with a name, an image and a report-image flag. Each
 * setter changes its field and calls MarkModified with the property name only when the value
 * differs, so unchanged assignments leave the entity unmodified. Equality adds the name to the
 * base entity's equality, and the hash combines the same two parts.
 */
using System;
using CYMENIA.BaseTypes;
using CYMENIA.Common;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Data.DataAccess.Sync;

namespace CYMENIA.Data
{
    public class Organization : BaseSyncEntity, IEquatable<Organization>
    {
        public const string INVALID_IDENTIFICATION = "-1";
        public const string DEFAULT_OFFLINE_NAME = "Default (Offline)";

        public Organization(bool isDeleted, string identification, SyncEntityVersion version, string name, string primaryImage, bool replaceReportImage = false)
            : base(identification, version)
        {
            _name = name;
            _primaryImage = primaryImage;
            _replaceReportImage = replaceReportImage;

            // The deleted mark is applied first and ClearModified last, so a freshly built
            // organization, deleted or not, starts unmodified.
            if (isDeleted)
                MarkDeleted();

            ClearModified();
        }

        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    MarkModified(nameof(Name));
                }
            }
        }

        public string PrimaryImage
        {
            get => _primaryImage;
            set
            {
                if (_primaryImage != value)
                {
                    _primaryImage = value;
                    MarkModified(nameof(PrimaryImage));
                }
            }
        }

        /// <summary>
        /// True when reports show the organization's own image instead of the app logo.
        /// </summary>
        public bool ReplaceReportImage
        {
            get => _replaceReportImage;
            set
            {
                if (_replaceReportImage != value)
                {
                    _replaceReportImage = value;
                    MarkModified(nameof(ReplaceReportImage));
                }
            }
        }

        /// <summary>
        /// The report image is replaced only when asked for and an image is present.
        /// </summary>
        public bool ShouldReplaceReportImage => ReplaceReportImage && !string.IsNullOrEmpty(PrimaryImage);

        public string Description
        {
            get
            {
                // Null and empty names both show as "No Name"; a name of only spaces is shown as
                // it is.
                if (!string.IsNullOrEmpty(Name))
                    return Name;

                return "No Name";
            }
        }

        public bool Equals(Organization other)
        {
            return ((base.Equals(other)) && (string.Equals(Name, other.Name)));
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (object.ReferenceEquals(this, obj))
                return true;

            // Any object that is not an Organization becomes null through the as cast and is
            // passed on to the typed Equals.
            return Equals(obj as Organization);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(base.GetHashCode(), Name);
        }

        private string _name;
        private string _primaryImage;
        private bool _replaceReportImage;
    }
}
