namespace TalviBex.Utils;

/// <summary>
/// XAML markup extension: the image embedded in the app assembly under ResourceId.
/// </summary>
[ContentProperty(nameof(ResourceId))]
[AcceptEmptyServiceProvider]
public class EmbeddedImage : IMarkupExtension<ImageSource>
{
    public string ResourceId { get; set; }

    public ImageSource ProvideValue(IServiceProvider serviceProvider)
    {
        return ImageSource.FromResource(ResourceId, typeof(EmbeddedImage).Assembly);
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
