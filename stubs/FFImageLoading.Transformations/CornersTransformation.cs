// Stand-in for FFImageLoading.Transformations' CornersTransformation: describes the image's corners and crop.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public enum CornerTransformType
    {
        /// <summary>
        /// The library defines more corner types; this stub has only AllRounded.
        /// </summary>
        AllRounded,
    }

    public class CornersTransformation : ITransformation
    {
        public double TopLeftCornerSize { get; set; }

        public double TopRightCornerSize { get; set; }

        public double BottomLeftCornerSize { get; set; }

        public double BottomRightCornerSize { get; set; }

        public CornerTransformType CornersTransformType { get; set; }

        public double CropWidthRatio { get; set; } = 1d;

        public double CropHeightRatio { get; set; } = 1d;
    }
}
