/*
 * Code-behind for the devices status user control; it only loads the XAML-defined component.
 */
using System.Windows.Controls;

namespace Jaldalix._3DMaker.Views
{
    public partial class DevicesStatusView : UserControl
    {
        public DevicesStatusView()
        {
            InitializeComponent();
        }
    }
}
