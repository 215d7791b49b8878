using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
    internal static class VersionInfo
    {
        public const string Major = "1";
        public const string Minor = "0";
        public const string Release = "0";
        public const string Build = "12";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2017-08-23";
        public const string BuildTime = "11:57";
        public const string RevisionNumber = "a1742d54213236294ed94a7b10b57c9f9efe4799";
        public const string ChangeList = "a1742d54213236294ed94a7b10b57c9f9efe4799";
        public const string Platform = "AnyCPU";
        public const string Configuration = "Release";
        public const string DeveloperBuildRevision = "65534";
        public const string BuildName = "1.0.0.12";

        public static string BuildNumber
        {
            get
            {
                // Joins only the first three parts: Major 1, Minor 0 and Release 0 give "1.0.0",
                // and Build is left out.
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release);
            }
        }

        /// <summary>
        /// Returns the same three-part value as BuildNumber, as Version below also does.
        /// </summary>
        public static string AssemblyVersion
        {
            get
            {
                return BuildNumber;
            }
        }

        public static string FullBuildNumber
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);
            }
        }

        public static bool IsDeveloperBuild
        {
            // Compares the text, not a number. It is true only when Build exactly matches
            // DeveloperBuildRevision, so with "12" against "65534" it is false.
            get { return Build.Equals(DeveloperBuildRevision); }
        }

        public static string Version
        {
            get { return BuildNumber; }
        }
    }
    internal static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2010-2013";

        public static string Copyright
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange);
            }
        }
    }
}
