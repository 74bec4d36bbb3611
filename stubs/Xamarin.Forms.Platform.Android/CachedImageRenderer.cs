// Stand-in for FFImageLoading.Forms' Android renderer entry: CachedImage is a plain Image here, so Init only records the choice.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool? EnableFastRenderer { get; private set; }

        public static void Init(bool? enableFastRenderer) => EnableFastRenderer = enableFastRenderer;
    }
}
