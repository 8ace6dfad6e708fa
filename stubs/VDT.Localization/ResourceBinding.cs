// Stand-in for the maker's localization assembly VDT.Localization (plain: only what CallaRel uses).
using System;
using System.Windows.Markup;
using VDT.Localization.Resources;

namespace VDT.Localization
{
    /// <summary>
    /// XAML markup extension that gives the localized text of <see cref="ResourceId"/>: from Messages,
    /// else from Resources, else the id itself.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class ResourceBinding : MarkupExtension
    {
        public ResourceBinding()
        {
        }

        public ResourceBinding(string resourceId)
        {
            ResourceId = resourceId;
        }

        /// <summary>
        /// Gets or sets the key of the text.
        /// </summary>
        [ConstructorArgument("resourceId")]
        public string ResourceId { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(ResourceId))
            {
                return string.Empty;
            }

            string text = Messages.ResourceManager.GetString(ResourceId, Messages.Culture)
                          ?? Resources.Resources.ResourceManager.GetString(ResourceId, Resources.Resources.Culture);
            return text ?? ResourceId;
        }
    }
}
