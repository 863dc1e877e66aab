/*
 * Builds the page from its markup and binds it to a fresh MyDataContext as data source.
 */
namespace SilverlightGridHierarchyUsingMVVMAndServices
{
using System.Windows;
using System.Windows.Controls;

using SilverlightGridHierarchyUsingMVVMAndServices.Web;

	public partial class MainPage : UserControl
	{
		public MainPage()
		{
			InitializeComponent();
            this.DataContext = new MyDataContext();
		}		
	}
}
