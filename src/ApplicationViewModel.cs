/*
 * Empty class with only a parameterless constructor and no state.
 */
using System.Windows;

namespace StorageAnalyzer
{
    public class ApplicationViewModel
    {
        public ApplicationViewModel()
        {
        }
    }
}
