using System;
using System.IO;
using System.Reflection;

namespace Calrevel.Common
{
    /// <summary>
    /// Provides utility methods for obtaining features or information from version paths.
    /// For most of the methods abailable in this class there's a precondition in which
    /// the application instance must be stored in a folder related to a version number
    /// that can be parsed.
    /// That is, the executable file should be found in a folder path equal to
    /// .\IMAGIOLEX_1.5\.
    /// If the application can not find any version path in that folder, it will behave
    /// as if it has never been updated, and it will return false in all those methods
    /// that checks for variations in the actual version number.
    /// </summary>
    public static class VersionPathUtility
    {
        /// <summary>
        /// Major version as it is stored locally in this application instance.
        /// </summary>
        public static readonly int LocalMajor;

        /// <summary>
        /// Minor version as it is stored locally in this application instance.
        /// </summary>
        public static readonly int LocalMinor;

        /// <summary>
        /// Build version as it is stored locally in this application instance.
        /// </summary>
        public static readonly int LocalBuild;

        /// <summary>
        /// Static constructor.
        /// Initialize values if it can be parsed from local application path.
        /// </summary>
        static VersionPathUtility()
        {
            // The trailing separator added by GetApplicationPath makes Directory the install
            // folder itself rather than its parent. For "C:\Apps\IMAGIOLEX_1.5\", Directory.Name
            // is "IMAGIOLEX_1.5".
            FileInfo fileInfo = new FileInfo (GetApplicationPath ());
            string v = fileInfo.Directory.Name;
            // Static readonly fields can be passed as out arguments only inside this static
            // constructor. A folder name without a version leaves all three at 0.
            ParseVersionFromString (v, out LocalMajor, out LocalMinor, out LocalBuild);
        }

        /// <summary>
        /// Evaluates if the application has sense to update by comparing the current version
        /// and the remote version that has been provided.
        /// Unlike the .Net Framework's build version, in this class, all the integer values equal
        /// to zero will be detected as an non-updated repository, wich means that the current version
        /// for this application will be the lowest possible, that is, 0.0.0 as IIS repository or 1.0.0
        /// as local application.
        /// </summary>
        /// <param name="remoteMajor">Remote version path's Major or IIS repository's FileDescriptionVersion.Major.</param>
        /// <param name="remoteMinor">Remote version path's Minor or IIS repository's FileDescriptionVersion.Minor.</param>
        /// <returns>True if the remote version can be newer than this instance.</returns>
        public static bool IsUpdateRequired(int remoteMajor, int remoteMinor, int remoteBuild)
        {
            int local_major, local_minor, local_build;
            GetLocalVersion (out local_major, out local_minor, out local_build);

            // Never been updated. Remote version can not be compared.
            // This is the most basic way of evaluating if the a remote version is newer
            // or not. It will be supposed that it is, since no local version will be
            // valid in this scenario.
            // NOTE: Be careful, there's no way of return true from the application instance
            // if it has never been updated, that is, if the version path was not available.
            if (remoteMajor == 0 && remoteMinor == 0 || local_major == 0 && local_minor == 0)
            {
                // && binds tighter than ||, so this returns false whenever either side has major
                // and minor both 0. A build number alone never counts, so 0.0.7 is treated as no
                // version. An installation outside a version folder therefore never reports an
                // update.
                return false;
            }

            // Already in version.
            else if (local_major == remoteMajor && local_minor == remoteMinor && local_build == remoteBuild) 
            {
                return false;
            }        
            
            // Ready to update.
            else
            {
                // Any difference counts, including a remote version lower than the local one. This
                // is an inequality test, not a newer-than test.
                return true;
            }
        }

        /// <summary>
        /// Gets local version in three integer parts: Major, Minor, and Build as they
        /// were assigned when the application was initialized.
        /// </summary>
        /// <param name="major">Local application's Major version.</param>
        /// <param name="minor">Local application's Minor version.</param>
        /// <param name="build">Local application's Build version.</param>
        public static void GetLocalVersion(out int major, out int minor, out int build)
        {
            major = LocalMajor;
            minor = LocalMinor;
            build = LocalBuild;
        }

