using System.Drawing;
using System.Windows.Forms;

namespace GalroNex.Designer
{
	public partial class FilterGrid
	{
		// Keeps the point of the last mouse-up, where "Remove row" deletes.
		private void onMouseUp(object sender, MouseEventArgs e)
		{
			eventArgsLocation = new Point(e.X, e.Y);
		}
	}
}
