using UnityEngine;
using System.Collections.Generic;
using ArabicSupport;

namespace FENVEVEX
{
    /// <summary>
    /// Holds one language dictionary, reached through the static instance that StaticInit sets.
    /// </summary>
    public class Localization : MonoBehaviour
    {
        static Localization mInstance;
        Dictionary<string, string> mDictionary = new Dictionary<string, string> ();

        string mLanguage = string.Empty;
        [SerializeField] private bool _useStartLanguage;

        /// <summary>
        /// By Default localisation is defined in English - you can redefine it by setting this properties
        /// </summary>
        public string startingLanguage = "English";

        /// <summary>
        /// Starting Language follows the system language, unless the start language
        /// is forced and we run in the editor or a test build
        /// </summary>
        public static void StaticInit (Localization myloc) {
            // GetString and Format dereference mInstance, so StaticInit must run before any
            // lookup.
            mInstance = myloc;
            // The directory default must exist before the currentLanguage setter reads it.
            Config.SetDefaultValue ("Localization", "Directory", "Localization");

            // Check if localisation depend on user Device
            if (!mInstance._useStartLanguage || (!Application.isEditor && !HYRoot.IsTestBuild))
                mInstance.SetStartedLanguageBySystemLanguage();
            else    // Player selected localisation in the Hierarchy
                mInstance.currentLanguage = mInstance.startingLanguage;
        }

        /// <summary>
        /// Get or Set Current Language in use for the whole Jumpsters
        /// Load the asset file from the Resource load and parse it
        /// if the language file doesn't exist the English file is loaded
        /// </summary>
        public string currentLanguage {
            get { return mLanguage; }
            set {
                // Check if language is different - when we set the same language don't load again the language
                if (mLanguage != value) {
                    // startingLanguage keeps the requested name even when the English fallback is
                    // loaded.
                    this.startingLanguage = value;
                    var asset = Resources.Load (Config.GetString ("Localization","Directory")+"/"+value, typeof(TextAsset)) as TextAsset;
                    // If the English file is also missing, null reaches Load.
                    if (asset == null)
                        // If language doesn't exists we load the default English language file
                        asset = Resources.Load (Config.GetString ("Localization","Directory")+"/"+"English", typeof(TextAsset)) as TextAsset;

                    // Load sets mLanguage to the asset name. After a fallback it holds "English",
                    // so asking for the missing language again reloads.
                    Load (asset);
                }
            }
        }

        void Awake () {
        }

        /// <summary>
        /// Load Localisation Dictionary and Set Localisation - File is a Resource in the configured Localization directory
        /// </summary>
        public void Load(TextAsset asset) {
            ByteReader reader = new ByteReader(asset);
            // mLanguage comes from the asset name, not the requested value.
            Set(asset.name, reader.ReadDictionary());
        }

        /// <summary>
        /// Set and translate a dictionary from a language string file to Localisation Dictionary
        /// </summary>
        public void Set(string languageName, Dictionary<string, string> dictionary) {
            mLanguage = languageName;
            // Replaces the dictionary reference without copying it.
            mDictionary = dictionary;
        }

        /// <summary>
        /// Localise a key Text depending on current Language selection
        /// </summary>
        public string Get (string key) {
            string val = string.Empty;
            // A missing key returns the key itself, so untranslated text shows its key. A null key
            // throws ArgumentNullException.
            return mDictionary.TryGetValue(key, out val) ? val : key;
        }

        /// <summary>
        /// Return 'language' from the systemLanguage
        /// </summary>
        private string getLanguageBySystemLanguage() {
            // Returned names must match resource file names; Portuguese maps to "Brazilian". Only
            // SystemLanguage.Chinese is matched, so ChineseSimplified and ChineseTraditional fall
            // to English.
            string language = string.Empty;
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Spanish:
                    language = "Spanish";
                    break;
                case SystemLanguage.French:
                    language = "French";
                    break;
                case SystemLanguage.German:
                    language = "German";
                    break;
                case SystemLanguage.Italian:
                    language = "Italian";
                    break;
                case SystemLanguage.Korean:
                    language = "Korean";
                    break;
                case SystemLanguage.Portuguese:
                    language = "Brazilian";
                    break;
                case SystemLanguage.Russian:
                    language = "Russian";
                    break;
                case SystemLanguage.Chinese:
                    language = "Simplified Chinese";
                    break;
                case SystemLanguage.Japanese:
                    language = "Japanese";
                    break;
                case SystemLanguage.Arabic:
                    language = "Arabic";
                    break;
                default:
                    language = "English";
                    break;
            }
            return language;
        }

        private void SetStartedLanguageBySystemLanguage() {
            startingLanguage = getLanguageBySystemLanguage();
            currentLanguage = startingLanguage;
        }

        /// <summary>
        /// Change language depending on user SO language
        /// </summary>
        private void SetLanguageBySystemLanguage() {
            currentLanguage = getLanguageBySystemLanguage();
        }



        /// <summary>
        /// Gets a localized value, by key.
        /// </summary>
        public static string GetString (string key) {
            // Arabic shaping follows the device language, not the loaded dictionary. A forced
            // Arabic start language on a non-Arabic system is not shaped.
            if (Application.systemLanguage == SystemLanguage.Arabic)
                return ArabicFixer.Fix (mInstance.Get(key),true,false);
            return mInstance.Get (key);
        }
        
        /// <summary>
        /// Gets a localized value, and formats it using the string.Format function.
        /// </summary>
        public static string Format (string key, params object[] values) {
            // Throws FormatException when the translated text uses a placeholder index beyond
            // values.
            return string.Format (GetString (key), values);
        }
    }
}