        /// <summary>
        /// Gets local version as a string representation of three numbers: Major, Minor and Build.
        /// </summary>
        /// <returns>Version number as a string representation of the local version as it is assigned in the static constructor.</returns>
        public static string GetLocalVersion()
        {
            // Without a version folder this returns "0.0.0". "IMAGIOLEX_1.5" gives "1.5.0".
            return string.Format("{0}.{1}.{2}", LocalMajor, LocalMinor, LocalBuild);
        }

        /// <summary>
        /// Gets the application directory where the file is placed.
        /// Typically it will be a child folder of IIS repository.
        /// </summary>
        /// <returns>Directory path where the application is located.</returns>
        public static string GetApplicationPath()
        {
            Assembly assembly = Assembly.GetExecutingAssembly ();
            // The trailing backslash is required by the static constructor, which reads the folder
            // name through FileInfo.Directory.
            return Path.GetDirectoryName (assembly.Location) + @"\";
        }

        /// <summary>
        /// Parses version from silence directory name.
        /// It can be the application directory name or any relative path without constraints.
        /// NOTE: Files are not allowed, so any relative path name containing a dot as a file separator,
        /// will be considered as a directory.
        /// </summary>
        /// <param name="directory">Relative directory path whose name will be used to parse the version numbers.</param>
        /// <param name="build">Latest version number from directory name.</param>
        /// <param name="minor">Second version number from directory name.</param>
        /// <param name="major">First version number from directory name.</param>
        public static void ParseVersionFromString(string directory, out int major, out int minor, out int build)
        {
            // Assign initial values.
            major = 0;
            minor = 0;
            build = 0;

            // Check if given path is empty.
            if (String.IsNullOrEmpty(directory))
            {
                return;
            }

            // Check if the path is formed by a directory or a file path. 
            // A file path must reduce to its directory path name.
            if (Path.IsPathRooted(directory))
            {
                // Only rooted paths are reduced to their last segment. A relative path such as
                // "a\APP_1.5" is split as it stands, so its dots and digits all take part.
                directory = new DirectoryInfo(directory).Name;
            }

            // Split string directory name value into numbers array.
            string[] numbers = directory.Split('.');
            // Fewer than two dot-separated parts means no version, and all three stay 0.
            // "IMAGIOLEX_1.5" splits into "IMAGIOLEX_1" and "5".
            if (numbers.Length >= 2)
            {
                // Locals.
                string n = String.Empty;
                string m = String.Empty;
                string b = String.Empty;

                // Assign major component.
                foreach (char ch in numbers[0])
                {
                    if (char.IsNumber(ch))
                    {
                        // Every digit in the segment is kept in order and all other characters are
                        // dropped. "IMAGIOLEX_1" gives "1", and "v1a2" would give "12".
                        n = n.Insert(n.Length, ch.ToString());
                    }
                }

                // Assign minor component.
                foreach (char ch in numbers[1])
                {
                    if (char.IsNumber(ch))
                    {
                        m = m.Insert(m.Length, ch.ToString());
                    }
                }

                // Assign build component as optionally from version format.
                if (numbers.Length >= 3)
                {
                    foreach (char ch in numbers[2])
                    {
                        if (char.IsNumber(ch))
                        {
                            b = b.Insert(b.Length, ch.ToString());
                        }
                    }
                }

                // Assign major and minor components if they have been captured correctly
                // from current directory.
                if (n.Length > 0 && m.Length > 0)
                {
                    // Set integer values for major and minor versions
                    // if it can be parsed.
                    Int32.TryParse(n, out major);
                    // Both parse calls run only when each segment held at least one digit.
                    // Otherwise major and minor stay 0, even if the other segment had digits.
                    Int32.TryParse(m, out minor);

                    // Optimization quota: only if Mayor and Minor have been captured
                    // correctly, then it might be a valid version directory.
                    // Build number will allow nothing specified as 0 as is depicted in the
                    // Application Path Utility's own specification.
                    if (!String.IsNullOrEmpty(b))
                    {
                        // A missing or digitless third segment leaves build at 0. "APP_1.5" yields
                        // 1.5.0.
                        Int32.TryParse(b, out build);
                    }
                }
            }
        }
    }
}
