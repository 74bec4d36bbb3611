// Stand-in for FFImageLoading.Forms' CachedImage: an Image that carries the transformations to apply to it.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public List<ITransformation> Transformations { get; } = new List<ITransformation>();
    }
}
