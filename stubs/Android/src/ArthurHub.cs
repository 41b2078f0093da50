// Stand-in for the ArthurHub image cropper binding (an Android library) that CropSettings.cs imports: its
// entry class with the request code its crop activity answers with.
namespace ArthurHub.Image.Cropper
{
    /// <summary>Entry of the cropper library.</summary>
    public static class CropImage
    {
        /// <summary>The request code of the crop activity's result (OnActivityResult).</summary>
        public const int CropImageActivityRequestCode = 203;
    }
}
