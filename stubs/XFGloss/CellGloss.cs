// Replacement for XFGloss (not served here): the attached background colour of a cell. With no
// platform renderer to paint it, the colour is kept on the cell for whoever draws it.
using Xamarin.Forms;

namespace XFGloss
{
    public static class CellGloss
    {
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(Cell), Color.Default);

        public static void SetBackgroundColor(BindableObject bindable, Color value)
        {
            bindable.SetValue(BackgroundColorProperty, value);
        }
    }
}
