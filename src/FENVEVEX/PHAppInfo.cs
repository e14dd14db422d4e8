using System.Collections;
using UnityEngine;

namespace FENVEVEX
{
    public class PHAppInfo : IAppInfo {                
        public PHAppInfo() {
        }

        override public void Init() {
            BundleName = "Jumpsters";
        }

        /// <summary>
        /// Fixed value computed in int: 1,000,000,000 fits below int.MaxValue, 2,147,483,647,
        /// before widening to long.
        /// </summary>
        override public long DeviceFreeSpace() {
            return 1000 * 1000 * 1000;
        }

        public override string GetLocaleLanguage() {
            // Gives the enum name, such as "Portuguese", not the localization file names like
            // "Brazilian".
            return Application.systemLanguage.ToString();
        }

        public override void DeviceLog(string msg) {
        }

        override public IEnumerator CheckAppAuthenticity() {
            // The flag is set one frame later, so callers must wait for the coroutine to finish.
            yield return null;
            IsGenuine = true;
        }

        public override string GetPlayClipEventData(string ch, string pn, string currencyCode, float av) {
            var d = string.Empty;
            var w = string.Empty;
            // Desktop sends "Pc" with empty values for d and w.
            var pms = CreatePlayClipsData(ch, pn, "Pc", d, w, currencyCode, av);
            var jo = Json.jsonEncode(pms);
            return jo;
        }

        override public string GetDeviceId() {
            return string.Empty;
        }

        public override string GetOSVersion() {
            return "Windows";
        }
    }
}
