// Stand-in for TelneVia.Common's icon button: a plain Button.
using System.Windows.Controls;

namespace TelneVia.Common.Controls
{
    public class IconButton : Button
    {
    }
}
