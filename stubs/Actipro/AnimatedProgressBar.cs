// Stand-in for the Actipro animated progress bar: a plain WPF progress bar.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/shared", "ActiproSoftware.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/wizard", "ActiproSoftware.Windows.Controls.Wizard")]

namespace ActiproSoftware.Windows.Controls
{
    public class AnimatedProgressBar : ProgressBar
    {
    }
}
