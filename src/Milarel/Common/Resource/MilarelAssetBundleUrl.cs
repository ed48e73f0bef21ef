using System;
using RenmeTra.ResourceLoader;
using RenmeTra.Util;

namespace Milarel.Common.Resource
{
    public class MilarelAssetBundleUrl:RenmeTra.ResourceLoader.AssetBundleUrl
    {
        public enum IfNotfoundVersionNumberTypes
        {
            /// <summary>
            /// 固定値
            /// </summary>
            Fixed,
            /// <summary>
            /// 現在時刻（UnixTime)
            /// </summary>
            CurrentTime,
        }
        private readonly IfNotfoundVersionNumberTypes ifNotfoundVersionNumberType;
        private readonly string acceptedHostName;
        /// <summary>
        /// Not readonly and set only through AcceptFixedVersionNumber; until then the Fixed
        /// fallback is 0, giving "?v=0".
        /// </summary>
        private int acceptedFixedVersionNumber;

        public MilarelAssetBundleUrl (string hostName, IfNotfoundVersionNumberTypes versionNumberTypes)
        {
            acceptedHostName = hostName;

            ifNotfoundVersionNumberType = versionNumberTypes;
        }

        /// <summary>
        /// ifNotfoundVersionNumberType == Fixedで欠損時の値を外部から指定する
        /// </summary>
        /// <param name="number"></param>
        public void AcceptFixedVersionNumber (int number)
        {
            acceptedFixedVersionNumber = number;
        }

        public override string GetAssetBundleUrlByName (string assetBundleName,long assetbundleVersion)
        {
            if (assetbundleVersion < 0) {
                // Any negative version is treated as missing and gets the fallback, while zero is
                // used as given.
                return string.Format ("http://{0}/assetbundle/{1}?v={2}", acceptedHostName, assetBundleName, GetVersionNumber ());
            }

            return string.Format ("http://{0}/assetbundle/{1}?v={2}", acceptedHostName, assetBundleName, assetbundleVersion);
        }

        private double GetVersionNumber ()
        {
            switch (ifNotfoundVersionNumberType) {
            case IfNotfoundVersionNumberTypes.Fixed:
                return acceptedFixedVersionNumber;
            case IfNotfoundVersionNumberTypes.CurrentTime:
                return TimeUtil.GetCurrentUnixTime ();
            default:
                // Reached only for an enum value outside the two defined members.
                throw new ArgumentOutOfRangeException ();
            }
        }
    }
}
