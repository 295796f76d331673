/*
 * A fixed-size window whose only content is an Image element, which callers reach through Image1,
 * the same object as the public field.
 */
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Tools.WICGrinder
{
    public class BitmapViewer : Window
    {
        public Image newImage;
        public Image Image1 { get { return newImage; } }
        
        public BitmapViewer()
        {
            this.Width = 561;
            this.Height = 420;
            newImage = new Image();
            newImage.Name = "newImage";
            AddChild(newImage);
        }
    }
}
