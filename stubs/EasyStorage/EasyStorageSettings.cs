// Stand-in for EasyStorage's settings: there are no device prompts to translate, so the language is only accepted.
namespace EasyStorage
{
    public enum Language { English }

    public static class EasyStorageSettings
    {
        public static void SetSupportedLanguages(params Language[] languages) { }
    }
}
