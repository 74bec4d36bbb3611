// Stand-in for FFImageLoading's ITransformation (core package, not served): a change applied to a loaded image.
namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}
