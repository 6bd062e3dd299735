/*
 * Maps an application name to a list of LangType entries, one per language, each pairing a display
 * name with a resource base name. A caller creates an instance and calls getLanguagesArray, which
 * gives the static languagesArray a fresh list, has FillLanguages add to that field directly, and
 * returns the same list. The names penink, snapshot, propertiesP1 and propertiesP2 each get the
 * same nine languages in the same order, while every other name, null included, gets an empty
 * list. Because the field is static, any constructor call or later lookup re-points it for all
 * instances.
 */
using System;
using System.Collections;



namespace AppsResources
{
    /// <summary>
    /// Holds no per-instance state, so every result passes through the static field below.
    /// </summary>
    public class CFormDisply
    {
        /// <summary>
        /// Every instance shares this list. Each constructor and each call of getLanguagesArray
        /// replaces it with a new list, while lists already returned keep their contents.
        /// </summary>
        public static ArrayList languagesArray;

        /// <summary>
        /// Constructing an instance drops whatever list the field held, so code that reads
        /// languagesArray directly instead of keeping a returned list sees an empty list afterward.
        /// </summary>
        public CFormDisply()
        {
            languagesArray = new ArrayList();
        }

        /// <summary>
        /// Fills a new shared list with the languages of strApplication alone and returns it.
        /// </summary>
        public ArrayList getLanguagesArray(string strApplication)
        {
            // The new list must be in the field before FillLanguages runs, because that method
            // adds to the field rather than to a list it is given; without this line a second call
            // would append a second set to the first.
            languagesArray = new ArrayList();
            FillLanguages(strApplication);
            return languagesArray;
        }
        /// <summary>
        /// Adds entries in a fixed order, Arabic first and Spanish last, so index 0 is Arabic for
        /// each of the four known applications; the third LangType argument is true only for that
        /// first entry.
        /// </summary>
        private void FillLanguages(string strApplication)
        {
            // Any exception, including one thrown partway through a case, is discarded, and
            // entries added before it stay in the list, so a caller can receive fewer than nine
            // entries.
            try
            {
                // Matching ignores case, so "PropertiesP1" and "propertiesp1" select the same set.
                // A null name throws here, and the catch below swallows it, leaving the list
                // empty.
                switch (strApplication.ToLower())
                {

                    // These two names leave the list empty, the same result as a name that matches
                    // no case.
                    case "service":
                    case "spacecrushers":
                        break;
                    case "penink":
                        // Resource names follow the pattern
                        // AppsResources.Strings-application-suffix; for example, penink with
                        // Japanese gives AppsResources.Strings-penink-jap.
                        languagesArray.Add(new LangType("Arabic", "AppsResources.Strings-penink-ar", true));
                        languagesArray.Add(new LangType("Chinese", "AppsResources.Strings-penink-ch", false));
                        languagesArray.Add(new LangType("English", "AppsResources.Strings-penink-en", false));
                        languagesArray.Add(new LangType("Japanese", "AppsResources.Strings-penink-jap", false));
                        languagesArray.Add(new LangType("Korean", "AppsResources.Strings-penink-kor", false));
                        languagesArray.Add(new LangType("Portuguese Brazil", "AppsResources.Strings-penink-pt", false));
                        languagesArray.Add(new LangType("Portuguese Portugal", "AppsResources.Strings-penink-ptP", false));
                        languagesArray.Add(new LangType("Russian", "AppsResources.Strings-penink-ru", false));
                        languagesArray.Add(new LangType("Spanish", "AppsResources.Strings-penink-es", false));
                        break;
                    case "snapshot":
                        languagesArray.Add(new LangType("Arabic", "AppsResources.Strings-snapshot-ar", true));
                        languagesArray.Add(new LangType("Chinese", "AppsResources.Strings-snapshot-ch", false));
                        languagesArray.Add(new LangType("English", "AppsResources.Strings-snapshot-en", false));
                        languagesArray.Add(new LangType("Japanese", "AppsResources.Strings-snapshot-jap", false));
                        languagesArray.Add(new LangType("Korean", "AppsResources.Strings-snapshot-kor", false));
                        languagesArray.Add(new LangType("Portuguese Brazil", "AppsResources.Strings-snapshot-pt", false));
                        languagesArray.Add(new LangType("Portuguese Portugal", "AppsResources.Strings-snapshot-ptP", false));
                        languagesArray.Add(new LangType("Russian", "AppsResources.Strings-snapshot-ru", false));
                        languagesArray.Add(new LangType("Spanish", "AppsResources.Strings-snapshot-es", false));
                        break;
                    case "propertiesp1":
                        // The resource names keep the capital P of propertiesP1 even though the
                        // case label is lower case, because the strings are written out here
                        // rather than built from strApplication.
                        languagesArray.Add(new LangType("Arabic", "AppsResources.Strings-propertiesP1-ar", true));
                        languagesArray.Add(new LangType("Chinese", "AppsResources.Strings-propertiesP1-ch", false));
                        languagesArray.Add(new LangType("English", "AppsResources.Strings-propertiesP1-en", false));
                        languagesArray.Add(new LangType("Japanese", "AppsResources.Strings-propertiesP1-jap", false));
                        languagesArray.Add(new LangType("Korean", "AppsResources.Strings-propertiesP1-kor", false));
                        languagesArray.Add(new LangType("Portuguese Brazil", "AppsResources.Strings-propertiesP1-pt", false));
                        languagesArray.Add(new LangType("Portuguese Portugal", "AppsResources.Strings-propertiesP1-ptP", false));
                        languagesArray.Add(new LangType("Russian", "AppsResources.Strings-propertiesP1-ru", false));
                        languagesArray.Add(new LangType("Spanish", "AppsResources.Strings-propertiesP1-es", false));
                        break;
                    case "propertiesp2":
                        languagesArray.Add(new LangType("Arabic", "AppsResources.Strings-propertiesP2-ar", true));
                        languagesArray.Add(new LangType("Chinese", "AppsResources.Strings-propertiesP2-ch", false));
                        languagesArray.Add(new LangType("English", "AppsResources.Strings-propertiesP2-en", false));
                        languagesArray.Add(new LangType("Japanese", "AppsResources.Strings-propertiesP2-jap", false));
                        languagesArray.Add(new LangType("Korean", "AppsResources.Strings-propertiesP2-kor", false));
                        languagesArray.Add(new LangType("Portuguese Brazil", "AppsResources.Strings-propertiesP2-pt", false));
                        languagesArray.Add(new LangType("Portuguese Portugal", "AppsResources.Strings-propertiesP2-ptP", false));
                        languagesArray.Add(new LangType("Russian", "AppsResources.Strings-propertiesP2-ru", false));
                        languagesArray.Add(new LangType("Spanish", "AppsResources.Strings-propertiesP2-es", false));
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
