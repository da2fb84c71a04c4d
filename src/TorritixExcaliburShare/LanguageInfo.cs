namespace TorritixExcaliburShare
{
    /// <summary>
    /// Language names used as default locales.
    /// </summary>
    public class LanguageInfo
    {
        public const string enUS = "en-US";
    }
}
