// Stand-in for FFImageLoading.Transformations' BlurredTransformation: describes a blur of the image.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class BlurredTransformation : ITransformation
    {
        public double Radius { get; set; }
    }
}
