/*
 * Describes an app version together with its release notes and the update server query settings.
 * Current holds the running build, and the same shape is serialized to version.json and
 * deserialized from the update server's reply. Equality compares Major, Minor, Build and
 * BuildType, ignoring Revision, Required and the note arrays, and the == and != operators route
 * through Equals so that comparisons with null work.
 */
using System;

namespace CyviTra.Updater
{
    /// <summary>
    /// A structure that describes the version number of this app.
    /// </summary>
    public class VersionInfo
    {
        public int Major
        {
            get;
            set;
        }

        public int Minor
        {
            get;
            set;
        }

        public int Build
        {
            get;
            set;
        }

        public string Revision
        {
            get;
            set;
        }

        public string BuildType
        {
            get;
            set;
        }

        public bool Required
        {
            get;
            set;
        }


        /// <summary>
        /// These are plain fields with defaults, so every instance, including a deserialized one,
        /// starts with them unless the source data sets them; update requests build their URLs from
        /// Current's values.
        /// </summary>
        public string UpdateServerURL = "https://update.product.example";
        public string UpdaterVersionQuery = "request=version";
        public string UpdaterUpdateQuery = "request=update";

        public string Message { get; set; } = "";

        /// <summary>
        /// A list of improved items from the last update.
        /// </summary>
        public string[] BetaFreeFixed = { };
        public string[] BetaFreeNew = { };

        public string[] BetaProFixed = { "Script variables should save more reliably now when windows shuts down." };
        public string[] BetaProNew = { };

        public string[] BetaNotice = { };



        public string[] FreeFixed = { "Improved the responsiveness of key, click, and MIDI releases when using the translation match or toggle hold modes.", "The execution hold duration input box in the advanced translation settings should take decimal numbers now." };
        public string[] FreeNew = { };

        public string[] ProFixed = { "Closing new scripts with no content will no longer prompt a save dialogue now.", "Opening a script in the editor will automatically close the default empty new script now.", "Script variables should save more reliably now when windows shuts down." };
        public string[] ProNew = { "The setvolume script command now has an audio device argument.", "Added the setmute, getmute, getvolume, and audiooutputdevices script commands." };

        public string[] Notice = { "The order of the arguments in the setvolume script command has been changed." };

        public string[] ProSalesPitch = {
            "Unlimited translations and modifiers",
            "Translation and modifier folders",
            "Macro script system with 70+ commands",
            "Built in macro script editor"
        };

        /// <summary>
        /// Only the version-number properties are set here; the server fields and change lists come
        /// from the field initializers above.
        /// </summary>
        public static VersionInfo Current = new VersionInfo()
        {
            Major = 1,
            Minor = 1,
            Build = 336,
            Revision = "76363ec",
            BuildType = "production"
        };

        /// <summary>
        /// Compile-time copies of Current's values, usable where a constant is required; they are
        /// not linked to Current, so both must be edited together.
        /// </summary>
        public const int CurrentMajor = 1;
        public const int CurrentMinor = 1;
        public const int CurrentBuild = 336;
        public const string CurrentRevision = "76363ec";
        public const string CurrentBuildType = "production";

        /// <summary>
        /// Two nulls compare equal through ReferenceEquals; a null left side with a non-null right
        /// is false, and a null right side reaches Equals, which returns false.
        /// </summary>
        public static bool operator ==(VersionInfo a, VersionInfo b)
        {
            // if objects are the same, return true
            if (ReferenceEquals(a, b)) return true;

            // if any item is null, return false.
            if (a is null) return false;

            return a.Equals(b);
        }

        public static bool operator !=(VersionInfo a, VersionInfo b)
        {
            // invert equals method
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // return false if given null.
            if (obj == null) return false;

            // quickly check if objects are the same.
            if (ReferenceEquals(this, obj)) return true;

            // objects aren't the same, compare properties.
            var aParent = this;
            var bParent = (VersionInfo)obj;
            // BuildType compares case-sensitively, so "Production" and "production" count as
            // different versions.
            return aParent.Major == bParent.Major &&
                aParent.Minor == bParent.Minor &&
                aParent.Build == bParent.Build &&
                aParent.BuildType == bParent.BuildType;
        }

        /// <summary>
        /// Hashes the three numbers only; leaving BuildType out still gives equal objects equal
        /// hashes, since Equals also checks all three numbers.
        /// </summary>
        public override int GetHashCode()
        {
            return (Major, Minor, Build).GetHashCode();
        }

        public override string ToString()
        {
            // Major 2, Minor 0, Build 10, BuildType "beta" and Revision "abc" give "2.0 build 10
            // beta (abc)".
            return $"{Major}.{Minor} build {Build} {BuildType} ({Revision})";
        }
    }
}
