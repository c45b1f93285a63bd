/*
 * Gives typed access to embedded resources through one shared ResourceManager, looking each item
 * up by name on every read.
 */
using System.Drawing;
using System.Resources;

namespace Clutter_Cloak.Properties
{
    // The program's resources, from Properties/Resources.resx.
    internal class Resources
    {
        private static ResourceManager resourceMan = new ResourceManager("Clutter_Cloak.Properties.Resources", typeof(Resources).Assembly);

        internal static Icon cloak_on_icon
        {
            get { return ((Icon)(resourceMan.GetObject("cloak_on_icon"))); }
        }
    }
}
