/*
 * Code-behind for the Clean page; it only loads the page's XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using StorageAnalyzer;

namespace StorageAnalyzer
{
    public partial class Clean : PhoneApplicationPage
    {
        // Constructor
        public Clean()
        {
            InitializeComponent();
        }
    }
}
