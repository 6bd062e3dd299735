namespace AppsResources
{
    /// <summary>
    /// One language of an application: its name, the base name of its string table and
    /// whether it reads right to left.
    /// </summary>
    public class LangType
    {
        public LangType(string languageName, string resourceBaseName, bool rightToLeft)
        {
            LanguageName = languageName;
            ResourceBaseName = resourceBaseName;
            RightToLeft = rightToLeft;
        }

        public string LanguageName { get; private set; }
        public string ResourceBaseName { get; private set; }
        public bool RightToLeft { get; private set; }
    }
}
