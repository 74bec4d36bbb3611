namespace Brarito.VideoPlayerLibrary
{
    /// <summary>
    /// Where a VideoPlayer takes its video from; the platform renderer reads the subclass.
    /// </summary>
    public abstract class VideoSource { }

    public class UriVideoSource : VideoSource
    {
        public string Uri { get; set; }
    }

    public class FileVideoSource : VideoSource
    {
        public string File { get; set; }
    }

    /// <summary>
    /// A video bundled with the app (Android res/raw).
    /// </summary>
    public class ResourceVideoSource : VideoSource
    {
        public string Path { get; set; }
    }
}
