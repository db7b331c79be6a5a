/*
 * Plain data holder that pairs a text and a drawing image with a MARKETPLACE_MODE value and an
 * opacity.
 */
namespace Ixnetix
{
    public class ListItem
    {
        public string Text { get; set; }
        public System.Windows.Media.DrawingImage Image { get; set; }
        public MARKETPLACE_MODE mode { get; set; }
        public double Opacity { get; set; }
    }
}
