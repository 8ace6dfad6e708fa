// Stand-in for the maker's localization assembly VDT.Localization (plain: only what CallaRel uses).
using System.Globalization;
using System.Resources;

namespace VDT.Localization.Resources
{
    /// <summary>
    /// Accessor of the embedded resource VDT.Localization.Resources.Resources (Resources.resx), written like a
    /// designer file.
    /// </summary>
    public class Resources
    {
        private static ResourceManager resourceMan;

        internal Resources()
        {
        }

        /// <summary>
        /// Gets the resource manager of this resource.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("VDT.Localization.Resources.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        /// <summary>
        /// Gets or sets the culture used for look-ups through this class (null: the current UI culture).
        /// </summary>
        public static CultureInfo Culture { get; set; }
    }
}
