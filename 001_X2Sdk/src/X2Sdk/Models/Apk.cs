/*
 * Holds one installed package's identity as read from meta-info XML: the package string, an
 * integer version code, a version name and an interface generation, all fixed after construction.
 * Value equality compares all four fields. The hash combines only package and version code, and
 * equal instances always share those two.
 */
using System;

namespace X2Sdk.Models
{
    public class Apk
    {
        public string Package { get; private set; }

        public int VersionCode { get; private set; }

        public string VersionName { get; private set; }

        public int InterfaceGeneration { get; private set; }

        /// <summary>
        /// Both strings are rejected when null, so Equals and GetHashCode can call methods on them
        /// without checks. The two integers accept any value.
        /// </summary>
        internal Apk(string package, int versionCode, string versionName, int interfaceGeneration)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }

            if (versionName == null)
            {
                throw new ArgumentNullException("versionName");
            }

            Package = package;
            VersionCode = versionCode;
            VersionName = versionName;
            InterfaceGeneration = interfaceGeneration;
        }

        public override bool Equals(object obj)
        {
            var apk = obj as Apk;
            if (apk == null)
            {
                return false;
            }

            var packageEq = Package.Equals(apk.Package);
            var codeEq = VersionCode == apk.VersionCode;
            var nameEq = VersionName.Equals(apk.VersionName);
            var genEq = InterfaceGeneration == apk.InterfaceGeneration;
            return packageEq && codeEq && nameEq && genEq;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return Package.GetHashCode() ^ VersionCode;
            }
        }
    }
}
