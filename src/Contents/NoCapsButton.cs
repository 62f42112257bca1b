/*
 * A Button subclass that adds no members beyond an empty constructor.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace ObbeVan.Contents
{
    public class NoCapsButton : Button
    {

        public NoCapsButton()
        {
        }

        
    }
}
