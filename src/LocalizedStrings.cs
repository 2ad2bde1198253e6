/*
 * Exposes one static AppResources instance, shared by all LocalizedStrings objects, through an
 * instance property.
 */
namespace StorageAnalyzer
{
    public class LocalizedStrings
    {
        public LocalizedStrings()
        {
        }

        private static AppResources localizedResources = new AppResources();
        public AppResources LocalizedResources { get { return localizedResources; } }
    }
}
